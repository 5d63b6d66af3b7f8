/*
 * Toggle for one option: clicking flips value, refreshes the check mark and texts, and hands the
 * new value to the ButtonManager setter chosen by key.
 */
using UnityEngine;

public class OptionsChecker : MonoBehaviour {

	public string key, title, descriptionOn, descriptionOff;

	Vector3 scale;

	public GameObject check;

	public bool value;

	public TextMesh titleText, descriptionText;

	public ButtonManager bm;

	public void setValue(bool val){
		value = val;
		check.SetActive (value);
		titleText.text = title + (value?" on":" off");
		// The description shown is the one named for the opposite state.
		descriptionText.text = value?descriptionOff:descriptionOn;
	}

	void Awake () {
		setValue (value);
		// The resting scale is captured here; a press shrinks the toggle to 95%, and release or
		// disabling restores it.
		scale = transform.localScale;
	}

	void OnMouseDown(){
		transform.localScale = scale * 0.95f;
	}

	void OnDisable(){
		transform.localScale = scale;
	}

	void OnMouseUp(){
		transform.localScale = scale;
	}

	void OnMouseUpAsButton(){
		bm.lcc.button.Play ();

		setValue (!value);

		if(key == "music"){
			bm.setMusic (value);
		}
		else if(key == "tilt"){
			bm.setTilt(value);
		}
		else if(key == "sounds"){
			bm.setSound(value);
		}
		else{
			print ("button command not recognised: " + key);
		}
	}

}
