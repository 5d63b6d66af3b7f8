/*
 * Drives one cell of a level grid: SetInitialNumber turns a type number into a collider, a visual
 * piece (BOP) from BlocksPrefabs and, for robot types, a spawned player, then SetInitVariables
 * sets the cell's flags and height. Players query getSolid and call enterPlayer, leavePlayer,
 * StepOn and CrashTo; Activate and Raise change a cell later, and Restart resets it. Every height
 * change runs through the UpdateHeight coroutine. The LevelCreatorClass on the parent supplies
 * sounds, the player list and teleport state.
 */
using UnityEngine;
using System;
using System.Collections;

public class BlockManager : MonoBehaviour {
    public int initialNumber;
    public GameObject[] BlocksPrefabs;
    public GameObject BOP;

    public bool activated;
    /// <summary>
    /// Player standing on this cell; for robot types it starts as the robot this cell spawned.
    /// </summary>
    public GameObject playerOnTop;

    public bool IsDangerous;
    public bool IsSolid;

    /// <summary>
    /// Height BOP is animated toward: 0 is raised, -0.3 a broken block, -0.6 nails and lowered
    /// walls, -1 spikes.
    /// </summary>
    public float targetHeight;

    private LevelCreatorClass lcc;

    /// <summary>
    /// The first matching check wins: a non-swiping other player blocks any cell; type 22 blocks
    /// moves whose x is ±1 and 23 moves whose x is 0, so (1,0,0) is stopped by 22 but passes 23; 18
    /// blocks while a different player holds the teleport, 4 while occupied or activated; the rest
    /// use IsSolid.
    /// </summary>
    public bool getSolid(Vector3 direction, GameObject player) {
        if (playerOnTop != null) {
            if (!playerOnTop.GetComponent<PlayerController>().swipe && playerOnTop != player)
                return true;
        }
        if (initialNumber == 22) {
            return Mathf.Abs(direction.x) == 1;
        }
        if (initialNumber == 23) {
            return Mathf.Abs(direction.x) == 0;
        }
        if (initialNumber == 18) {
            if (lcc.getPlayerOnTeleport() != null && lcc.getPlayerOnTeleport() != player)
                return true;
            return false;
        }
        if (initialNumber == 4) {
            if (playerOnTop != null || activated)
                return true;
        }
        return IsSolid;
    }

