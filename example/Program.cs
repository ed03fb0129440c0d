// Starts the game the way the engine would, with scene 0, and takes typed commands, one a line, until
// the input ends or the game quits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using MoreMountains.NiceVibrations;
using TabTale.Plugins.PSDK;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        Scenes.Register();
        Host.Start();
        string line;
        // QuitRequested is checked before each read, so once the game asks to quit no further line
        // is read; a null from ReadLine, meaning the input has ended, also stops the loop.
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            var output = Commands.Run(line);
            // An empty result means the command ran with nothing to report, so no blank line is
            // printed.
            if (output.Length > 0)
                Console.WriteLine(output);
        }
    }
}

/// <summary>
/// Turns one typed line into host input (presses, drags, clicks, text entry or a back press) or
/// into a text dump of the screen, and returns what to print.
/// </summary>
public static class Commands
{
    /// <summary>
    /// The finger's last world position, set by touch and advanced by drag. A drag with no touch
    /// before it starts from the origin, the default Vector3.
    /// </summary>
    private static Vector3 s_finger;

    public static string Run(string line)
    {
        // RemoveEmptyEntries makes repeated spaces harmless. A blank line gives no words, so
        // FirstOrDefault yields null and the null case returns nothing.
        var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // Uses invariant culture, so "1.5" parses the same under any locale. A missing word throws
        // IndexOutOfRangeException and a non-number throws FormatException; Run catches neither.
        Func<int, float> number = i => float.Parse(words[i], CultureInfo.InvariantCulture);
        switch (words.FirstOrDefault())
        {
            case null:
                return "";
            case "wait":
                Host.Run(number(1));
                return "";
            case "touch":
                // Only X and Y are given, so the touch lies on the z = 0 plane.
                Touch(new Vector3(number(1), number(2)));
                return "";
            case "drag":
                Drag(new Vector3(number(1), number(2)));
                return "";
            case "release":
                Host.Lift();
                Host.Frame();
                return "";
            case "click":
                // N counts matches from 1 in the order Active yields them. With a second word
                // missing, or no object having a Button, null goes to Host.Click, and its false
                // result gives the message.
                var button = Find(words[1], words.Length > 2 ? int.Parse(words[2]) : 1)?.GetComponent<Button>();
                return Host.Click(button) ? "" : "nothing to click: " + words[1];
            case "type":
                // Always takes the first match. The words after the name are joined with single
                // spaces, so the typed spacing is not kept.
                var field = Find(words[1], 1)?.GetComponent<TMP_InputField>();
                if (field == null)
                    return "no input field: " + words[1];
                field.text = string.Join(" ", words.Skip(2));
                return "";
            case "back":
                Host.PressBack();
                Host.Frame();
                return "";
            case "show":
                return Show();
            default:
                return "commands: wait S, touch X Y, drag X Y, release, click NAME [N], type NAME TEXT, back, show";
        }
    }

    public static void Touch(Vector3 world)
    {
        s_finger = world;
        // The world point is turned into a screen point through the camera tagged MainCamera.
        Host.Press(Camera.main.WorldToScreenPoint(world));
        Host.Frame();
    }

    /// <summary>
    /// Moves the finger to the world point at 6 units a second, a frame at a time.
    /// </summary>
    public static void Drag(Vector3 target)
    {
        // A do-while, so even a drag to the current point sends one move and runs one frame.
        do
        {
            // At most 0.1 units a step: from (0,0) to (1,0) takes ten moves and ten frames.
            // MoveTowards lands exactly on the target once it is within a step, and that ends the
            // loop.
            s_finger = Vector3.MoveTowards(s_finger, target, 0.1f);
            Host.Move(Camera.main.WorldToScreenPoint(s_finger));
            Host.Frame();
        }
        while (s_finger != target);
    }

    /// <summary>
    /// The n-th active object of that name, in the order show lists them.
    /// </summary>
    public static GameObject Find(string name, int n)
    {
        // Skip with a count of zero or less skips nothing, so any n below 1 acts as 1; fewer than
        // n matches gives null.
        return Active().Where(t => t.name == name).Skip(n - 1).FirstOrDefault()?.gameObject;
    }

