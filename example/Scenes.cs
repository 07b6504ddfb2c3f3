// The host's part: each scene builds a script's objects as its prefab would and sends them the engine's
// messages. The example's commands and the tests both run through these scenes.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FistVR;
using Sellelia;
using UnityEngine;

/// <summary>
/// Holds the scene's objects in the order they were added, which is the order every message reaches
/// them. Begin must run once before any Frame.
/// </summary>
public class Scene
{
    private readonly List<GameObject> objects = new List<GameObject>();

    public Scene()
    {
        // Time is static and shared by all scenes, so each new scene restarts the clock at zero.
        Time.time = 0f;
        Time.deltaTime = 0f;
    }

    public GameObject Add(string name, GameObject parent = null)
    {
        GameObject gameObject = new GameObject(name);
        // Parenting happens at creation, before any local values are set, because setting the
        // parent keeps the local values as they are.
        gameObject.transform.parent = parent?.transform;
        objects.Add(gameObject);
        return gameObject;
    }

    public void Begin()
    {
        // Every object gets Awake before any object gets Start.
        Send("Awake");
        Send("Start");
    }

    public void Frame(float deltaTime)
    {
        // deltaTime is set before time is summed, so frames of 0.25 and 0.5 leave time at 0.75.
        Time.deltaTime = deltaTime;
        Time.time += deltaTime;
        // All Update calls finish before any LateUpdate.
        Send("Update");
        Send("LateUpdate");
    }

    private void Send(string message)
    {
        // Iterates a copy so that an object added during a message cannot break the loop.
        // Destroyed objects compare equal to null and are skipped, as are inactive ones. Only an
        // object's own flag is checked, not its parents'.
        foreach (GameObject gameObject in objects.ToArray())
        {
            if (gameObject != null && gameObject.activeSelf) gameObject.SendMessage(message);
        }
    }

    /// <summary>Rounded to two places.</summary>
    public static string F(float value) => (System.MathF.Round(value, 2) + 0f).ToString(CultureInfo.InvariantCulture);

    /// <summary>Angles in degrees, where 360 reads as 0.</summary>
    public static string V(Vector3 v) => "(" + Angle(v.x) + ", " + Angle(v.y) + ", " + Angle(v.z) + ")";

    /// <summary>
    /// Rounds before the modulo, so 359.999 becomes 360 and then 0. F adds 0, so a negative zero
    /// prints as 0.
    /// </summary>
    private static string Angle(float degrees) => F(System.MathF.Round(degrees, 2) % 360f);
}

public class LaserScene : Scene
{
    public readonly AdvanceLaserSightComponent Laser;
    /// <summary>
    /// Played is a static record shared by every scene, so counting starts at its present length
    /// and sounds from earlier scenes are never reported.
    /// </summary>
    private int soundsHeard = AudioSource.Played.Count;

    public LaserScene(List<float> angles, bool[] flags)
    {
        GameObject laser = Add("laser");
        Laser = laser.AddComponent<AdvanceLaserSightComponent>();
        Laser.Settings.AddRange(new[] { "off", "laser", "laser and light" });
        Laser.KnobMesh = Add("knob", laser).transform;
        Laser.ControlledGameObject = Add("light", laser);
        Laser.CustomRotationAngles = angles;
        Laser.GameObjectEnableFlags = flags;
        // The tests accept any click volume from 0.8 to 1.
        Laser.SettingSwapSound = new AudioEvent { VolumeRange = new Vector2(0.8f, 1f) };
        Laser.SettingSwapSound.Clips.Add(new AudioClip { name = "click" });
    }

    /// <summary>The sound is the one played since the last call.</summary>
    public string State()
    {
        // Only entries past the mark are reported, and the mark then moves to the end, so a second
        // call with no frame between reports none.
        string sound = string.Join(", ", AudioSource.Played.Skip(soundsHeard).Select(p => p.clip.name + " at volume " + F(p.volume)));
        soundsHeard = AudioSource.Played.Count;
        return "setting " + Laser.SettingsIndex + ": knob " + V(Laser.KnobMesh.localEulerAngles) + ", object "
            + (Laser.ControlledGameObject.activeSelf ? "on" : "off") + ", sound " + (sound == "" ? "none" : sound);
    }
}

public class TrailScene : Scene
{
    public readonly TrailRenderer Trail;

    public TrailScene(params Keyframe[] keys)
    {
        GameObject trail = Add("trail");
        Trail = trail.AddComponent<TrailRenderer>();
        trail.AddComponent<TrailFade>().FadeCurve = new AnimationCurve(keys);
    }

    /// <summary>
    /// Reads the first two alpha keys, so the gradient must already be set with at least two of
    /// them.
    /// </summary>
    public string State() => "time " + F(Time.time) + ": alpha " + F(Trail.colorGradient.alphaKeys[0].alpha) + " to " + F(Trail.colorGradient.alphaKeys[1].alpha);
}