    public void SetInitialNumber(int init) {
        // GetComponent returns the first BlockManager on the object; if that is another one it is
        // destroyed, leaving this one to hold the cell's state.
        if (GetComponent<BlockManager>() != this) {
            Destroy(GetComponent<BlockManager>());
        }

        // Each call adds another unit collider centred on the cell; the mouse handler below needs
        // a collider to receive clicks.
        BoxCollider collider = this.gameObject.AddComponent<BoxCollider>();
        collider.center = Vector3.zero;
        collider.size = Vector3.one;
        // For example type 4 at x 2, z 3 is named "Floor04: (2,3)".
        gameObject.name = "Floor" + init.ToString("00") + ": (" + transform.position.x + "," + transform.position.z + ")";

        // The parent must carry a LevelCreatorClass; later methods use lcc without a null check.
        lcc = transform.parent.GetComponent<LevelCreatorClass>();

        initialNumber = init;

        // Several types share a prefab: 2 and 6 use index 7, 4 and 5 use 4, 10 and 11 use 10, and
        // 25 to 28 all use 25 turned 0, 90, 180 and -90 degrees about z. Types without a branch
        // create no piece here.
        if (init == 2 || init == 6) { 
            BOP = Instantiate(BlocksPrefabs[7], transform.position, transform.rotation);
        } else if (init == 3) {
            BOP = Instantiate(BlocksPrefabs[3], transform.position, transform.rotation);
        } else if (init == 4 || init == 5) {
            BOP = Instantiate(BlocksPrefabs[4], transform.position, transform.rotation);
        } else if (init == 0) {
            BOP = Instantiate(BlocksPrefabs[0], transform.position, transform.rotation);
        } else if (init == 8) {
            BOP = Instantiate(BlocksPrefabs[8], transform.position, transform.rotation);
        } else if (init == 10 || init == 11) {
            BOP = Instantiate(BlocksPrefabs[10], transform.position, transform.rotation);
        } else if (init == 9) {
            BOP = Instantiate(BlocksPrefabs[9], transform.position, transform.rotation);
        } else if (init == 18) {
            BOP = Instantiate(BlocksPrefabs[18], transform.position, transform.rotation);
            // Type 18 also gets the index 14 prefab half a unit above the cell, parented to it.
            GameObject g = Instantiate(BlocksPrefabs[14], transform.position + Vector3.up * 0.5f, transform.rotation);
            g.transform.SetParent(transform);
        } else if (init == 19) {
            BOP = Instantiate(BlocksPrefabs[19], transform.position, transform.rotation);
        } else if (init == 22) {
            BOP = Instantiate(BlocksPrefabs[22], transform.position, transform.rotation);
            BOP.transform.Rotate(new Vector3(0, 0, 0));
        } else if (init == 23) {
            BOP = Instantiate(BlocksPrefabs[23], transform.position, transform.rotation);
            BOP.transform.Rotate(new Vector3(0, 0, 90));
        } else if (init == 25) {
            BOP = Instantiate(BlocksPrefabs[25], transform.position, transform.rotation);
            BOP.transform.Rotate(new Vector3(0, 0, 0));
        } else if (init == 26) {
            BOP = Instantiate(BlocksPrefabs[25], transform.position, transform.rotation);
            BOP.transform.Rotate(new Vector3(0, 0, 90));
        } else if (init == 27) {
            BOP = Instantiate(BlocksPrefabs[25], transform.position, transform.rotation);
            BOP.transform.Rotate(new Vector3(0, 0, 180));
        } else if (init == 28) {
            BOP = Instantiate(BlocksPrefabs[25], transform.position, transform.rotation);
            BOP.transform.Rotate(new Vector3(0, 0, -90));
        }

        if (BOP != null) {
            BOP.transform.SetParent(transform);
            // targetHeight still holds its earlier value here; SetInitVariables assigns the type's
            // height afterwards and animates from this position when they differ.
            BOP.transform.position = new Vector3(BOP.transform.position.x, targetHeight, BOP.transform.position.z);
        }

        // Robot types spawn the prefab whose index equals the type number, register it with the
        // level and give it the effect prefabs at 24 and 29; 12 and 15 also get a base from index
        // 16.
        if (initialNumber == 12 || initialNumber == 15 || initialNumber == 17) {
            playerOnTop = Instantiate(BlocksPrefabs[initialNumber], transform.position, transform.rotation);
            lcc.AddToPlayers(playerOnTop);
            playerOnTop.GetComponent<PlayerController>().LevelCreatorClass = lcc;
            playerOnTop.GetComponent<PlayerController>().sparksPrefab = BlocksPrefabs[24];
            playerOnTop.GetComponent<PlayerController>().smokePrefab = BlocksPrefabs[29];
            playerOnTop.name = "Robot" + transform.position.x + ", " + transform.position.z;

            if (initialNumber != 17) { 
                BOP = Instantiate(BlocksPrefabs[16], transform.position, transform.rotation);
                BOP.transform.SetParent(transform);
            }
        }
        // Runs last because several cases read BOP.
        SetInitVariables(init);
    }

