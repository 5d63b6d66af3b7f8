using System;

[Serializable]
public class Level {
    private int[] levelArray;
    private int movements;
    private int levelNumber;
    private bool online;

    /// <summary>
    /// levelArray holds xSize * ySize tile numbers, row 0 first; movements is the moves target:
    /// winning in that many moves or fewer masters the level.
    /// </summary>
    public Level(int[] levelArray, int movements, int levelNumber, bool online) {
        this.levelArray = levelArray;
        this.movements = movements;
        this.levelNumber = levelNumber;
        this.online = online;
    }

    /// <summary>
    /// The array itself, not a copy: the editor changes its level through it.
    /// </summary>
    public int[] getLevelArray() {
        return levelArray;
    }

    public int getMovements() {
        return movements;
    }

    public int getLevelNumber() {
        return levelNumber;
    }

    /// <summary>
    /// A level made by code: floor everywhere, a robot at column 3 row 0, a goal at column 3 row 8
    /// and a block at column 3 row 9, so that one swipe up wins.
    /// </summary>
    public static Level getAutomatedLevel() {
        int[] array = new int[LevelCreatorClass.xSize * LevelCreatorClass.ySize];
        for (int i = 0; i < array.Length; i++) {
            array[i] = 1;
        }
        array[3] = 12;
        array[8 * LevelCreatorClass.xSize + 3] = 8;
        array[9 * LevelCreatorClass.xSize + 3] = 0;
        return new Level(array, 500, 0, false);
    }
}