public class DiceScene : Scene
{
    public readonly ParticleSystem Effect;
    private readonly GameObject die;
    private int playsSeen;

    public DiceScene()
    {
        die = Add("die");
        DiceFaceDetector detector = die.AddComponent<DiceFaceDetector>();
        detector.faceOneMarker = Add("face one", die).transform;
        detector.effect = Add("effect", die).AddComponent<ParticleSystem>();
        Effect = detector.effect;
    }

    /// <summary>One frame 0.5 s on, with the die tilted that many degrees from upright.</summary>
    public string Roll(float tilt)
    {
        // The die has no parent, so this world rotation is also its local one; the tilt turns it
        // about x away from upright.
        die.transform.rotation = Quaternion.Euler(tilt, 0f, 0f);
        Frame(0.5f);
        // A play in this frame shows as PlayCount rising past the count seen after the previous
        // roll.
        bool played = Effect.PlayCount > playsSeen;
        playsSeen = Effect.PlayCount;
        return "time " + F(Time.time) + ", tilt " + F(tilt) + ": " + (played ? "played" : "-");
    }
}

public class SafetyScene : Scene
{
    public readonly Handgun Gun;
    public readonly HandgunExternalSafety Safety;
    public readonly FVRViveHand Hand;

    public SafetyScene(bool engaged)
    {
        GameObject gun = Add("handgun");
        Gun = gun.AddComponent<Handgun>();
        // Set before Begin, so the gun is already in this state when Awake and Start run.
        Gun.IsSafetyEngaged = engaged;
        GameObject lever = Add("safety", gun);
        Safety = lever.AddComponent<HandgunExternalSafety>();
        Safety.Weapon = Gun;
        Safety.SafetySwitch = Add("switch", lever).transform;
        Safety.Axis = FVRPhysicalObject.Axis.X;
        Safety.InterpStyle = FVRPhysicalObject.InterpStyle.Rotation;
        // The on and off positions are degrees about X, so the switch reads (0, 0, 0) when engaged
        // and (45, 0, 0) when disengaged.
        Safety.SafetyOnPosition = 0f;
        Safety.SafetyOffPosition = 45f;
        Hand = Add("hand").AddComponent<FVRViveHand>();
    }

    public string State() => "safety " + (Gun.IsSafetyEngaged ? "on" : "off") + ", switch " + V(Safety.SafetySwitch.localEulerAngles);
}

public class QuickbeltScene : Scene
{
    public readonly GameObject SlotObject;
    public readonly FVRQuickBeltSlot Slot;
    public readonly FVRPhysicalObject A, B;

    public QuickbeltScene()
    {
        // The slot object is added first, so its scripts get each message before either gun's.
        SlotObject = Add("slot");
        Slot = SlotObject.AddComponent<FVRQuickBeltSlot>();
        SlotObject.AddComponent<QBScaler>().EnableDebugLogging = true;
        A = Gun("A");
        B = Gun("B");
        // The sling body sits on its own object, outside A's hierarchy, and is tied to A only
        // through DependantRBs; State lists it after A's own bodies.
        A.DependantRBs = new[] { Add("A sling").AddComponent<Rigidbody>() };
    }

    private FVRPhysicalObject Gun(string name)
    {
        GameObject gun = Add(name);
        FVRPhysicalObject physicalObject = gun.AddComponent<FVRPhysicalObject>();
        physicalObject.RootRigidbody = gun.AddComponent<Rigidbody>();
        // Each gun has a root body on itself and a second on a child, so both levels show in
        // State.
        Add(name + " part", gun).AddComponent<Rigidbody>();
        return physicalObject;
    }

    /// <summary>A or B goes into the slot, - empties it, off and on set the slot's object, destroy destroys what it holds.</summary>
    public void Do(string frame)
    {
        // Each command changes the slot first and then runs one 0.1 s frame, so the scripts see
        // the change in that frame.
        if (frame == "A" || frame == "B") Slot.CurObject = frame == "A" ? A : B;
        else if (frame == "-") Slot.CurObject = null;
        else if (frame == "off" || frame == "on") SlotObject.SetActive(frame == "on");
        else if (frame != "destroy") throw new System.ArgumentException("unknown frame " + frame);
        else if (Slot.CurObject != null)
        {
            // Destroying the gun destroys its child part as well. The slot is cleared by hand, and
            // destroy on an empty slot only runs the frame.
            Object.Destroy(Slot.CurObject.gameObject);
            Slot.CurObject = null;
        }
        Frame(0.1f);
    }

