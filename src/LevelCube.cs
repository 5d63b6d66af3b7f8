/*
 * Drives one level button on the selector: it shows the level number, swaps its meshes and text
 * material by lock state, and opens the level on a click that was not a drag.
 */
using UnityEngine;
using System.Collections;

public class LevelCube : MonoBehaviour {

	private int number;
	public LevelCreatorClass lcc;
	public TextMesh text;
	public LevelSelector ls;	
	private Vector3 pressPosition;
	private Vector3 scale;
	public GameObject stateObject;
	public GameObject buttonObject;
	public Mesh candado;
	public Mesh done;
	public Mesh king;
	public Mesh disabledButton;
	private Mesh enabledButton;

	public int state;
	private bool checking;

	public Material textEnabledMaterial;
	public Material textDisabledMaterial;

	// Use this for initialization
	void Awake () {
		// Cached so presses can shrink and restore the button, and so the original button mesh can
		// be put back after a locked state swaps it.
		scale = transform.localScale;
		enabledButton = buttonObject.GetComponent<MeshFilter>().mesh;
	}
	
	void OnMouseUp () {
		transform.localScale = scale;
	}

	/// <summary>
	/// Test levels show their raw number; others are shown 1-based.
	/// </summary>
	public void setNumber( int levelNumber, bool test, int thisstate ) {
		text.text = (
						test ? 
						(levelNumber) :
						(levelNumber + 1)
					).ToString();
		number = levelNumber;
		updateButton(thisstate);
	}

	/// <summary>
	/// Gives press feedback at 95 percent size, while the checker cancels the click if the pad
	/// scrolls.
	/// </summary>
	void OnMouseDown () {
		pressPosition = transform.position;
		transform.localScale = scale * 0.95f;
		checking = true;
		StartCoroutine( movementChecker() );
	}

	void OnMouseUpAsButton () {
		if(checking){
			checking = false;
			lcc.button.Play();
			// State 0 is locked: the click plays the sound but opens nothing.
			if( state != 0 ){
				lcc.OpenLevelNumber( number );
				ls.ShowGame();
			}
		}
	}

	public void updateButton(int thisstate) {
		state = thisstate;
		// Reactivated on every call because state 1 hides it.
		stateObject.SetActive(true);
		text.GetComponentInChildren<Renderer>().material = textEnabledMaterial;
		if (state == 0)
		{
			stateObject.GetComponent<MeshFilter>().mesh = candado;
			buttonObject.GetComponent<MeshFilter>().mesh = disabledButton;
			text.GetComponentInChildren<Renderer>().material = textDisabledMaterial;
		}else if (state == 1)
		{
			stateObject.SetActive(false);
			buttonObject.GetComponent<MeshFilter>().mesh = enabledButton;
		}
		else if (state == 2)
		{
			stateObject.GetComponent<MeshFilter>().mesh = done;
			buttonObject.GetComponent<MeshFilter>().mesh = enabledButton;
		}
		else if (state == 3)
		{
			stateObject.GetComponent<MeshFilter>().mesh = king;
			buttonObject.GetComponent<MeshFilter>().mesh = enabledButton;
		}
	}

	IEnumerator movementChecker()
	{
		while(checking){
			// More than 0.1 units of horizontal movement means the press became a swipe of the
			// selector.
			if( Mathf.Abs(transform.position.x - pressPosition.x) > .1f )
			{
				checking = false;
			}
			yield return null;
		}
	}
}
