// The start: plays Unity's part for the game in src/. It registers the scene builders, loads the scene named on
// the command line and runs the frame loop in real time; typed commands (one a line on standard input) stand in
// for touch and keyboard: call, set, key, wait, show, quit.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameHost
{
    /// <summary>
    /// Commands wait until real time reaches this; it starts at 0, so nothing waits at first.
    /// </summary>
    static float s_waitUntil;

    public static int Main(string[] args)
    {
        string scene = args.Length > 0 ? args[0] : "Lobby";
        // "online" anywhere among the arguments plays the Lobby against the real server.
        Start(scene, args.Contains("online"));

        var lines = new BlockingCollection<string>();
        // A background thread, so the process can end while it is blocked on ReadLine; at the end
        // of input it stops adding lines.
        new System.Threading.Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
        }) { IsBackground = true }.Start();

        bool firstFrame = true;      // the first commands (the inspector's) come before the scene's first frame
        while (!Engine.QuitRequested)
        {
            // Checked before each take, so a wait stops the rest of the queue from running this
            // frame. On the first frame each take waits up to 2 s, so every line that arrives with
            // gaps under 2 s runs before the scene starts.
            while (Time.realtimeSinceStartup >= s_waitUntil && lines.TryTake(out var line, firstFrame ? 2000 : 0))
            {
                var output = Execute(line);
                if (output.Length > 0) Console.Write(output);
            }
            firstFrame = false;
            Engine.Step();
            // About 10 ms between frames, on top of the frame's own time.
            System.Threading.Thread.Sleep(10);
        }
        return 0;
    }

    /// Registers the builders and loads the first scene (played from the next frame on).
    public static void Start(string scene, bool online = false)
    {
        Engine.Reset();
        // The server is emulated only when the Lobby is the first scene and "online" is absent; a
        // Lobby reached from Login is never emulated.
        Engine.SceneBuilders["Lobby"] = () => LobbyScene.Build(scene == "Lobby" && !online);
        Engine.SceneBuilders["Login"] = LoginScene.Build;
        Engine.Init(typeof(LobbyManager).Assembly);
        SceneManager.LoadScene(scene);
        Engine.Step();
    }

    /// One typed command; returns what it prints.
    public static string Execute(string line)
    {
        // At most three parts, so the last argument may contain spaces. A missing argument throws,
        // and the catch below returns the error.
        var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return "";
        try
        {
            switch (parts[0])
            {
                case "call": Call(parts[1], parts.Length > 2 ? parts[2] : null); return "";
                case "set": Set(parts[1], parts.Length > 2 ? parts[2] : ""); return "";
                case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), parts[1])); return "";
                case "wait": s_waitUntil = Time.realtimeSinceStartup + float.Parse(parts[1], CultureInfo.InvariantCulture); return "";
                case "show": return Show();
                case "quit": Application.Quit(); return "";
                default: return "unknown command: " + parts[0] + "\n";
            }
        }
        catch (Exception e)
        {
            // Reflection wraps what the called method throws, so the inner exception carries the
            // real message.
            return "error: " + (e.InnerException ?? e).Message + "\n";
        }
    }

    /// <summary>
    /// Looks in the game's assembly, then in NGUI's; the name must include any namespace.
    /// </summary>
    static Type FindType(string name) =>
        typeof(LobbyManager).Assembly.GetType(name) ?? typeof(UILabel).Assembly.GetType(name)
        ?? throw new ArgumentException("no type " + name);

    static Component Instance(Type type)
    {
        var all = Engine.Objects.Where(g => g.GetComponent(type) != null && !Engine.IsAsset(g)).Select(g => g.GetComponent(type)).ToList();
        // An active instance comes first, then any inactive one; prefabs are never chosen.
        return all.FirstOrDefault(c => c.gameObject.activeInHierarchy) ?? all.FirstOrDefault()
            ?? throw new ArgumentException("no " + type.Name + " in the scene");
    }

    /// An object by its name, or by a path below a named object ("gridRooms/#1": its child at index 1).
    static GameObject FindObject(string name)
    {
        var parts = name.Split('/');
        var all = Engine.Objects.Where(g => g.name == parts[0] && !Engine.IsAsset(g)).ToList();
        var go = all.FirstOrDefault(g => g.activeInHierarchy) ?? all.FirstOrDefault()
            ?? throw new ArgumentException("no object " + name);
        foreach (var part in parts.Skip(1))
            go = (part.StartsWith("#") ? go.transform.GetChild(int.Parse(part.Substring(1))) : go.transform.Find(part)
                  ?? throw new ArgumentException("no object " + name)).gameObject;
        return go;
    }

    /// What a tap on a button bound to Type.Method does: the tapped object is current, the method runs on the
    /// active instance; a tapped toggle then flips (its onChange runs the method when bound to it).
    /// A method that takes a string is sent name as it, as Unity's SendMessage from the web page does.
    public static void Call(string target, string name)
    {
        // The target must contain a dot, as in Type.Method; without one, Substring throws.
        int dot = target.LastIndexOf('.');
        var type = FindType(target.Substring(0, dot));
        string method = target.Substring(dot + 1);
        var send = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public, null, new[] { typeof(string) }, null);
        // Only a method taking a string and having no parameterless overload is sent the name;
        // every other method treats name as an object path.
        if (send != null && type.GetMethod(method, Type.EmptyTypes) == null)
        {
            send.Invoke(Instance(type), new object[] { name });
            return;
        }
        var tapped = name != null ? FindObject(name) : null;
        // The tapped object's own component of the type is used when it has one; otherwise the
        // active instance is.
        var component = tapped?.GetComponent(type) ?? Instance(type);
        tapped ??= component.gameObject;

        UIButton.current = tapped.GetComponent<UIButton>() ?? tapped.AddComponent<UIButton>();
        var toggle = tapped.GetComponent<UIToggle>();
        UIToggle.current = toggle;
        UIInput.current = tapped.GetComponent<UIInput>();
        UIEventTrigger.current = tapped.GetComponent<UIEventTrigger>();

        // When the toggle's onChange is bound to this method, flipping the toggle runs it, so it
        // is not also called directly, which would run it twice.
        bool viaToggle = toggle != null && toggle.onChange.Any(d => d.target == component && d.methodName == method);
        if (!viaToggle)
        {
            var m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                    ?? throw new ArgumentException("no method " + target);
            m.Invoke(m.IsStatic ? null : component, null);
        }
        // The flip comes after the call, so a method called directly still sees the old value.
        if (toggle != null) toggle.OnClick();
    }

    /// Types text into a UIInput / InputField, or sets a toggle, slider or an inspector value.
    public static void Set(string path, string text)
    {
        var names = path.Split('.');
        // The path is Type.field.field...; each step reads the field of the step before it,
        // private fields included.
        object owner = Instance(FindType(names[0]));
        FieldInfo field = null;
        object value = owner;
        for (int i = 1; i < names.Length; i++)
        {
            owner = value;
            field = owner.GetType().GetField(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new ArgumentException("no field " + names[i]);
            value = field.GetValue(owner);
        }
        switch (value)
        {
            case UIInput input: input.value = text; break;
            case UnityEngine.UI.InputField input: input.text = text; break;
            case UIToggle toggle: toggle.value = bool.Parse(text); break;
            // A UISlider, being a UIProgressBar, is set here too.
            case UIProgressBar bar: bar.value = float.Parse(text, CultureInfo.InvariantCulture); break;
            default:
                var ft = field.FieldType;
                // An enum takes its member's name; anything else is converted in the invariant
                // culture, so "0.5" works whatever the locale.
                field.SetValue(owner, ft.IsEnum ? Enum.Parse(ft, text) : Convert.ChangeType(text, ft, CultureInfo.InvariantCulture));
                break;
        }
    }

    /// The screen: every active label's text and sprite's image name, by its place in the scene.
    public static string Show()
    {
        var sb = new StringBuilder();
        foreach (var root in Engine.Objects.Where(g => g.transform.parent == null && g.activeInHierarchy && !Engine.IsAsset(g)))
            foreach (var widget in root.GetComponentsInChildren<UIWidget>())
            {
                string text = widget is UILabel label ? label.text : widget is UISprite sprite && sprite.spriteName != null ? "[" + sprite.spriteName + "]" : null;
                if (!string.IsNullOrEmpty(text))
                    sb.Append(Path(widget.transform)).Append(": ").Append(text.Replace("\n", "\n    ")).Append('\n');
            }
        return sb.ToString();
    }

    /// <summary>
    /// The same slash form that FindObject reads, starting from the root's name.
    /// </summary>
    static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
}
