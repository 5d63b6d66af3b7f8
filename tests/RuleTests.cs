using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// The rules the features rest on: tiles, unlocking, results and the save file.
public class RuleTests : GameTest {
    /// Boards of "x,y,tile" cells on floor; the robots after each swipe, with the move count.
    [Theory]
    [InlineData("3,0,12 3,3,2 3,9,0", "up", "R3,0 m0")]                       // a pit: the robot falls, the level restarts
    [InlineData("3,0,12 3,5,3 3,9,0", "up up", "R3,4 m1|R3,8 m2")]            // glass stops once, then is broken
    [InlineData("3,0,12 3,3,4 3,9,0", "up down", "R3,8 m1|R3,4 m2")]          // a passed nail rises into a block
    [InlineData("3,0,12 3,1,4 3,2,0", "up", "R3,0 m0")]                       // stopping on a nail kills
    [InlineData("3,0,12 3,2,9 3,5,11 3,7,10 3,9,0", "up", "R3,6 m1")]         // a switch lowers 11 and raises 10
    [InlineData("1,0,12 4,0,25 4,9,0", "right", "R4,8 m1")]                    // a belt turns the robot forward
    [InlineData("3,0,12 3,3,18 1,5,18 1,9,0 3,9,0", "up", "R1,8 m1")]         // a teleporter sends it on from the other
    [InlineData("3,0,12 3,4,19 3,9,0", "up", "R3,4 m1")]                      // slime stops it
    [InlineData("3,0,12 3,4,23 3,9,0", "up", "R3,3 m1")]                      // barrier 23 blocks moves along z
    [InlineData("3,0,12 4,0,0 3,4,22 3,9,0 0,4,12 2,9,0", "right up", "R2,4 R3,0 m1|R2,8 R3,8 m2")] // 22 blocks x only
    [InlineData("3,0,12 3,5,17 3,9,0", "up", "R3,4 X3,8 m1")]                 // a box is pushed on
    [InlineData("3,1,12 3,0,0 3,2,17 3,4,22 3,5,15 3,6,0", "up down", "B3,5 R3,1 X3,4 m1|B3,5 R3,1 X3,2 m2")] // and on from a barrier
    [InlineData("1,0,12 5,0,15 6,0,0", "right", "B5,0 R4,0 m1")]              // a blue robot stops the real one
    [InlineData("3,0,12", "up", "R3,0 m0")]                                   // leaving the board restarts
    [InlineData("3,0,12 3,1,0 5,0,15", "up", "R3,0 m1")]                      // a blue robot that leaves is gone
    public void TilesMoveRobotsByTheirRules(string cells, string swipes, string expected) {
        TestBoard(cells);
        Assert.Equal(expected, string.Join("|", swipes.Split(' ').Select(s => { Do("swipe " + s); return Robots(); })));
    }

    /// A robot turns to face its move a fifth of the way a frame, whichever way it turned before.
    [Fact]
    public void ARobotTurnsAFifthOfTheWayAFrame() {
        TestBoard("3,5,12 3,0,0 0,1,0");
        Transform robot = Engine.Find<PlayerController>().transform;
        Do("swipe down");
        Engine.Drag(new Vector2(400, 600), new Vector2(200, 600), 5);
        float before = Quaternion.Angle(robot.rotation, Quaternion.Euler(270, 90, 0));
        Engine.RunFrame();
        Assert.Equal(0.8f, Quaternion.Angle(robot.rotation, Quaternion.Euler(270, 90, 0)) / before, 1);
    }

    /// A state only rises, and locked levels open in order until three stand open.
    [Theory]
    [InlineData("1,1,1,0,0,0,0,0,0,0", 0, 3, "3,1,1,1,0,0,0,0,0,0")]
    [InlineData("3,2,1,1,1,0,0,0,0,0", 1, 1, "3,2,1,1,1,0,0,0,0,0")]
    [InlineData("1,1,1,0,0,0,0,0,0,0", 10, 3, "1,1,1,0,0,0,0,0,0,0")]
    public void UpdateLevelsUnlocksUpToThreeOpenLevels(string before, int level, int state, string after) {
        Selector.levelstates = before.Split(',').Select(int.Parse).ToArray();
        Selector.updateLevels(level, state);
        Assert.Equal(after, string.Join(",", Selector.levelstates));
        Assert.Equal(after, string.Join(",", Engine.FindAll<LevelCube>().OrderBy(c => int.Parse(c.text.text)).Select(c => c.state)));
    }

    [Theory]
    [InlineData(2, 3)]
    [InlineData(3, 2)]
    public void MovesResultMastersWithinTheTarget(int moves, int result) {
        Assert.Equal(result, Levels.movesResult(new Level(new int[70], 2, 1, false), moves));
    }

    [Fact]
    public void AnUnreadableSaveFileCountsAsNone() {
        File.WriteAllText(Path.Combine(dataPath, "savedLevels.dat"), "not a save");
        Launch();
        Assert.Equal("1,1,1,0,0,0,0,0,0,0", string.Join(",", Selector.levelstates));
        Assert.Equal(Level.getAutomatedLevel().getLevelArray(), Levels.editorLevel.getLevelArray());
    }
}
