/*
 * The WorldMap scene: the map lies flat in x-z under a camera looking down. It holds the map's
 * controller "World Map Manager", the button manager with its pooled MapButton prefab, a level
 * marker for each level of LevelList and a gate (Blocker) with its animator before each map zone
 * after the first, the scroller with its four bounds, the map tiles with their tint overlays, the
 * heroine's avatar, the sepia band over the locked zones and the map tutorial's dialog.
 */
using System;
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    const float MapWidth = 5.12f, MarkerStep = 2.2f;

    /// <summary>Where level `index` (0-based) sits on the map: levels zigzag up the map.</summary>
    public static Vector3 MarkerPosition(int index) => new Vector3(1.5f + (index % 2) * 2.1f, 0, 1.5f + index * MarkerStep);

    static Sprite MapSprite(string name) => new Sprite { name = name };

    /// <summary>The pooled map button: its number, three stars, the challenge flag and a friend's photo.</summary>
    static GameObject MapButtonPrefab()
    {
        GameObject go = Make("MapButton", typeof(SpriteRenderer), typeof(BoxCollider), typeof(MapButton));
        go.transform.localPosition = new Vector3(0, 0.1f, 0);
        go.transform.localRotation = Quaternion.Euler(90, 0, 0);
        MapButton b = go.GetComponent<MapButton>();
        b.TypeSprites = Enum.GetNames(typeof(ELevelType)).Select(t => MapSprite("MapButton" + t)).ToArray();
        // The Up sprite is the first level type's; a button of another type swaps in its own.
        b.ButtonStateSprites = new[] { "ScoreAttack", "Down", "Disabled", "Selected" }.Select(s => MapSprite("MapButton" + s)).ToArray();
        go.GetComponent<SpriteRenderer>().sprite = b.ButtonStateSprites[0];
        b.DownScale = new Vector3(0.9f, 0.9f, 0.9f);
        GameObject number = Child(go, "Number", typeof(NumberSpriteFont));
        NumberSpriteFont font = b.SpriteNumbers = number.GetComponent<NumberSpriteFont>();
        font.SpriteNumbers = Enumerable.Range(0, 10).Select(i => MapSprite("Digit" + i)).ToArray();
        font.SpriteRenderers = Enumerable.Range(0, 2).Select(i => Child(number, "Digit" + i, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>()).ToArray();
        RuntimeAnimatorController star = Ctl((a, t) => t == "Bloom" || t == "Bloomed" ? "Bloomed" : t == "Reset" ? "Empty" : null, "Empty::1", "Bloomed::1");
        b.Stars = Enumerable.Range(0, 3).Select(i =>
        {
            GameObject s = Child(go, "Star" + i, typeof(SpriteRenderer), typeof(Animator));
            s.transform.localPosition = new Vector3(i * 0.3f - 0.3f, 0.5f, 0);
            s.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
            Sprited(s, "Star");
            s.GetComponent<Animator>().runtimeAnimatorController = star;
            return s.GetComponent<Animator>();
        }).ToArray();
        b.ChallengeFlag = Child(go, "ChallengeFlag", typeof(SpriteRenderer));
        Sprited(b.ChallengeFlag, "ChallengeFlag");
        b.ChallengeFlag.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
        b.ChallengeFlag.SetActive(false);
        b.Friend = Child(go, "Friend", typeof(MeshRenderer));
        b.Friend.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
        b.Friend.SetActive(false);
        // Pooled buttons stay hidden until a marker in view takes one.
        go.SetActive(false);
        return go;
    }

    static GameObject MapCamera()
    {
        GameObject cam = Make("Main Camera", typeof(Camera), typeof(AudioListener));
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(MapWidth / 2, 10, 4);
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);
        cam.GetComponent<Camera>().orthographicSize = 4;
        return cam;
    }

    static Transform MapPoint(string name, Vector3 position, GameObject parent = null)
    {
        GameObject go = parent == null ? Make(name) : Child(parent, name);
        go.transform.position = position;
        return go.transform;
    }

    static void WorldMap()
    {
        GameDataObject();
        // The tables the scene's markers and gates are laid out from, when GameData has yet to load them.
        if (LevelList.getDataCount() == 0)
        {
            ResourceManager.AddSearchPath("data");
            LevelList.load();
            MapZoneData.load();
        }
        Camera cam = MapCamera().GetComponent<Camera>();
        float mapLength = (float)Math.Ceiling((MarkerPosition(LevelList.getDataCount() - 1).z + 1.5f) / MapWidth) * MapWidth;

        // The map's tiles, pooled and placed by MapObjectManager (tile i spans z i..i+1 tile depths).
        GameObject tiles = Make("Map Objects", typeof(MapObjectManager));
        tiles.transform.position = new Vector3(0, 0, -MapWidth / 2);
        MapObjectManager objects = tiles.GetComponent<MapObjectManager>();
        int count = (int)(mapLength / MapWidth);
        objects.MapSpriteNames = Enumerable.Range(1, count).Select(i => "WorldMap" + i).ToArray();
        objects.SepiaMapSpriteNames = Enumerable.Range(1, count).Select(i => "WorldMapSepia" + i).ToArray();
        objects.MapObjects = Enumerable.Range(0, 4).Select(i =>
        {
            GameObject piece = Child(tiles, "MapPiece" + i, typeof(MeshRenderer), typeof(BoxCollider));
            piece.GetComponent<BoxCollider>().size = new Vector3(MapWidth, 0, MapWidth);
            piece.layer = 2;
            piece.SetActive(false);
            return piece.GetComponent<MeshRenderer>();
        }).ToArray();
        objects.SepiaObjects = Enumerable.Range(0, 2).Select(i =>
        {
            GameObject piece = Child(tiles, "SepiaPiece" + i, typeof(MeshRenderer));
            piece.transform.localPosition = new Vector3(MapWidth / 2, 0.01f, 0);
            piece.SetActive(false);
            return piece.GetComponent<MeshRenderer>();
        }).ToArray();
        objects.MapCamera = cam;

        MapScroller scroller = Make("Map Scroller", typeof(MapScroller)).GetComponent<MapScroller>();
        scroller.mainCamera = cam;
        scroller.maxZoom = 2.5f;
        scroller.leftBound = MapPoint("LeftBound", new Vector3(0, 0, mapLength / 2), scroller.gameObject);
        scroller.rightBound = MapPoint("RightBound", new Vector3(MapWidth, 0, mapLength / 2), scroller.gameObject);
        scroller.frontBound = MapPoint("FrontBound", new Vector3(MapWidth / 2, 0, 0), scroller.gameObject);
        scroller.backBound = MapPoint("BackBound", new Vector3(MapWidth / 2, 0, mapLength), scroller.gameObject);
        scroller.MapBackground = tiles;

        // A marker for each level, and before each later zone's first level its gate.
        GameObject markers = Make("Level Markers");
        for (int i = 0; i < LevelList.getDataCount(); i++)
        {
            GameObject m = Child(markers, "Marker" + (i + 1), typeof(LevelMarker));
            m.transform.position = MarkerPosition(i);
            LevelMarker marker = m.GetComponent<LevelMarker>();
            marker.LType = (ELevelType)Enum.Parse(typeof(ELevelType), LevelList.getData(i).levelType);
            marker.StandingPoint = MapPoint("StandingPoint", MarkerPosition(i) + new Vector3(0, 0, -0.6f), m);
        }
        MapButtonManager buttons = Make("Map Button Manager", typeof(MapButtonManager)).GetComponent<MapButtonManager>();
        int gates = MapZoneData.getDataCount() - 1;
        buttons.Blockers = new Blocker[gates];
        buttons.Animators = new Animator[gates];
        RuntimeAnimatorController gate = Ctl((a, t) => t == "Blank" ? "Blank" : t == "Idle" ? "Idle" : null, "Blank::1", "Idle::1");
        for (int g = 0; g < gates; g++)
        {
            int level = MapZoneData.getData(g + 1).levelStart - 1;
            Vector3 at = (MarkerPosition(level - 1) + MarkerPosition(level)) / 2;
            at = new Vector3(MapWidth / 2, 0.1f, at.z);
            GameObject blocker = Make("Gate" + (g + 1), typeof(SpriteRenderer), typeof(BoxCollider), typeof(Blocker));
            blocker.transform.position = at;
            blocker.transform.rotation = Quaternion.Euler(90, 0, 0);
            blocker.transform.localScale = new Vector3(1.5f, 1, 1);
            Sprited(blocker, "Gate");
            buttons.Blockers[g] = blocker.GetComponent<Blocker>();
            buttons.Blockers[g].ButtonStateSprites = new[] { MapSprite("Gate"), MapSprite("GateDown") };
            buttons.Blockers[g].StandingPoint = MapPoint("StandingPoint", at + new Vector3(0, 0, -0.6f), blocker);
            GameObject art = Make("GateArt" + (g + 1), typeof(SpriteRenderer), typeof(Animator));
            art.transform.position = at - new Vector3(0, 0.05f, 0);
            art.GetComponent<Animator>().runtimeAnimatorController = gate;
            buttons.Animators[g] = art.GetComponent<Animator>();
        }
        buttons.MapButtonPrefab = (GameObject)Resources.Load("Prefabs/WorldMap/MapButton");
        buttons.PoolSize = 8;
        buttons.MapCamera = cam;
        buttons.ButtonLocationParent = markers;

        // The locked zones' sepia band: a fill above the fading edge, both as deep as a tile.
        GameObject sepia = Make("Sepia", typeof(SepiaManager));
        SepiaManager sepiaManager = sepia.GetComponent<SepiaManager>();
        sepiaManager.Fill = Child(sepia, "SepiaFill", typeof(MeshRenderer));
        sepiaManager.Fade = Child(sepia, "SepiaFade", typeof(MeshRenderer), typeof(SepiaFade));
        foreach (GameObject band in new[] { sepiaManager.Fill, sepiaManager.Fade })
        {
            band.transform.localPosition = new Vector3(MapWidth / 2, 0.05f, 0);
            band.transform.localScale = new Vector3(MapWidth, 0, MapWidth);
            band.GetComponent<MeshRenderer>().material = new Material { name = band.name };
        }
        sepiaManager.FollowCamera = cam;

        // The heroine walking between the levels.
        GameObject avatar = Make("Avatar", typeof(SpriteRenderer), typeof(Animator), typeof(GalsafenHelper), typeof(MapAvatar));
        avatar.transform.rotation = Quaternion.Euler(90, 0, 0);
        avatar.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        Sprited(avatar, "Heroine");
        avatar.GetComponent<Animator>().runtimeAnimatorController = Ctl((a, t) => t == "Walk" ? "Walk" : t == "Idle" ? "Idle" : t == "Yawn" || t == "Impatient" ? t : null,
            "Idle::1", "Walk::1", "Yawn::2", "Impatient::2");
        GalsafenHelper heroine = avatar.GetComponent<GalsafenHelper>();
        heroine.BodyPartMeshes = Enumerable.Range(0, 14).Select(i => (Renderer)Child(avatar, "Part" + i, typeof(MeshRenderer)).renderer).ToArray();
        heroine.AccessoryBones = Enumerable.Range(0, 5).Select(i => Child(avatar, "Bone" + i).transform).ToArray();
        heroine.AccessoryPrefabs = Enumerable.Range(0, 5).Select(i => (GameObject)Resources.Load(P + "Accessory" + i)).ToArray();
        avatar.GetComponent<MapAvatar>().ButtonLocationParent = markers;

        TutorialDialog dialog = Make("Tutorial Dialog", typeof(TutorialDialog)).GetComponent<TutorialDialog>();
        dialog.punctuationObjects = new GameObject[0];
        scroller.tutorialDialog = dialog;

        // Made last, so it starts after the scroller it moves.
        WorldMapManager manager = Make("World Map Manager", typeof(WorldMapManager)).GetComponent<WorldMapManager>();
        manager.mapButtonManager = buttons;
        manager.mapScroller = scroller;
        manager.mapAvatar = avatar.GetComponent<MapAvatar>();
        manager.sepiaManager = sepiaManager;
        manager.mapObjectManager = objects;
        buttons.mapManager = manager;
    }
}