    /// <summary>
    /// Types 4 and 6 react only to the first step, as activated stays set until SetInitVariables
    /// clears it: 4 rises into a solid block, 6 rises as a hazard with a knife sound. Type 9 fires
    /// on every step.
    /// </summary>
    public void StepOn() {
        switch (initialNumber) {
            case 4:             // ONE USE NAIL
                if (!activated) {
                    activated = true;
                    IsSolid = true;
                    targetHeight = 0;
                    StartCoroutine(UpdateHeight(0.1f));
                }
                break;
            case 6:             // SELF-DESTRUCTING NAIL
                if (!activated) {
                    activated = true;
                    IsDangerous = true;
                    targetHeight = 0;
                    lcc.playKnifeSound();
                    StartCoroutine(UpdateHeight(0.1f));
                }
                break;
            case 9:
                lcc.switchBtn.Play();
                lcc.ActivateWhiteWalls();
                break;
            case 18:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Robot types get a freshly spawned robot each time; other cells forget their occupant. BOP is
    /// kept and only flags and height are reset.
    /// </summary>
    public void Restart() {
        if (initialNumber == 12 || initialNumber == 15 || initialNumber == 17) {
            playerOnTop = Instantiate(BlocksPrefabs[initialNumber], transform.position, transform.rotation);
            lcc.AddToPlayers(playerOnTop);
            playerOnTop.GetComponent<PlayerController>().LevelCreatorClass = lcc;
            playerOnTop.GetComponent<PlayerController>().sparksPrefab = BlocksPrefabs[24];
            playerOnTop.GetComponent<PlayerController>().smokePrefab = BlocksPrefabs[29];
            playerOnTop.name = "Robot" + transform.position.x + ", " + transform.position.z;
        } else {
            playerOnTop = null;
        }
        SetInitVariables(initialNumber);
    }

    /// <summary>
    /// An unbroken type 3 block breaks: it turns passable, takes the index 21 mesh and sinks to
    /// -0.3. Otherwise a non-swiping player on top is pushed along the crash direction and
    /// recomputes its state and outcome.
    /// </summary>
    public void CrashTo(Vector3 direction) {
        if (initialNumber == 3 && !activated) {        //Dirty solid block
            IsSolid = false;
            activated = true;
            lcc.playGlassSound();
            BOP.GetComponent<MeshFilter>().mesh = BlocksPrefabs[21].GetComponent<MeshFilter>().mesh;
            targetHeight = -0.3f;
            StartCoroutine(UpdateHeight(0.1f));
        } else if (playerOnTop != null) {
            if (!playerOnTop.GetComponent<PlayerController>().swipe) {
                GameObject player = playerOnTop;
                player.GetComponent<PlayerController>().direction = direction;
                player.GetComponent<PlayerController>().calculateState();
                player.GetComponent<PlayerController>().determineOutcome();
            }
        } else {
            // Nothing happens
        }
    }

    public Vector3 SolidMovement() {
        if (playerOnTop != null) {
            // Indica a la plataforma que puede dejar caer al player
            // Este direction que envia el bloque es el que mueve al player
            return playerOnTop.GetComponent<PlayerController>().direction;
        } else {
            return Vector3.zero;
        }
    }

    public void enterPlayer(GameObject player) {
        playerOnTop = player;
    }
    public void leavePlayer(GameObject player) {
        // Leaving a teleporter with willTeleport set only clears that flag; any other exit goes to
        // StepOn.
        if (initialNumber == 18) {
            if (player.GetComponent<PlayerController>().willTeleport) {
                player.GetComponent<PlayerController>().willTeleport = false;
            } else {
                StepOn();
            }
        }
        // Cleared only when the leaving player is the recorded one, so another player's exit keeps
        // the occupant.
        if (playerOnTop == player) {
            playerOnTop = null;
        }
    }

    /// <summary>
    /// Only the listed fields are assigned per type and the rest keep earlier values; types 5 and
    /// 7, for example, never set targetHeight. Case 3 restores the unbroken mesh and raises the
    /// block to 0.
    /// </summary>
    private void SetInitVariables(int number) {
        switch (number) {
            case 0:             // BLOCK
                IsSolid = true;
                break;
            case 2:             // SPIKES
                IsDangerous = true;
                targetHeight = -1f;
                break;
            case 3:             // TRANSPARENT BLOCK
                IsSolid = true;
                activated = false;
                targetHeight = 0;
                BOP.GetComponent<MeshFilter>().mesh = BlocksPrefabs[3].GetComponent<MeshFilter>().mesh;
                StartCoroutine(UpdateHeight(0.1f));
                break;
            case 4:             // NAIL
                activated = false;
                IsSolid = false;

                targetHeight = -0.6f;
                IsDangerous = false;
                break;
            case 5:             // NAIL WITH BLOCK (INITIALLY ACTIVE)
                activated = true;

                IsSolid = true;
                IsDangerous = true;
                break;
            case 6:             // NAIL WITH SPIKES (INITIALLY INACTIVE)
                activated = false;
                IsDangerous = false;

                targetHeight = -1f;
                break;
            case 7:             // NAIL WITH SPIKES (INITIALLY ACTIVE)
                IsDangerous = true;
                activated = true;
                break;
            case 8:             // DANGER RED RISING
                activated = false;
                break;
            case 9:             // WHITE SWITCH
                activated = false;
                break;
            case 10:            // LOWERING WALL
                activated = false;

                IsSolid = false;
                targetHeight = -0.6f;
                break;
            case 11:            // RISING WALL
                IsSolid = true;
                activated = true;

                targetHeight = 0;
                break;
            case 12:            // ROBOT
            case 15:            // ROBOT REMOTE
            case 17:            // ROBOT INVINCIBLE
                targetHeight = 0;
                break;
            case 21:            // BROKEN BLOCK
                IsSolid = true;
                break;
        }
        // Bases for 12 and 15 stop running animations, drop to -1.5 and rise at 0.08 per frame;
        // type 17 has no base.
        if (initialNumber == 12 || initialNumber == 15) {
            StopAllCoroutines();
            BOP.transform.position = new Vector3(transform.position.x, -1.5f, transform.position.z);
            StartCoroutine(UpdateHeight(0.08f));
        } else if (BOP != null && number != 3) {
            // Animates only when the piece is not already at its target height; case 3 has
            // started its own animation.
            if (targetHeight != BOP.transform.position.y) {
                StartCoroutine(UpdateHeight(0.1f));
            }
        }
    }

    public void Activate() {
        // Toggles walls 10 and 11 between solid at 0 and passable at -0.6; other types ignore the
        // call.
        if (initialNumber == 10 || initialNumber == 11) { //LOWERING OR RISING WALL
            if (activated) {
                activated = false;
                IsSolid = false;

                targetHeight = -0.6f;
            } else {
                activated = true;
                IsSolid = true;

                targetHeight = 0;
            }
            StartCoroutine(UpdateHeight(0.1f));
        }
    }

    public void Raise() {
        targetHeight = 0;
        IsSolid = true;
        StartCoroutine(UpdateHeight(0.1f));
    }

    /// <summary>
    /// Each call is an independent coroutine; only the robot path stops earlier ones. BOP moves by
    /// step per frame until it passes targetHeight and stays put when already within one step: with
    /// 0.1, a piece at -1 rising to 0 takes about ten frames, one at -0.05 does not move.
    /// </summary>
    IEnumerator UpdateHeight(float step) {
        // Type 3 starts at once; all others wait eight frames first.
        if (initialNumber != 3) {
            for (int i = 0; i < 8; i++) {  // FIXES BUG OF PLAYERS CLIPPING
                yield return null;
            }
        }

        if (BOP.transform.position.y >= targetHeight + step) {
            while (BOP.transform.position.y > targetHeight) {
                BOP.transform.position -= Vector3.up * step;
                yield return null;
            }
        } else if (BOP.transform.position.y <= targetHeight - step) { // RESTORING PLAYERS ON TOP OF BLOCKS DIRTY CODE
            // A rising wall calls inWallAscending on a non-moving player on top before it starts
            // to move.
            if (initialNumber == 10 || initialNumber == 11) { // LOWERING WALL
                if (playerOnTop != null) {
                    if (!playerOnTop.GetComponent<PlayerController>().moving) {
                        playerOnTop.GetComponent<PlayerController>().inWallAscending();
                    }
                }
            }
            while (BOP.transform.position.y < targetHeight) {
                BOP.transform.position += Vector3.up * step;
                yield return null;
            }
        }
    }

    private void OnMouseUpAsButton() { // ONLY ON EDIT MODE
        // Acts only in the "editing" state: teleporters are unregistered before the cell is
        // replaced, and robot cells also destroy their spawned robot.
        if (lcc.state.Equals("editing")) {
            if (initialNumber == 18) {
                lcc.RemoveFromTeleporters(this.gameObject);
            }
            lcc.ReplaceAt(transform.position);
            if (initialNumber == 12 || initialNumber == 15 || initialNumber == 17) {
                Destroy(playerOnTop);
            }
        }
    }
}
