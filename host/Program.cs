// The start: plays Unity's part as host. It loads the scene (Scene.cs), then reads one command a
// line from stdin and runs the frames, the input and the UI clicks that Unity would hand the game.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the game without Unity, one text command per line, from standard input or any reader handed
/// to Run. Main first loads the scene, passing whether "--mobile" was given, because Execute and
/// Status read the dictionaries that the scene build fills. Run trims each line, splits it into
/// words and hands them to Execute. Execute sets player 0's buttons and axes, a key, a UI element
/// or the touch sticks, advances the engine, and then resets what it set. A command that cannot be
/// read, or that holds a number that does not parse, prints the usage text instead.
/// </summary>
public static class Program
{
    /// <summary>
    /// Printed once at start, and again whenever a command's word count or a number in it cannot be
    /// read.
    /// </summary>
    const string Usage =
        "commands: wait S | press B | hold B S | move X Z S | look X Y | key K | click NAME | set NAME V | status" +
        " | touch move X Z S | touch look X Y   (B: Action, SwitchWeapon, Buy; K: Escape, P, F2)";

    public static void Main(string[] args)
    {
        Scene.Load(args.Contains("--mobile"));
        Console.WriteLine("Loaded. " + Usage);
        Run(Console.In, Console.Out);
    }

    /// <summary>
    /// Takes any reader and writer, so a script or a test can drive the same loop as the console;
    /// the loop ends when ReadLine returns null at end of input.
    /// </summary>
    public static void Run(TextReader input, TextWriter output)
    {
        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines beginning with "#" are skipped, so a command script can carry
            // its own comments.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            try
            {
                // RemoveEmptyEntries treats runs of spaces as one separator; the line is non-empty
                // after trimming, so the array always has a first word for Execute's switch.
                if (!Execute(line.Split(' ', StringSplitOptions.RemoveEmptyEntries), output))
                    output.WriteLine(Usage);
            }
            catch (FormatException)
            {
                output.WriteLine(Usage);
            }
        }
    }

    /// <summary>
    /// Parses with the invariant culture, so "0.5" reads the same on every machine locale; anything
    /// else throws the FormatException that Run catches.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// Rewired's first player, whose buttons and axes the commands press and release.
    /// </summary>
    static Rewired.Player Player => Rewired.ReInput.players.GetPlayer(0);

    /// <summary>Runs one command; false when it cannot be read.</summary>
    public static bool Execute(string[] w, TextWriter output)
    {
        switch (w[0])
        {
            case "wait" when w.Length == 2:
                Engine.Run(F(w[1]));
                return true;
            case "press" when w.Length == 2:
                // The button is down for exactly one Engine.Step and then released, so the game
                // sees a single press.
                Player.SetButton(w[1], true);
                Engine.Step();
                Player.SetButton(w[1], false);
                return true;
            case "hold" when w.Length == 3:
                Player.SetButton(w[1], true);
                Engine.Run(F(w[2]));
                Player.SetButton(w[1], false);
                return true;
            case "move" when w.Length == 4:
                // X drives MoveHorizontal and Z drives MoveVertical for S seconds; both are zeroed
                // afterwards so the player stops.
                Player.SetAxis("MoveHorizontal", F(w[1]));
                Player.SetAxis("MoveVertical", F(w[2]));
                Engine.Run(F(w[3]));
                Player.SetAxis("MoveHorizontal", 0);
                Player.SetAxis("MoveVertical", 0);
                return true;
            case "look" when w.Length == 3:
                // The look axes hold their values for one frame only, so each look command turns
                // the view by a single frame's worth of input.
                Player.SetAxis("LookHorizontal", F(w[1]));
                Player.SetAxis("LookVertical", F(w[2]));
                Engine.Step();
                Player.SetAxis("LookHorizontal", 0);
                Player.SetAxis("LookVertical", 0);
                return true;
            // Enum.TryParse is called without ignoreCase here, so "escape" fails and the command
            // falls through to the usage text.
            case "key" when w.Length == 2 && Enum.TryParse(w[1], out KeyCode key):
                Input.ReleaseKey(key);
                Engine.Step();
                return true;
            case "click" when w.Length == 2:
                // A click needs a registered name and an object that is active in the hierarchy,
                // so a button inside a hidden panel counts as not shown. The click runs no frame
                // of its own.
                if (Scene.Buttons.TryGetValue(w[1], out var button) && button.obj.activeInHierarchy)
                    button.onClick();
                else
                    output.WriteLine(w[1] + " is not shown");
                return true;
            case "set" when w.Length == 3:
                Set(w[1], w[2], output);
                return true;
            case "status" when w.Length == 1:
                Status(output);
                return true;
            case "touch" when w.Length == 5 && w[1] == "move":
                // Same shape as move, but it goes through the touch-stick entry point and is
                // zeroed after S seconds.
                PlayerMovement.Instance.MobileMove(new Vector2(F(w[2]), F(w[3])));
                Engine.Run(F(w[4]));
                PlayerMovement.Instance.MobileMove(Vector2.zero);
                return true;
            case "touch" when w.Length == 4 && w[1] == "look":
                PlayerMovement.Instance.MobileLook(new Vector2(F(w[2]), F(w[3])));
                Engine.Step();
                PlayerMovement.Instance.MobileLook(Vector2.zero);
                Engine.Step(); // the lift, so that the next drag starts afresh
                return true;
        }
        return false;
    }

    /// <summary>
    /// Unknown names leave target null, and null matches neither pattern, so they print the same
    /// "is not shown" as a hidden control. A toggle turns on only for "on", "true" or "1"; any
    /// other word turns it off.
    /// </summary>
    static void Set(string name, string value, TextWriter output)
    {
        Scene.Settings.TryGetValue(name, out UnityEngine.Object target);
        if (target is Slider slider && slider.gameObject.activeInHierarchy)
            slider.value = F(value);
        else if (target is Toggle toggle && toggle.gameObject.activeInHierarchy)
            toggle.isOn = value == "on" || value == "true" || value == "1";
        else
            output.WriteLine(name + " is not shown");
    }

    /// <summary>Prints what the HUD shows: the shown texts and panels, the player's pose.</summary>
    public static void Status(TextWriter output)
    {
        foreach (var (name, obj) in Scene.Hud)
        {
            GameObject go = obj is GameObject g ? g : ((Component)obj).gameObject;
            if (!go.activeInHierarchy || obj is Behaviour b && !b.enabled) continue;
            object value = Read(obj, "text") ?? Read(obj, "fillAmount") ?? Read(obj, "value");
            output.WriteLine(value == null ? "[" + name + "]" : name + ": " + Format(value));
        }
        output.WriteLine("buttons: " + string.Join(" ", Scene.Buttons.Where(b => b.Value.obj.activeInHierarchy).Select(b => b.Key)));
        if (PlayerMovement.Instance != null)
        {
            Transform player = PlayerMovement.Instance.transform;
            // localEulerAngles.x runs from 0 to 360, so 350 is mapped to -10. Adding 0f turns a
            // rounded -0 into 0, so the line prints "0" rather than "-0".
            float pitch = Camera.main.transform.localEulerAngles.x;
            output.WriteLine("player: " + player.position + " facing " + Format(Mathf.Round(player.eulerAngles.y) + 0f)
                + " pitch " + Format(Mathf.Round(pitch > 180f ? pitch - 360f : pitch) + 0f));
        }
    }

    /// <summary>
    /// Looks up a public property first, then a field, on the object's runtime type; if neither
    /// exists, or the value is null, the result is null and Status tries the next member name.
    /// </summary>
    static object Read(object obj, string member) =>
        obj.GetType().GetProperty(member)?.GetValue(obj) ?? obj.GetType().GetField(member)?.GetValue(obj);

    /// <summary>
    /// Floats print with at most two decimals in the invariant culture, so 0.666 becomes "0.67" and
    /// 2 becomes "2"; other values use ToString.
    /// </summary>
    static string Format(object value) => value is float f ? f.ToString("0.##", CultureInfo.InvariantCulture) : value.ToString();
}
