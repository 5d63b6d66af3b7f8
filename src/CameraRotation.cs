using UnityEngine;
using System.Collections;

public class CameraRotation : MonoBehaviour {
    public static CameraRotation instance;

    public bool tilt;
    public float tiltDegrees = 5f;
    public float stompDistance = 0.1f;

    private Quaternion restRotation;

    void Awake() {
        instance = this;
        restRotation = transform.rotation;
    }

    /// <summary>
    /// Nudges the camera along the crash direction, then eases it back over five frames.
    /// </summary>
    public static void stomp(Vector3 direction) {
        instance.StartCoroutine(instance.nudge(direction * instance.stompDistance));
    }

    IEnumerator nudge(Vector3 offset) {
        transform.position += offset;
        for (int i = 0; i < 5; i++) {
            yield return null;
            transform.position -= offset * 0.2f;
        }
    }

    /// <summary>
    /// With tilt on the camera turns a few degrees after the device's acceleration; with it off
    /// it eases back to its resting rotation.
    /// </summary>
    void Update() {
        Quaternion target = restRotation;
        if (tilt) {
            target = restRotation * Quaternion.Euler(-Input.acceleration.y * tiltDegrees, Input.acceleration.x * tiltDegrees, 0);
        }
        transform.rotation = Quaternion.Lerp(transform.rotation, target, 0.1f);
    }
}
