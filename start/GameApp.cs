/*
 * Drives the game without a player. The constructor starts the Backend and points GameSettings'
 * URLs and Remote at it before the scenes are registered, and Boot then loads the first registered
 * scene. Do turns each text command into what a tap, a keystroke or a menu button would cause: it
 * resolves a type name by reflection, picks the index-th live component of that type, and then
 * sets one of its InputFields, taps its colliders or invokes a method with converted arguments.
 * Changes reports the screen text that appeared since its previous call, and Dispose stops the
 * backend.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Server;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part for the game: starts the backend stand-in, registers the scenes, loads
/// scene 0 and runs frames; the player's taps arrive as typed commands (see README).
/// </summary>
public sealed class GameApp : IDisposable
{
    public readonly Backend Server;
    List<string> shown = new List<string>();

    public GameApp(string dataPath)
    {
        Host.Reset();
        Host.DataPath = dataPath;
        Server = new Backend(Host.ResourcesPath, Path.Combine(dataPath, "backend.json")) { Clock = () => Time.realtimeSinceStartup };
        Server.Start();
        GameSettings.PHPUrl = Server.PHPUrl;
        GameSettings.BundlesUrl = Server.BundlesUrl;
        Remote.Server = Server;
        Scenes.Register();
    }

    /// <summary>Loads scene 0 and brings the application up, as the engine does on launch.</summary>
    public void Boot()
    {
        SceneManager.LoadScene(0);
        Host.Frame();
        Host.ApplicationStarted();
    }

    public void Dispose() => Server.Dispose();

    /// <summary>
    /// Runs one command: "Type[.i].Method args", "Type[.i].field = text" (typed into that InputField),
    /// "touch Type[.i]" (a tap on its colliders through MobileRaycaster), "open|close Panel", "wait seconds".
    /// Returns an error text, or null.
    /// </summary>
    public string Do(string line)
    {
        line = line.Trim();
        if (line.Length == 0) return null;
        var words = line.Split(' ', 2);
        // The seconds parse with the invariant culture, so "wait 0.5" means half a second on any
        // locale.
        if (words[0] == "wait") { Host.RunSeconds(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); return null; }
        if (words[0] == "touch") return Touch(words[1].Trim());
        if (words[0] == "open" || words[0] == "close") return Show(words[1].Trim(), words[0] == "open");

        // Trim removed any trailing space, so "X.f = " arrives as "X.f =". Adding the space back
        // lets the search below find " = " and set the field to empty text.
        if (line.EndsWith(" =")) line += " ";
        int eq = line.IndexOf(" = ", StringComparison.Ordinal);
        string target = eq > 0 ? line.Substring(0, eq) : words[0];
        int dot = target.LastIndexOf('.');
        if (dot < 0) return "unknown command: " + line;
        string member = target.Substring(dot + 1);
        var type = FindType(target.Substring(0, dot), out int index);
        if (type == null) return "unknown type: " + target.Substring(0, dot);
        var obj = Instance(type, index);

        if (eq > 0)
        {
            var field = (obj as Component)?.GetType().GetField(member, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (!(field?.GetValue(obj) is InputField input)) return "no input field " + target;
            input.text = line.Substring(eq + 3);
            return null;
        }

        string args = words.Length > 1 ? words[1] : null;
        var methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
            .Where(m => m.Name == member).OrderBy(m => m.GetParameters().Length).ToList();
        foreach (var m in methods)
        {
            var ps = m.GetParameters();
            // A one-parameter method gets the whole rest of the line, spaces included; otherwise
            // the arguments split on spaces, so "Hangar.SetCarEdited true" passes ["true"].
            var values = args == null ? new string[0] : ps.Length == 1 ? new[] { args } : args.Split(' ');
            // Overloads are tried fewest parameters first. One fits when it takes at least as many
            // values as given and every remaining parameter has a default or is a
            // PointerEventData, which receives a fresh one for EventSystem.current.
            if (values.Length > ps.Length || ps.Skip(values.Length).Any(p => !p.HasDefaultValue && p.ParameterType != typeof(PointerEventData))) continue;
            if (!m.IsStatic && obj == null) return "nothing active of type " + type.Name;
            var call = ps.Select((p, i) => i < values.Length ? Convert(values[i], p.ParameterType)
                : p.HasDefaultValue ? p.DefaultValue : new PointerEventData(EventSystem.current)).ToArray();
            // An exception thrown inside the method is logged and the command still returns null,
            // so a failure shows only in the log or on screen.
            try { m.Invoke(m.IsStatic ? null : obj, call); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return null;
        }
        return "no method " + member + " taking " + (args ?? "no arguments");
    }

    /// <summary>Screen lines that are new since the last call.</summary>
    public List<string> Changes()
    {
        var now = Screen();
        // A line counts as new if it was absent from the previous snapshot, so a line that
        // disappears and returns is reported again, and the first call reports the whole screen.
        var fresh = now.Where(l => !shown.Contains(l)).ToList();
        shown = now;
        return fresh;
    }

    /// <summary>The open panels (active children of the Gui canvas), then every text shown.</summary>
    public static List<string> Screen()
    {
        var panels = new List<string>();
        if (Gui.self)
            foreach (Transform t in Gui.self.transform)
                if (t.gameObject.activeSelf) panels.Add("[" + t.name + "]");
        return panels.Concat(Host.Screen()).ToList();
    }

    string Touch(string target)
    {
        var type = FindType(target, out int index);
        var colliders = (Instance(type, index) as Component)?.GetComponentsInChildren<Collider2D>();
        if (colliders == null || colliders.Length == 0) return "nothing to touch: " + target;
        var point = Camera.main ? (Vector2)Camera.main.WorldToScreenPoint(colliders[0].transform.position) : Vector2.zero;
        Host.Touch(TouchPhase.Began, point, colliders);
        // Began and Ended each get their own frame, so a tap spans two frames.
        Host.Frame();
        Host.Touch(TouchPhase.Ended, point, colliders);
        Host.Frame();
        return null;
    }

    /// <summary>A menu button wired to a panel's GameObject.SetActive: shows or hides that child of the Gui canvas.</summary>
    static string Show(string panel, bool on)
    {
        var t = Gui.self ? Gui.self.transform.Find(panel) : null;
        if (!t) return "no panel " + panel;
        t.gameObject.SetActive(on);
        return null;
    }

    internal static Type FindType(string name, out int index)
    {
        index = 0;
        int br = name.IndexOf('[');
        // "Hangar[2]" gives index 2 and name "Hangar"; without a bracket the index stays 0.
        if (br > 0) { index = int.Parse(name.Substring(br + 1).TrimEnd(']')); name = name.Substring(0, br); }
        return new[] { typeof(Core).Assembly, typeof(GameObject).Assembly, typeof(Remote).Assembly }.Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
    }

    static object Instance(Type type, int index)
    {
        if (type == null || !typeof(Component).IsAssignableFrom(type)) return null;
        // FindObjectsOfType skips inactive objects, so a closed panel cannot be targeted until it
        // is opened; an index past the count gives null.
        var all = (Array)typeof(UnityEngine.Object).GetMethod("FindObjectsOfType").MakeGenericMethod(type).Invoke(null, null);
        return index < all.Length ? all.GetValue(index) : null;
    }

    static object Convert(string value, Type type)
    {
        if (type.IsEnum) return Enum.Parse(type, value, true);
        // Only "1" or "true" in any letter case give true; any other text is false rather than an
        // error.
        if (type == typeof(bool)) return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        if (type == typeof(string)) return value;
        return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
    }
}
