/*
 * Plays a particle effect when a marker's up vector points close to world up, at most once per
 * cooldown.
 */
using UnityEngine;

public class DiceFaceDetector : MonoBehaviour
{
    public ParticleSystem effect;
    public Transform faceOneMarker;
    public float checkThreshold = 0.9f;
    public float cooldownTime = 2f;
    private float lastTriggerTime = 0f;

    void Update()
    {
        // Ensure marker is assigned
        if (faceOneMarker == null) return;

        // Cooldown check
        if (Time.time - lastTriggerTime < cooldownTime) return;

        // A value of 1 means facing straight up; the default threshold of 0.9 accepts a tilt of up
        // to about 26 degrees.
        float dot = Vector3.Dot(faceOneMarker.up, Vector3.up);

        if (dot > checkThreshold)
        {
            TriggerEffect();
        }
    }

    void TriggerEffect()
    {
        if (effect != null)
        {
            effect.Play();
            // The timer only restarts when the effect plays. The effect fires again after each
            // cooldown for as long as the face stays up.
            lastTriggerTime = Time.time;
        }
    }
}
