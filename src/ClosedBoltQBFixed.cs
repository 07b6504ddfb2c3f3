/*
 * Lets the hand holding a closed-bolt weapon grab the bolt directly, cycle it, and then be given
 * the weapon back, while the gun's orientation is held steady. Update runs a two-state machine.
 * While idle, it watches for a start input; when one comes, it takes the weapon out of the hand
 * and gives the hand the bolt. While active, it waits for the bolt to leave forward and return,
 * then swaps back and starts a cooldown timer. LateUpdate reads the same flags and timer to pin or
 * ease the weapon's rotation, so it relies on Update having run earlier in the frame.
 */
using FistVR;
using UnityEngine;

public class ClosedBoltQBFixed : MonoBehaviour
{
    [Tooltip("The closed-bolt firearm component to apply quickbolting to.")]
    public ClosedBoltWeapon ClosedBoltWeapon;

    [Header("Straight Pull Settings")]
    [Tooltip("If enabled, quickbolting is restricted strictly to non-reciprocating manual actions.")]
    public bool QuickboltOnlyOnStraightPull = false;

    [Header("Stabilization Settings")]
    [Tooltip("Maintains weapon alignment while the hand is cycling the bolt.")]
    public bool StabilizeGunWhileQuickbolting = true;

    [Tooltip("Time in seconds that stabilization remains active after quickbolting completes.")]
    public float PostQuickboltStabilizeTime = 0.25f;

    [Header("Quickbolt Hold Settings")]
    [Tooltip("Optional downward local velocity threshold used when pulling the hand backward.")]
    public float PullBackThreshold = -0.15f;

    /// <summary>
    /// True from the hand-over to the bolt until the bolt is released or has closed again.
    /// </summary>
    private bool _isQuickboltingActive = false;
    /// <summary>
    /// Set once the bolt has been seen away from forward, so its return to forward can be told
    /// apart from the forward position it started in.
    /// </summary>
    private bool _hasBoltBeenOpened = false;
    private bool _hasAltGripReference = false;
    /// <summary>
    /// Weapon rotation relative to the off hand at hand-over; LateUpdate uses it to keep that same
    /// relative pose.
    /// </summary>
    private Quaternion _altGripToGunRotation = Quaternion.identity;
    private Quaternion _lastStableRotation = Quaternion.identity;

    /// <summary>
    /// Counts down after a completed cycle; while it is above zero, LateUpdate keeps easing the
    /// rotation.
    /// </summary>
    private float _cooldownTimer = 0f;

