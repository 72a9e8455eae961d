/*
 * The cinematic scenes and the tutorial cut-scene. A cinematic holds its CinematicManager with what
 * it finds by tag and name: the heroine (GalsafenHelper) and two helpers (MivilinHelper), each with
 * an animator whose one-shot states end in a state tagged Finished; the background and the object
 * it is moved onto; the speech and narration bubbles with their text objects; the black fade quad;
 * the skip button; and props the rows show, hide and play (one with LorvalorCutSceneController on
 * its legacy animation). The cut-scene holds CutsceneTutorialController, its TutorialDialog and the
 * punctuation marks the tutorial pops over the characters.
 */
using System;
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    static readonly Vector3 One = new Vector3(1, 1, 1);

    static void RegisterCinematics()
    {
        foreach (string name in Names.Where(n => n.StartsWith("Cinematic")))
        {
            EngineHost.Scenes[name] = Cinematic;
        }
        EngineHost.Scenes["TutorialCutscene"] = TutorialCutscene;
    }

    /// <summary>A controller whose `loops` hold until the next trigger and whose `shots` play once, then end in Finished.</summary>
    static RuntimeAnimatorController Acting(string loops, string shots)
    {
        string[] l = loops.Split(' '), s = shots.Split(' ');
        return Ctl((a, t) => t != null ? (l.Contains(t) || s.Contains(t) ? t : null)
                : s.Any(n => a.GetCurrentAnimatorStateInfo(0).IsName(n)) && a.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1 ? "Done" : null,
            l.Select(n => n + "::1").Concat(s.Select(n => n + ":acting:1.5")).Append("Done:Finished:1").ToArray());
    }

    static void Actor(GameObject go, string tag, Vector3 position, RuntimeAnimatorController acting)
    {
        go.tag = tag;
        go.transform.position = position;
        go.AddComponent<SpriteRenderer>().sprite = new Sprite { name = tag };
        go.AddComponent<Animator>().runtimeAnimatorController = acting;
    }

    static GameObject Shown(string name, Type[] kinds, Vector3 position, Vector3 scale, string tag = "Untagged")
    {
        GameObject go = Make(name, kinds);
        go.tag = tag;
        go.transform.position = position;
        go.transform.localScale = scale;
        return go;
    }

    static void Cinematic()
    {
        Camera();
        GameDataObject();
        RuntimeAnimatorController mivilin = Acting("Idle Talk Walk Run IdleG IdleG2 TalkG TalkG2 IdleHoldingItem TalkHoldingItem TalkHoldingItem2 IdleHoldLong Blank",
            "Timber BrainyHit Jokey Handy HandyTalks Greedy TimberEnd BrainyDizzy Finished EvilLaugh");
        Actor(Heroine("Galsafen").gameObject, "Galsafen", new Vector3(-1.2f, -2.5f, 0), Acting("Idle Talk Walk HoldBroomIdle HoldBroomTalk",
            "Happy Dance Cry Sad Yawn Anxious Sweep Potion Stopwatch Pose SadStop Impatient"));
        Actor(Make("Mivilin", typeof(MivilinHelper)), "Mivilin", new Vector3(1.3f, -3, 0), mivilin);
        Actor(Make("Mivilin2", typeof(MivilinHelper)), "Mivilin2", new Vector3(1.8f, -1.2f, 0), mivilin);

        Shown("Background", new[] { typeof(MeshRenderer) }, new Vector3(0, 0, 5), One, "Background");
        Shown("MoveBackgroundObject", new Type[0], new Vector3(0, 0, 5), new Vector3(5.625f, 10, 1));
        Shown("MessageBubble", new[] { typeof(SpriteRenderer) }, new Vector3(0, 1.5f, -1), new Vector3(4, 2, 1), "MessageBubble");
        Sprited(Shown("MessageBubble2", new[] { typeof(SpriteRenderer) }, new Vector3(0, 3.5f, -1), new Vector3(5, 2, 1), "MessageBubble2"), "NarrationBubble");
        foreach (string who in new[] { "Narration", "Mivilin", "Galsafen" })
        {
            Shown("TextObject " + who, new[] { typeof(MeshRenderer) }, new Vector3(0, who == "Narration" ? 3.5f : 1.5f, -2), One).AddComponent<TextMesh>();
        }

        // Props: the sun is shown and hidden, the sparkle's animator is triggered, the butterflies' animation played.
        GameObject sun = Shown("Sun", new[] { typeof(MeshRenderer) }, new Vector3(-1.8f, 3.8f, 4), One, "Respawn");
        sun.renderer.material = new Material { name = "Sun" };
        sun.renderer.enabled = false;
        GameObject sparkle = Shown("Sparkle", new[] { typeof(SpriteRenderer) }, new Vector3(0.5f, -1, -0.5f), One, "Respawn");
        Sprited(sparkle, "Sparkle");
        sparkle.renderer.enabled = false;
        sparkle.AddComponent<Animator>().runtimeAnimatorController = Ctl(Rule((t, _) => t == "Shine" ? "Shine" : null, "Shine", "Done"),
            "Still::1", "Shine:playing:1", "Done:finished:1");
        GameObject butterflies = Shown("Butterflies", new[] { typeof(SpriteRenderer) }, new Vector3(1.5f, 2, 3), One, "Respawn");
        Sprited(butterflies, "Butterflies");
        butterflies.AddComponent<Animation>().AddClip(new AnimationClip { name = "Flutter", length = 2 }, "Flutter");
        butterflies.AddComponent<LorvalorCutSceneController>();

        GameObject skip = Shown("SkipButton", new[] { typeof(SpriteRenderer) }, new Vector3(2.2f, 4.4f, -3), new Vector3(1, 0.6f, 1));
        skip.AddComponent<BoxCollider>();
        UIButton button = skip.AddComponent<UIButton>();
        button.ButtonStateSprites = new[] { new Sprite { name = "SkipUp" }, new Sprite { name = "SkipDown" } };
        button.State = SpriteButton.EButtonState.Up;
        button.Anchor = UIButtonManager.EAnchor.TopRight;
        button.TetheredScreenMax = new Vector2(2.8125f, 5);

        GameObject black = Shown("BlackEnd", new[] { typeof(MeshRenderer) }, new Vector3(0, 0, -5), new Vector3(6, 10, 1));
        black.renderer.material.color = new Color(0, 0, 0, 0);
        black.SetActive(false);

        CinematicManager manager = Make("CinematicManager", typeof(MusicContainer), typeof(CinematicManager)).GetComponent<CinematicManager>();
        manager.FindButtonsOnStart = true;
        manager.BlackEnd = black;
        manager.MessageBubbleSprite = new Sprite { name = "MivilinBubble" };
        manager.MessageBubbleSpritePink = new Sprite { name = "GalsafenBubble" };
        manager.musicTracks = new[] { (GameObject)Resources.Load("Prefabs/MenuMusic"), (GameObject)Resources.Load(P + "Music") };
    }

    static void TutorialCutscene()
    {
        Camera();
        TutorialDialog dialog = Make("Tutorial Dialog", typeof(TutorialDialog)).GetComponent<TutorialDialog>();
        // Punctuation marks over the heroine: "!", "?" and the heart, whose particles show in its place.
        GameObject marks = Make("Punctuation");
        foreach (string mark in new[] { "Exclamation", "Question", "Heart" })
        {
            GameObject shape = Child(marks, mark, typeof(MeshRenderer), typeof(SpriteSheet));
            shape.renderer.material = new Material { name = mark };
            shape.GetComponent<SpriteSheet>().behaveLikeChrisWants = true;
        }
        marks.transform.position = new Vector3(-1.2f, 0.5f, 0);
        dialog.punctuationObjects = new[] { marks };
        dialog.heartParticles = Shown("HeartParticles", new[] { typeof(ParticleSystem) }, new Vector3(-1.2f, 0.5f, 0), One);
        dialog.heartParticles.SetActive(false);
        Actor(Heroine("Galsafen").gameObject, "Galsafen", new Vector3(-1.2f, -2.5f, 0), Acting("Idle Talk", "Happy"));
        CutsceneTutorialController cutscene = Make("Cutscene", typeof(CutsceneTutorialController)).GetComponent<CutsceneTutorialController>();
        cutscene.tutorialDialog = dialog;
        cutscene.musicTrack = (GameObject)Resources.Load("Prefabs/MenuMusic");
        cutscene.ambienceTrack = (GameObject)Resources.Load("Prefabs/MenuAmbience");
    }
}
