/*
 * Reads one pointer each frame, the mouse in the Windows editor and the first touch elsewhere,
 * keeping the press start, the latest position and a smoothed horizontal speed. While a swipe is
 * held, Update turns the displacement into one of four directions for LevelCreatorClass.makeSwipe
 * in the playing, testing and online states, or passes the horizontal drag to
 * LevelSelector.enterSwipe in the level selector. On release in the level selector, the smoothed
 * speed goes to LevelSelector.round and is then cleared.
 */
using UnityEngine;

public class SwipeController : MonoBehaviour {
	private Vector2 firstPressPos;
	private Vector2 secondPressPos;
	public Vector2 currentSwipe;
	/// <summary>
	/// Positive when the pointer moves left, since it is computed as the previous x minus the
	/// current x.
	/// </summary>
	private float passSpeed;
	public float margin = 0.5f;
	public bool swiping;
	private LevelCreatorClass LCC;
	public LevelSelector ls;
	public float minDistance = 10f;

	void Start () {
		LCC = GetComponent<LevelCreatorClass>();
	}

	public void SwipeMouse () {
		if (Input.GetMouseButtonDown(0)) {
			passSpeed = 0;
			firstPressPos = Input.mousePosition;
			swiping = true;
			secondPressPos = Input.mousePosition;
			currentSwipe = new Vector3(0,0,0);
		} else if (Input.GetMouseButtonUp(0)) {
			if (swiping) {
				swiping = false;
				if (passSpeed > 0) {
					// Keeps 70 percent of the old speed and adds 30 percent of this frame's move;
					// with 10 stored and a 20 pixel move left, the result is 7 + 6 = 13.
					passSpeed = passSpeed*0.7f + (secondPressPos.x - Input.mousePosition.x)*0.3f;
				} else {
					passSpeed = passSpeed*0.7f + (secondPressPos.x - Input.mousePosition.x)*0.3f;
				}

				if (LCC.state == "levelSelector") {
					ls.round(passSpeed);
				}
				passSpeed = 0;
			}
		} else {
			if (swiping) {
				if (passSpeed > 0) {
					passSpeed = passSpeed*0.7f + (secondPressPos.x - Input.mousePosition.x)*0.3f;
				} else {
					passSpeed = passSpeed*0.7f + (secondPressPos.x - Input.mousePosition.x)*0.3f;
				}
				// Stored after the speed update, so each frame's speed uses only the movement
				// since the previous frame.
				secondPressPos = Input.mousePosition;
			}
		}
    }

    public void SwipeTouch()
    {
        if (Input.touches.Length > 0)
        {
            Touch t = Input.GetTouch(0);
            if (t.phase == TouchPhase.Began)
            {
                //save beggining finger position
                firstPressPos = new Vector2(t.position.x, t.position.y);
                secondPressPos = t.position;
                swiping = true;
            }
            else if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
            {
                if (swiping)
                {
                    swiping = false;
                    if (passSpeed > 0)
                    {
                        // On touch release the old speed is weighted by 0.3 rather than 0.7, so 10
                        // stored plus a 20 pixel move gives 3 + 6 = 9.
                        passSpeed = passSpeed * .3f + (secondPressPos.x - t.position.x) * .3f;
                    }
                    else
                    {
                        passSpeed = passSpeed * .3f + (secondPressPos.x - t.position.x) * .3f;
                    }
                    
                    if (LCC.state == "levelSelector")
                    {
                        ls.round(passSpeed);
                    }
                    passSpeed = 0;
                }
            }
            else
            {
                if (swiping) {
                    if (passSpeed > 0)
                    {
                        passSpeed = passSpeed * 0.7f + (secondPressPos.x - t.position.x) * .3f;
                    }
                    else
                    {
                        passSpeed = passSpeed * .7f + (secondPressPos.x - t.position.x) * .3f;
                    }
                    secondPressPos = t.position;
                }
            }

        }
    }

    // Update is called once per frame
    void Update () {
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            SwipeMouse();
        }
        else
        {
            SwipeTouch();
        }

		
		   ///// Determine if was a swipe or just a press
		if ( swiping ) {
			if (LCC.state.Equals("playing") || LCC.state.Equals("testing") ||
				LCC.state.Equals("online")) {
				// Released frames have already cleared swiping, so a direction is only picked
				// while the pointer is still down; false ends the swipe after one move, true keeps
				// tracking it.
				swiping = EndSwipePlaying();
			} else if (LCC.state.Equals("levelSelector")) {
				// Mouse and touch positions are in pixels from the bottom of the screen, so drags
				// that begin within 80 pixels of the bottom edge are ignored here.
				if (firstPressPos.y > 80) {
					ls.enterSwipe(secondPressPos.x - firstPressPos.x);
				}
			}
		}

	}

	///////////// PLAYING ///////////////
	bool EndSwipePlaying () {
		currentSwipe = new Vector2( secondPressPos.x - firstPressPos.x, secondPressPos.y - firstPressPos.y);


		//Make sure it was a legit swipe, not a press
		if ( currentSwipe.magnitude > minDistance ) {
			// After normalizing, the margin of 0.5 bounds the cross axis: a drag of (3, 10)
			// becomes about (0.29, 0.96) and counts as up, while (10, 10) becomes about (0.71,
			// 0.71), matches no direction and keeps the swipe open.
			currentSwipe.Normalize();

			/// Swipe up
			if ( currentSwipe.y > 0  && currentSwipe.x > -margin && currentSwipe.x < margin ) {
				//Move up
				
				LCC.makeSwipe (Vector3.forward);
				
				return false; //Like a guitar pick, the chord if over, the input ignored
			}
			/// Swipe down
			if ( currentSwipe.y < 0 && currentSwipe.x > -margin && currentSwipe.x < margin ) {
				//Move down
				
				LCC.makeSwipe (-Vector3.forward);
				
				return false;
			}
			/// Swipe left
			if ( currentSwipe.x < 0 && currentSwipe.y > -margin && currentSwipe.y < margin ) {
				//Move left
				
				LCC.makeSwipe (-Vector3.right);
				
				return false;
			}
			/// Swipe right
			if ( currentSwipe.x > 0 && currentSwipe.y > -margin && currentSwipe.y < margin ) {
				//Move right
				
				LCC.makeSwipe (Vector3.right);
				
				return false;
			}
		}

		return true;
	}
}
