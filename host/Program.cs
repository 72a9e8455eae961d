/*
 * The start: plays the Unity player. It loads the first scene, then runs frames while it reads
 * input commands, one a line, from standard input or a file:
 *   frames N | wait SECONDS | touch X Y [X2 Y2] | drag X Y [X2 Y2] (a second finger) | release X Y | click X Y | key NAME
 *   sf MOVIE METHOD [ARGS...] | plugin METHOD [ARG] | gui LABEL | gui-text [LABEL =] TEXT
 *   pause on|off | quit (the app goes to the background, then quits) | look [NAME] (what the screen shows)
 * Usage: Host [SCENE] [--saves DIR] [--resources DIR] [--input FILE]
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string scene = "MainMenu", saves = "saves", resources = null, input = null;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--saves": saves = args[++i]; break;
                case "--resources": resources = args[++i]; break;
                case "--input": input = args[++i]; break;
                default: scene = args[i]; break;
            }
        }
        Start(scene, resources ?? FindResources(), saves);
        TextReader reader = input == null ? Console.In : new StreamReader(input);
        string line;
        while (!EngineHost.QuitRequested && (line = reader.ReadLine()) != null)
        {
            if (!Run(line))
            {
                break;
            }
        }
        return 0;
    }

    /// <summary>Fills the engine's tables and loads the first scene.</summary>
    public static void Start(string scene, string resources, string saves)
    {
        Directory.CreateDirectory(saves);
        Scenes.Register(resources, Path.GetFullPath(saves));
        EngineHost.LoadScene(scene);
        // The first frames run before any input, as the splash screen plays on a device.
        EngineHost.RunFrames(10);
    }

    /// <summary>The Resources folder beside the project: searched upwards from here and from the program.</summary>
    public static string FindResources()
    {
        foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
        {
            for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                string path = Path.Combine(dir.FullName, "Resources");
                if (Directory.Exists(Path.Combine(path, "data")))
                {
                    return path;
                }
            }
        }
        return "Resources";
    }

    /// <summary>Prints each shown object with a renderer, a text or a collider: its name, what it shows and
    /// the screen point where a touch lands on it. NAME keeps the objects whose name or path starts with it.</summary>
    static void Look(string prefix)
    {
        Camera[] cameras = ((Camera[])UnityEngine.Object.FindObjectsOfType(typeof(Camera))).Where(c => c.enabled).OrderByDescending(c => c.depth).ToArray();
        foreach (GameObject go in (GameObject[])UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
        {
            string path = go.transform.parent == null ? go.name : go.transform.parent.name + "/" + go.name;
            Renderer renderer = go.GetComponent<Renderer>();
            renderer = renderer != null && renderer.enabled ? renderer : null;
            Collider collider = go.GetComponent<Collider>();
            // A text mesh draws through its object's renderer: hidden with it.
            TextMesh textMesh = go.GetComponent<Renderer>() is Renderer off && !off.enabled ? null : go.GetComponent<TextMesh>();
            GUIText guiText = go.GetComponent<GUIText>();
            Animator animator = go.GetComponent<Animator>();
            if ((prefix != "" && !go.name.StartsWith(prefix) && !path.StartsWith(prefix))
                || (renderer == null && collider == null && textMesh == null && guiText == null))
            {
                continue;
            }
            var shows = new System.Collections.Generic.List<string>();
            SpriteRenderer sprite = renderer as SpriteRenderer;
            if (sprite != null && sprite.sprite != null) shows.Add("sprite " + sprite.sprite.name);
            else if (renderer != null && !string.IsNullOrEmpty(renderer.material.name)) shows.Add("material " + renderer.material.name);
            if (textMesh != null) shows.Add("text \"" + textMesh.text + "\"");
            if (guiText != null) shows.Add("text \"" + guiText.text + "\"");
            if (animator != null && animator.runtimeAnimatorController != null) shows.Add("state " + EngineHost.AnimatorState(animator));
            if (shows.Count == 0 && collider == null)
            {
                continue;
            }
            Vector3 point;
            if (guiText != null)
            {
                point = new Vector3(go.transform.position.x * Screen.width, go.transform.position.y * Screen.height, 0);
            }
            else
            {
                Vector3 centre = collider != null ? collider.bounds.center : renderer != null ? renderer.bounds.center : go.transform.position;
                Camera camera = cameras.FirstOrDefault(c => (c.cullingMask & (1 << go.layer)) != 0 && OnScreen(c.WorldToScreenPoint(centre)));
                if (camera == null)
                {
                    continue;
                }
                point = camera.WorldToScreenPoint(centre);
            }
            EngineHost.Output.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "[Look] {0}: {1} at {2:0} {3:0}{4}", path, string.Join(", ", shows), point.x, point.y, collider != null ? " (touchable)" : ""));
        }
    }

    static bool OnScreen(Vector3 point) => point.x >= 0 && point.x <= Screen.width && point.y >= 0 && point.y <= Screen.height && point.z >= 0;

    /// <summary>Carries out one input command; false ends the run.</summary>
    public static bool Run(string line)
    {
        string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return true;
        }
        string rest = line.Trim().Substring(words[0].Length).Trim();
        Func<int, float> number = i => float.Parse(words[i], System.Globalization.CultureInfo.InvariantCulture);
        switch (words[0])
        {
            case "frames": EngineHost.RunFrames((int)number(1)); return true;
            case "wait": EngineHost.RunSeconds(number(1)); return true;
            case "touch": if (words.Length > 4) EngineHost.Touch(number(1), number(2), number(3), number(4)); else EngineHost.Touch(number(1), number(2)); break;
            case "drag": if (words.Length > 4) EngineHost.Drag(number(1), number(2), number(3), number(4)); else EngineHost.Drag(number(1), number(2)); break;
            case "release": EngineHost.Release(number(1), number(2)); break;
            case "click": EngineHost.Click(number(1), number(2)); break;
            case "key": EngineHost.Key((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true)); break;
            case "sf": Scaleform.ScaleformRuntime.Call(words[1], words[2], words.Skip(3).ToArray()); break;
            case "plugin": EngineHost.SendMessage("GameData", words[1], words.Length > 2 ? rest.Substring(words[1].Length).Trim() : ""); break;
            case "gui": EngineHost.PressGuiButton(rest); break;
            case "gui-text":
                int eq = rest.IndexOf(" = ", StringComparison.Ordinal);
                if (eq >= 0) EngineHost.TypeGuiText(rest.Substring(0, eq), rest.Substring(eq + 3));
                else EngineHost.TypeGuiText(rest);
                break;
            case "pause": EngineHost.Pause(words[1] == "on"); break;
            case "look": Look(rest); return true;
            case "quit": EngineHost.Pause(true); Application.Quit(); EngineHost.Frame(); return false;
            default: EngineHost.Output.WriteLine("[Host] unknown command: " + words[0]); return true;
        }
        EngineHost.RunFrames(2);
        return true;
    }
}
