// The start: runs one script's scene from the command line, printing its state after each frame.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        // Exit code 0 on success and 2 when the arguments are malformed. A missing argument
        // surfaces as IndexOutOfRangeException, a bad number as FormatException, and an unknown
        // command, frame or token as ArgumentException. Any other exception is not caught.
        try
        {
            Run(args);
            return 0;
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
        {
            Console.Error.WriteLine(e.Message + " (the commands are in README.md)");
            return 2;
        }
    }

    /// <summary>
    /// Invariant culture makes "0.5" parse the same on every locale; commas never reach here
    /// because lists are split on them first.
    /// </summary>
    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    private static void Run(string[] args)
    {
        // Skips the command and its fixed arguments, leaving one entry per frame: laser has two
        // (angles, flags), trail and quickbolt one, the rest none. For "laser 0,45,90 0,1,1 1 2"
        // the frames are "1" and "2". Safety takes its count from args[2] and leaves frames
        // unread.
        string[] frames = args.Skip(args[0] == "laser" ? 3 : args[0] == "trail" || args[0] == "quickbolt" ? 2 : 1).ToArray();
        switch (args[0])
        {
            case "laser":
                // Angles are comma-separated degrees; a flag is true only when written as 1, so
                // "0,1,1" gives false, true, true.
                LaserScene laser = new LaserScene(args[1].Split(',').Select(Number).ToList(), args[2].Split(',').Select(f => f == "1").ToArray());
                laser.Begin();
                // The start line shows the state after Awake and Start, before any frame has run.
                Console.WriteLine("start: " + laser.State());
                foreach (string index in frames)
                {
                    // Each frame argument is a setting index applied before a 0.1 s frame, so the
                    // script sees the change in that frame's Update.
                    laser.Laser.SettingsIndex = int.Parse(index);
                    laser.Frame(0.1f);
                    Console.WriteLine(laser.State());
                }
                break;
            case "trail":
                // Keys are time:value pairs, e.g. "0:1,1:0" for a fall from 1 to 0 over one
                // second; a pair without a colon throws IndexOutOfRangeException.
                TrailScene trail = new TrailScene(args[1].Split(',').Select(k => new Keyframe(Number(k.Split(':')[0]), Number(k.Split(':')[1]))).ToArray());
                trail.Begin();
                foreach (string deltaTime in frames)
                {
                    // Here each frame argument is that frame's delta time in seconds.
                    trail.Frame(Number(deltaTime));
                    Console.WriteLine(trail.State());
                }
                break;
            case "dice":
                DiceScene dice = new DiceScene();
                dice.Begin();
                // Each argument is a tilt in degrees, and every roll advances time by 0.5 s.
                foreach (string tilt in frames) Console.WriteLine(dice.Roll(Number(tilt)));
                break;
            case "safety":
                // Only "on" starts the safety engaged.
                SafetyScene safety = new SafetyScene(args[1] == "on");
                safety.Begin();
                Console.WriteLine("awake: " + safety.State());
                // Taps call the interaction straight away, with no frame run between them.
                for (int tap = 1; tap <= int.Parse(args[2]); tap++)
                {
                    safety.Safety.SimpleInteraction(safety.Hand);
                    Console.WriteLine("tap " + tap + ": " + safety.State());
                }
                break;
            case "quickbelt":
                QuickbeltScene quickbelt = new QuickbeltScene();
                quickbelt.Begin();
                foreach (string frame in frames)
                {
                    quickbelt.Do(frame);
                    Console.WriteLine(frame + ": " + quickbelt.State());
                }
                break;
            case "quickbolt":
                // Only "streamlined" puts the hands in streamlined mode; anything else selects
                // quickbolting.
                QuickboltScene quickbolt = new QuickboltScene(args[1] == "streamlined");
                quickbolt.Begin();
                foreach (string frame in frames)
                {
                    quickbolt.Do(frame);
                    Console.WriteLine(frame + ": " + quickbolt.State());
                }
                break;
            default:
                throw new ArgumentException("unknown command " + args[0]);
        }
    }
}
