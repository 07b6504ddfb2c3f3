/*
 * Makes a separate part act as a handgun's safety switch. A simple interaction toggles the
 * weapon's safety, then poses the switch mesh to match the state read back from the weapon.
 */
using FistVR;
using UnityEngine;

public class HandgunExternalSafety : FVRInteractiveObject
{
    [Header("Weapon & Transform Settings")]
    public Handgun Weapon;
    public Transform SafetySwitch;
    
    [Header("Animation Settings")]
    public FVRPhysicalObject.Axis Axis;
    public FVRPhysicalObject.InterpStyle InterpStyle;
    [Header("Positions (Rotation or Translation values)")]
    public float SafetyOnPosition;
    public float SafetyOffPosition;

    public override void Awake()
    {
        base.Awake();
        
        // Poses the switch on load so it matches the safety state from the start.
        UpdateSwitchVisual();
    }

    public override void SimpleInteraction(FVRViveHand hand)
    {
        base.SimpleInteraction(hand);
        ToggleSafetyState();
    }

    private void ToggleSafetyState()
    {
        if (Weapon != null)
        {
            Weapon.ToggleSafety();
            UpdateSwitchVisual();
        }
    }

    private void UpdateSwitchVisual()
    {
        if (Weapon == null || SafetySwitch == null) return;
        // The position comes from the weapon's reported state after the toggle, so the visual
        // follows whatever state results.
        float targetPos = Weapon.IsSafetyEngaged ? SafetyOnPosition : SafetyOffPosition;
        Weapon.SetAnimatedComponent(SafetySwitch, targetPos, InterpStyle, Axis);
    }
}
