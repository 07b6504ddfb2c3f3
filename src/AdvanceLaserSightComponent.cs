/*
 * Drives a laser attachment's knob mesh and an optional object from the inherited setting index,
 * checked every frame. Each frame the knob turns to the angle listed for the current setting, and
 * the object's active state follows the matching flag. A sound plays whenever the index differs
 * from the last one seen.
 */
using FistVR;
using System.Collections.Generic;
using UnityEngine;

public class AdvanceLaserSightComponent : LaserLightAttachment
{
    public Transform KnobMesh;
    public List<float> CustomRotationAngles;
    public GameObject ControlledGameObject;
    public bool[] GameObjectEnableFlags;
    public AudioEvent SettingSwapSound;
    public Vector3 RotationAxis = Vector3.up;
    /// <summary>
    /// Starts at -1 so the first valid update, from Start, counts as a change and plays the swap
    /// sound once.
    /// </summary>
    private int previousSettingsIndex = -1; 

    private void Start()
    {
        UpdateKnobRotationAndGameObject();
    }

    private void Update()
    {
        UpdateKnobRotationAndGameObject();
    }

    private void UpdateKnobRotationAndGameObject()
    {
        // Nothing happens unless the angle list and the flag array each have exactly one entry per
        // setting, which keeps indexing by SettingsIndex in range.
        if (KnobMesh != null && Settings.Count > 0 && CustomRotationAngles.Count == Settings.Count && GameObjectEnableFlags.Length == Settings.Count)
        {
            float targetRotationAngle = CustomRotationAngles[SettingsIndex];
            // Rotation is about RotationAxis only: with the default up axis and an angle of 90,
            // the knob gets local Euler angles (0, 90, 0).
            KnobMesh.localEulerAngles = RotationAxis * targetRotationAngle;
            UpdateControlledGameObject(SettingsIndex);

            if (SettingsIndex != previousSettingsIndex)
            {
                PlaySettingSwapSound();
                previousSettingsIndex = SettingsIndex;
            }
        }
    }

    private void UpdateControlledGameObject(int settingIndex)
    {
        if (ControlledGameObject != null)
        {
            ControlledGameObject.SetActive(GameObjectEnableFlags[settingIndex]);
        }
    }

    private void PlaySettingSwapSound()
    {
        if (SettingSwapSound != null && SettingSwapSound.Clips.Count > 0)
        {
            AudioClip clip = SettingSwapSound.Clips[Random.Range(0, SettingSwapSound.Clips.Count)];
            AudioSource.PlayClipAtPoint(clip, transform.position, Random.Range(SettingSwapSound.VolumeRange.x, SettingSwapSound.VolumeRange.y));
        }   
    }
}