    public void Update()
    {
        if (ClosedBoltWeapon == null || ClosedBoltWeapon.Bolt == null)
        {
            return;
        }

        // With this option set, weapons flagged ReciprocatesOnShot are skipped entirely.
        if (QuickboltOnlyOnStraightPull && ClosedBoltWeapon.ReciprocatesOnShot)
        {
            return;
        }

        FVRViveHand gunHand = ClosedBoltWeapon.m_hand;
        FVRViveHand boltHand = ClosedBoltWeapon.Bolt.m_hand;

        // With no hand on either the weapon or the bolt, all state is dropped so that a later grab
        // starts clean.
        if (gunHand == null && boltHand == null)
        {
            _isQuickboltingActive = false;
            _hasBoltBeenOpened = false;
            _hasAltGripReference = false;
            _cooldownTimer = 0f;
            return;
        }

        // Clamped so the timer ends at exactly zero, which LateUpdate uses as its stop test.
        if (_cooldownTimer > 0f)
        {
            _cooldownTimer -= Time.deltaTime;
            if (_cooldownTimer < 0f)
            {
                _cooldownTimer = 0f;
            }
        }

        if (!_isQuickboltingActive)
        {
            // A cycle can only begin with the gun in a hand, not held only by its alternate grip,
            // and with the bolt closed. It also needs the off hand on the AltGrip or the weapon to
            // be shoulder-stabilized.
            if (gunHand != null && !ClosedBoltWeapon.IsAltHeld && ClosedBoltWeapon.Bolt.CurPos == ClosedBolt.BoltPos.Forward)
            {
                bool isOffHandGripping = ClosedBoltWeapon.AltGrip != null && ClosedBoltWeapon.AltGrip.IsHeld && ClosedBoltWeapon.AltGrip.m_hand != null;

                if (isOffHandGripping || ClosedBoltWeapon.IsShoulderStabilized())
                {
                    bool shouldTransferInput = false;

                    // In streamlined mode, any of three inputs starts a cycle. One is a BY press
                    // this frame on the hand at the AltGrip. Another is the same press on the
                    // other hand while the weapon is shoulder-stabilized. The third is the other
                    // hand holding BY while the gun hand's local z velocity is below
                    // PullBackThreshold: with the default -0.15, a velocity of -0.2 qualifies and
                    // -0.1 does not.
                    if (gunHand.IsInStreamlinedMode)
                    {
                        if (isOffHandGripping && ClosedBoltWeapon.AltGrip.m_hand.Input.BYButtonDown)
                        {
                            shouldTransferInput = true;
                        }
                        else if (gunHand.OtherHand != null && ClosedBoltWeapon.IsShoulderStabilized() && gunHand.OtherHand.Input.BYButtonDown)
                        {
                            shouldTransferInput = true;
                        }
                        else if (gunHand.OtherHand != null && gunHand.OtherHand.Input.BYButtonPressed && gunHand.Input.VelLinearLocal.z < PullBackThreshold)
                        {
                            shouldTransferInput = true;
                        }
                    }
                    else
                    {
                        // Otherwise, touchpad input counts only in quickbolting mode or gun rig
                        // mode 2.
                        if (GM.Options.QuickbeltOptions.BoltActionModeSetting == QuickbeltOptions.BoltActionMode.Quickbolting || GM.Options.ControlOptions.UseGunRigMode2)
                        {
                            Vector2 touchAxes = gunHand.Input.TouchpadAxes;
                            // A touch counts as back when it is off-centre by more than 0.1 and
                            // within 45 degrees of +x. For example, (0.5, 0.3) is about 31 degrees
                            // and counts, while (0.1, 0.5) is about 79 degrees and does not.
                            bool isTouchBack = (touchAxes.magnitude > 0.1f && Vector2.Angle(touchAxes, Vector2.right) <= 45f);

                            // A fresh press in that direction starts the cycle at once; a press
                            // already held also needs the backward hand motion.
                            if (gunHand.Input.TouchpadDown && isTouchBack)
                            {
                                shouldTransferInput = true;
                            }
                            else if (gunHand.Input.TouchpadPressed)
                            {
                                if (isTouchBack && gunHand.Input.VelLinearLocal.z < PullBackThreshold)
                                {
                                    shouldTransferInput = true;
                                }
                            }
                        }
                    }

                    if (shouldTransferInput)
                    {
                        // Storing inverse(offHand) * gun means offHand * offset equals the gun's
                        // current rotation, so LateUpdate can reproduce this pose as the off hand
                        // moves.
                        if (isOffHandGripping)
                        {
                            _hasAltGripReference = true;
                            _altGripToGunRotation = Quaternion.Inverse(ClosedBoltWeapon.AltGrip.m_hand.transform.rotation) * ClosedBoltWeapon.transform.rotation;
                        }
                        else
                        {
                            _hasAltGripReference = false;
                        }

                        _lastStableRotation = ClosedBoltWeapon.transform.rotation;

                        gunHand.Buzz(gunHand.Buzzer.Buzz_BeginInteraction);
                        gunHand.HandMadeGrabReleaseSound();

                        // The weapon is released from the hand before the bolt begins interaction
                        // with it, so the hand ends up holding only the bolt.
                        gunHand.EndInteractionIfHeld(ClosedBoltWeapon);
                        ClosedBoltWeapon.EndInteraction(gunHand);

                        ClosedBoltWeapon.Bolt.BeginInteraction(gunHand);
                        gunHand.ForceSetInteractable(ClosedBoltWeapon.Bolt);

                        _isQuickboltingActive = true;
                        _hasBoltBeenOpened = false;
                        _cooldownTimer = 0f;
                    }
                }
            }
        }
        else
        {
            // Letting go of the bolt mid-cycle ends the cycle without returning the weapon to the
            // hand.
            if (boltHand == null)
            {
                _isQuickboltingActive = false;
                _hasBoltBeenOpened = false;
                _hasAltGripReference = false;
                _cooldownTimer = 0f;
                return;
            }

            if (ClosedBoltWeapon.Bolt.CurPos != ClosedBolt.BoltPos.Forward)
            {
                _hasBoltBeenOpened = true;
            }

            if (_hasBoltBeenOpened && ClosedBoltWeapon.Bolt.CurPos == ClosedBolt.BoltPos.Forward)
            {
                boltHand.Buzz(boltHand.Buzzer.Buzz_BeginInteraction);
                boltHand.HandMadeGrabReleaseSound();

                // This reverses the hand-over: the bolt is released, then the weapon is taken and
                // forced as the hand's interactable.
                ClosedBoltWeapon.Bolt.EndInteraction(boltHand);
                ClosedBoltWeapon.BeginInteraction(boltHand);

                boltHand.ForceSetInteractable(ClosedBoltWeapon);

                // When the trigger is not held at hand-back, the weapon's
                // m_hasTriggeredUpSinceBegin flag is set directly.
                if (!boltHand.Input.TriggerPressed)
                {
                    ClosedBoltWeapon.m_hasTriggeredUpSinceBegin = true;
                }

                _isQuickboltingActive = false;
                _hasBoltBeenOpened = false;
                _cooldownTimer = PostQuickboltStabilizeTime;
            }
        }
    }

