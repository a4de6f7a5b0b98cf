// The host's part that Unity plays: starts the scene, runs frames, delivers taps and keys, and prints what
// the screen shows. Commands come one a line, from the console or from a test.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Host
{
    /// <summary>
    /// Built by the constructor; Show reads Machine and Mach from it, and Click selects through its
    /// Events.
    /// </summary>
    public readonly SlotsScene Scene;

    /// <summary>Starts the game: settings first, as the device would have them, then the scene and its first second.</summary>
    public Host(string dataDir, KeyCode heldKey = KeyCode.None, int seed = 1, string remoteDefsUrl = null)
    {
        // Both the default for new threads and the current thread read numbers the invariant way,
        // so "wait 0.5" and the Convert calls in parse give the same value on any machine locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Statics are cleared first so nothing left by an earlier Host in the same process reaches
        // this scene; the seed then makes Unity's random numbers repeat from run to run for the
        // same seed.
        SlotsScene.ResetStatics();
        UnityEngine.Random.InitState(seed);
        // The data path is set and its directory made before prefs are reloaded and before the
        // scene is built, in that order.
        Application.persistentDataPath = dataDir;
        Directory.CreateDirectory(dataDir);
        PlayerPrefs.Reload();
        // A held key stays down through construction and the first simulated second, as a key held
        // while the app starts, and is let go only after that second.
        if (heldKey != KeyCode.None) Input.PressKey(heldKey);
        Scene = new SlotsScene(remoteDefsUrl);
        EngineHost.Run(1f);
        if (heldKey != KeyCode.None) Input.ReleaseKey(heldKey);
    }

    /// <summary>
    /// True once the engine has seen a quit request, such as the one the quit command makes;
    /// Program stops reading commands then.
    /// </summary>
    public bool Quit { get { return EngineHost.QuitRequested; } }

    /// <summary>The first active object with that name, or a path such as "Machine/SpinButton".</summary>
    public GameObject Find(string name)
    {
        // Only active objects are searched. An exact name wins over the path form. The path form
        // matches any object whose full name ends with the text, so "Machine/SpinButton" finds the
        // spin button under Machine. An inactive object gives null.
        var all = EngineHost.AllObjects().Where(g => g.activeInHierarchy).ToList();
        return all.FirstOrDefault(g => g.name == name) ?? all.FirstOrDefault(g => g.GetFullName().EndsWith(name));
    }

    /// <summary>Runs one command line and returns what it prints.</summary>
    public string Run(string line)
    {
        // There are at most three parts: the command, one word, and the rest with its spaces kept.
        // So "type PromoInput two words" types "two words", and "call X Comp.M a b" passes "Comp.M
        // a b" on.
        var parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return "";
        // A missing argument throws IndexOutOfRangeException and an unreadable number throws
        // FormatException; the filter below turns these into "bad command" text.
        try
        {
            switch (parts[0])
            {
                case "show": return Show();
                case "wait": EngineHost.Run(float.Parse(parts[1])); return "";
                case "click": return Click(parts[1]);
                case "hold": return Hold(parts[1], float.Parse(parts[2]));
                case "type": return TypeText(parts[1], parts.Length > 2 ? parts[2] : "");
                case "key": return Key(parts[1]);
                case "call": return Call(parts[1], parts.Length > 2 ? parts[2] : "");
                case "set": return Set(parts[1], parts.Length > 2 ? parts[2] : "");
                case "quit": Application.Quit(); return "bye";
                default: return "unknown command: " + parts[0];
            }
        }
        catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is ArgumentException
            || ex is InvalidCastException || ex is OverflowException)
        {
            // Only these input errors become text; any other exception from a script passes on to
            // the caller.
            return "bad command: " + line + " (" + ex.Message + ")";
        }
    }

    /// <summary>As Unity's raycast, a tap goes to the topmost target: an active Image stretched over its parent and
    /// drawn after the object (a dialog over a panel) takes it. Returns that cover, or null.</summary>
    static GameObject coverOf(GameObject go)
    {
        // Climbs from the object to the root. At each level only siblings after it count, since
        // those are drawn later. Example: a keypad key under AgeVerify is covered by the active
        // EntryBlocked shade, a later sibling with an enabled Image and anchors 0 to 1. The first
        // match is returned.
        for (var t = go.transform; t.parent != null; t = t.parent)
        {
            for (int i = t.GetSiblingIndex() + 1; i < t.parent.childCount; i++)
            {
                var c = t.parent.GetChild(i).gameObject;
                var rt = c.transform as RectTransform;
                var img = c.GetComponent<Image>();
                if (c.activeInHierarchy && img != null && img.enabled && rt != null && rt.anchorMin == Vector2.zero && rt.anchorMax == Vector2.one) return c;
            }
        }
        return null;
    }

    /// <summary>The active object of that name that a tap reaches, or why none does.</summary>
    GameObject tapTarget(string name, out string why)
    {
        var go = Find(name);
        var cover = go == null ? null : coverOf(go);
        // A missing object is reported before a cover; null means the tap lands.
        why = go == null ? "no active object named " + name : cover != null ? name + " is covered by " + cover.name : null;
        return why == null ? go : null;
    }

    string Click(string name)
    {
        string why;
        var go = tapTarget(name, out why);
        if (go == null) return why;
        var sel = go.GetComponent<Selectable>();
        // The object is selected first, as a real tap selects before clicking. This only happens
        // when the object has a Selectable and the scene has an event system.
        if (sel != null && Scene.Events != null) Scene.Events.SetSelectedGameObject(go);
        // The order is pointer down, then pointer up, then the Selectable's press, then the three
        // mouse messages, then one frame, so that the next show sees what the listeners did.
        pointer(go, true);
        pointer(go, false);
        if (sel != null) sel.Press();
        mouse(go, "OnMouseDown");
        mouse(go, "OnMouseUp");
        mouse(go, "OnMouseUpAsButton");
        EngineHost.Frame();
        return "";
    }

    string Hold(string name, float seconds)
    {
        string why;
        var go = tapTarget(name, out why);
        if (go == null) return why;
        pointer(go, true);
        // The pointer stays down for the given simulated seconds, so a component watching for a
        // held press sees it held across those frames.
        EngineHost.Run(seconds);
        pointer(go, false);
        EngineHost.Frame();
        return "";
    }

    static void pointer(GameObject go, bool down)
    {
        foreach (var c in go.GetComponents<Component>())
        {
            // Each handler gets a fresh PointerEventData, and every handler on the object is
            // called, not only the first.
            if (down && c is IPointerDownHandler d) d.OnPointerDown(new PointerEventData());
            if (!down && c is IPointerUpHandler u) u.OnPointerUp(new PointerEventData());
        }
    }

    /// <summary>Unity sends mouse messages only to objects with an enabled collider.</summary>
    static void mouse(GameObject go, string message)
    {
        var c3 = go.GetComponent<Collider>();
        var c2 = go.GetComponent<Collider2D>();
        // Returns quietly when neither a 3D nor a 2D collider is enabled, so a click on a plain UI
        // button sends no mouse messages.
        if ((c3 == null || !c3.enabled) && (c2 == null || !c2.enabled)) return;
        EngineHost.SendMessage(go, message);
    }

    string TypeText(string name, string text)
    {
        string why;
        var go = tapTarget(name, out why);
        var field = go == null ? null : go.GetComponent<InputField>();
        // A missing or covered target reports tapTarget's reason; an object without an InputField
        // gets its own message.
        if (field == null) return why ?? "no input field named " + name;
        // As in Unity, a disabled or non-interactable field takes no typing.
        if (!field.isActiveAndEnabled || !field.interactable) return name + " can't be typed into";
        // The whole text is set at once and replaces what was there; no typing happens character
        // by character.
        field.text = text;
        EngineHost.Frame();
        return "";
    }

    string Key(string name)
    {
        var k = (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
        // The key is down in one frame and up in the next, so a script polling input sees the
        // press and then the release. The name is matched ignoring case, so "escape" gives Escape.
        Input.PressKey(k);
        EngineHost.Frame();
        Input.ReleaseKey(k);
        EngineHost.Frame();
        return "";
    }

    /// <summary>What a scene event or the inspector does: call a component's method with typed arguments.</summary>
    string Call(string name, string rest)
    {
        // Unlike taps, calls also reach inactive objects. An active object of that name comes
        // first, then any object with exactly that name.
        var go = Find(name) ?? EngineHost.AllObjects().FirstOrDefault(g => g.name == name);
        if (go == null) return "no object named " + name;
        // Arguments are split on spaces, so no argument can contain one, a JSON argument included.
        // An empty rest throws IndexOutOfRangeException and becomes "bad command".
        var words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var target = words[0].Split('.');
        // The component is matched by its short type name, and the first one of that type is used;
        // "GameObject" targets the object itself.
        object comp = target[0] == "GameObject" ? go : (object)go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == target[0]);
        if (comp == null) return "no component " + target[0] + " on " + name;
        var args = words.Skip(1).ToArray();
        // Takes the first instance method, public or not, with that name and argument count;
        // overloads with the same count are not told apart.
        var method = comp.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .FirstOrDefault(m => m.Name == target[1] && m.GetParameters().Length == args.Length);
        if (method == null) return "no method " + words[0] + " taking " + args.Length + " arguments";
        var ps = method.GetParameters();
        var values = new object[args.Length];
        for (int i = 0; i < args.Length; i++)
        {
            // A Dictionary<string, object> parameter takes JSON; every other parameter goes
            // through parse.
            values[i] = ps[i].ParameterType == typeof(Dictionary<string, object>) ? MiniJSON.Json.Deserialize(args[i])
                : parse(args[i], ps[i].ParameterType);
        }
        object result;
        // An error thrown inside the method is logged and returned as text, and then no frame is
        // run.
        try { result = method.Invoke(comp, values); }
        catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); return "error: " + ex.InnerException.Message; }
        EngineHost.Frame();
        // A non-null result prints through ToString, so a bool prints True.
        return result == null ? "" : result.ToString();
    }

    /// <summary>What the inspector does: set a component's field or property, e.g. "set Simulation SlotAutoSim.SimTargetLevel 3";
    /// "null" clears a reference.</summary>
    string Set(string name, string rest)
    {
        var go = Find(name) ?? EngineHost.AllObjects().FirstOrDefault(g => g.name == name);
        // The rest splits into the member and the value, and the value keeps its spaces.
        var words = rest.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        var target = words[0].Split('.');
        var comp = go == null ? null : go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == target[0]);
        if (comp == null) return "no component " + target[0] + " on " + name;
        // Only public members are found, and a field wins over a property of the same name.
        var field = comp.GetType().GetField(target[1]);
        var prop = comp.GetType().GetProperty(target[1]);
        var type = field != null ? field.FieldType : prop != null ? prop.PropertyType : null;
        if (type == null) return "no field " + words[0];
        var text = words.Length > 1 ? words[1] : "";
        // "null" clears only reference types. For a value type it reaches parse and fails as a bad
        // command, as does an empty value for a number.
        var value = text == "null" && !type.IsValueType ? null : parse(text, type);
        if (field != null) field.SetValue(comp, value); else prop.SetValue(comp, value);
        EngineHost.Frame();
        return "";
    }

    /// <summary>A typed value for a parameter or field: enums by name, other values as Convert reads them.</summary>
    static object parse(string text, Type type)
    {
        // Example: ("3", int) gives 3, and ("space", KeyCode) gives KeyCode.Space because enum
        // names ignore case.
        return type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    /// <summary>The visible texts, the buttons that can be tapped, and the reels.</summary>
    public string Show()
    {
        var sb = new StringBuilder();
        // Each active object adds a line for each kind of visible content it carries: a
        // non-transparent, non-empty Text, a MeshRenderer with a named texture, a RawImage with
        // its size, and a TextMesh with text.
        foreach (var go in EngineHost.AllObjects().Where(g => g.activeInHierarchy))
        {
            var t = go.GetComponent<Text>();
            if (t != null && t.enabled && t.color.a > 0 && !string.IsNullOrEmpty(t.text))
                sb.AppendLine(go.name + ": " + t.text.Trim().Replace("\n", " / "));
            var mr = go.GetComponent<MeshRenderer>();
            if (mr != null && mr.enabled && mr.material.mainTexture != null && mr.material.mainTexture.name != "") sb.AppendLine(go.name + ": [" + mr.material.mainTexture.name + "]");
            var raw = go.GetComponent<RawImage>();
            if (raw != null && raw.texture != null)
                sb.AppendLine(go.name + ": [" + (raw.texture.name != "" ? raw.texture.name : "picture") + " " + raw.texture.width + "x" + raw.texture.height + "]");
            var tm = go.GetComponent<TextMesh>();
            if (tm != null && !string.IsNullOrEmpty(tm.text)) sb.AppendLine(go.name + ": " + tm.text);
        }
        // A button is listed only when it is active, interactable and not under a cover, which is
        // the same cover test that decides whether Click reaches it.
        var buttons = EngineHost.AllObjects().Where(g => g.activeInHierarchy && g.GetComponent<Selectable>() != null && g.GetComponent<Selectable>().interactable
            && coverOf(g) == null).Select(g => g.name);
        sb.AppendLine("buttons: " + string.Join(", ", buttons));
        // Reels print only while the machine is shown and they are ready or spinning.
        if (Scene.Machine.activeInHierarchy && (Scene.Mach.Reels.IsReady || Scene.Mach.Reels.IsSpinning))
        {
            var r = Scene.Mach.Reels;
            sb.AppendLine("reels" + (r.IsSpinning ? " (spinning)" : "") + ", top row first:");
            // Rows count up from the bottom, so they are walked downward: with 3 symbols per reel,
            // the rows print as 2, 1, 0.
            for (int row = r.SymbolCount - 1; row >= 0; row--)
            {
                sb.Append("  ");
                for (int i = 0; i < r.ReelCount; i++) sb.Append(r.GetCodeAt(i, row)).Append(' ');
                sb.AppendLine();
            }
        }
        sb.AppendLine("screen: " + Screen.orientation + ", volume " + AudioListener.volume.ToString("0.##"));
        // Device requests are printed only when there are any.
        if (AndroidDevice.Requests.Count > 0) sb.AppendLine("device: " + string.Join(" | ", AndroidDevice.Requests));
        // Trailing line breaks are dropped, so the caller adds its own.
        return sb.ToString().TrimEnd();
    }
}
