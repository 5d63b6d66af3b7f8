// The host's part: the scene that Unity would load, built and wired through the engine stand-in's
// driver. It only creates and wires; meshes and materials are blank named placeholders.
using UnityEngine;

/// <summary>
/// Every object is created by code, and the references between components are set by hand in Build.
/// </summary>
public static class Scene {
    /// <summary>
    /// Build runs as the callback that Engine.LoadScene is given rather than being called directly.
    /// </summary>
    public static void Load() => Engine.LoadScene(Build);

    /// <summary>
    /// The parent is set with worldPositionStays false before the position, so x, y and z are local
    /// to the parent; with no parent they are world coordinates.
    /// </summary>
    static GameObject Obj(string name, GameObject parent, float x = 0, float y = 0, float z = 0) {
        var g = new GameObject(name);
        if (parent != null) g.transform.SetParent(parent.transform, false);
        g.transform.localPosition = new Vector3(x, y, z);
        return g;
    }

    /// <summary>
    /// A visible piece is an object with a MeshFilter whose mesh carries the piece's name, which is
    /// how Program tells results apart.
    /// </summary>
    static GameObject Piece(string name, GameObject parent = null) {
        GameObject g = Obj(name, parent);
        g.AddComponent<MeshFilter>().mesh = new Mesh(name);
        return g;
    }

    /// <summary>
    /// Each text gets a Renderer with a "text" material next to its TextMesh.
    /// </summary>
    static TextMesh Text(GameObject parent, string name, string text) {
        TextMesh t = Obj(name, parent).AddComponent<TextMesh>();
        t.text = text;
        t.gameObject.AddComponent<Renderer>().material = new Material("text");
        return t;
    }

    /// <summary>
    /// The object is named after the key that its ButtonBehaviour forwards to the ButtonManager,
    /// and the BoxCollider gives it something to be clicked. Program can therefore find it both by
    /// key and by its optional label.
    /// </summary>
    static GameObject Button(GameObject parent, string key, ButtonManager bm, string label = null, float x = 0, float z = 0) {
        GameObject b = Obj(key, parent, x, 0, z);
        if (label != null) Text(b, "Label", label);
        b.AddComponent<BoxCollider>();
        ButtonBehaviour behaviour = b.AddComponent<ButtonBehaviour>();
        behaviour.key = key;
        behaviour.bm = bm;
        return b;
    }

    /// <summary>
    /// Two AudioSources are added for the controller's slide and crash sounds. The two flags decide
    /// how Program marks the robot: R, B or X.
    /// </summary>
    static GameObject Robot(string name, bool realPlayer, bool swipe) {
        GameObject robot = Piece(name);
        robot.AddComponent<Animator>();
        PlayerController pc = robot.AddComponent<PlayerController>();
        pc.slide = robot.AddComponent<AudioSource>();
        pc.crash = robot.AddComponent<AudioSource>();
        pc.realPlayer = realPlayer;
        pc.swipe = swipe;
        return robot;
    }

