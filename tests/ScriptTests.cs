/*
 * Drives each scene through Begin, frames and commands, then checks the state strings the scenes
 * print, or single values read from their objects. Helpers build and begin a scene and replay a
 * list of frames. Each test then compares the result with worked expectations such as angles,
 * alphas, sounds and which hand holds what. The shared static time, sound record and options are
 * reset or marked by each new scene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// One class, so that tests never share the engine's static time and sound record at the same time.
public class ScriptTests
{
    private static LaserScene Laser(float[] angles, bool[] flags)
    {
        LaserScene scene = new LaserScene(new List<float>(angles), flags);
        scene.Begin();
        return scene;
    }

    [Fact]
    public void LaserKnobObjectAndSoundFollowTheSetting()
    {
        LaserScene scene = Laser(new[] { 0f, 45f, 90f }, new[] { false, true, true });
        // A click is already heard after Begin for setting 0. The pattern accepts any volume from
        // 0.8 to 1.
        Assert.Matches(@"^setting 0: knob \(0, 0, 0\), object off, sound click at volume (0\.[89]\d*|1)$", scene.State());
        scene.Laser.SettingsIndex = 1;
        scene.Frame(0.1f);
        Assert.Matches(@"^setting 1: knob \(0, 45, 0\), object on, sound click at volume (0\.[89]\d*|1)$", scene.State());
    }

    [Fact]
    public void LaserSoundPlaysOnlyOnAChangeAndMismatchedCountsLeaveKnobAndObject()
    {
        LaserScene scene = Laser(new[] { 0f, 45f, 90f }, new[] { true, false, true });
        // This first call takes the start click, so the frame without a change that follows must
        // report none.
        scene.State();
        scene.Frame(0.1f);
        Assert.EndsWith("sound none", scene.State());

        // Two angles or two flags against three settings leave the knob at 0 and play no sound.
        // The object stays on because a GameObject starts active and nothing touched it.
        foreach (LaserScene mismatched in new[] { Laser(new[] { 0f, 45f }, new[] { false, true, true }), Laser(new[] { 0f, 45f, 90f }, new[] { false, true }) })
        {
            mismatched.Laser.SettingsIndex = 1;
            mismatched.Frame(0.1f);
            Assert.Equal("setting 1: knob (0, 0, 0), object on, sound none", mismatched.State());
        }
    }

    [Fact]
    public void TrailAlphaFollowsTheCurveAtTheSummedTimeInWhite()
    {
        TrailScene scene = new TrailScene(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
        scene.Begin();
        scene.Frame(0.25f);
        scene.Frame(0.5f);
        // Time is 0.25 + 0.5 = 0.75, and the curve falls linearly from 1 at 0 to 0 at 1, giving
        // 0.25 on both keys.
        Assert.Equal("time 0.75: alpha 0.25 to 0.25", scene.State());
        Assert.All(scene.Trail.colorGradient.colorKeys, key => Assert.Equal(Color.white, key.color));
    }

    private static string[] Rolls(params float[] tilts)
    {
        DiceScene scene = new DiceScene();
        scene.Begin();
        // Keeps only the part after ": ", that is played or -.
        return tilts.Select(tilt => scene.Roll(tilt).Split(": ")[1]).ToArray();
    }

    [Fact]
    public void DiceEffectPlaysFaceUpOnceTheCooldownFromTimeZeroHasPassed()
    {
        // Rolls come at 0.5, 1 and 1.5 s with nothing played; the fourth, at 2 s, plays.
        Assert.Equal(new[] { "-", "-", "-", "played" }, Rolls(0f, 0f, 0f, 0f));
    }

    [Fact]
    public void DiceThresholdAndCooldownSincePlay()
    {
        // After the first three, 26 degrees at 2 s does not play and 25 degrees at 2.5 s does. The
        // upright rolls at 3, 3.5 and 4 s stay silent, and the one at 4.5 s plays.
        Assert.Equal(new[] { "-", "played", "-", "-", "-", "played" }, Rolls(0f, 0f, 0f, 26f, 25f, 0f, 0f, 0f, 0f).Skip(3));
    }

    [Fact]
    public void SafetySwitchFollowsEachToggle()
    {
        SafetyScene scene = new SafetyScene(true);
        scene.Begin();
        Assert.Equal("safety on, switch (0, 0, 0)", scene.State());
        scene.Safety.SimpleInteraction(scene.Hand);
        Assert.Equal("safety off, switch (45, 0, 0)", scene.State());
    }

    [Fact]
    public void SafetySwitchShowsTheStateReadBackFromTheWeapon()
    {
        SafetyScene scene = new SafetyScene(false);
        scene.Begin();
        Assert.Equal("safety off, switch (45, 0, 0)", scene.State());
        // ToggleSafety engages the safety behind the script's back; the tap then disengages it, so
        // the switch again reads 45.
        scene.Gun.ToggleSafety();
        scene.Safety.SimpleInteraction(scene.Hand);
        Assert.Equal("safety off, switch (45, 0, 0)", scene.State());
    }

    private static QuickbeltScene Quickbelt(params string[] frames)
    {
        QuickbeltScene scene = new QuickbeltScene();
        scene.Begin();
        foreach (string frame in frames) scene.Do(frame);
        return scene;
    }

    /// <summary>
    /// Frozen means half scale with every body kinematic, the sling included. B has no sling.
    /// </summary>
    private const string AFrozen = "A scale 0.5: A kinematic, A part kinematic, A sling kinematic";
    private const string ARestored = "A scale 1: A free, A part free, A sling free";
    private const string BRestored = "B scale 1: B free, B part free";

    [Fact]
    public void QuickbeltShrinksAndFreezesAnEnteringObjectAndRestoresItOnLeaving()
    {
        QuickbeltScene scene = Quickbelt("A");
        Assert.Equal("slot A | " + AFrozen + " | " + BRestored, scene.State());
        // Index 1 is A part, after A's own body. Its local y is moved to 1 so that the restore on
        // leaving can be seen resetting it to 0.
        Transform part = scene.A.transform.GetComponentsInChildren<Rigidbody>(true)[1].transform;
        part.localPosition = new Vector3(0f, 1f, 0f);
        scene.Do("-");
        Assert.Equal("slot empty | " + ARestored + " | " + BRestored, scene.State());
        Assert.Equal(0f, part.localPosition.y);
    }

    /// <summary>
    /// B takes A's place and A is restored; turning the slot off restores A and turning it on
    /// freezes A again; destroying A removes it from the listing.
    /// </summary>
    [Theory]
    [InlineData("A B", "slot B | " + ARestored + " | B scale 0.5: B kinematic, B part kinematic")]
    [InlineData("A off", "slot A (off) | " + ARestored + " | " + BRestored)]
    [InlineData("A off on", "slot A | " + AFrozen + " | " + BRestored)]
    [InlineData("A destroy B -", "slot empty | " + BRestored)]
    public void QuickbeltSwapDisableAndDestroy(string frames, string expected)
    {
        Assert.Equal(expected, Quickbelt(frames.Split(' ')).State());
    }

    private static QuickboltScene Quickbolt(bool streamlined, string frames, bool straightPullOnly = false)
    {
        QuickboltScene scene = new QuickboltScene(streamlined);
        scene.Quickbolt.QuickboltOnlyOnStraightPull = straightPullOnly;
        scene.Gun.ReciprocatesOnShot = true;
        scene.Begin();
        foreach (string frame in frames.Split(' ')) scene.Do(frame);
        return scene;
    }

    [Fact]
    public void QuickboltHandsTheBoltToTheGunHandAndTheGunBackAfterACycle()
    {
        // One by frame hands the bolt to the right hand and leaves the gun to the left.
        QuickboltScene scene = Quickbolt(true, "by");
        Assert.Equal("gun held by none, bolt held by right, bolt Forward, gun rotation (0, 0, 0), triggered up no", scene.State());
        scene.Do("back");
        scene.Do("fwd");
        Assert.Equal("gun held by right, bolt held by none, bolt Forward, gun rotation (0, 0, 0), triggered up yes", scene.State());
    }

    [Fact]
    public void QuickboltKeepsTheGunWithTheOffHandThenBlendsBack()
    {
        QuickboltScene scene = Quickbolt(true, "by turn");
        // While quickbolting, the gun follows the left hand's 10 degree turn, and then its second
        // turn to 20.
        Assert.Equal(10f, scene.Gun.transform.localEulerAngles.y, 2);
        scene.Do("back");
        scene.Do("fwd+turn");
        Assert.Equal(20f, scene.Gun.transform.localEulerAngles.y, 2);
        scene.Do("turn");
        // The left hand is now at 30 degrees, and in one 0.1 s frame the gun moves from 20 to
        // 26.48, not the whole way.
        Assert.Equal(26.48f, scene.Gun.transform.localEulerAngles.y, 2);
    }

    /// <summary>
    /// In streamlined mode the bolt stays with the right hand a frame after by is released. Outside
    /// it, by does nothing and a touchpad push to the right hands over the bolt instead.
    /// QuickboltOnlyOnStraightPull keeps by from handing it over. A trigger held on the return
    /// frame still hands the gun back but leaves triggered up at no.
    /// </summary>
    [Theory]
    [InlineData(true, "by -", false, "gun held by none, bolt held by right")]
    [InlineData(false, "by", false, "gun held by right, bolt held by none")]
    [InlineData(false, "touch", false, "gun held by none, bolt held by right")]
    [InlineData(true, "by", true, "gun held by right, bolt held by none")]
    [InlineData(true, "by back fwd+trigger", false, "gun held by right, bolt held by none, bolt Forward, gun rotation (0, 0, 0), triggered up no")]
    public void QuickboltNeedsTheBoltToLeaveClassicTouchNoReciprocatingAndTriggerUp(bool streamlined, string frames, bool straightPullOnly, string expected)
    {
        Assert.StartsWith(expected, Quickbolt(streamlined, frames, straightPullOnly).State());
    }
}
