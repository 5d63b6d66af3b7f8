/*
 * Receives every button's action and turns it into screen changes on LevelSelector, state changes
 * on LevelCreatorClass, win menus on WinScreen, and sound, music and tilt settings. Play mode is
 * the string lcc.state: "testing" and "editing" make LevelsContainer.GetLevel return the editor's
 * level and decide which win menu appears. A test win keeps a copy of the level and its moves, and
 * clickedSend uploads only while the editor's level still equals that copy. The static instance
 * set in Awake lets showMessageOnScreen run without a reference, so it must not be called before
 * Awake.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The one object every button talks to: screens, the game's and the editor's buttons, the win
/// menu, online play, options and messages.
/// </summary>
public class ButtonManager : MonoBehaviour {
    public LevelCreatorClass lcc;
    public LevelSelector ls;
    public WinScreen winScreen;
    /// <summary>
    /// Program reads this flag to print the win menu. removeWin clears it, so a second call does
    /// nothing.
    /// </summary>
    public bool showingWin;
    public static bool soundsMuted;

    public AudioSource music;
    public GameObject messagePanel;
    public TextMesh messageText;
    public GameObject gameButtons, editorButtons;
    public string rateUrl, feedbackUrl, shareUrl;

    private static ButtonManager instance;
    // The editor's level as it was when it was last won in a test, and the moves it took.
    private int[] wonTestLevel;
    /// <summary>
    /// Sent together with the level, as the moves it took to win it.
    /// </summary>
    private int wonTestMoves;

    void Awake() {
        instance = this;
    }

    public void clickedJugar() {
        ls.ShowLevelSelector();
    }

    public void clickedBackLS() {
        ls.ShowMainMenu();
    }

    public void clickedOptions() {
        ls.ShowOptions();
    }

    public void clickedEditar() {
        // Entering the editor leaves online play and swaps the game buttons for the editor's.
        OnlineLevelsManager.isPlayingOnline = false;
        gameButtons.SetActive(false);
        editorButtons.SetActive(true);
        ls.ShowEditor();
        lcc.loadEditMode();
    }

    public void setPlay() {
        gameButtons.SetActive(true);
        editorButtons.SetActive(false);
    }

    public void clickedPlay() {
        // Only the state changes; from now on GetLevel returns the editor's level, and a win
        // counts as a test win.
        lcc.state = "testing";
    }

    public void clickedPause() {
        lcc.state = "editing";
        lcc.loadEditMode();
    }

    public void clickedReset() {
        lcc.RestartLevel();
    }

    /// <summary>
    /// A test win of the editor's level gets the edit-mode menu and may then be sent; any other
    /// win gets the play-mode menu.
    /// </summary>
    public void winSequence(int movements) {
        showingWin = true;
        LevelsContainer levels = GetComponent<LevelsContainer>();
        bool online = OnlineLevelsManager.isPlayingOnline;
        bool testing = lcc.state == "testing";
        // Online takes precedence over testing; otherwise the label is the 1-based level number,
        // so currentLevel 4 shows "5".
        string label = online ? "Online" : testing ? "Test" : (levels.currentLevel + 1).ToString();
        Level level = online ? GetComponent<OnlineLevelsManager>().currentLevel : levels.GetLevel();
        winScreen.showWinAnimation(label, level, movements, online);
        if (testing) {
            // getLevelArray returns the live array that the editor changes. Without the Clone,
            // later edits would change the copy too, and clickedSend would always find them equal.
            wonTestLevel = (int[])level.getLevelArray().Clone();
            wonTestMoves = movements;
            winScreen.setEditMode();
        } else {
            winScreen.setPlayMode(levels.currentLevel + 1);
        }
    }

    private void removeWin() {
        if (showingWin) {
            showingWin = false;
            winScreen.removeWinMenu();
        }
    }

    public void clickedNext() {
        removeWin();
        lcc.changeNextLevel();
    }

    public void clickedReplay() {
        removeWin();
        lcc.RestartLevel();
    }

    public void keepEditing() {
        removeWin();
        // Leaving the win menu of a test returns to editing exactly as the pause button does.
        clickedPause();
    }

    public void clickedBackGame() {
        removeWin();
        // Going back from a game also leaves online mode, so the next win is no longer counted as
        // online.
        OnlineLevelsManager.isPlayingOnline = false;
        ls.ShowLevelSelector();
    }

    public void clickedRate() {
        Application.OpenURL(rateUrl);
    }

    public void openForm() {
        Application.OpenURL(feedbackUrl);
    }

    public void clickedShare() {
        Application.OpenURL(shareUrl);
    }

    public static void showMessageOnScreen(int kind, string text) {
        instance.messageText.text = text;
        instance.messagePanel.SetActive(true);
    }

    public void dismissMessage() {
        messagePanel.SetActive(false);
    }

    public void resetLevelsCompleted() {
        // Every level returns to state 0, the state LevelsContainer gives levels that are not
        // open.
        for (int i = 0; i < ls.levelstates.Length; i++) {
            ls.levelstates[i] = 0;
        }
        ls.updateLevels(0, 1);
    }

    public void clickedPlayOnline() {
        OnlineLevelsManager.isPlayingOnline = true;
        ls.ShowOnline();
        // The online level is handed to the creator before it is loaded.
        lcc.PassLevel(GetComponent<OnlineLevelsManager>().getNextOnlineLevel());
        lcc.LoadNewLevel();
    }

    public void updateOnlineInformation(string type) {
        GetComponent<OnlineLevelsManager>().voteLevel(type);
    }

    public void setMusic(bool on) {
        music.mute = !on;
    }

    public void setSound(bool on) {
        soundsMuted = !on;
        // Only the six game sounds are muted; the music has its own switch in setMusic.
        foreach (AudioSource source in new[] { lcc.knife, lcc.glass, lcc.button, lcc.platform, lcc.teleport, lcc.switchBtn }) {
            source.mute = soundsMuted;
        }
    }

    public void setTilt(bool on) {
        CameraRotation.instance.tilt = on;
    }

    /// <summary>
    /// Only a level won in a test since it was last edited can be sent.
    /// </summary>
    public void clickedSend() {
        int[] level = GetComponent<LevelsContainer>().editorLevel.getLevelArray();
        // Blocked when no test has been won since loading, or when any tile, or the length,
        // differs from the won copy.
        if (wonTestLevel == null || !wonTestLevel.SequenceEqual(level)) {
            showMessageOnScreen(1, "Win the level in a test\nbefore sending it");
            return;
        }
        // The level goes out as its tile numbers joined by commas, such as "0,0,0,...".
        StartCoroutine(sendLevel(string.Join(",", level)));
    }

    /// <summary>
    /// Stores the level under the current Unix time as key, then its vote counters, with the
    /// same PUT override that OnlineLevelsManager uses.
    /// </summary>
    IEnumerator sendLevel(string numbers) {
        // The key is whole seconds since the Unix epoch, so two sends within the same second share
        // it.
        string key = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        Dictionary<string, string> postHeader = new Dictionary<string, string>();
        postHeader.Add("Content-Type", "text/json");
        postHeader.Add("X-HTTP-Method-Override", "PUT");
        var encoding = new System.Text.UTF8Encoding();

        // The body is one quoted JSON string "key/moves/tiles"; with 3 moves it reads K/3/0,0,...
        // where K is the key.
        WWW levelRequest = new WWW("https://levels-db.example/levels/" + key + ".json",
            encoding.GetBytes("\"" + key + "/" + wonTestMoves + "/" + numbers + "\""), postHeader);
        yield return levelRequest;
        string error = levelRequest.error;
        // The vote counters are written only if the level was stored, and error then holds
        // whichever request failed.
        if (error == null) {
            WWW infoRequest = new WWW("https://levels-db.example/information/" + key + ".json",
                encoding.GetBytes("{\"downvote\":0,\"played\":0,\"upvote\":0}"), postHeader);
            yield return infoRequest;
            error = infoRequest.error;
        }

        if (error != null) {
            print("error in sending: " + error);
            showMessageOnScreen(1, "The level could not be sent");
        } else {
            // OnlineLevelsManager is told of the new key and level only after both requests
            // succeed, and saves its information.
            OnlineLevelsManager olm = GetComponent<OnlineLevelsManager>();
            olm.levelSentToFirebase(key, numbers);
            olm.saveOnlineInfo();
            showMessageOnScreen(1, "The level was sent");
        }
    }
}
