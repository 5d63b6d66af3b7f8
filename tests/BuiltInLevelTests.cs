/*
 * Plays the ten built-in levels in order with the swipes listed for each. For every level it
 * checks that the level is won and mastered, and that its moves target equals its number of
 * swipes.
 */
using Xunit;

public class BuiltInLevelTests : GameTest {
    [Fact]
    public void EachBuiltInLevelIsWonByItsShortestSolutionInItsMovesTarget() {
        string[] solutions = { "up", "up left", "up left down", "left up right up", "up right",
            "up right", "up left", "right left", "up down right up", "down right" };
        Do("click jugar", "click 1");
        for (int i = 0; i < solutions.Length; i++) {
            foreach (string swipe in solutions[i].Split(' ')) Do("swipe " + swipe);
            Assert.True(Bm.showingWin, "level " + (i + 1));
            Assert.Equal((i + 1).ToString(), Win.textNumber.text);
            Assert.Equal(solutions[i].Split(' ').Length, Levels.levels[i].getMovements());
            Assert.Equal("mastered", Result);
            // Space on the win screen starts the next level, and the next pass checks that level's
            // number.
            Do("key space");
        }
    }
}
