using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The scripts keep static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Each test starts the scene afresh with its own persistentDataPath and plays it through the
/// example's typed commands, as a player would.
public abstract class GameTest : IDisposable {
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid());
    readonly TextWriter console = Console.Out;
    protected readonly StringWriter output = new StringWriter();

    protected GameTest() {
        Application.persistentDataPath = dataPath;
        Console.SetOut(output);
        Launch();
    }

    /// A new launch of the game over the same saved data.
    protected static void Launch() {
        Engine.Clear();
        OnlineLevelsManager.isPlayingOnline = false;
        ButtonManager.soundsMuted = false;
        Scene.Load();
        Engine.RunSeconds(1);
    }

    public virtual void Dispose() {
        Engine.Clear();
        Console.SetOut(console);
        Application.platform = RuntimePlatform.LinuxPlayer;
        Directory.Delete(dataPath, true);
    }

    protected static void Do(params string[] commands) {
        foreach (string command in commands) Assert.True(Program.Command(command), command);
    }

    protected static LevelCreatorClass Lcc => Engine.Find<LevelCreatorClass>();
    protected static ButtonManager Bm => Lcc.GetComponent<ButtonManager>();
    protected static LevelsContainer Levels => Lcc.GetComponent<LevelsContainer>();
    protected static LevelSelector Selector => Bm.ls;
    protected static WinScreen Win => Bm.winScreen;
    protected static string Result => Win.result.GetComponent<MeshFilter>().mesh.name;
    protected static string Labels => string.Join("|", Win.actions.Select(a => a.GetComponentInChildren<TextMesh>().text));
    protected static string Message => Bm.messagePanel.activeSelf ? Bm.messageText.text : null;

    /// The robots, each as its kind (R robot, B blue robot, X box) and cell, then the move count.
    protected static string Robots() => string.Join(" ", Engine.FindAll<PlayerController>()
        .Select(p => (p.realPlayer ? "R" : p.swipe ? "B" : "X") + Mathf.Round(p.transform.position.x) + "," + Mathf.Round(p.transform.position.z))
        .OrderBy(s => s)) + " m" + Lcc.movements;

    /// A floor board with the given "x,y,tile" cells, opened in the editor and tested.
    protected static void TestBoard(string cells) {
        int[] tiles = Enumerable.Repeat(1, 70).ToArray();
        foreach (int[] cell in cells.Split(' ').Select(c => c.Split(',').Select(int.Parse).ToArray()))
            tiles[cell[1] * 7 + cell[0]] = cell[2];
        Levels.editorLevel = new Level(tiles, 500, 0, false);
        Do("click jugar", "click editar", "click play");
    }
}
