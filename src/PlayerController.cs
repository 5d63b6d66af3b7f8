/*
 * Drives one piece on a grid level: it rises into place at spawn, then moves in single-cell steps
 * decided by the tile it stands on, the tile ahead and any piece already there. A step expects
 * calculateState first, which may redirect or teleport the piece and then sets targetPosition,
 * then determineOutcome, which uses that target to set moving, willDie and currentPosition, then
 * applyMovement, which animates toward currentPosition. Tiles are queried both at
 * transform.position, the visible spot, and at currentPosition, the logical cell. Pushing works
 * through emptyAhead, which walks a chain of pieces to see whether each will vacate its cell.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    //1,0,1
    public Vector3 currentPosition = new Vector3(1, 0, 1);
    public Vector3 direction;

    public bool moving;
    public bool wasmoving;

    public LevelCreatorClass LevelCreatorClass;

    public Vector3 targetPosition;

    public bool realPlayer;

    public GameObject sparksPrefab;
    public GameObject smokePrefab;

    private Quaternion targetRotation;

    public bool swipe = true;

    public bool willDie;
    public bool willTeleport;

    public AudioSource slide;
    public AudioSource crash;
    private void Awake()
    {
        // Snaps the spawn point to a whole grid cell with y forced to 0; for example (2.4, 3, 0.6)
        // becomes (2, 0, 1).
        currentPosition = new Vector3((int)Mathf.Round(transform.position.x), 0, (int)Mathf.Round(transform.position.z));
    
        transform.position = currentPosition;
        targetPosition = currentPosition;
        // Pieces with swipe off skip the rise and idle animations, and registerSwipe ignores them.
        if(swipe)
        {
            StartCoroutine(StartAnimation());
        }
        // Mute state is copied from the static flag once, at spawn.
        slide.mute = ButtonManager.soundsMuted;
        crash.mute = ButtonManager.soundsMuted;
    }


    public void calculateState()
    {
        // The tile under the visible position is read, and its number is acted on only if the
        // piece arrived while sliding, so a piece standing still is not redirected.
        int thisNum = GetBMAtPos(transform.position).initialNumber;
        if (thisNum == 18 && wasmoving)
        {
            LevelCreatorClass.TeleportPlayer(gameObject, GetBMAtPos(transform.position).gameObject);
        }
        else if(wasmoving)
        {
            if(thisNum == 25)
            {
                registerSwipe(Vector3.forward);
            }
            else if (thisNum == 26)
            {
                registerSwipe(Vector3.right);
            }
            else if (thisNum == 27)
            {
                registerSwipe(Vector3.back);
            }
            else if (thisNum == 28)
            {
                registerSwipe(Vector3.left);
            }
        }
        // Runs after any redirect so the target reflects the new direction; with a zero direction
        // the target is the piece's own cell.
        updateTarget();
    }


    public void determineOutcome()
    {
        if(willDie)
        {
            // A dying piece on a tile numbered 2 falls through the floor; anywhere else it just
            // dies.
            if (GetBMAtPos(transform.position).initialNumber == 2)
            {
                StartCoroutine(Fall());
            }
            else {
                StartCoroutine(die());
            }
            moving = false;
        }
        else if (direction != Vector3.zero)
        {
            BlockManager blockManager = GetBMAtPos(targetPosition);
            // Blocked if the target is solid from this direction, or if the current cell is solid
            // that way while standing on tile 22 or 23; only a solid target gets the crash call.
            if (blockManager.getSolid(direction, gameObject) || (GetBMAtPos(currentPosition).getSolid(direction, gameObject) && (GetBMAtPos(transform.position).initialNumber == 22 || GetBMAtPos(transform.position).initialNumber == 23)))
            {
                if(blockManager.getSolid(direction, gameObject))
                    blockManager.CrashTo(direction);
                moving = false;
            }
            else if (GetBMAtPos(currentPosition).initialNumber == 19 && wasmoving)
            {
                moving = false;
            }
            else if (blockManager.playerOnTop != null)
            {
                // Moving into an occupied cell is allowed only if the occupant, and any chain
                // behind it, will leave in the same step.
                bool canMove = blockManager.playerOnTop.GetComponent<PlayerController>().emptyAhead(direction, this);
                if (canMove)
                {
                    currentPosition = targetPosition;
                    moving = true;
                }
                else {
                    moving = false;
                }
            }
            else {
                currentPosition = targetPosition;
                moving = true;
            }

            if (moving)
            {
                // Occupancy passes from the old cell to the new logical cell before the target
                // checks below, so other pieces see this one on its new cell.
                GetBMAtPos(transform.position).leavePlayer(gameObject);
                GetBMAtPos(currentPosition).enterPlayer(gameObject);
                // The slide sound and Move trigger start only once per slide, not on every cell.
                if(!slide.isPlaying)
                {
                    slide.Play();
                    if(swipe && realPlayer)
                        GetComponent<Animator>().SetTrigger("Move");
                }
                    
                // Bounds use xSize for x and ySize for z; a target at x = -1 or x = xSize counts
                // as off the grid, and the willDie check stops a second die coroutine.
                if (0 > targetPosition.x || targetPosition.x >= LevelCreatorClass.xSize || 0 > targetPosition.z || targetPosition.z >= LevelCreatorClass.ySize)
                {
                    if (!willDie)
                    {
                        StartCoroutine(createSparks());
                        StartCoroutine(die());
                        willDie = true;
                    }
                }
                else if (GetBMAtPos(targetPosition).initialNumber == 18)
                {
                    LevelCreatorClass.StartTeleportEffect();
                }
                if (GetBMAtPos(targetPosition).IsDangerous)
                {
                    // Death is only flagged here; the next determineOutcome call starts the fall
                    // or die coroutine.
                    willDie = true;
                }
            }
            else {
                BlockManager currentBlock = GetBMAtPos(transform.position);
                if (GetBMAtPos(transform.position).IsDangerous)
                {
                    willDie = true;
                }
                else if(currentBlock.getSolid(Vector3.forward, gameObject) && currentBlock.getSolid(Vector3.left, gameObject))
                {
                    // A piece whose own cell is solid both forward and left is treated as stuck
                    // inside a wall.
                    inWallAscending();
                }
                slide.Stop();
                // Resets the target so later lookups for this piece point at its own cell.
                targetPosition = currentPosition;
                // Crash sound, Stop trigger and camera stomp happen only when a slide ends, not
                // when an idle piece is blocked again.
                if (wasmoving)
                {
                    crash.Stop();
                    crash.Play();
                    if (slide != null && realPlayer)
                        GetComponent<Animator>().SetTrigger("Stop");
                    CameraRotation.stomp(direction);
                }
                
                direction = Vector3.zero;
            }
        }

        // Saved so the next step can tell whether the piece arrived by sliding.
        wasmoving = moving;
    }
    /// <summary>
    /// The real player restarts the level after 0.15 s; any other piece removes itself after 0.10
    /// s.
    /// </summary>
    IEnumerator die()
    {
        if (realPlayer)
        {
            yield return new WaitForSeconds(.15f);
            LevelCreatorClass.RestartLevel();
        }
        else {
            yield return new WaitForSeconds(.10f);
            Destroy(gameObject);
        }
        
        
    }
    IEnumerator Fall()
    {
        GameObject smoke = Instantiate(smokePrefab, transform.position, smokePrefab.transform.rotation);
        // After this one-frame wait, moving is already false, so StartMovement takes its
        // fixed-count branch: 8 frames of 0.1 units, falling 0.8 units.
        yield return null;
        direction = -Vector3.up;
        StartCoroutine(StartMovement(1, 8));
        Destroy(smoke, 2);
        StartCoroutine(die());
    }
    public void applyMovement()
    {
        // The target tile is told first, then the slide animation starts.
        GetBMAtPos(targetPosition).StepOn();
        StartCoroutine(StartMovement(1, 8));
    }
    private void updateTarget()
    {
        targetPosition = currentPosition + direction;

    }

    /// <summary>
    /// Sets the direction, marks the piece as moving and turns it to face the way it will go; each
    /// swipe starts a new rotation coroutine.
    /// </summary>
    public void registerSwipe(Vector3 movement)
    {
        if(swipe)
        {
            direction = movement;
            moving = true;
            if (direction == Vector3.forward)
            {
                targetRotation = Quaternion.Euler(270, 180, 0);
            }
            else if (direction == -Vector3.forward)
            {
                targetRotation = Quaternion.Euler(270, 0, 0);
            }
            else if (direction == -Vector3.right)
            {
                targetRotation = Quaternion.Euler(270, 90, 0);
            }
            else if (direction == Vector3.right)
            {
                targetRotation = Quaternion.Euler(270, -90, 0);
            }
            StartCoroutine(Rotating());
        }
        
    }
    /// <summary>
    /// Returns whether this piece will leave its cell in direction dir; pc is the piece that
    /// started the push and is carried down the chain.
    /// </summary>
    public bool emptyAhead(Vector3 dir, PlayerController pc)
    {
        if (pc == this) 
        {
            return false;
        }

        // The piece must be moving, not heading back toward the pusher and not dying; a pusher
        // going right into a piece moving left gets false.
        if (direction != Vector3.zero && dir != -direction && !willDie )
        {
            if(pc == this)
            {
                return false;
            }
            if(GetBMAtPos(targetPosition).getSolid(direction, gameObject))
            {
                return false;
            }
            if(GetBMAtPos(targetPosition).playerOnTop == null)
            {
                // A wall on the piece's own cell blocks it, except on tile 4.
                if (GetBMAtPos(transform.position).getSolid(direction, gameObject) && GetBMAtPos(transform.position).initialNumber != 4)
                {
                    return false;
                }
                else if(GetBMAtPos(transform.position).initialNumber == 19)
                {
                    // On tile 19 the piece counts as leaving only while it is not moving.
                    return !moving;
                }
                return true;
            }
            else {
                // Stops a two-piece loop where the piece ahead is this piece itself.
                if(gameObject == GetBMAtPos(targetPosition).playerOnTop)
                {
                    return false;
                }
                return GetBMAtPos(targetPosition).playerOnTop.GetComponent<PlayerController>().emptyAhead(direction, pc);
            }
        }
        return false;
    }

    /// <summary>
    /// Has two modes: a slide onto currentPosition, or a fixed number of frames along direction.
    /// </summary>
    IEnumerator StartMovement(float movementVel, int times)
    {
        if (moving && !willDie)
        {
            // Steps of 0.125 are exact in floating point, so a one-cell slide ends exactly on the
            // cell after 8 frames.
            while ((transform.position.x < currentPosition.x || transform.position.x > currentPosition.x || transform.position.z < currentPosition.z || transform.position.z > currentPosition.z))
            {
                wasmoving = true;
                transform.position += (direction * .125f);
                yield return null;
            }
        }
        else {
            for (int i = 0; i < times; i++)
            {
                // Covers times × 0.1 × movementVel units in all; with direction zero nothing
                // moves.
                transform.position += (direction * .1f) * movementVel;
                yield return null;
            }
        }
        
    }

    IEnumerator Rotating()
    {
        if (transform.rotation.eulerAngles.y - targetRotation.eulerAngles.y > 180)
        {
            targetRotation *= Quaternion.Euler(0, -360, 0);
        }
        else if (transform.rotation.eulerAngles.y - targetRotation.eulerAngles.y < -180)
        {
            targetRotation *= Quaternion.Euler(0, 360, 0);
        }
        // Lerp takes the short way whatever the sign, so the shifted (negated) target is reached
        // as its positive twin; Angle ignores the sign, and its tolerance lets the loop end.
        while (Quaternion.Angle(transform.rotation, targetRotation) > 0)
        {
            // Each frame closes 20% of the remaining angle, so about 11% is left after 10 frames.
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, .2f);
            yield return null;
        }
    }

    /// <summary>
    /// Sorts numbers into four groups: negatives give 0, 0, 3 and 5 give 1, 2 and 7 give 2, and
    /// anything else gives 3.
    /// </summary>
    public int NumToType(int value)
    {
        if (value < 0)
        {
            return 0;
        }
        else if (value == 0 || value == 3 || value == 5)
        {
            return 1;
        }
        else if (value == 2 || value == 7)
        {
            return 2;
        }
        else
        {
            return 3;
        }

    }



    public BlockManager GetBMAtPos(Vector3 vector)
    {
        // Every tile query goes through here and expects the grid object to carry a BlockManager.
        return LevelCreatorClass.GetAtPosition(vector).GetComponent<BlockManager>();
    }

    public void TeleportTo(Vector3 newPos)
    {
        GetBMAtPos(transform.position).leavePlayer(gameObject);
        transform.position = newPos;
        currentPosition = newPos;
        // The direction is kept, so the target continues the slide out of the destination cell.
        targetPosition = newPos + direction;
        GetBMAtPos(currentPosition).enterPlayer(gameObject);
    }

    public void inWallAscending()
    {
        willDie = true;
        StartCoroutine(die());
        direction = Vector3.up;
        // The logical cell moves 100 units up; with moving false, StartMovement(8, 20) lifts the
        // piece 20 × 0.1 × 8 = 16 units.
        currentPosition += (Vector3.up * 100);
        StartCoroutine(StartMovement(8, 20));
        
    }

    IEnumerator createSparks()
    {
        // The spark object is placed one unit up and half a cell ahead, and removed after 1.5 s.
        GameObject light = Instantiate(sparksPrefab, transform.position + Vector3.up + (direction * .5f), transform.rotation);
        light.AddComponent<DestroyAfter>().DestroyGameObject(1.5f);
        LevelCreatorClass.playKnifeSound();

        float yVel = Random.Range(.30f, .40f);
        for (int i = 0; i < 15; i++)
        {
            // yVel drops by 0.05 each frame; starting at 0.35, the upward parts 0.35 down to -0.35
            // cancel over 15 frames, leaving only the 6-unit pull along the piece's own up axis.
            transform.position -= (transform.up * .4f - (Vector3.up) * yVel);
            yVel -= .05f;
            yield return null;
        }
    }

    

    IEnumerator StartAnimation()
    {
        moving = true;
        // Sinks 1.5 units and rises 0.05 per frame, about 30 frames, with moving held true.
        transform.position -= 1.5f*Vector3.up;
        while (transform.position != currentPosition)
        {
            transform.position += .05f * Vector3.up;
            yield return null;
        }
        moving = false;
        // Unity's vector inequality is approximate, so y is snapped to exactly 0 afterward.
        transform.position -= Vector3.up * transform.position.y;
        StartCoroutine(AnimateIdle());

    }


    IEnumerator AnimateIdle()
    {
        if(realPlayer && swipe)
        {
            // Toggling the Animator resets it before the idle loop.
            GetComponent<Animator>().enabled = false;
            GetComponent<Animator>().enabled = true;
            yield return new WaitForSeconds(Random.Range(2.0f, 5.0f));
            while (true)
            {
                if(!moving)
                {
                    // The integer Random.Range excludes the upper bound, so the trigger is Idle1,
                    // Idle2 or Idle3, with mirroring at even odds.
                    GetComponent<Animator>().SetTrigger("Idle" + Random.Range(1, 4));
                    GetComponent<Animator>().SetBool("mirror", Random.Range(0,2)==1);
                }
                
                yield return new WaitForSeconds(Random.Range(4.0f, 6.0f));
            }
        }
    }
}
