/*
 * Builds the ten built-in Level objects in Awake, then restores the editor's level, the selector's
 * pad and the level states from a binary save file. If there is no readable file, it opens the
 * first three levels and starts from the automated level. GetLevel chooses between the editor's
 * level and the current built-in level by LevelCreatorClass's state, and movesResult turns a win's
 * moves into state 2 or 3. SaveTestLevel writes the three values that loadTestLevel reads. Awake
 * writes to ls directly, so ls must be assigned before it runs.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

/// <summary>
/// Holds the built-in levels, the current level, the editor's own level and the saved progress.
/// </summary>
public class LevelsContainer : MonoBehaviour {
    /// <summary>
    /// Assigned by the scene before Awake, which fills ls.levelstates and may set its pad.
    /// </summary>
    public LevelSelector ls;
    public List<Level> levels = new List<Level>();
    /// <summary>
    /// A 0-based index into levels, while Level numbers and the labels shown start at 1.
    /// </summary>
    public int currentLevel;
    public bool testLevel;
    /// <summary>
    /// Replaced by a loaded save, by the automated level, or by GetLevelAutomated.
    /// </summary>
    public Level editorLevel;

    /// <summary>
    /// The built-in levels: 70 tile numbers each, row 0 first (index = y * 7 + x), walled in by
    /// blocks but for a gap in level 3. 1 and 2 teach moving and stopping on the goal, 5 two
    /// robots, 6 a blue robot, 8 the nail and 10 the belt; 3, 4, 7 and 9 combine them.
    /// </summary>
    static readonly int[][] builtInLevels = {
        new int[] { // 1
             0,  0,  0,  0,  0,  0,  0,
             0,  1,  1, 12,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  8,  1,  1,  0,
             0,  0,  0,  0,  0,  0,  0,
        },
        new int[] { // 2
             0,  0,  0,  0,  0,  0,  0,
             0,  1,  1,  1,  1, 12,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  8,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  0,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  0,  0,  0,  0,  0,  0,
        },
        new int[] { // 3
             0,  0,  0,  0,  0,  0,  0,
             0,  1,  1,  1,  1, 12,  1,
             0,  1,  1,  1,  1,  1,  0,
             0,  0,  1,  1,  1,  1,  0,
             0,  8,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  0,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  0,  0,  0,  0,  0,  0,
        },
        new int[] { // 4
             0,  0,  0,  0,  0,  0,  0,
             0,  1,  1,  1,  1, 12,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  0,  1,  1,  0,
             0,  1,  1,  1,  1,  0,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  0,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  0,  8,  0,
             0,  0,  0,  0,  0,  0,  0,
        },
        new int[] { // 5
             0,  0,  0,  0,  0,  0,  0,
             0, 12,  1, 12,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  8,  8,  0,
             0,  0,  0,  0,  0,  0,  0,
        },
        new int[] { // 6
             0,  0,  0,  0,  0,  0,  0,
             0, 12,  1,  1,  1, 15,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  8,  1,  0,
             0,  0,  0,  0,  0,  0,  0,
        },
        new int[] { // 7
             0,  0,  0,  0,  0,  0,  0,
             0, 12,  1, 15,  1, 12,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  8,  8,  1,  1,  1,  0,
             0,  0,  1,  1,  1,  0,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  0,  0,  0,  0,  0,  0,
        },
        new int[] { // 8
             0,  0,  0,  0,  0,  0,  0,
             0, 12,  1,  4,  8,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  0,  0,  0,  0,  0,  0,
        },
        new int[] { // 9
             0,  0,  0,  0,  0,  0,  0,
             0,  1,  1, 15,  0,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0, 12,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  8,  1,  1,  0,
             0,  1,  1,  4,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  0,  0,  0,  0,  0,  0,
        },
        new int[] { // 10
             0,  0,  0,  0,  0,  0,  0,
             0,  1,  1,  1, 25,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0, 12,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  1,  1,  0,
             0,  1,  1,  1,  8,  1,  0,
             0,  1,  1,  1,  0,  1,  0,
             0,  0,  0,  0,  0,  0,  0,
        },
    };

    /// <summary>
    /// The moves of the shortest solution of each built-in level, its moves target.
    /// </summary>
    static readonly int[] movesTargets = { 1, 2, 3, 4, 2, 2, 2, 2, 4, 2 };

    /// <summary>
    /// Runs before any Start, since LevelSelector.Start reads the levels and their states.
    /// </summary>
    void Awake() {
        // Tables and targets are paired by index, and level numbers start at 1: index 3 becomes
        // level 4 with target 4.
        for (int i = 0; i < builtInLevels.Length; i++) {
            levels.Add(new Level(builtInLevels[i], movesTargets[i], i + 1, false));
        }
        // The built-in levels are added whether or not a save loads; only the states and the
        // editor's level depend on it.
        if (!loadTestLevel()) {
            // Fresh states are sized to the level count and start at 0; the first three levels are
            // set to 1, the state Program prints as open.
            ls.levelstates = new int[levels.Count];
            for (int i = 0; i < 3; i++) {
                ls.levelstates[i] = 1;
            }
            editorLevel = Level.getAutomatedLevel();
        }
    }

    public int getLevelNumbers() {
        return levels.Count;
    }

    public void SetLevelNumber(int number) {
        currentLevel = number;
    }

    public void SetNextLevel() {
        // Wraps around: with ten levels, 9 goes to 0.
        currentLevel = (currentLevel + 1) % levels.Count;
    }

    /// <summary>
    /// The editor's level while editing or testing it, otherwise the current built-in level.
    /// </summary>
    public Level GetLevel() {
        // The state is read from the LevelCreatorClass on the same object.
        string state = GetComponent<LevelCreatorClass>().state;
        if (state == "editing" || state == "testing") {
            return editorLevel;
        }
        return levels[currentLevel];
    }

    public int[] GetLevelAutomated() {
        // Replaces the editor's level and returns its live array, so changes to that array change
        // the editor's level.
        editorLevel = Level.getAutomatedLevel();
        return editorLevel.getLevelArray();
    }

    /// <summary>
    /// 3 (mastered) within the level's moves target, otherwise 2 (completed).
    /// </summary>
    public int movesResult(Level level, int moves) {
        // Equal counts as mastered: with target 2, 2 moves give 3 and 3 moves give 2.
        return moves <= level.getMovements() ? 3 : 2;
    }

    private string savePath() {
        // A fixed file name under Unity's per-application data folder.
        return Application.persistentDataPath + "/savedLevels.dat";
    }

    /// <summary>
    /// Saves the editor's level, the selector's pad and the level states.
    /// </summary>
    public void SaveTestLevel() {
        TempLevel saved = new TempLevel();
        // The live arrays are stored, so the file holds their contents at the moment Serialize
        // runs.
        saved.levelArray = editorLevel.getLevelArray();
        saved.currentPad = (int)ls.currentLS;
        saved.levelStates = ls.levelstates;

        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Create(savePath());
        bf.Serialize(file, saved);
        file.Close();
    }

    /// <summary>
    /// An unreadable file counts as none.
    /// </summary>
    private bool loadTestLevel() {
        // Without a file, Awake takes the fresh path.
        if (!File.Exists(savePath())) {
            return false;
        }
        FileStream file = File.Open(savePath(), FileMode.Open);
        try {
            TempLevel saved = (TempLevel)new BinaryFormatter().Deserialize(file);
            // A loaded editor level gets a moves target of 500 and number 0, as the automated
            // level does; the file stores only its tiles.
            editorLevel = new Level(saved.levelArray, 500, 0, false);
            ls.levelstates = saved.levelStates;
            ls.setLS(saved.currentPad);
            return true;
        } catch (System.Exception e) {
            print(e.ToString());
            return false;
        } finally {
            // The stream is closed on success and on failure alike.
            file.Close();
        }
    }
}
