/*
 * The MatchThree scene: cameras, the board's game object with its score table, tutorial, chain
 * banner, booster and heroine helpers, and the prefabs it instantiates (block, well piece, back and
 * grid blocks, pooled sprite effects, score popups, timed audio and stinger). Each Animator whose
 * state the scripts wait on gets a stand-in controller with those states, tags and transitions.
 */
using System;
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    const string P = "Prefabs/MatchThree/";

    static partial void RegisterMatchThree()
    {
        EngineHost.Scenes["MatchThree"] = MatchThree;
        EngineHost.Prefabs[P + "Block"] = Block;
        EngineHost.Prefabs[P + "BackBlock"] = () => Make("BackBlock", typeof(SpriteRenderer), typeof(Animator), typeof(BackBlock));
        EngineHost.Prefabs[P + "GridBlock"] = () => Make("GridBlock", typeof(GridBlock));
        EngineHost.Prefabs[P + "WellPiece"] = () =>
        {
            GameObject go = Make("WellPiece", typeof(MeshFilter), typeof(MeshRenderer));
            go.GetComponent<MeshFilter>().sharedMesh = Quad;
            return go;
        };
        EngineHost.Prefabs[P + "SpriteEffect"] = Effect;
        EngineHost.Prefabs[P + "ScoreDisplay"] = ScorePopup;
        EngineHost.Prefabs[P + "TimedAudioClip"] = () => Make("TimedAudioClip", typeof(TimedAudioClip));
        EngineHost.Prefabs[P + "Stinger"] = () => Make("Stinger", typeof(AudioSource), typeof(StingerAudioClip));
        EngineHost.Prefabs[P + "Music"] = () => Track("GameMusic", "Music");
        for (int i = 0; i < 5; i++)
        {
            EngineHost.Prefabs[P + "Accessory" + i] = i == (int)EAccessoryType.Wings ? Wings : () => Make("Accessory", typeof(SpriteRenderer));
        }
    }

    static readonly Mesh Quad = new Mesh { name = "Quad", bounds = new Bounds(Vector3.zero, new Vector3(1, 1, 0)) };

    /// <summary>A controller from "name:tag:seconds" states (the first is the entry) and a rule.</summary>
    static RuntimeAnimatorController Ctl(Func<Animator, string, string> rule, params string[] states)
    {
        var c = new RuntimeAnimatorController { transition = rule };
        foreach (string[] s in states.Select(s => s.Split(':')))
        {
            c.tags[s[0]] = s[1];
            c.lengths[s[0]] = float.Parse(s[2], System.Globalization.CultureInfo.InvariantCulture);
        }
        c.entry = states[0].Split(':')[0];
        return c;
    }
    /// <summary>Triggers go where `on` says (given the trigger and the current tag); `from` turns into `to` once played.</summary>
    static Func<Animator, string, string> Rule(Func<string, string, string> on, string from = null, string to = null) => (a, trig) =>
    {
        AnimatorStateInfo i = a.GetCurrentAnimatorStateInfo(0);
        return trig != null ? on(trig, i.IsTag("destroy") ? "destroy" : "") : from != null && i.IsName(from) && i.normalizedTime >= 1 ? to : null;
    };

    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        GameObject go = Make(name, components);
        go.transform.parent = parent.transform;
        return go;
    }

    static GameObject Block()
    {
        GameObject go = Make("Block", typeof(MatchThreeBlock));
        MatchThreeBlock b = go.GetComponent<MatchThreeBlock>();
        b.tile = Child(go, "Tile", typeof(SpriteRenderer), typeof(Animator));
        b.tileTag = Child(b.tile, "TileTag", typeof(SpriteRenderer));
        b.underlay = Child(go, "Underlay", typeof(SpriteRenderer));
        b.effects = Child(go, "Effects", typeof(SpriteRenderer));
        b.effectsUnderlay = Child(go, "EffectsUnderlay", typeof(SpriteRenderer));
        b.foreground = Child(go, "Foreground", typeof(SpriteRenderer), typeof(Animator));
        b.foreground.SetActive(false);
        // Destroy states hold until ResetBlock; the foreground's end in its blank state.
        b.tile.GetComponent<Animator>().runtimeAnimatorController = Ctl(Rule((t, tag) =>
            t == "ResetBlock" ? "Idle" : t.StartsWith("Destroy") ? t : t == "Idle" && tag == "" ? "Idle" : null),
            "Idle:idle:1", "Destroy:destroy:0.4", "DestroyBig:destroy:0.6", "DestroyMega:destroy:0.8");
        b.foreground.GetComponent<Animator>().runtimeAnimatorController = Ctl(Rule((t, tag) =>
            t == "ResetBlock" ? "Idle" : t == "Destroy" ? "Destroy" : t == "Idle" && tag == "" ? "Idle" : null, "Destroy", "Blank"),
            "Blank:blank:1", "Idle:idle:1", "Destroy:destroy:0.4");
        b.colors = new[] { new Color(0, 0, 1, 1), new Color(0, 1, 0, 1), new Color(1, 0.5f, 0, 1), new Color(1, 0, 1, 1), Color.white, new Color(1, 1, 0, 1), Color.white };
        b.DefaultMat = new Material { name = "Tile" };
        b.ShineMat = new Material { name = "TileShine" };
        b.VibrantMat = new Material { name = "TileVibrant" };
        b.ShineMatVibrant = new Material { name = "TileShineVibrant" };
        b.EffectMat = new Material { name = "Effect" };
        b.EffectMatVibrant = new Material { name = "EffectVibrant" };
        return go;
    }

    static GameObject Effect()
    {
        GameObject go = Make("SpriteEffect", typeof(SpriteEffect));
        SpriteEffect e = go.GetComponent<SpriteEffect>();
        e.effect = Child(go, "Effect", typeof(SpriteRenderer), typeof(Animator));
        e.underlay = Child(go, "Underlay", typeof(SpriteRenderer));
        e.overlay = Child(go, "Overlay", typeof(SpriteRenderer));
        e.noncolored = Child(go, "Noncolored", typeof(SpriteRenderer));
        e.effect.GetComponent<Animator>().runtimeAnimatorController = Ctl(Rule((t, _) =>
            t == "ResetEffect" ? "Effect" : t == "Done" ? "Finished" : t == "Wait" ? "Wait" : null, "Effect", "Finished"),
            "Wait::1", "Effect:effect:0.5", "Finished:finished:1");
        return go;
    }

    static GameObject ScorePopup()
    {
        GameObject go = Make("ScoreDisplay", typeof(Animator), typeof(ScoreDisplay));
        ScoreDisplay s = go.GetComponent<ScoreDisplay>();
        s.animator = go.GetComponent<Animator>();
        s.animator.runtimeAnimatorController = Ctl(Rule((t, _) => t == "Update" ? "Animating" : t == "Wait" ? "Wait" : null, "Animating", "Finished"),
            "Wait::1", "Animating:animating:1", "Finished:finished:1");
        RuntimeAnimatorController digit = Ctl((a, t) => t == "Update" ? "Digit" : null, "Blank::1", "Digit::1");
        s.Digits = Enumerable.Range(0, 5).Select(i => Child(go, "Digit" + i, typeof(SpriteRenderer), typeof(Animator))).ToArray();
        foreach (GameObject d in s.Digits)
        {
            d.GetComponent<Animator>().runtimeAnimatorController = digit;
        }
        return go;
    }

    // Placed as the game fits the 9x9 board to the screen when no HUD covers it (FitBoardToScreen).
    static GameObject Cam(string name, int mask)
    {
        GameObject go = Make(name, typeof(Camera));
        Camera cam = go.GetComponent<Camera>();
        cam.cullingMask = mask;
        cam.orthographicSize = Mathf.Max(9f, 9f / cam.aspect) / 0.95f * 0.5f;
        go.transform.position = new Vector3(3, 3.25f, 0);
        return go;
    }

    static GameObject Wings()
    {
        GameObject go = Make("Wings", typeof(MultiSpriteRenderer));
        go.GetComponent<MultiSpriteRenderer>().SpriteRenderers = new[] { "L", "R" }.Select(n => Child(go, n, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>()).ToArray();
        return go;
    }

    static Texture2D Tex(int w, int h) => new Texture2D(w, h);

    /// <summary>The heroine: body part slots and accessory bones; her animator is optional.</summary>
    static GalsafenHelper Heroine()
    {
        GameObject heroine = Make("Galsafen");
        GalsafenHelper helper = heroine.AddComponent<GalsafenHelper>();
        helper.BodyPartMeshes = Enumerable.Range(0, 14).Select(i => (Renderer)Child(heroine, "Part" + i, typeof(MeshRenderer)).renderer).ToArray();
        helper.AccessoryBones = Enumerable.Range(0, 5).Select(i => Child(heroine, "Bone" + i).transform).ToArray();
        helper.AccessoryPrefabs = Enumerable.Range(0, 5).Select(i => (GameObject)Resources.Load(P + "Accessory" + i)).ToArray();
        return helper;
    }

    static void MatchThree()
    {
        GameDataObject();
        GameObject ortho = Cam("Main Camera", -1 & ~(1 << 8));
        ortho.tag = "MainCamera";
        ortho.AddComponent<AudioListener>();
        GameObject game = Make("MatchThreeGame", typeof(ScoreData), typeof(LoadingScreen), typeof(MusicContainer));
        MatchThreeGame m = game.AddComponent<MatchThreeGame>();
        m.orthoCam = ortho;
        m.artCamFront = Cam("ArtCameraFront", 1 << 8);
        m.scaleformCam = Cam("ScaleformCamera", 0);
        Func<string, GameObject> prefab = n => (GameObject)Resources.Load(P + n);
        m.block = prefab("Block");
        m.backBlock = prefab("BackBlock");
        m.gridBlock = prefab("GridBlock");
        m.puzzleWellPiece = prefab("WellPiece");
        m.puzzleWellOuterShader = Shader.Find("Mask/Outer");
        m.particleSpriteEffect = prefab("SpriteEffect");
        m.particleBackSpriteEffect = m.particleSpriteEffect;
        m.particleScoreDisplay = prefab("ScoreDisplay");
        m.timedAudioClip = prefab("TimedAudioClip");
        m.stingerAudioClip = prefab("Stinger");
        m.musicTracks = Enumerable.Repeat(prefab("Music"), Enum.GetValues(typeof(ELevelType)).Length).ToArray();
        m.backgroundSpriteNames = new[] { "Background" };
        m.UnmaskMaterial = new Material { name = "Unmask" };
        // Blank sounds and well textures (edges a quarter of a cell thick).
        foreach (var f in typeof(MatchThreeGame).GetFields())
        {
            if (f.FieldType == typeof(AudioClip)) f.SetValue(m, new AudioClip { name = f.Name, length = 0.5f });
            if (f.FieldType == typeof(Texture2D))
                f.SetValue(m, f.Name.Contains("Fill") || f.Name.Contains("Inner") || f.Name.Contains("Outer") ? Tex(64, 64)
                    : f.Name.Contains("Top") || f.Name.Contains("Bottom") ? Tex(64, 16) : Tex(16, 64));
        }
        m.blockBreakSounds = Enumerable.Range(1, 3).Select(i => new AudioClip { name = "blockBreak" + i, length = 0.5f }).ToArray();
        m.WellBlocker = Make("WellBlocker", typeof(MeshCollider));
        m.WellBlocker.GetComponent<MeshCollider>().enabled = false;

        GameObject banner = Make("ChainBanner", typeof(ChainBanner));
        m.chainBanner = banner.GetComponent<ChainBanner>();
        m.chainBanner.sprite = Child(banner, "Phrase", typeof(SpriteRenderer), typeof(Animator));
        m.chainBanner.sprite.GetComponent<Animator>().runtimeAnimatorController = Ctl(
            Rule((t, _) => t.StartsWith("Phrase") ? "Phrase" : null, "Phrase", "Done"), "Hidden::1", "Phrase:playing:1.5", "Done:finished:1");

        m.boosterHelper = Make("BoosterHelper", typeof(BoosterHelper)).GetComponent<BoosterHelper>();
        BoosterHelper bh = m.boosterHelper;
        RuntimeAnimatorController runner = Ctl(Rule((t, _) => t == "RunIn" || t == "RunOut" ? "Run" : t == "Booster" ? "Booster" : t == "Done" ? "Idle" : null,
            "Booster", "Finished"), "Idle::1", "Run::1", "Booster::1", "Finished:finished:1");
        GameObject[] mivilins = new[] { "Greedy", "Handy", "Hefty", "Timber" }.Select(n =>
        {
            GameObject c = Child(bh.gameObject, "Mivilin" + n, typeof(SpriteRenderer), typeof(Animator));
            c.GetComponent<Animator>().runtimeAnimatorController = runner;
            c.SetActive(false);
            return c;
        }).ToArray();
        bh.MivilinGreedy = mivilins[0]; bh.MivilinHandy = mivilins[1]; bh.MivilinHefty = mivilins[2]; bh.MivilinTimber = mivilins[3];
        bh.Starburst = Child(bh.gameObject, "Starburst", typeof(SpriteRenderer));
        bh.Starburst.SetActive(false);
        bh.defaultPositionLeft = new Vector3(-8, 0, 5);
        bh.defaultPositionRight = new Vector3(16, 0, 5);

        m.animHelper = Heroine();
        m.animHelper.matchThreeScene = true;

        m.tutorialDialog = Make("TutorialDialog", typeof(TutorialDialog)).GetComponent<TutorialDialog>();
        m.tutorialDialog.gameBoard = m;
        m.tutorialDialog.punctuationObjects = new GameObject[0];

        Character(ortho.GetComponent<Camera>(), new Vector3(3, 10.5f, 0));
    }
}
