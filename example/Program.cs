// The host's part: loads the scene, runs its frames, turns typed commands into taps, swipes and
// keys, and prints a text view of what the engine would draw.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Each command runs to completion, together with its frames, before the next line is read, so the
/// printed views follow one another in order.
/// </summary>
public static class Program {
    /// <summary>
    /// Screen-space unit vectors with y pointing up; a swipe scales one by 200 pixels from the
    /// screen centre, so "swipe up" drags from the centre to 200 pixels above it.
    /// </summary>
    static readonly Dictionary<string, Vector2> directions = new Dictionary<string, Vector2> {
        ["up"] = new Vector2(0, 1), ["down"] = new Vector2(0, -1), ["left"] = new Vector2(-1, 0), ["right"] = new Vector2(1, 0) };
    /// <summary>
    /// Only these six typed names can become key presses; any other argument makes the key command
    /// unknown.
    /// </summary>
    static readonly Dictionary<string, KeyCode> keys = new Dictionary<string, KeyCode> {
        ["up"] = KeyCode.UpArrow, ["down"] = KeyCode.DownArrow, ["left"] = KeyCode.LeftArrow,
        ["right"] = KeyCode.RightArrow, ["space"] = KeyCode.Space, ["r"] = KeyCode.R };
    /// <summary>
    /// Indexed by a LevelCube's state: 0 and 1 are the values LevelsContainer gives fresh levels,
    /// and 2 and 3 are what movesResult gives a win.
    /// </summary>
    static readonly string[] stateNames = { "locked", "open", "completed", "mastered" };

    /// <summary>
    /// The scene is loaded and one second of frames runs before the first view is printed.
    /// </summary>
    public static void Main() {
        Scene.Load();
        Engine.RunSeconds(1);
        Show();
        string line;
        // Reading stops at the end of input, where ReadLine returns null, or at a line that trims
        // to "quit"; an empty line is neither.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            if (!Command(line)) Console.WriteLine("unknown command: " + line);
    }

    /// Runs one typed command; an input command is followed by three seconds of frames.
    public static bool Command(string line) {
        // Runs of spaces give no empty words, and the argument is joined again with single spaces,
        // so "click  Next   Test" looks for "Next Test".
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A blank line counts as handled, so it prints no "unknown command".
        if (words.Length == 0) return true;
        string argument = string.Join(" ", words.Skip(1));
        // Only a command that Input accepts gets the three seconds of frames; show and wait add
        // none. "wait" with a number that does not parse falls through to Input, which rejects it.
        if (words[0] == "show") Show();
        else if (words[0] == "wait" && float.TryParse(argument, out float seconds)) Engine.RunSeconds(seconds);
        else if (!Input(words[0], argument)) return false;
        else Engine.RunSeconds(3);
        return true;
    }

    static bool Input(string command, string argument) {
        // Swipes and drags all start from the centre of the screen.
        var center = new Vector2(Screen.width / 2f, Screen.height / 2f);
        // The argument is tried first as an object name, such as a button's key, and then as the
        // text of a TextMesh under the object. Only active objects count, and if nothing matches,
        // Click gets null and the command is reported unknown.
        if (command == "click") return Click(Tappable().FirstOrDefault(g => g.name == argument)
            ?? Tappable().FirstOrDefault(g => g.GetComponentInChildren<TextMesh>()?.text == argument));
        // The argument must be exactly "x y" as Cell gives it: "tile 3 0" matches the tile whose
        // rounded position has x 3 and z 0.
        if (command == "tile") return Click(Tiles().FirstOrDefault(b => argument == Cell(b.transform).x + " " + Cell(b.transform).y)?.gameObject);
        // A drag moves only along x by the typed pixel count, and a negative count drags left.
        if (command == "swipe" && directions.TryGetValue(argument, out Vector2 direction))
            Engine.Drag(center, center + direction * 200, 5);
        else if (command == "drag" && float.TryParse(argument, out float pixels))
            Engine.Drag(center, center + new Vector2(pixels, 0), 10);
        else if (command == "key" && keys.TryGetValue(argument, out KeyCode key))
            Engine.PressKey(key);
        else return false;
        return true;
    }

    /// <summary>
    /// Null means no object matched, and it makes the whole command unknown.
    /// </summary>
    static bool Click(GameObject target) {
        if (target == null) return false;
        Engine.Click(target);
        return true;
    }

    /// <summary>
    /// Only active objects that Engine.Handles reports as handling OnMouseUpAsButton, the message
    /// Unity sends when a collider is clicked and released, can be clicked by name or label.
    /// </summary>
    static IEnumerable<GameObject> Tappable() =>
        Engine.FindAll<GameObject>().Where(g => g.activeInHierarchy && Engine.Handles(g, "OnMouseUpAsButton"));

