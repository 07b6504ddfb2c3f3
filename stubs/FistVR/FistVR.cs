// Stand-in for the game's own classes (namespace FistVR), which no registry serves: a plain replacement
// holding only the members that src/ calls. Holding and letting go of interactables works for real; the
// hand's haptics and sounds only print what was asked of them, and the host sets the hand's input.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public class FVRInteractiveObject : MonoBehaviour
    {
        /// <summary>The hand holding this object, or null.</summary>
        public FVRViveHand m_hand;

        public bool IsHeld => m_hand != null;

        public virtual void Awake()
        {
        }

        public virtual void SimpleInteraction(FVRViveHand hand)
        {
        }

        public virtual void BeginInteraction(FVRViveHand hand) => m_hand = hand;

        public virtual void EndInteraction(FVRViveHand hand) => m_hand = null;
    }

    public class FVRPhysicalObject : FVRInteractiveObject
    {
        public enum Axis { X, Y, Z }

        public enum InterpStyle { Translation, Rotation }

        public Rigidbody RootRigidbody;
        public Rigidbody[] DependantRBs;
        /// <summary>The grip the off hand holds.</summary>
        public FVRInteractiveObject AltGrip;
        /// <summary>Set when the object is held by its alternate grip instead of its main one.</summary>
        public bool IsAltHeld;

        /// <summary>There is no player's head here for a stock to rest against.</summary>
        public bool IsShoulderStabilized() => false;

        /// <summary>Moves the part to value along the local axis, or turns it to value degrees about it.</summary>
        public void SetAnimatedComponent(Transform t, float value, InterpStyle interp, Axis axis)
        {
            Vector3 v = interp == InterpStyle.Translation ? t.localPosition : Vector3.zero;
            if (axis == Axis.X) v.x = value;
            else if (axis == Axis.Y) v.y = value;
            else v.z = value;
            if (interp == InterpStyle.Translation) t.localPosition = v;
            else t.localEulerAngles = v;
        }
    }

    public class ClosedBolt : FVRInteractiveObject
    {
        public enum BoltPos { Forward, Locked, Rear }

        public BoltPos CurPos = BoltPos.Forward;
    }

    public class ClosedBoltWeapon : FVRPhysicalObject
    {
        public ClosedBolt Bolt;
        public bool ReciprocatesOnShot;
        public bool m_hasTriggeredUpSinceBegin;
    }

    public class Handgun : FVRPhysicalObject
    {
        public bool IsSafetyEngaged;

        public void ToggleSafety() => IsSafetyEngaged = !IsSafetyEngaged;
    }

    /// <summary>One hand's controller state, set by the host each frame.</summary>
    public class HandInput
    {
        public bool BYButtonDown;
        public bool BYButtonPressed;
        public Vector2 TouchpadAxes;
        public bool TouchpadDown;
        public bool TouchpadPressed;
        public bool TriggerPressed;
        public Vector3 VelLinearLocal;
    }

    public class HapticBuzzer
    {
        public string Buzz_BeginInteraction = "begin interaction";
    }

    public class FVRViveHand : MonoBehaviour
    {
        public HandInput Input = new HandInput();
        public FVRViveHand OtherHand;
        public bool IsInStreamlinedMode;
        public HapticBuzzer Buzzer = new HapticBuzzer();
        private FVRInteractiveObject held;

        public void Buzz(string profile) => Console.WriteLine(name + " buzzes: " + profile);

        public void HandMadeGrabReleaseSound() => Console.WriteLine(name + " makes the grab sound");

        public void ForceSetInteractable(FVRInteractiveObject obj) => held = obj;

        public void EndInteractionIfHeld(FVRInteractiveObject obj)
        {
            if (held == obj) held = null;
        }
    }

    public class QuickbeltOptions
    {
        public enum BoltActionMode { Standard, Quickbolting }

        public BoltActionMode BoltActionModeSetting;
    }

    public class ControlOptions
    {
        public bool UseGunRigMode2;
    }

    public class GameOptions
    {
        public QuickbeltOptions QuickbeltOptions = new QuickbeltOptions();
        public ControlOptions ControlOptions = new ControlOptions();
    }

    public static class GM
    {
        public static GameOptions Options = new GameOptions();
    }

    public class FVRQuickBeltSlot : MonoBehaviour
    {
        /// <summary>The object sitting in the slot, or null.</summary>
        public FVRPhysicalObject CurObject;
    }

    public class LaserLightAttachment : MonoBehaviour
    {
        public List<string> Settings = new List<string>();
        public int SettingsIndex;
    }

    public class AudioEvent
    {
        public List<AudioClip> Clips = new List<AudioClip>();
        public Vector2 VolumeRange;
    }
}