    public void LateUpdate()
    {
        if (!StabilizeGunWhileQuickbolting || ClosedBoltWeapon == null)
        {
            return;
        }

        if (!(_isQuickboltingActive || _cooldownTimer > 0f))
        {
            return;
        }

        // Rotation is only written when the root body is missing or kinematic; a non-kinematic
        // body is left to physics.
        if (ClosedBoltWeapon.RootRigidbody != null && !ClosedBoltWeapon.RootRigidbody.isKinematic)
        {
            return;
        }

        Quaternion targetRotation;
        // The off hand is followed only if it was on the AltGrip at hand-over and still is.
        // Otherwise the rotation saved at hand-over, or the last one written, is held.
        if (_hasAltGripReference && ClosedBoltWeapon.AltGrip != null && ClosedBoltWeapon.AltGrip.m_hand != null)
        {
            targetRotation = ClosedBoltWeapon.AltGrip.m_hand.transform.rotation * _altGripToGunRotation;
        }
        else
        {
            targetRotation = _lastStableRotation;
        }

        if (_isQuickboltingActive)
        {
            ClosedBoltWeapon.transform.rotation = targetRotation;
            _lastStableRotation = targetRotation;
        }
        else if (_cooldownTimer > 0f && PostQuickboltStabilizeTime > 0f)
        {
            // t runs from 0 to 1 as the timer empties, and Slerp moves from the target toward the
            // weapon's own rotation, so control fades back. With the default 0.25 and 0.2 left, t
            // is 0.2 and SmoothStep gives 0.104. The result is then about 10% of the way from the
            // target to the current rotation.
            float t = 1f - Mathf.Clamp01(_cooldownTimer / PostQuickboltStabilizeTime);
            float smoothT = Mathf.SmoothStep(0f, 1f, t);

            ClosedBoltWeapon.transform.rotation = Quaternion.Slerp(targetRotation, ClosedBoltWeapon.transform.rotation, smoothT);
            _lastStableRotation = ClosedBoltWeapon.transform.rotation;
        }
    }
}
