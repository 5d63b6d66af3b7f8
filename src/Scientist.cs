/*
 * Moves a character around the scene: the move coroutine repeatedly picks a random transform from
 * keys, turns and walks toward it at 0.05 units per frame, snaps onto it, then idles with an
 * animation for several hundred frames, while blink squashes the eyes at random intervals. The
 * static playingLevel picks a hint text for certain level numbers and, when one matches, stops
 * both coroutines on the stored instance and runs startTalk. startTalk walks the character to
 * keys[2], shows the speech bubble for four seconds, hides it, then restarts move.
 */
using UnityEngine;
using System.Collections;

public class Scientist : MonoBehaviour
{
	public Transform[] keys;
	public Transform target;
	public int currentTarget;
	public Quaternion targetRotation;
	public Transform eyes;
	public GameObject bubble;
    public Animator bubbleAnimator;
    /// <summary>
    /// Assigned in Start and read only by playingLevel, so playingLevel works only once Start has
    /// run.
    /// </summary>
    private static Scientist instance;

    void Start () {
        Scientist.instance = this;
		StartCoroutine(move());
		StartCoroutine(blink());
	}

	IEnumerator move() {
		while (true) {
			// A new random key is chosen when there is none yet or the character stands exactly on
			// the current one, which is also the state left behind after the idle loop below.
			if (target == null || transform.position == target.position) {
				currentTarget = Random.Range(0, keys.Length);
				target = keys[currentTarget];
                GetComponent<Animator>().SetTrigger("Walk");
                // If the random pick is the key already occupied, the rotation is left unchanged
                // and the next pass picks again.
                if (transform.position != target.position)
                {
                    targetRotation = Quaternion.LookRotation(transform.position - target.position);
                }

            }
            else if ((target.position - transform.position).sqrMagnitude > 0.025f)
            {
                transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, 0.05f);
                transform.position += (target.position - transform.position).normalized * 0.05f;
            }
            else {
                transform.position = target.position;
                // Keys at index 0 to 5 start the Watch clip at a random point of its cycle; every
                // higher index triggers Write.
                if (currentTarget < 6) {
                    GetComponent<Animator>().Play("Watch", 0, Random.Range(0f, 1f));
                }
                else {
                    GetComponent<Animator>().SetTrigger("Write");
                }
                // The idle lasts 500 to 699 frames, easing the character toward the key's own
                // rotation by 5 percent each frame.
                int iterations = Random.Range(500, 700);
                for (int i = 0; i < iterations; i++) {
                    transform.rotation = Quaternion.Lerp(transform.rotation, target.rotation, 0.05f);

                    yield return null;
                }
                

            }
            yield return null;
		}
    }

	IEnumerator blink() {
		while (true) {
			yield return new WaitForSeconds(Random.Range(1.5f, 3f));
			// Squashes the eyes over ten frames, then opens them over ten; float steps of 0.1 end
			// just under 1, so the eyes are then set fully open.
			for (float i = 1f; i > 0; i -= 0.1f) {
				eyes.localScale = new Vector3 (1f, 1f, i);
				yield return null;
			}
			for (float i = 0f; i <= 1f; i += 0.1f) {
				eyes.localScale = new Vector3 (1f, 1f, i);
				yield return null;
			}
			eyes.localScale = new Vector3 (1f, 1f, 1f);
		}
	}

    public static void playingLevel(int levelNumber) {
        Scientist.instance.bubbleAnimator.gameObject.SetActive(false);
        TextMesh text = Scientist.instance.bubble.GetComponentInChildren<TextMesh>();
        // The dash marks that no level matched, so the talk is only started for the listed levels.
        text.text = "-";
        if (levelNumber == 1)
        {
            text.text = "Swipe anywhere\nto move";
        }
        else if (levelNumber == 2)
        {
            text.text = "Stop at the\nplatform to win";
        }
        else if (levelNumber == 5)
        {
            text.text = "All the robots\nhave to win";
        }
        else if (levelNumber == 6)
        {
            text.text = "Blue robots\ncan aid you";
        }
        else if (levelNumber == 8)
        {
            text.text = "Go over the blue\ntile to activate";
        }
        else if (levelNumber == 10)
        {
            text.text = "The belt pushes\nrobots to the side";
        }
        else if (levelNumber == 18)
        {
            text.text = "Push the buttons\nto activate walls";
        }
        else if (levelNumber == 29)
        {
            text.text = "Beware, the glass\nis very fragile";
        }
        else if (levelNumber == 34)
        {
            text.text = "Slime spills\nstop you";
        }
        else if (levelNumber == 36)
        {
            text.text = "Use the\nteleporters";
        }
        else if (levelNumber == 45)
        {
            text.text = "Crash the barriers\nor go under them";
        } else if (levelNumber == 50)
        {
            text.text = "Push the box";
        }

        if (!text.text.Equals("-")) {
            Scientist.instance.StopAllCoroutines();
            Scientist.instance.StartCoroutine(Scientist.instance.startTalk());
        }
    }
    public IEnumerator startTalk()
    {
        // StopAllCoroutines in playingLevel also ended blink, so it is restarted here.
        StartCoroutine(blink());
        target = keys[2];
        GetComponent<Animator>().SetTrigger("Walk");
        if (transform.position != target.position)
        {
            targetRotation = Quaternion.LookRotation(transform.position - target.position);
        }
        while ((target.position - transform.position).sqrMagnitude > 0.025f)
        {
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, 0.05f);
            transform.position += (target.position - transform.position).normalized * 0.05f;
            yield return null;
        }
        transform.position = target.position;
        GetComponent<Animator>().SetTrigger("Watch");
        int iterations = Random.Range(50, 70);
        for (int i = 0; i < iterations; i++)
        {
            transform.rotation = Quaternion.Lerp(transform.rotation, target.rotation, 0.05f);
           

            yield return null;
        }
        // Snapping makes the final facing exact even though only 50 to 69 easing frames have
        // passed.
        transform.rotation = target.rotation;

        bubbleAnimator.gameObject.SetActive(true);
        bubbleAnimator.Play("ShowBubble");
        yield return new WaitForSeconds(4f);
        bubbleAnimator.Play("HideBubble");
        yield return new WaitForSeconds(.5f);
        bubbleAnimator.gameObject.SetActive(false);
        // The 0.5 second wait gives the HideBubble clip time to play before the bubble is
        // deactivated.
        StartCoroutine(move());
    }
}
