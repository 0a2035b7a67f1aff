/*
 * Loads the Carriers assembly into Host, then reads standard input line by line until it ends.
 * Each non-blank line is split on spaces and tabs, and the words go to Execute, which either
 * changes the world or prints it. A false return prints an error that echoes the trimmed line.
 * When input runs out, every script is aborted and the program exits with 0.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using GTA;
using GTA.Math;
using StandIn;

/// <summary>
/// Does the game host's part: creates every Script class in Carriers.dll, then runs the commands
/// read from standard input, one a line (at X Y Z, press NAME, wait SECONDS, show, abort).
/// </summary>
public static class CarrierHost
{
    public static int Main()
    {
        Host.Output = Console.WriteLine;
        Host.Start(Assembly.Load("Carriers"));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0 && !Execute(words))
            {
                Console.WriteLine("error: can't run \"" + line.Trim() + "\"");
            }
        }
        Host.AbortAll();
        return 0;
    }

    private static bool Execute(string[] words)
    {
        // Every word after the command is parsed up front, even for press. A word that fails to
        // parse becomes NaN, so numbersValid is false if any argument is bad: "at 1 x 3" gives [1,
        // NaN, 3] and is rejected.
        float[] numbers = words.Skip(1).Select(word => ParseNumber(word)).ToArray();
        bool numbersValid = numbers.All(number => !float.IsNaN(number));
        Control control;
        switch (words[0])
        {
            case "at":
                // Exactly three valid numbers are required, so "at 1 2" and "at 1 2 3 4" both
                // fail.
                if (numbers.Length != 3 || !numbersValid)
                {
                    return false;
                }
                Game.Player.Character.Position = new Vector3(numbers[0], numbers[1], numbers[2]);
                return true;
            case "press":
                // Enum.TryParse also accepts numeric strings such as "9999", so IsDefined is what
                // rejects values that match no named Control member.
                if (words.Length != 2 || !Enum.TryParse(words[1], out control) || !Enum.IsDefined(typeof(Control), control))
                {
                    return false;
                }
                Host.Press(control);
                return true;
            case "wait":
                // Negative durations are refused; zero is allowed.
                if (numbers.Length != 1 || !numbersValid || numbers[0] < 0f)
                {
                    return false;
                }
                // Seconds become whole milliseconds by truncation: "wait 1.5" runs 1500 ms, while
                // "wait 0.0004" runs 0 ms.
                Host.Run((int)(numbers[0] * 1000f));
                return true;
            case "show":
                if (words.Length != 1)
                {
                    return false;
                }
                Show();
                return true;
            case "abort":
                if (words.Length != 1)
                {
                    return false;
                }
                Host.AbortAll();
                return true;
            default:
                return false;
        }
    }

    private static float ParseNumber(string word)
    {
        float number;
        // The invariant culture makes "1.5" parse the same way under any locale; NaN is the
        // failure value that Execute checks for.
        return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : float.NaN;
    }

    /// <summary>
    /// Prints the world as it stands after the last frame.
    /// </summary>
    private static void Show()
    {
        Console.WriteLine("time " + Game.GameTime + " ms, player at " + Game.Player.Character.Position);
        Console.WriteLine("ipls: " + (Host.Ipls.Count == 0 ? "none" : string.Join(", ", Host.Ipls)));
        foreach (Blip blip in Host.Blips)
        {
            Console.WriteLine("blip \"" + blip.Name + "\" " + blip.Sprite + " " + blip.Color + (blip.IsShortRange ? " short range" : " long range") + " at " + blip.Position);
        }
        foreach (Entity entity in Host.Entities)
        {
            // Each entity prints on one line: its lowercased runtime type name, handle, model,
            // placement and flags, then sound, task, animation and seat parts, each only when set.
            string line = entity.GetType().Name.ToLowerInvariant() + " #" + entity.Handle + " " + entity.Model + " at " + entity.Position + " rotation " + entity.Rotation
                + " frozen=" + entity.IsPositionFrozen + " invincible=" + entity.IsInvincible + " collision=" + entity.IsCollisionEnabled + " dynamic=" + entity.IsDynamic;
            string sound = Host.SoundOn(entity);
            line += sound == null ? "" : " sound=" + sound;
            // TaskSpeed is formatted with the invariant culture so the decimal separator is always
            // a dot.
            line += entity.TaskTarget == null ? "" : " task=to " + entity.TaskTarget.Value + " at " + entity.TaskSpeed.ToString(CultureInfo.InvariantCulture) + "/s";
            line += entity.Animation == null ? "" : " animation=" + entity.Animation;
            Ped ped = entity as Ped;
            // The seat part appears only for a Ped that is currently in a vehicle.
            line += ped == null || ped.CurrentVehicle == null ? "" : " seat=" + ped.Seat + " of #" + ped.CurrentVehicle.Handle;
            Console.WriteLine(line);
        }
        foreach (Marker marker in Host.Markers)
        {
            Console.WriteLine("marker " + marker.Type + " at " + marker.Position + " " + marker.Color.Name);
        }
        if (Host.HelpText != null)
        {
            Console.WriteLine("help: " + Host.HelpText);
        }
    }
}