    /// <summary>
    /// Board tiles are the BlockManagers whose direct parent is the level creator's object;
    /// BlockManagers anywhere else are left out.
    /// </summary>
    static IEnumerable<BlockManager> Tiles() {
        LevelCreatorClass lcc = Engine.Find<LevelCreatorClass>();
        return Engine.FindAll<BlockManager>().Where(b => b.transform.parent == lcc.transform);
    }

    /// <summary>
    /// The board's x is world x and its y is world z, each rounded: a position of (2.6, 0, 4.4)
    /// gives cell (3, 4).
    /// </summary>
    static (int x, int y) Cell(Transform t) => ((int)Mathf.Round(t.position.x), (int)Mathf.Round(t.position.z));

    /// Prints the state, the camera, the board, the selector, the win screen and what else shows.
    public static void Show() {
        LevelCreatorClass lcc = Engine.Find<LevelCreatorClass>();
        ButtonManager bm = lcc.GetComponent<ButtonManager>();
        Console.WriteLine($"state: {lcc.state}, camera z: {Engine.Find<CameraRotation>().transform.position.z:0.#}");
        // The board is drawn only in these four states.
        if (new[] { "playing", "testing", "editing", "online" }.Contains(lcc.state)) {
            var cells = new string[LevelCreatorClass.xSize, LevelCreatorClass.ySize];
            // Each cell is three characters: the tile number right-aligned in two, then a space.
            // Tile 12 gives "12 " and tile 1 gives " 1 ".
            foreach (BlockManager tile in Tiles()) cells[Cell(tile.transform).x, Cell(tile.transform).y] = $"{tile.initialNumber,2} ";
            foreach (PlayerController robot in Engine.FindAll<PlayerController>()) {
                (int x, int y) = Cell(robot.transform);
                // A robot outside the grid, or on a cell without a tile, is not drawn. Otherwise
                // its mark takes the third character: R for the real player, B for a swiping robot
                // and X for any other, so a real player on tile 1 shows " 1R".
                if (x >= 0 && x < LevelCreatorClass.xSize && y >= 0 && y < LevelCreatorClass.ySize && cells[x, y] != null)
                    cells[x, y] = cells[x, y].Substring(0, 2) + (robot.realPlayer ? "R" : robot.swipe ? "B" : "X");
            }
            // Rows are printed from the highest y down, so row 0 ends up at the bottom, and a cell
            // without a tile prints " . ".
            for (int y = LevelCreatorClass.ySize - 1; y >= 0; y--)
                Console.WriteLine($"{y} |" + string.Concat(Enumerable.Range(0, LevelCreatorClass.xSize).Select(x => cells[x, y] ?? " . ")));
            Console.WriteLine("moves: " + lcc.movements);
        }
        if (lcc.state == "levelSelector") {
            LevelSelector ls = bm.ls;
            Console.WriteLine($"pad: {ls.currentLS}, online button: {(ls.playOnlineButton.gameObject.activeSelf ? "shown" : "hidden")}");
            // Cubes are ordered by the number in their text, so "10" comes after "9"; this relies
            // on every cube's text parsing as an integer.
            Console.WriteLine("levels: " + string.Join(", ", Engine.FindAll<LevelCube>().OrderBy(c => int.Parse(c.text.text))
                .Select(c => c.text.text + " " + stateNames[c.state])));
        }
        if (lcc.state == "options")
            foreach (OptionsChecker option in Engine.FindAll<OptionsChecker>())
                Console.WriteLine($"option: {option.titleText.text} ({option.descriptionText.text})");
        // The result is printed by its mesh's name, which Scene sets to "completed" or "mastered".
        if (bm.showingWin) {
            WinScreen win = bm.winScreen;
            Console.WriteLine($"win: {win.textNumber.text}, {win.result.GetComponent<MeshFilter>().mesh.name}; actions: " +
                string.Join(" | ", win.actions.Select(a => a.GetComponentInChildren<TextMesh>().text)));
        }
        // Checked apart from showingWin, and by the thumbs-up object alone.
        if (bm.winScreen.thumbsUp.activeSelf)
            Console.WriteLine($"thumbs up: {bm.winScreen.thumbsUp.GetComponentInChildren<TextMesh>().text}, down: {bm.winScreen.thumbsDown.GetComponentInChildren<TextMesh>().text}");
        Scientist scientist = Engine.Find<Scientist>();
        // Newlines become spaces so each message stays on one output line.
        if (scientist.bubble.activeSelf) Console.WriteLine("scientist: " + scientist.bubble.GetComponentInChildren<TextMesh>().text.Replace('\n', ' '));
        if (bm.messagePanel.activeSelf) Console.WriteLine("message: " + bm.messageText.text.Replace('\n', ' '));
    }
}