    static void Build() {
        // The camera sits at (3, 12, -20), turned 50 degrees about x, and carries the music
        // source, which is started here.
        GameObject cam = Obj("Main Camera", null, 3, 12, -20);
        cam.transform.rotation = Quaternion.Euler(50, 0, 0);
        cam.AddComponent<CameraRotation>();
        AudioSource music = cam.AddComponent<AudioSource>();
        music.Play();

        GameObject game = Obj("Game", null);
        // The managers share one object because they reach one another through GetComponent, as
        // ButtonManager does for LevelsContainer and OnlineLevelsManager, and LevelsContainer for
        // LevelCreatorClass.
        LevelCreatorClass lcc = game.AddComponent<LevelCreatorClass>();
        LevelsContainer levels = game.AddComponent<LevelsContainer>();
        ButtonManager bm = game.AddComponent<ButtonManager>();
        OnlineLevelsManager olm = game.AddComponent<OnlineLevelsManager>();
        SwipeController swipe = game.AddComponent<SwipeController>();
        game.AddComponent<AdManager>();
        game.AddComponent<TappxManagerUnity>();
        // These six sources are the same ones that ButtonManager.setSound mutes and unmutes.
        lcc.knife = game.AddComponent<AudioSource>();
        lcc.glass = game.AddComponent<AudioSource>();
        lcc.button = game.AddComponent<AudioSource>();
        lcc.platform = game.AddComponent<AudioSource>();
        lcc.teleport = game.AddComponent<AudioSource>();
        lcc.switchBtn = game.AddComponent<AudioSource>();
        lcc.stripesForward = new Material("stripes");
        lcc.creatorNumber = 0;
        // levelPrefabs is indexed by tile number, with 30 slots. Each named entry of pieces fills
        // the slot of the same index, such as 0 block, 1 floor tile, 4 nail, 8 goal and 25 belt;
        // null entries leave their slot empty.
        lcc.levelPrefabs = new GameObject[30];
        string[] pieces = { "block", "floor tile", "pit tile", "glass", "nail", null, "nail tile", "spikes", "goal", "switch",
            "wall", null, null, "base tile", "teleporter top", null, "robot base", null, "teleporter", "slime",
            "teleport effect", "broken glass", "barrier x", "barrier z", "sparks", "belt", null, null, null, "smoke" };
        for (int i = 0; i < pieces.Length; i++)
            if (pieces[i] != null) lcc.levelPrefabs[i] = Engine.MakePrefab(Piece(pieces[i]));
        // Slots 12, 15 and 17, which are null in pieces, receive the robots: 12 the player robot
        // (real and swiping), 15 the blue robot (swiping only) and 17 the box (neither).
        lcc.levelPrefabs[12] = Engine.MakePrefab(Robot("robot", true, true));
        lcc.levelPrefabs[15] = Engine.MakePrefab(Robot("blue robot", false, true));
        lcc.levelPrefabs[17] = Engine.MakePrefab(Robot("box", false, false));

        GameObject selector = Obj("LevelSelector", null, 20, 0, -33);
        LevelSelector ls = selector.AddComponent<LevelSelector>();
        GameObject pad = Obj("Pad 0", selector, 0, 0, 0.7f);
        LevelSelectorAnimator animator = pad.AddComponent<LevelSelectorAnimator>();
        // The two arrows are buttons with the keys leftLS and rightLS, placed 3.5 units either
        // side of the pad; each also gets an arrow mesh, and disabledArrows holds the other arrow
        // mesh.
        animator.gears = new[] { Piece("Gear 1", pad), Piece("Gear 2", pad), Piece("Gear 3", pad), Piece("Gear 4", pad) };
        animator.arrows = new[] { Button(pad, "leftLS", bm, null, -3.5f), Button(pad, "rightLS", bm, null, 3.5f) };
        foreach (GameObject arrow in animator.arrows) arrow.AddComponent<MeshFilter>().mesh = new Mesh("arrow");
        animator.disabledArrows = new Mesh("disabled arrow");

        // This cube is the template that becomes the selector's cube prefab. Its number text
        // starts empty, and the padlock, done, king and disabled meshes and the two text materials
        // are its state visuals.
        GameObject cube = Obj("LevelCube", null);
        LevelCube levelCube = cube.AddComponent<LevelCube>();
        cube.AddComponent<BoxCollider>();
        levelCube.lcc = lcc;
        levelCube.text = Text(cube, "Number", "");
        levelCube.stateObject = Piece("State", cube);
        levelCube.buttonObject = Piece("Button", cube);
        levelCube.candado = new Mesh("padlock");
        levelCube.done = new Mesh("done");
        levelCube.king = new Mesh("king");
        levelCube.disabledButton = new Mesh("disabled button");
        levelCube.textEnabledMaterial = new Material("text enabled");
        levelCube.textDisabledMaterial = new Material("text disabled");
        ls.cubePrefab = Engine.MakePrefab(cube);
        ls.cam = cam;
        ls.indicatorParent = Obj("Indicators", null, 20, 4, -30);
        ls.indicatorOnline = Engine.MakePrefab(Piece("online indicator"));
        ls.indicatorPad = Engine.MakePrefab(Piece("pad indicator"));
        ls.indicatorFiller = Engine.MakePrefab(Piece("indicator filler"));
        // The editor and online buttons sit at the root, positioned in the world beside the
        // selector at x 19 and x 21.
        ls.editLevelButton = Button(null, "editar", bm, "Editor", 19, -33).transform;
        ls.playOnlineButton = Button(null, "online", bm, "Online", 21, -33).transform;
        // LevelsContainer and LevelSelector refer to each other, and the swipe controller is given
        // the selector as well.
        ls.levelsc = levels;
        levels.ls = ls;
        swipe.ls = ls;

        GameObject winObject = Obj("WinScreen", null, 3, 6, -44);
        winObject.AddComponent<Animator>();
        WinScreen win = winObject.AddComponent<WinScreen>();
        win.textNumber = Text(winObject, "Number", "");
        win.BottomPaneButtons = Obj("BottomPaneButtons", winObject);
        win.TopPaneButtons = Obj("TopPaneButtons", winObject);
        // Bottom pane: next and share; top pane: back and replay.
        win.actions = new[] {
            Button(win.BottomPaneButtons, "winNext", bm, "Next Test", -1), Button(win.BottomPaneButtons, "winShare", bm, "Share", 1),
            Button(win.TopPaneButtons, "winBack", bm, "Back to Menu", -1), Button(win.TopPaneButtons, "winReplay", bm, "Replay Level", 1) };
        // Renaming replaces the key names, so Program can reach these four buttons only by their
        // labels, such as "Replay Level". Their ButtonBehaviour keys are unchanged.
        for (int i = 0; i < 4; i++) win.actions[i].name = "Action " + i;
        win.result = Piece("Result", winObject);
        win.prefsResults = new[] { new Mesh("completed"), new Mesh("mastered") };
        // WinScreen and OnlineLevelsManager share the same two vote buttons, whose labels start at
        // "0"; both start hidden.
        win.thumbsUp = olm.thumbsUp = Button(winObject, "upvoteOnline", bm, "0", 2, -2);
        win.thumbsDown = olm.thumbsDown = Button(winObject, "downvoteOnline", bm, "0", 4, -2);
        win.thumbsUp.SetActive(false);
        win.thumbsDown.SetActive(false);

        GameObject scientistObject = Obj("Scientist", null, -2, 0, -2);
        scientistObject.AddComponent<Animator>();
        Scientist scientist = scientistObject.AddComponent<Scientist>();
        scientist.keys = new Transform[7];
        for (int i = 0; i < 7; i++) {
            // The seven keys alternate between x -2 and x 8, with z = 2i - 2 and a turn of 50i
            // degrees about y: key 3 sits at (8, 0, 4), turned 150 degrees.
            scientist.keys[i] = Obj("Key " + i, null, i % 2 == 0 ? -2 : 8, 0, i * 2 - 2).transform;
            scientist.keys[i].rotation = Quaternion.Euler(0, i * 50, 0);
        }
        scientist.eyes = Obj("Eyes", scientistObject).transform;
        scientist.bubble = Obj("Bubble", scientistObject);
        scientist.bubbleAnimator = scientist.bubble.AddComponent<Animator>();
        Text(scientist.bubble, "Hint", "-");
        // The bubble starts hidden with "-" as its hint, and Program prints the hint only while
        // the bubble is active.
        scientist.bubble.SetActive(false);

        // Main menu buttons: jugar (Play), options and rate, stacked one unit apart along z.
        GameObject menu = Obj("Main Menu", null, 3, 0, -18);
        Button(menu, "jugar", bm, "Play", 0, 0);
        Button(menu, "options", bm, "Options", 0, -1);
        Button(menu, "rate", bm, "Rate", 0, -2);
        Button(selector, "backls", bm, "Back", -2, -4);

        GameObject gameScreen = Obj("Game Screen", null, 3, 0, -44);
        olm.screenText = Text(gameScreen, "Title", "");
        Button(gameScreen, "backG", bm, "Back", -3, 0);
        // ButtonManager switches between these two groups: clickedEditar shows the editor buttons
        // and setPlay shows the game buttons.
        bm.gameButtons = Obj("GameButtons", gameScreen);
        Button(bm.gameButtons, "reset", bm, "Reset", 3, 0);
        bm.editorButtons = Obj("EditorButtons", gameScreen);
        Button(bm.editorButtons, "play", bm, "Play", 1, 0);
        Button(bm.editorButtons, "pause", bm, "Pause", 2, 0);
        Button(bm.editorButtons, "send", bm, "Send", 3, 0);
        // The same object as the selector's online button, so both managers act on one button.
        olm.onlineButton = ls.playOnlineButton.gameObject;

        GameObject options = Obj("Options", null, 3, 0, -5);
        string[,] toggles = { { "music", "Music" }, { "tilt", "Tilt" }, { "sounds", "Sounds" } };
        for (int i = 0; i < 3; i++) {
            GameObject toggle = Obj(toggles[i, 0], options, 0, 0, -i);
            toggle.AddComponent<BoxCollider>();
            OptionsChecker checker = toggle.AddComponent<OptionsChecker>();
            checker.key = toggles[i, 0];
            checker.title = toggles[i, 1];
            checker.descriptionOn = "Tap to turn " + checker.key + " on";
            checker.descriptionOff = "Tap to turn " + checker.key + " off";
            // Music and sounds start on and tilt starts off; each description is built from the
            // toggle's key.
            checker.value = checker.key != "tilt";
            checker.check = Obj("Check", toggle);
            checker.titleText = Text(toggle, "Title", "");
            checker.descriptionText = Text(toggle, "Description", "");
            checker.bm = bm;
        }
        Button(options, "resetLevelsCompleted", bm, "Reset progress", 0, -3);

        bm.lcc = lcc;
        bm.ls = ls;
        bm.winScreen = win;
        bm.music = music;
        // The panel is hidden until showMessageOnScreen fills its text, and its OK button hides it
        // again.
        bm.messagePanel = Obj("MessagePanel", null, 3, 8, -30);
        bm.messageText = Text(bm.messagePanel, "Message", "");
        Button(bm.messagePanel, "dismiss", bm, "OK", 0, -1);
        bm.messagePanel.SetActive(false);
        // Opened by clickedRate, openForm and clickedShare.
        bm.rateUrl = "https://example.com/rate";
        bm.feedbackUrl = "https://example.com/feedback";
        bm.shareUrl = "https://example.com/share";
    }
}
