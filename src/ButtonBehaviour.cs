/*
 * Makes an object with a collider behave as a button: a press shrinks it toward scaleFactor,
 * release restores it, and a click is dispatched by its string key to ButtonManager. Every click
 * that passes the movement check plays the level's button sound, even when the key is not
 * recognised.
 */
using UnityEngine;
using System;
using System.Collections;

public class ButtonBehaviour : MonoBehaviour {
    public string key = String.Empty;
    public float scaleFactor = 0.9f;

    /// <summary>
    /// Base scale, taken at Awake and again at each press; OnDisable puts it back so a button
    /// hidden mid-press shows at full size next time.
    /// </summary>
    private Vector3 scale;
    private Vector3 pressPosition;

    public ButtonManager bm;

    void Awake() {
        scale = this.transform.localScale;
    }

    void OnMouseDown(){             // ON PRESSED BUTTON
        scale = this.transform.localScale;
        StartCoroutine(scaleTo(scaleFactor));
        pressPosition = this.transform.position;
    }

    void OnDisable() {
        this.transform.localScale = scale;
    }

    void OnMouseUp() {          // ON RELEASE BUTTON
        // Ends the press animation, whose next step would shrink the button again after release.
        StopAllCoroutines();
        StartCoroutine(scaleTo(1));
    }

    void OnMouseUpAsButton() {      // ON CLICK BUTTON
        // A release counts as a click only if the button moved no more than 0.03 units since the
        // press.
        if (Vector3.Distance(this.transform.position, pressPosition) > 0.03f) {
            return;
        }
        bm.lcc.button.Play();
        // Keys match exactly, and several share a handler: nextLevel and winNext, backG and
        // winBack, send, winOther and editSend, rate and winRate, winReplay and editReplay.
        if (key.Equals("jugar")) {
            bm.clickedJugar();
        } else if (key.Equals("editar")) {
            bm.clickedEditar();
        } else if (key.Equals("backls")) {
            bm.clickedBackLS();
        } else if (key.Equals("rightLS")) {
            bm.ls.increaseLS();
        } else if (key.Equals("leftLS")) {
            bm.ls.decreaseLS();
        } else if (key.Equals("backG")) {
            bm.clickedBackGame();
        } else if (key.Equals("reset")) {
            bm.clickedReset();
        } else if (key.Equals("nextLevel")) {
            bm.clickedNext();
        } else if (key.Equals("play")) {
            bm.clickedPlay();
        } else if (key.Equals("pause")) {
            bm.clickedPause();
        } else if (key.Equals("send")) {
            bm.clickedSend();
        } else if (key.Equals("winNext")) {
            bm.clickedNext();
        } else if (key.Equals("winBack")) {
            bm.clickedBackGame();
        } else if (key.Equals("winOther")) {
            bm.clickedSend();
        } else if (key.Equals("winRate")) {
            bm.clickedRate();
        } else if (key.Equals("rate")) {
            bm.clickedRate();
        } else if (key.Equals("winReplay")) {
            bm.clickedReplay();
        } else if (key.Equals("winFeedback")) {
            bm.openForm();
        } else if (key.Equals("winShare")) {
            bm.clickedShare();
        } else if (key.Equals("dismiss")) {
            bm.dismissMessage();
        } else if (key.Equals("editKeep")) {
            bm.keepEditing();
        } else if (key.Equals("editSend")) {
            bm.clickedSend();
        } else if (key.Equals("editReplay")) {
            bm.clickedReplay();
        } else if (key.Equals("resetLevelsCompleted")) {
            bm.resetLevelsCompleted();
        } else if (key.Equals("online")) {
            bm.clickedPlayOnline();
        } else if (key.Equals("options")) {
            bm.clickedOptions();
        } else if (key.Equals("upvoteOnline")) {
            bm.updateOnlineInformation("upvote");
        } else if (key.Equals("downvoteOnline")) {
            bm.updateOnlineInformation("downvote");
        } else {
            print("button command not recognised: " + key);
        }
    }

    /// <summary>
    /// Sets two frames at one third and two thirds of the way from scale to scale times final: with
    /// 0.9 that gives 0.967 and 0.933 of the base, so 0.9 itself is never reached. scaleTo(1) sets
    /// the base scale on both frames.
    /// </summary>
    IEnumerator scaleTo(float final) {
        Vector3 finalVector = scale * final;
        for (int i = 1; i < 3; i++) {
            this.transform.localScale = scale * ((3 - i) / 3f) + finalVector * (i / 3f);
            yield return null;
        }
    }
}
