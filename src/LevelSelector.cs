/*
 * Builds the level selection screen as horizontal pads of 20 buttons each, plus a first pad
 * holding the edit and online buttons. A per-frame coroutine eases the pads toward the page in
 * currentLS, which arrow keys change through increaseLS and decreaseLS and drags change through
 * enterSwipe and round. The Show methods move the camera along z and set the LevelCreatorClass
 * state string. updateLevels raises stored level states, unlocks up to three levels and refreshes
 * every button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelSelector : MonoBehaviour {

    private int levelNumbers;
    public GameObject cubePrefab, cam, indicatorFiller, indicatorOnline, indicatorPad, indicatorParent;
    /// <summary>
    /// Camera z the vertical move heads for; each Show method sets its own value.
    /// </summary>
    private float targetPositionZ = -20;
    /// <summary>
    /// Reciprocal of screen width in pixels, so a drag across the whole screen moves one page.
    /// </summary>
    private float inverseWidth = 1;
    private List<GameObject> buttons = new List<GameObject>();
    [HideInInspector]
    public float currentLS;
    /// <summary>
    /// oldLS is the page at the start of a drag; speed is the pads' horizontal step per frame.
    /// </summary>
    private float oldLS, speed = 0.1f;
    private GameObject[] allPads;
    /// <summary>
    /// Per-level state 0 to 3 as shown by LevelCube; levels past the end of this array are shown as
    /// state 2.
    /// </summary>
    public int[] levelstates;
    public Transform editLevelButton, playOnlineButton;
    public LevelsContainer levelsc;

    void Start () {
		levelNumbers = levelsc.getLevelNumbers();
		createLevelSelectors();
        inverseWidth = 1f/Screen.width;
    }
    private void createLevelSelectors()
    {
        // One pad per started block of 20 levels, plus the existing first child as page 0: 45
        // levels give 3 + 1 = 4 pads.
        allPads = new GameObject[ (int)Mathf.Ceil( levelsc.levels.Count / 20f ) + 1 ];
        allPads[0] = transform.GetChild(0).gameObject;
        Transform[] allIndicators = new Transform[(int)Mathf.Ceil(levelsc.levels.Count / 20f) + 1];
        allIndicators[0] = Instantiate(indicatorOnline).transform;
        allIndicators[0].SetParent(indicatorParent.transform);
        for (int i = 1; i < Mathf.Ceil(levelsc.levels.Count / 20f) + 1; i++)
        {
            // Copies of page 0, placed 8 units apart along x.
            Transform pad = Instantiate(transform.GetChild(0), new Vector3(8 * i,0,.7f), Quaternion.identity);
            pad.SetParent(transform, false);
            pad.name = "Pad "+i;
            allPads[i] = pad.gameObject;
            allIndicators[i] = Instantiate(indicatorPad).transform;
            allIndicators[i].SetParent(indicatorParent.transform);
        }
        for ( int i = 0; i < levelsc.levels.Count; i++)
        {
			createSelectorWithNumber(i);
        }
        // Swaps arrow 0 on the first pad and arrow 1 on the last pad to the disabled mesh.
        allPads[0].GetComponent<LevelSelectorAnimator>().disable(0);
        editLevelButton.SetParent(allPads[0].transform);
        playOnlineButton.SetParent(allPads[0].transform);
        allPads[(int)Mathf.Ceil(levelsc.levels.Count / 20f)].GetComponent<LevelSelectorAnimator>().disable(1);
        indicatorFiller = Instantiate(indicatorFiller);
        indicatorFiller.transform.SetParent(indicatorParent.transform);
        for (int i = 0; i < allIndicators.Length; i++)
        {
            // Centers the indicators around 0 with 0.3 spacing: for 4 indicators, x is -0.45,
            // -0.15, 0.15 and 0.45.
            allIndicators[i].localPosition = new Vector3((i - allIndicators.Length * .5f + .5f)*0.3f, 0, 0);
        }
        indicatorParent.transform.localScale *= 1.3f;

        StartCoroutine(moveHorizontal());
    }

    public void setLS( float value ){
        currentLS = value;
        oldLS = value;
    }

	private void createSelectorWithNumber( int number )
    {
        // Lays buttons out 4 across and 5 down per pad, 1.6 apart. For number 23, column 3 gives
        // -2.4 + 4.8 = 2.4 and page 23 / 20 = 1 adds 16, so x = 18.4; row (23 / 4) % 5 = 0 gives z
        // = 3.05.
        Vector3 cubePosition = new Vector3(
									-2.4f + ( ( number % 4 ) * 1.6f ) + ( ( number / 20 ) * 8 + 8 ),
									0.4f,
									3.05f - ( (number / 4) % 5 ) * 1.6f
								);
        GameObject cube = Instantiate ( cubePrefab , cubePosition, Quaternion.Euler(new Vector3( 270, 0, 0 )));
        // The position is first taken local to the selector, then kept in world space when moved
        // under pad number / 20 + 1; pad 0 holds no levels.
        cube.transform.SetParent(transform, false);
        cube.transform.SetParent(allPads[ number / 20 + 1 ].transform, true);
        cube.GetComponent<LevelCube>().setNumber(
            number, levelsc.testLevel, 
            levelstates.Length > number ? levelstates[number] : 2
         );
        cube.GetComponent<LevelCube>().ls = this;
        buttons.Add(cube);
    }
    
	public void ShowLevelSelector () {
        targetPositionZ = -33;
        levelsc.gameObject.GetComponent<LevelCreatorClass>().state = "levelSelector";
        StartCoroutine( moveVertical() );
	}
	
	public void ShowOptions () {
        targetPositionZ = -7;
        levelsc.gameObject.GetComponent<LevelCreatorClass>().state = "options";
        StartCoroutine( moveVertical() );
	}

	public void ShowGame () {
        targetPositionZ = -46;
        levelsc.gameObject.GetComponent<LevelCreatorClass>().state = "playing";
        levelsc.gameObject.GetComponent<ButtonManager>().setPlay();
        StartCoroutine( moveVertical() );
	}

    public void ShowOnline()
    {
        targetPositionZ = -46;
        levelsc.gameObject.GetComponent<LevelCreatorClass>().state = "online";
        levelsc.gameObject.GetComponent<ButtonManager>().setPlay();
        StartCoroutine(moveVertical());
    }

    public void ShowEditor () {
        targetPositionZ = -46;
        levelsc.gameObject.GetComponent<LevelCreatorClass>().state = "editing";
        StartCoroutine( moveVertical() );
	}

    public void ShowMainMenu () {
        targetPositionZ = -20;
        levelsc.gameObject.GetComponent<LevelCreatorClass>().state = "mainMenu";
        StartCoroutine( moveVertical() );
	}
    
    public void increaseLS(){
        if( levelsc.gameObject.GetComponent<LevelCreatorClass>().state == "levelSelector" ){
            // Steps only when at rest on a whole page and within the pad range; each page change
            // calls SaveTestLevel.
            if (currentLS < allPads.Length - 1 && currentLS % 1 == 0){
                speed = 0.1f;
                currentLS++;
                levelsc.SaveTestLevel();
            }
        }
    }
    public void decreaseLS(){
        if( levelsc.gameObject.GetComponent<LevelCreatorClass>().state == "levelSelector" ){
            if (currentLS > 0 && currentLS % 1 == 0){
                speed = -0.1f;
                currentLS--;
                levelsc.SaveTestLevel();
            }
        }
    }

    public void enterSwipe( float distanceX ){
        // Follows a drag directly: the pixel distance is scaled by inverseWidth from the drag's
        // starting page, clamped to the pad range, and the pads are placed at once.
        currentLS = Mathf.Clamp( oldLS - distanceX * inverseWidth, 0, allPads.Length - 1 );
        for (int i = 0; i < allPads.Length; i++){
            allPads[i].transform.position = (Vector3.right * (i - currentLS + 2.5f) * 8) - Vector3.forward * 32.3f;
            allPads[i].GetComponent<LevelSelectorAnimator>().movePad();
        }
    }

    public void round(float lastspeed){
        if (allPads == null)
            return;
        // On release, adds the clamped fling speed before rounding: at page 1.3 a speed of 0.4
        // gives 1.7, which rounds to 2. The speed also seeds the easing.
        currentLS = Mathf.Round( Mathf.Clamp( currentLS + Mathf.Clamp( lastspeed, -.5f, .5f ) , 0, allPads.Length - 1 ) );
        speed = Mathf.Clamp(lastspeed, -0.5f, .5f);
        oldLS = currentLS;
        levelsc.SaveTestLevel();
    }

    public void updateLevels(int levelnumber, int newState)
    {
        if (levelnumber < 0 || levelnumber >= levelstates.Length)
        {
            return;
        }
        int openLevels = 0;
        // Stored states only rise, so a worse result never lowers a level.
        if (newState > levelstates[levelnumber])
        {
            levelstates[levelnumber] = newState;
        }
        for (int i = 0; i < levelstates.Length; i++)
        {
            // Unlocks in index order: a locked level opens while fewer than three state-1 levels
            // have been counted so far. With [2, 1, 0, 0, 0], indices 2 and 3 open and index 4
            // stays locked.
            if (levelstates[i] == 0 && openLevels < 3)
            {
                levelstates[i] = 1;
            }
            if (levelstates[i] == 1)
            {
                openLevels++;
            }
        }
        for (int i = 0; i < buttons.Count; i++)
        {
            buttons[i].GetComponent<LevelCube>().updateButton(( i < levelstates.Length ? levelstates[i] : 2 ));
        }

        levelsc.SaveTestLevel();
    }

    IEnumerator moveHorizontal()
    {
        // Runs every frame for the selector's lifetime.
        while (true) {
            // Damped step: keeps 40 percent of the last step and adds a tenth of the remaining
            // distance between the target page and pad 0's position relative to the selector.
            speed = (speed*0.4f + (((currentLS*8) + allPads[0].transform.position.x - transform.position.x)*.1f));
            if ( (currentLS * 8) > -allPads[0].transform.position.x + transform.position.x + 0.05f )
            {
                for ( int i = 0; i < allPads.Length; i++)
                {
                    allPads[i].transform.position += Vector3.left * speed;
                    allPads[i].GetComponent<LevelSelectorAnimator>().movePad();
                }
            }else if ((currentLS * 8) < -allPads[0].transform.position.x + transform.position.x - 0.05f)
            {
                for (int i = 0; i < allPads.Length; i++)
                {
                    allPads[i].transform.position += Vector3.left * speed;
                    allPads[i].GetComponent<LevelSelectorAnimator>().movePad();
                }
            }else if ( (currentLS * 8) != -allPads[0].transform.position.x + transform.position.x )
            {
                // Within 0.05 of the target, snaps every pad to its exact layout slot, 8 units per
                // page.
                for (int i = 0; i < allPads.Length; i++){
                    allPads[i].transform.position = (Vector3.right * (i - currentLS + 2.5f) * 8) - Vector3.forward * 32.3f;
                    allPads[i].GetComponent<LevelSelectorAnimator>().movePad();
                }
            }
            yield return null;
        }
    }
    IEnumerator moveVertical(){
        // Steps the camera 0.5 units per frame toward targetPositionZ until it is within 0.25.
        if ( (targetPositionZ) < cam.transform.position.z - .25f)
        while ( targetPositionZ < cam.transform.position.z - .25f  )
        {
            cam.transform.position -= Vector3.forward * .5f;
            yield return null;
        }
        else if ( (targetPositionZ) > cam.transform.position.z + .25f )
        {
            while ( targetPositionZ > cam.transform.position.z + .25f  )
            {
                    cam.transform.position += Vector3.forward * .5f;
                yield return null;
            }
        }
        // A target changed the other way mid-move ends this loop far from it; the newer move lands.
        if (Mathf.Abs(targetPositionZ - cam.transform.position.z) <= .25f)
            cam.transform.position += Vector3.forward * (targetPositionZ - cam.transform.position.z);
    }
    void Update()
    {
        // Pad 0's x divided by 8 is the scrolled page count, so the filler slides one indicator
        // spacing, 0.3, per page.
        indicatorFiller.transform.localPosition = new Vector3((-allPads[0].transform.position.x * 0.125f - allPads.Length/2f + 3) * 0.3f, 0, 0);
    }
}
