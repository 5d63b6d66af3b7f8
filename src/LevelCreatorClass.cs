/*
 * Builds and runs a 7 by 10 tile puzzle. PassLevel copies in a level's flat number array, and
 * CreateLevel or LoadNewLevel turns each number into a tile object carrying a BlockManager.
 * Keyboard input or makeSwipe starts a coroutine that steps every player until all have settled,
 * then checks for a win. Players, white walls and teleporters are kept in lists filled through the
 * AddTo methods and read for teleporting, wall activation and the win check. PassLevel must
 * succeed before any build, because CreateAtPos reads initialArray.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelCreatorClass : MonoBehaviour {

    public static float cubeSpeeds = 10;
    /// <summary>
    /// Grid dimensions shared by every cell index: 7 columns by 10 rows gives 70 cells, the array
    /// length PassLevel requires.
    /// </summary>
    public static int xSize = 7, ySize = 10;
    /// <summary>
    /// Mode string set by LevelSelector; makeSwipe acts only in playing, testing or online,
    /// WinAnimation records progress only in playing, and changeNextLevel branches on testing and
    /// online.
    /// </summary>
    public string state = "mainMenu";
    /// <summary>
    /// Tile number that ReplaceAt writes into the chosen cell.
    /// </summary>
    public int creatorNumber;
    /// <summary>
    /// Swipes taken since the level was built or restarted; passed to the win sequence and to the
    /// move rating.
    /// </summary>
    public int movements;
    /// <summary>
    /// Level layout as one flat array indexed y * xSize + x; ReplaceAt edits it in place so later
    /// rebuilds keep the change.
    /// </summary>
    private int[] initialArray;
    public GameObject[] levelPrefabs;
    private List<GameObject> playerObjects = new List<GameObject>();
    private List<GameObject> WhiteWallsObject = new List<GameObject>();
    private List<GameObject> TeleportersObject = new List<GameObject>();
    /// <summary>
    /// Spawned tile for each cell, at the same index as initialArray; starts empty so a
    /// LoadNewLevel before any build destroys nothing.
    /// </summary>
    private GameObject[] levelObjects = new GameObject[0];
    private LevelsContainer LevelContainer;

    public AudioSource knife;
    public AudioSource glass;
    public AudioSource button;
    public AudioSource platform;
    public AudioSource teleport;
    public AudioSource switchBtn;
    public Material stripesForward;

    /// <summary>
    /// Grid cells lie on the XZ plane: grid y maps to world z, and height stays 0.
    /// </summary>
    private Vector3 LocationInGrid(int x, int y)
    {
        return new Vector3(x, 0, y);
    }

    /// <summary>
    /// Inverse of TwoToOne: with xSize 7, index 23 gives column 23 % 7 = 2 and row 23 / 7 = 3.
    /// </summary>
    private Vector2 OneToTwo(int position)
    {
        return new Vector2(position % xSize, position / xSize);
    }
    /// <summary>
    /// Row-major index: (2, 3) gives 3 * 7 + 2 = 23. There is no bounds check, so callers must pass
    /// in-grid coordinates.
    /// </summary>
    private int TwoToOne(int x, int y)
    {
        return y * xSize + x;
    }

    void Start()
    {
        LevelContainer = this.GetComponent<LevelsContainer>();
    }

    /// <summary>
    /// Accepts only arrays of exactly xSize * ySize entries and returns false otherwise, leaving
    /// initialArray as a fresh array of the right size.
    /// </summary>
    public bool PassLevel(Level level)
    {
        initialArray = new int[ySize * xSize];
        if (level.getLevelArray().GetLength(0) == xSize * ySize) {
            initialArray = level.getLevelArray();
            return true;
        }

        Debug.LogError("2D array doesn't contain the required length (70)");
        return false;
    }

    /// <summary>
    /// Resets the move count and every tracking list, then fills each cell column by column through
    /// CreateAtPos. Old tiles are not destroyed here; LoadNewLevel does that beforehand.
    /// </summary>
    public void CreateLevel()
    {
        movements = 0;
        platform.Play();
        levelObjects = new GameObject[ySize * xSize];
        playerObjects = new List<GameObject>();
        WhiteWallsObject = new List<GameObject>();
        TeleportersObject = new List<GameObject>();
        for (var x = 0; x < xSize; x++)
        {
            for (var y = 0; y < ySize; y++)
            {
                CreateAtPos(x, y);
            }
        }
    }

    /// <summary>
    /// Leaves online mode, selects the level in LevelsContainer and rebuilds the grid from it.
    /// </summary>
    public void OpenLevelNumber(int number) {
        OnlineLevelsManager.isPlayingOnline = false;
        LevelContainer.SetLevelNumber(number);
        PassLevel(LevelContainer.GetLevel());
        LoadNewLevel();
    }

    /// <summary>
    /// Off-grid coordinates return the shared levelPrefabs[1] asset instead of a scene tile. If
    /// that asset lacks a BlockManager, one marked IsDangerous is added; otherwise its playerOnTop
    /// is cleared. Either way, callers can read a BlockManager from the result.
    /// </summary>
    public GameObject GetAtPosition(int x, int y)
    {
        if (0 <= x && x < xSize && 0 <= y && y < ySize)
        {
            return levelObjects[TwoToOne(x, y)];
        }
        else
        {
            if (levelPrefabs[1].GetComponent<BlockManager>() == null)
            {
                levelPrefabs[1].AddComponent<BlockManager>().IsDangerous = true;
            } else
            {
                levelPrefabs[1].GetComponent<BlockManager>().playerOnTop = null;
            }

            return levelPrefabs[1];
        }
    }
    /// <summary>
    /// Rounds to the nearest cell, so a player mid-animation at 2.6 counts as being on cell 3.
    /// </summary>
    public GameObject GetAtPosition(float x, float y)
    {
        return GetAtPosition((int)Mathf.Round(x), (int)Mathf.Round(y));
    }
    /// <summary>
    /// Uses world x and z, matching LocationInGrid.
    /// </summary>
    public GameObject GetAtPosition(Vector3 pos)
    {
        return GetAtPosition((int)Mathf.Round(pos.x), (int)Mathf.Round(pos.z));
    }

    /// <summary>
    /// Soft reset: tiles stay and are reset through BlockManager.Restart, while every player object
    /// is destroyed and the list is emptied for AddToPlayers to refill. Stopping coroutines first
    /// ends any movement cycle or win animation. A restart counts as half a play for AdManager, a
    /// win as one.
    /// </summary>
    public void RestartLevel()
    {
        AdManager.increasePlays(.5f);
        StopAllCoroutines();

        foreach (GameObject obj in playerObjects)
        {
            Destroy(obj);
        };
        playerObjects = new List<GameObject>();

        foreach (GameObject obj in levelObjects)
        {
            obj.GetComponent<BlockManager>().Restart();
        }
        platform.Play();
        movements = 0;
    }

    void FixedUpdate()
    {
        // Scrolls the stripes material leftward by 0.2 texture units per second of game time.
        float offset = Time.time * 0.2f;
        stripesForward.SetTextureOffset("_MainTex", new Vector2(-offset, 0));

        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            makeSwipe(Vector3.forward);
        } else if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            makeSwipe(Vector3.back);
        } else if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            // Horizontal arrows also page the level selector, which ignores them outside its own
            // screen.
            makeSwipe(Vector3.right);
            LevelContainer.ls.increaseLS();
        } else if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            makeSwipe(Vector3.left);
            LevelContainer.ls.decreaseLS();
        } else if (Input.GetKeyDown(KeyCode.Space)) {

            // Space advances through the win screen's next button if it is showing, otherwise
            // straight to the next level.
            if (GetComponent<ButtonManager>().showingWin)
            {
                GetComponent<ButtonManager>().clickedNext();
            }
            else
            {
                LevelContainer.SetNextLevel();
                PassLevel(LevelContainer.GetLevel());
                LoadNewLevel();
            }

        } else if (Input.GetKeyDown(KeyCode.R))
        {
            RestartLevel();
        }
    }

    /// <summary>
    /// Ignored while any player is still moving or off the floor, so one swipe finishes before the
    /// next starts.
    /// </summary>
    public void makeSwipe(Vector3 movement){
        if(playersInPosition()){
            if( state.Equals("playing") || state.Equals("testing" ) || state.Equals("online") ){
                StopAllCoroutines();
                StartCoroutine(movementCycle(movement));
            }
        }
    }

    /// <summary>
    /// Each pass runs three phases across all players in order: calculateState for every moving
    /// player, then determineOutcome for those still moving, then applyMovement for those that were
    /// moving. No outcome is decided before all have calculated. Between passes it waits 8 frames
    /// while any player is unsettled, then runs the win check once all settle.
    /// </summary>
    IEnumerator movementCycle(Vector3 movement){
        movements++;
        foreach (GameObject player in playerObjects){
            // Only players whose swipe flag is set receive the direction.
            if(player != null && player.GetComponent<PlayerController>().swipe)
                player.GetComponent<PlayerController>().registerSwipe(movement);
        }
        do {
            // Snapshot of the players that calculated this pass; the outcome is then decided only
            // for those, and only if they are still moving.
            List<GameObject> movingNow = new List<GameObject>();
            foreach (GameObject player in playerObjects){
                if(player != null && player.GetComponent<PlayerController>().moving){
                    player.GetComponent<PlayerController>().calculateState();
                    movingNow.Add(player);
                }
            }
            foreach (GameObject player in movingNow){
                if(player != null && player.GetComponent<PlayerController>().moving){
                    player.GetComponent<PlayerController>().determineOutcome();
                }
            }
            foreach (GameObject player in playerObjects){
                if(player != null && player.GetComponent<PlayerController>().wasmoving){
                    player.GetComponent<PlayerController>().applyMovement();
                }
            }
            if(!playersInPosition()){
                for (int i = 0; i < 8; i++) {
                    yield return null;
                }
            }
        } while (!playersInPosition());
        checkEndState();
    }

    /// <summary>
    /// True when no non-null player is moving and each one sits within 0.02 of height 0; an empty
    /// or all-null list counts as settled.
    /// </summary>
    bool playersInPosition(){
        bool waiting = false;
        foreach (GameObject player in playerObjects){
            if(player != null)
                waiting = (player.GetComponent<PlayerController>().moving) || waiting || Mathf.Abs(player.transform.position.y) > 0.02f;
        }
        return !waiting;
    }

    /// <summary>
    /// Wins only when every real player stands on a tile whose initialNumber is 8. Non-real players
    /// are ignored, so with no real players the level counts as won.
    /// </summary>
    public void checkEndState(){
        if( playersInPosition() ){
            bool win = true;
            foreach (GameObject player in playerObjects){
                if(player != null && player.GetComponent<PlayerController>().realPlayer && GetAtPosition(player.transform.position).GetComponent<BlockManager>().initialNumber != 8){
                    win = false;
                }
            }
            if(win)
            {
                StopAllCoroutines();
                StartCoroutine( WinAnimation() );
            }
        }
    }

    /// <summary>
    /// Testing replays the same layout, online fetches the next online level, and all other states
    /// step LevelsContainer to its next level.
    /// </summary>
    public void changeNextLevel(){
        if(state.Equals("testing")){
            RestartLevel();
        } else if (state.Equals("online")) {
            PassLevel(GetComponent<OnlineLevelsManager>().getNextOnlineLevel());
            LoadNewLevel();
        } else {
            StopAllCoroutines();
            LevelContainer.SetNextLevel();
            PassLevel( LevelContainer.GetLevel() );
            LoadNewLevel();
        }
    }


    public void AddToPlayers(GameObject player){
        playerObjects.Add(player);
    }

    public void AddToWhiteWalls(GameObject wall){
        WhiteWallsObject.Add(wall);
    }

    public void AddToTeleporters(GameObject teleporter){
        TeleportersObject.Add(teleporter);
    }

    public void RemoveFromTeleporters(GameObject teleporter){
        TeleportersObject.Remove(teleporter);
    }

    /// <summary>
    /// Full rebuild: destroys every tile and player, then builds fresh from initialArray. Outside
    /// online play it reports the 1-based level number to Scientist.
    /// </summary>
    public void LoadNewLevel()
    {
        foreach (GameObject obj in levelObjects)
        {
            Destroy(obj);
        }

        foreach (GameObject obj in playerObjects)
        {
            Destroy(obj);
        }

        CreateLevel();
        if(!OnlineLevelsManager.isPlayingOnline){
            Scientist.playingLevel(LevelContainer.currentLevel + 1);
        }
    }

    /// <summary>
    /// Loads an automated layout from LevelsContainer, rebuilds the grid and saves it as the test
    /// level.
    /// </summary>
    public void SetLevelAutomated(){
        PassLevel(
            new Level(
                LevelContainer.GetLevelAutomated(),
                500,
                0,
                false
            )
        );

        foreach (GameObject obj in levelObjects){
            Vector3 position = obj.transform.position;
            Destroy(obj);
            CreateAtPos( (int)Mathf.Round(position.x), (int)Mathf.Round(position.z) );
        }
        foreach (GameObject obj in playerObjects){
            Destroy(obj);
        }
        LoadNewLevel();
        LevelContainer.SaveTestLevel();
    }

    /// <summary>
    /// Picks the prefab from the cell's number: 6 and 7 use prefab 6, 2 uses prefab 2, 8, 12 and 15
    /// use prefab 13, and anything else uses prefab 1. Each is rotated -90 degrees about X and
    /// parented to this object. The number itself goes to the new BlockManager, which also receives
    /// the full prefab array.
    /// </summary>
    public void CreateAtPos(int x, int y)
    {
        GameObject place;

        int initialNumber = initialArray[TwoToOne(x, y)];

        if (initialNumber == 6 || initialNumber == 7)
        {
            place = Instantiate(
                        levelPrefabs[6],
                        LocationInGrid(x, y),
                        Quaternion.Euler(-90 * Vector3.right)
                    );
        } else if (initialNumber == 2)
        {
            place = Instantiate(
                        levelPrefabs[2],
                        LocationInGrid(x, y),
                        Quaternion.Euler(-90 * Vector3.right)
                    );
        } else if (initialNumber == 12 || initialNumber == 15 || initialNumber == 8)
        {
            place = Instantiate(
                        levelPrefabs[13],
                        LocationInGrid(x, y),
                        Quaternion.Euler(-90 * Vector3.right)
                    );
        } else
        {
            place = Instantiate(
                        levelPrefabs[1],
                        LocationInGrid(x, y),
                        Quaternion.Euler(-90 * Vector3.right)
                    );
        }
        place.transform.SetParent(transform);
        // Tiles 10 and 11 are tracked for ActivateWhiteWalls, tile 18 for teleporting.
        if(initialNumber == 10 || initialNumber == 11)
        {
            AddToWhiteWalls(place);
        } else if (initialNumber == 18)
        {
            AddToTeleporters(place);
        }

        BlockManager blockManager = place.AddComponent<BlockManager>();
        blockManager.BlocksPrefabs = levelPrefabs;
        blockManager.SetInitialNumber(initialNumber);
        // Overwrites the slot without destroying what was there; callers destroy the old tile
        // first.
        levelObjects[TwoToOne(x, y)] = place;
    }

    /// <summary>
    /// Editor placement: rounds the world position to a cell and replaces its tile with
    /// creatorNumber. It also writes the number into initialArray, so later rebuilds and the saved
    /// test level include it.
    /// </summary>
    public void ReplaceAt(Vector3 pos){
        Destroy(levelObjects[TwoToOne((int)Mathf.Round(pos.x), (int)Mathf.Round(pos.z))]);
        initialArray[TwoToOne((int)Mathf.Round(pos.x), (int)Mathf.Round(pos.z))] = creatorNumber;
        CreateAtPos((int)Mathf.Round(pos.x), (int)Mathf.Round(pos.z));
        button.Play();
        LevelContainer.SaveTestLevel();
    }

    public void ActivateWhiteWalls()
    {
        foreach (GameObject wall in WhiteWallsObject)
        {
            if (wall != null)
            {
                wall.GetComponent<BlockManager>().Activate();
            }
        }
    }

    /// <summary>
    /// Flags the player and sends it to the first non-null teleporter in the list other than the
    /// one entered; with no other teleporter, only the flag is set.
    /// </summary>
    public void TeleportPlayer(GameObject player, GameObject teleporter)
    {
        player.GetComponent<PlayerController>().willTeleport = true;
        foreach (GameObject otherTeleporter in TeleportersObject)
        {
            if ((otherTeleporter != null) && (otherTeleporter != teleporter))
            {
                player.GetComponent<PlayerController>().TeleportTo(otherTeleporter.transform.position);
                break;
            }
        }
    }

    public void loadEditMode()
    {
        PassLevel(LevelContainer.GetLevel());
        LoadNewLevel();

    }

    /// <summary>
    /// Plays the teleport sound once per list entry, null ones included, and spawns a short-lived
    /// effect half a unit above each live teleporter.
    /// </summary>
    public void StartTeleportEffect()
    {
        foreach (GameObject teleporter in TeleportersObject)
        {
            teleport.Play();
            if (teleporter != null)
            {
                GameObject fx = Instantiate(levelPrefabs[20], teleporter.transform.position + Vector3.up * .5f, teleporter.transform.rotation);
                fx.AddComponent<DestroyAfter>().DestroyGameObject(2);
            }
        }
    }

    /// <summary>
    /// Records the result before animating: progress is saved only in playing state, online levels
    /// are marked finished, and the win screen gets the move count. Then, for 50 frames, each real
    /// player and its tile's BOP object sink 0.02 per frame, 1 unit in all.
    /// </summary>
    IEnumerator WinAnimation()
    {
        AdManager.increasePlays(1f);
        AdManager.showAdIntent();
        platform.Play();

        if (state == "playing")
            GetComponent<ButtonManager>().ls.updateLevels(
                GetComponent<LevelsContainer>().currentLevel,
                GetComponent<LevelsContainer>().movesResult(GetComponent<LevelsContainer>().GetLevel(), movements)
        );
        if (OnlineLevelsManager.isPlayingOnline) {
            GetComponent<OnlineLevelsManager>().finishedOnlineLevel();
        }

        GetComponent<ButtonManager>().winSequence(movements);

        for (int i = 0; i < 50; i++) {
            foreach (GameObject player in playerObjects){
                if(player != null && player.GetComponent<PlayerController>().realPlayer){
                    player.transform.position -= Vector3.up * .02f;
                    GetAtPosition(player.transform.position).GetComponent<BlockManager>().BOP.transform.position -= Vector3.up * .02f;
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Returns the player on the last teleporter in list order that has one, or null if none does.
    /// </summary>
    public GameObject getPlayerOnTeleport() {
        GameObject player = null;
        foreach (GameObject teleporter in TeleportersObject) {
            if (teleporter.GetComponent<BlockManager>().playerOnTop != null)
            {
                player = teleporter.GetComponent<BlockManager>().playerOnTop;
            }
        }
        return player;
    }

    public void playButtonSound() {
        button.Play();
    }
    public void playKnifeSound()
    {
        knife.Play();
    }
    public void playGlassSound()
    {
        glass.Play();
    }

}