    /// <summary>
    /// A destroyed gun compares equal to null and drops out, so after "A destroy B -" only B is
    /// listed. Each gun lists its bodies in children, inactive ones included, then its
    /// DependantRBs. The x scale stands for the whole scale.
    /// </summary>
    public string State() => "slot " + (Slot.CurObject != null ? Slot.CurObject.name : "empty") + (SlotObject.activeSelf ? "" : " (off)")
        + string.Concat(new[] { A, B }.Where(gun => gun != null).Select(gun => " | " + gun.name + " scale " + F(gun.transform.localScale.x) + ": "
            + string.Join(", ", gun.GetComponentsInChildren<Rigidbody>(true).Concat(gun.DependantRBs ?? new Rigidbody[0])
                .Select(body => body.name + (body.isKinematic ? " kinematic" : " free")))));
}

public class QuickboltScene : Scene
{
    public readonly ClosedBoltWeapon Gun;
    public readonly ClosedBoltQBFixed Quickbolt;
    public readonly FVRViveHand Right, Left;

    public QuickboltScene(bool streamlined)
    {
        GameObject gun = Add("gun");
        Gun = gun.AddComponent<ClosedBoltWeapon>();
        Gun.RootRigidbody = gun.AddComponent<Rigidbody>();
        // The gun's root body starts kinematic.
        Gun.RootRigidbody.isKinematic = true;
        Gun.Bolt = Add("bolt", gun).AddComponent<ClosedBolt>();
        Gun.AltGrip = Add("grip", gun).AddComponent<FVRInteractiveObject>();
        // ClosedBoltQBFixed sits on the gun's own object after the weapon, so each message reaches
        // the weapon first.
        Quickbolt = gun.AddComponent<ClosedBoltQBFixed>();
        Quickbolt.ClosedBoltWeapon = Gun;
        // The right hand holds the gun and the left holds the grip, and each hand is told about
        // the other.
        Right = Hand("right", Gun, streamlined);
        Left = Hand("left", Gun.AltGrip, streamlined);
        Right.OtherHand = Left;
        Left.OtherHand = Right;
        // GM.Options is shared across scenes, so each scene sets the mode anew: Standard when
        // streamlined, Quickbolting otherwise.
        GM.Options.QuickbeltOptions.BoltActionModeSetting = streamlined ? QuickbeltOptions.BoltActionMode.Standard : QuickbeltOptions.BoltActionMode.Quickbolting;
    }

    private FVRViveHand Hand(string name, FVRInteractiveObject held, bool streamlined)
    {
        FVRViveHand hand = Add(name).AddComponent<FVRViveHand>();
        hand.IsInStreamlinedMode = streamlined;
        // Both calls run before Begin, so the hold is in place when Awake and Start run.
        held.BeginInteraction(hand);
        hand.ForceSetInteractable(held);
        return hand;
    }

    /// <summary>One frame 0.1 s on: - or tokens joined by +, each by, touch, back, fwd, turn or trigger.</summary>
    public void Do(string frame)
    {
        // Input is rebuilt every frame, so a button counts as down and pressed only in a frame
        // that names it.
        Right.Input = new HandInput();
        Left.Input = new HandInput();
        foreach (string token in frame.Split('+'))
        {
            switch (token)
            {
                case "-": break;
                case "by": Left.Input.BYButtonDown = Left.Input.BYButtonPressed = true; break;
                case "touch":
                    // The touchpad is held and pushed fully to the right (axes 1, 0).
                    Right.Input.TouchpadDown = Right.Input.TouchpadPressed = true;
                    Right.Input.TouchpadAxes = Vector2.right;
                    break;
                // The bolt position is set directly, not moved over several frames.
                case "back": Gun.Bolt.CurPos = ClosedBolt.BoltPos.Rear; break;
                case "fwd": Gun.Bolt.CurPos = ClosedBolt.BoltPos.Forward; break;
                // Adds 10 degrees about world y on top of the left hand's current rotation; the
                // hand has no parent, so world and local agree.
                case "turn": Left.transform.rotation = Quaternion.Euler(0f, 10f, 0f) * Left.transform.rotation; break;
                case "trigger": Right.Input.TriggerPressed = true; break;
                default: throw new System.ArgumentException("unknown token " + token);
            }
        }
        // All tokens of the frame are applied first, then one 0.1 s frame runs.
        Frame(0.1f);
    }

    public string State() => "gun held by " + Holder(Gun) + ", bolt held by " + Holder(Gun.Bolt) + ", bolt " + Gun.Bolt.CurPos
        + ", gun rotation " + V(Gun.transform.localEulerAngles) + ", triggered up " + (Gun.m_hasTriggeredUpSinceBegin ? "yes" : "no");

    /// <summary>
    /// An object that no hand holds reads none.
    /// </summary>
    private static string Holder(FVRInteractiveObject obj) => obj.m_hand != null ? obj.m_hand.name : "none";
}
