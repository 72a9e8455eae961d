/*
 * The start: plays the Unity player. It loads the first scene, then runs frames while it reads
 * input commands, one a line, from standard input or a file:
 *   frames N | wait SECONDS | touch X Y | drag X Y | release X Y | click X Y | key NAME
 *   sf MOVIE METHOD [ARGS...] | plugin METHOD [ARG] | gui LABEL | gui-text [LABEL =] TEXT
 *   pause on|off | quit (the app goes to the background, then quits)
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
            case "touch": EngineHost.Touch(number(1), number(2)); break;
            case "drag": EngineHost.Drag(number(1), number(2)); break;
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
            case "quit": EngineHost.Pause(true); Application.Quit(); EngineHost.Frame(); return false;
            default: EngineHost.Output.WriteLine("[Host] unknown command: " + words[0]); return true;
        }
        EngineHost.RunFrames(2);
        return true;
    }
}