    private static IEnumerable<Transform> Active()
    {
        // Roots come in the order FindObjectsOfType returns them, and each is walked depth-first
        // by Tree.
        var roots = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null);
        return roots.SelectMany(Tree);
    }

    private static IEnumerable<Transform> Tree(Transform t)
    {
        // Pre-order walk: a parent comes before its children. A child that is not activeSelf is
        // left out along with all of its descendants.
        yield return t;
        for (int i = 0; i < t.childCount; i++)
        {
            if (t.GetChild(i).gameObject.activeSelf)
            {
                foreach (var child in Tree(t.GetChild(i)))
                    yield return child;
            }
        }
    }

    private static string Path(Transform t)
    {
        // Gives names from the root down, for example "UI/MainMenu/Quit".
        return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
    }

    /// <summary>
    /// What the screen shows, object by object, then what the SDK and haptics stand-ins recorded.
    /// </summary>
    public static string Show()
    {
        var text = new StringBuilder();
        // GetComponentInParent on the parent checks the parent and its ancestors. So anything
        // below a Pin or Docking object gets no line of its own, and the pin's own line reports
        // its range and hint children.
        foreach (var t in Active().Where(t => t.parent == null || !t.parent.GetComponentInParent<Pin>() && !t.parent.GetComponentInParent<Docking>()))
        {
            var seen = string.Join(", ", t.GetComponents<Component>().Select(Describe).Where(s => s != null));
            // An object whose only component is its Transform and that has no children, such as
            // "Completed" or "LimitReached", is listed as "shown" while it is active.
            if (seen.Length == 0 && t.childCount == 0 && t.GetComponents<Component>().Length == 1)
                seen = "shown";
            // Containers with nothing to describe are left out.
            if (seen.Length > 0)
                text.AppendLine(Path(t) + ": " + seen);
        }
        var sdk = PSDKMgr.Instance;
        text.AppendLine("Interstitials: " + string.Join(", ", sdk.LocationManager.Shown));
        text.AppendLine("Rewarded videos: " + sdk.RewardedAds.ShownCount + ", banners " + (sdk.Banners.Visible ? "shown" : "hidden")
            + ", rate-us asked " + sdk.RateUs.Shows.Count + " times");
        foreach (var e in sdk.Analytics.Events)
            text.AppendLine("Event " + e.name + ": " + string.Join(", ", e.data.Select(p => p.Key + "=" + p.Value)));
        text.Append("Haptics: " + string.Join(", ", MMVibrationManager.Pulses));
        return text.ToString();
    }

    /// <summary>
    /// Each component of an object gets at most one phrase, from the first case it matches. Null
    /// means the component is not mentioned.
    /// </summary>
    private static string Describe(Component c)
    {
        switch (c)
        {
            case Text label:
                return "\"" + label.text + "\"";
            case TextMeshProUGUI label:
                return "\"" + label.text + "\"";
            case TMP_InputField field:
                return "[" + field.text + "]";
            case Button button:
                return button.IsInteractable() ? "button" : "button (off)";
            case CanvasGroup group:
                return "alpha " + group.alpha.ToString("0.##", CultureInfo.InvariantCulture);
            case ScrollRect scroll:
                return "scrolled to " + scroll.verticalNormalizedPosition.ToString("0.##", CultureInfo.InvariantCulture);
            case PullRope rope:
                // The cast to Vector2 drops z, so each point prints as x and y only.
                return (rope.IsDocked ? "docked rope " : "rope ") + string.Join(" ", rope.ConnectedPoints.Select(p => ((Vector2)p).ToString()));
            case Pin pin:
                return (pin.IsOn ? "pin lit" : "pin")
                    + (pin.GetComponentsInChildren<SpriteRenderer>().Any(r => r.name == "Range") ? ", range" : "")
                    + (pin.GetComponentsInChildren<ParticleSystem>().Any(p => p.name == "HintParticles") ? ", hint" : "");
            case Illustration _:
                return "illustration";
            // Any MeshRenderer is reported as the board; in Scenes, the Level object's renderer is
            // the one meant by this.
            case MeshRenderer _:
                return "board";
            case Tutorial demo:
                return "demo line " + string.Join(" ", demo.ConnectedPoints.Select(p => ((Vector2)p).ToString()));
            default:
                return null;
        }
    }
}
