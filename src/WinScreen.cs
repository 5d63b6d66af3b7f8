/*
 * Drives the end-of-level panel: showWinAnimation shows a banner ad, plays the panel clip, slides
 * two button groups in opposite directions, picks a result mesh from LevelsContainer.movesResult
 * and shows the thumbs buttons only online. removeWinMenu hides the ad and reverses both slides.
 * setEditMode and setPlayMode fill the four action buttons with the keys that ButtonBehaviour
 * receives.
 */
using UnityEngine;
using System.Collections;

public class WinScreen : MonoBehaviour {

	public TextMesh textNumber;
	public GameObject[] actions;
	public GameObject result;
    public GameObject BottomPaneButtons;
    public GameObject TopPaneButtons;
    public Mesh[] prefsResults;
    public GameObject thumbsUp;
    public GameObject thumbsDown;

    void Awake()
    {
        // Plays every panel clip at double speed.
        GetComponent<Animator>().speed = 2f;
    }

    /// Won animation at the beggining of the level selector
    public void showWinAnimation(string testNo, Level level, int movements, bool isOnline) {
		AdManager.ShowBanner ();
		textNumber.text = testNo;
		GetComponent<Animator> ().Play ("WinAnim");
        StartCoroutine( moveButtons(-.1f, BottomPaneButtons));
        StartCoroutine(moveButtons(.1f, TopPaneButtons));
        // A movesResult of 2 selects the first mesh; any other value selects the second.
        if (FindObjectOfType<LevelsContainer>().movesResult(level, movements) == 2)
        {
            result.GetComponent<MeshFilter>().mesh = prefsResults[0];
        } else
        {
            result.GetComponent<MeshFilter>().mesh = prefsResults[1];
        }

        thumbsUp.SetActive(isOnline);
        thumbsDown.SetActive(isOnline);


    }

    public void removeWinMenu()
    {
		AdManager.HideBanner ();
        GetComponent<Animator>().Play("RemoveWin");
        StartCoroutine(moveButtons(.1f, BottomPaneButtons));
        StartCoroutine(moveButtons(-.1f, TopPaneButtons));
    }

	public void setAction(int index, string label, string code) {
		actions [index].GetComponent<ButtonBehaviour> ().key = code;
		// Only the first two buttons get new text; buttons 2 and 3 change only their key.
		if (index < 2) {
			actions [index].GetComponentInChildren<TextMesh> ().text = label;
		}


	}

	//After creating a new level in the editor
	public void setEditMode() {
		setAction (0, "Submit Level", "editSend");
		setAction (1, "Keep editing", "editKeep");
		setAction (2, "Back to Menu", "winBack");
        setAction(3, "Replay Level", "editReplay");


    }
	//After winning a level or using a shared code, not created by user
	public void setPlayMode(int level) {
       
		setAction (0, "Next Test", "winNext");
		// The second button rotates with the level number: level 6 gives Rate Us, 4 gives Feedback
		// and 5 gives Share.
		if (level % 3 == 0) {
			setAction (1, "Rate Us", "winRate");
		} else if (level % 3 == 1) {
			setAction (1, "Feedback", "winFeedback");
		} else {
			setAction (1, "Share", "winShare");
		}
		setAction (2, "Back to Menu", "winBack");
        setAction(3, "Replay Level", "winReplay");
    }


    /// <summary>
    /// Fifteen frames of 0.1 move a group 1.5 units along world forward; show and remove use
    /// opposite signs, so a matched pair returns it to its start.
    /// </summary>
    IEnumerator moveButtons(float movement, GameObject empty)
    {
        for (int i = 0; i < 15; i++)
        {
            empty.transform.position += Vector3.forward * movement;
            yield return null;
        }
        
    }
}
