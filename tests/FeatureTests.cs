/*
 * Plays each feature of the game through the scene with typed commands, then checks the state, the
 * camera and the saved data that follow. Camera positions are compared as z values to three
 * decimals. Level states are read as a list where 3 is mastered, 2 completed, 1 open and 0 locked,
 * as the results below bear out.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// One test for each feature of the game, played through the scene.
public class FeatureTests : GameTest {
    static float CameraZ => CameraRotation.instance.transform.position.z;

    /// <summary>
    /// Runs frames until the condition holds, at most seconds times sixty: 15 seconds allows up to
    /// 900 frames. The final check fails the test if the condition never came true.
    /// </summary>
    static void RunUntil(Func<bool> condition, float seconds) {
        for (int i = 0; i < seconds * 60 && !condition(); i++) Engine.RunFrame();
        Assert.True(condition());
    }

    [Fact]
    public void StartShowsTheMainMenuWithAWalkingScientist() {
        Assert.Equal("mainMenu", Lcc.state);
        Assert.Equal(-20, CameraZ, 3);
        Vector3 before = Engine.Find<Scientist>().transform.position;
        Engine.RunSeconds(1);
        Assert.True(Vector3.Distance(before, Engine.Find<Scientist>().transform.position) > 1);
        // With no online levels loaded, the online button stays hidden.
        Assert.False(Engine.Find("online").activeSelf);
    }

    [Fact]
    public void LevelSelectorPagesWithArrowsKeysAndDrags() {
        Do("click jugar");
        Assert.Equal("levelSelector", Lcc.state);
        Assert.Equal(-33, CameraZ, 3);
        Assert.Equal(2, Engine.FindAll<LevelSelectorAnimator>().Count);
        Assert.All(Engine.FindAll<LevelCube>(), cube => Assert.Equal("Pad 1", cube.transform.parent.name));
        // Pages count from 0. The rightLS button, the left key and a leftward 600-pixel drag each
        // move one page, and on page 1 Pad 1 stands at x 20.
        Do("click rightLS");
        Assert.Equal(1, Selector.currentLS);
        Do("key left");
        Assert.Equal(0, Selector.currentLS);
        Do("drag -600");
        Assert.Equal(1, Selector.currentLS);
        Assert.Equal(20, Engine.Find("Pad 1").transform.position.x, 2);
        GameObject right = Engine.Find("rightLS");
        Vector3 size = right.transform.localScale;
        // Two clicks one frame apart, then five frames: the press animation must leave the button
        // at its first scale.
        Engine.Click(right);
        Engine.RunFrame();
        Engine.Click(right);
        Engine.RunFrames(5);
        Assert.True(size == right.transform.localScale);
        Do("click backls");
        Assert.Equal("mainMenu", Lcc.state);
        Assert.Equal(-20, CameraZ, 3);
    }

    [Fact]
    public void PlayingALevelMovesRestartsAndShowsItsHint() {
        // Level 4 starts locked (state 0), so clicking it keeps the selector open.
        Do("click jugar", "click 4");
        Assert.Equal("levelSelector", Lcc.state);
        Do("click 2");
        Assert.Equal("playing", Lcc.state);
        // The 70 blocks are the 7 by 10 board under the level creator.
        Assert.Equal(70, Engine.FindAll<BlockManager>().Count(b => b.transform.parent == Lcc.transform));
        RunUntil(() => Engine.Find<Scientist>().bubble.activeSelf, 15);
        Assert.Equal("Stop at the\nplatform to win", Engine.Find<Scientist>().bubble.GetComponentInChildren<TextMesh>().text);
        Do("swipe up");
        // Level 1's robot starts at 5,1. One swipe up takes it to 5,5 and counts one move, and R
        // restarts it at zero moves.
        Assert.Equal("R5,5 m1", Robots());
        Do("key r");
        Assert.Equal("R5,1 m0", Robots());
        // Reset, like R, puts the robot back at its start with zero moves.
        Do("key up", "click reset");
        Assert.Equal("R5,1 m0", Robots());
        Do("click backG", "click 3", "swipe right");
        Assert.Equal("R5,1 m0", Robots());
    }

    [Fact]
    public void WinningShowsTheResultRaisesTheStateAndOffersItsActions() {
        Do("click jugar", "click 1", "swipe up");
        Assert.True(Bm.showingWin);
        Assert.Equal("1", Win.textNumber.text);
        Assert.Equal("mastered", Result);
        Assert.Equal("Next Test|Feedback|Back to Menu|Replay Level", Labels);
        // Mastering level 1 raises it to 3 and opens level 4.
        Assert.Equal("3,1,1,1,0,0,0,0,0,0", string.Join(",", Selector.levelstates));
        Assert.True(File.Exists(Path.Combine(dataPath, "savedLevels.dat")));
        // Level 2 is won here in three swipes, one over its two-move target, so it is only
        // completed (2) and level 5 opens.
        Do("click Feedback", "click Next Test", "swipe down", "swipe up", "swipe left");
        Assert.Contains("OpenURL https://example.com/feedback", output.ToString());
        Assert.Equal("2", Win.textNumber.text);
        Assert.Equal("completed", Result);
        Assert.Equal("3,2,1,1,1,0,0,0,0,0", string.Join(",", Selector.levelstates));
        // Replay Level closes the win screen and puts level 2 back at its start.
        Do("click Share", "click Replay Level");
        Assert.Contains("OpenURL https://example.com/share", output.ToString());
        Assert.False(Bm.showingWin);
        Assert.Equal("R5,1 m0", Robots());
        // Level 2 won in two swipes is mastered. Space moves on to level 3, mastered within its
        // three-move target, which opens level 6: 3,3,3,1,1,1.
        Do("swipe up", "swipe left", "key space", "swipe up", "swipe left", "swipe down", "click Rate Us", "click Back to Menu");
        Assert.Contains("OpenURL https://example.com/rate", output.ToString());
        Assert.Equal("3,3,3,1,1,1,0,0,0,0", string.Join(",", Selector.levelstates));
        Assert.Equal("levelSelector", Lcc.state);
    }

    [Fact]
    public void ProgressComesBackAtTheNextStartAndResets() {
        // The states and the selector page are saved, so the relaunch over the same data brings
        // back page 1.
        Do("click jugar", "click 1", "swipe up", "click Back to Menu", "click rightLS");
        Launch();
        Assert.Equal(1, Selector.currentLS);
        Assert.Equal("3,1,1,1,0,0,0,0,0,0", string.Join(",", Selector.levelstates));
        // The reset restores the starting states and locks level 4's cube again.
        Do("click options", "click resetLevelsCompleted");
        Assert.Equal("1,1,1,0,0,0,0,0,0,0", string.Join(",", Selector.levelstates));
        Assert.Equal(0, Engine.FindAll<LevelCube>().Single(c => c.text.text == "4").state);
    }

    [Fact]
    public void EditorPlacesTilesTestsAndWinsItsLevel() {
        Do("click jugar", "click editar");
        Assert.Equal("editing", Lcc.state);
        Assert.Equal("R3,0 m0", Robots());
        // The tile command sets cell 0 of the editor level to 0.
        Do("tile 0 0");
        Assert.Equal(0, Levels.editorLevel.getLevelArray()[0]);
        // Pausing a test returns to editing with the robot back at its start and no moves.
        Do("click play", "swipe left", "click pause");
        Assert.Equal("editing", Lcc.state);
        Assert.Equal("R3,0 m0", Robots());
        Do("click play", "swipe up");
        // A test win shows "Test" in place of a level number and offers Submit Level and Keep
        // editing.
        Assert.Equal("Test", Win.textNumber.text);
        Assert.Equal("Submit Level|Keep editing|Back to Menu|Replay Level", Labels);
        Do("click Keep editing");
        Assert.Equal("editing", Lcc.state);
        // The edited level survives a relaunch; SetLevelAutomated then replaces it with the
        // automated level.
        Launch();
        Assert.Equal(0, Levels.editorLevel.getLevelArray()[0]);
        Lcc.SetLevelAutomated();
        Assert.Equal(Level.getAutomatedLevel().getLevelArray(), Levels.editorLevel.getLevelArray());
    }

    [Fact]
    public void OptionsFlipTheirTextsAndApplyThemselves() {
        // Each click flips one option: music and sounds go off and tilt goes on, and each change
        // reaches its audio source or the camera at once.
        Do("click options", "click music", "click tilt", "click sounds");
        Assert.Equal("Music off|Tilt on|Sounds off", string.Join("|", Engine.FindAll<OptionsChecker>().Select(o => o.titleText.text)));
        Assert.True(Bm.music.mute);
        Assert.True(CameraRotation.instance.tilt);
        Assert.True(ButtonManager.soundsMuted && Lcc.knife.mute && Lcc.switchBtn.mute);
    }

    [Fact]
    public void AWinPastFivePlaysAndAHundredSecondsShowsAnInterstitial() {
        // Ads are tested on the Android platform, which Dispose sets back to LinuxPlayer.
        Application.platform = RuntimePlatform.Android;
        TappxManagerUnity ads = Engine.Find<TappxManagerUnity>();
        Do("click jugar", "click 1", "swipe up");
        // The first win shows a banner but no interstitial.
        Assert.Equal(0, ads.interstitialsShown);
        Assert.Equal(1, ads.bannersShown);
        Do("click Replay Level");
        Assert.Equal(1, ads.bannersHidden);
        // Eight restarts and 120 seconds pass the five-play and hundred-second marks, so the next
        // win shows one interstitial.
        for (int i = 0; i < 8; i++) Do("key r");
        Do("wait 120", "swipe up");
        Assert.Equal(1, ads.interstitialsShown);
        // With showAds off, the same run shows none.
        AdManager.instance.showAds = false;
        Do("click Replay Level");
        for (int i = 0; i < 8; i++) Do("key r");
        Do("wait 120", "swipe up");
        Assert.Equal(1, ads.interstitialsShown);
    }

    [Fact]
    public void ACrashStompsTheCameraAndTiltFollowsTheAcceleration() {
        Do("click jugar", "click 1");
        Engine.Drag(new Vector2(400, 600), new Vector2(400, 800), 5);
        float highest = CameraZ;
        for (int i = 0; i < 120; i++) { Engine.RunFrame(); highest = Math.Max(highest, CameraZ); }
        // The stomp lifts the camera above -45.95 for a moment, then it settles back at -46.
        Assert.True(highest > -45.95f);
        Assert.Equal(-46, CameraZ, 3);
        Quaternion rest = CameraRotation.instance.transform.rotation;
        // With sideways acceleration, turning tilt on turns the camera, and turning it off
        // restores the rest rotation exactly.
        Input.acceleration = new Vector3(1, 0, 0);
        Do("click options", "click tilt");
        Assert.True(CameraRotation.instance.transform.rotation != rest);
        Do("click tilt");
        Assert.True(CameraRotation.instance.transform.rotation == rest);
    }

    [Fact]
    public void AMessageGoesAwayWithDismiss() {
        Do("click jugar", "click editar", "click send");
        // Sending an editor level that has not been won in a test shows this message. Dismiss
        // hides the panel, which Message reads as null.
        Assert.Equal("Win the level in a test\nbefore sending it", Message);
        Do("click dismiss");
        Assert.Null(Message);
    }
}
