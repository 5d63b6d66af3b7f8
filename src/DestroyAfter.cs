/*
 * Destroys its own GameObject once the given number of seconds has passed.
 */
using UnityEngine;

public class DestroyAfter : MonoBehaviour {

    public void DestroyGameObject(float seconds) {
        Destroy(gameObject, seconds);
    }
}
