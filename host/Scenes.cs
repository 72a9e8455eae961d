/*
 * The host's part of the Unity player: what each scene and prefab holds. A scene builder creates
 * the objects, components and inspector fields that the game's scripts expect; art is blank.
 */
using System;
using UnityEngine;

public static partial class Scenes
{
    public static readonly string[] Names = { "MainMenu", "WorldMap", "MatchThree", "CustomizationShop", "EmptyScene", "Cinematic01", "Cinematic02",
        "Cinematic03", "Cinematic04", "Cinematic05", "Cinematic06", "Cinematic07", "Cinematic08", "Cinematic09", "Cinematic10" };

    /// <summary>Fills the engine's scene and prefab tables and points it at the folders.</summary>
    public static void Register(string resourcesPath, string savePath)
    {
        EngineHost.ResourcesPath = resourcesPath;
        EngineHost.PersistentDataPath = EngineHost.DataPath = savePath;
        EngineHost.Scenes.Clear();
        EngineHost.SceneOrder.Clear();
        foreach (string name in Names)
        {
            EngineHost.SceneOrder.Add(name);
            EngineHost.Scenes[name] = () => Camera();
        }
        EngineHost.Scenes["MainMenu"] = MainMenu;
        EngineHost.Scenes["WorldMap"] = WorldMap; EngineHost.Prefabs["Prefabs/WorldMap/MapButton"] = MapButtonPrefab;
        // Start-only scenes: so far each holds its controller; what its job needs comes with the job.
        RegisterTools();
        RegisterCinematics();
        RegisterMatchThree();
        RegisterShop();

        EngineHost.Prefabs["Prefabs/AudioClips"] = () => Make("AudioClips", typeof(AudioData));
        EngineHost.Prefabs["Prefabs/Finger"] = Finger;
        EngineHost.Prefabs["Prefabs/Finger Sprite"] = () => Sprited(Make("Finger Sprite", typeof(SpriteRenderer)), "Finger");
        EngineHost.Prefabs["Prefabs/MenuMusic"] = () => Track("MenuMusic", "Music");
        EngineHost.Prefabs["Prefabs/MenuAmbience"] = () => Track("MenuAmbience", "SoundFX");
        EngineHost.Prefabs["Prefabs/Character Model"] = CharacterModel;
        EngineHost.Prefabs["Prefabs/Character Touch"] = () => Make("Character Touch", typeof(BoxCollider));
    }

    static partial void RegisterMatchThree();
    static partial void RegisterTools();

    static GameObject Make(string name, params Type[] components)
    {
        GameObject go = new GameObject(name);
        foreach (Type type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    /// <summary>Gives the object's sprite renderer a blank sprite of that name.</summary>
    static GameObject Sprited(GameObject go, string sprite)
    {
        go.GetComponent<SpriteRenderer>().sprite = new Sprite { name = sprite };
        return go;
    }

    /// <summary>The tutorial's finger: FloatingSprite moves a copy of the finger sprite along a path.</summary>
    static GameObject Finger()
    {
        GameObject finger = Make("Finger", typeof(FloatingSprite));
        finger.GetComponent<FloatingSprite>().prefab = (GameObject)Resources.Load("Prefabs/Finger Sprite");
        return finger;
    }

    static GameObject Track(string name, string tag)
    {
        GameObject go = Make(name, typeof(AudioSource));
        go.tag = tag;
        go.GetComponent<AudioSource>().loop = true;
        return go;
    }

    static void Camera()
    {
        GameObject cam = Make("Main Camera", typeof(Camera));
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        cam.GetComponent<Camera>().orthographicSize = 5;
    }

    /// <summary>The object named GameData lives on from the first scene that makes it.</summary>
    static void GameDataObject()
    {
        if (GameObject.Find("GameData") == null)
        {
            GameObject data = Make("GameData", typeof(ScaleformUI), typeof(LoadingScreen), typeof(GameData));
            data.GetComponent<ScaleformUI>().WhenToRender = Scaleform.SFCamera.RenderTime.PRE_RENDER;
        }
    }

    static void MainMenu()
    {
        Camera();
        GameDataObject();
        Menu menu = Make("Menu", typeof(Menu), typeof(MusicContainer)).GetComponent<Menu>();
        menu.musicTrack = (GameObject)Resources.Load("Prefabs/MenuMusic");
        menu.ambienceTrack = (GameObject)Resources.Load("Prefabs/MenuAmbience");
    }
}
