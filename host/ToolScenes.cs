/*
 * The start-only tool scenes. LevelDesigner: the designer's controller with its camera, a background
 * and the EditablePuzzleBlock prefab (sprites named after block type and colour, a collider for the
 * click ray, child layers, texts and a selection marker) with its grid overlay prefab; its Save Level
 * writes under <dataPath>/Resources, so dataPath is the folder that holds the run's Resources.
 * PizzaBoard: StoredBlock with its Block prefab (colliders for the mouse callbacks), the back Button
 * and the points GUIText. Both scenes hold the GameData object, as their scripts reach GameData.Instance.
 */
using System;
using System.IO;
using UnityEngine;

public static partial class Scenes
{
    static partial void RegisterTools()
    {
        EngineHost.Scenes["LevelDesigner"] = LevelDesignerScene;
        EngineHost.Scenes["PizzaBoard"] = PizzaBoard;
        EngineHost.Prefabs["Prefabs/Pizza Block"] = PizzaBlock;
        EngineHost.Prefabs["Prefabs/LevelDesigner/EditablePuzzleBlock"] = EditableBlock;
        EngineHost.Prefabs["Prefabs/LevelDesigner/Grid"] = () => Make("Grid", typeof(SpriteRenderer));
    }

    static void ToolCamera(float x, float y, float size)
    {
        Camera();
        GameObject cam = GameObject.Find("Main Camera");
        cam.transform.position = new Vector3(x, y, -10);
        cam.GetComponent<Camera>().orthographicSize = size;
    }

    static void LevelDesignerScene()
    {
        EngineHost.DataPath = Path.GetDirectoryName(Path.GetFullPath(EngineHost.ResourcesPath));
        // The 9x9 grid, 1.1 units a cell from the designer's origin, fills the screen's width.
        ToolCamera(4.4f, 4.4f, 9f);
        GameDataObject();
        GameObject background = Make("Background", typeof(MeshRenderer));
        background.transform.position = new Vector3(4.4f, 4.4f, 20);
        background.transform.localScale = new Vector3(10, 18, 1);
        background.renderer.material = new Material { name = "DesignerBackground" };
        LevelDesigner designer = Make("Level Designer", typeof(LevelDesigner)).GetComponent<LevelDesigner>();
        designer.Background = background;
        designer.BackgroundShader = Shader.Find("Unlit/Texture");
        designer.PuzzleBlockPrefab = (GameObject)Resources.Load("Prefabs/LevelDesigner/EditablePuzzleBlock");
    }

    /// <summary>One designer cell: the middle piece on its own sprite, back and front layers, their numbers and the selection marker.</summary>
    static GameObject EditableBlock()
    {
        GameObject go = Make("EditablePuzzleBlock", typeof(SpriteRenderer), typeof(BoxCollider), typeof(EditablePuzzleBlock));
        EditablePuzzleBlock block = go.GetComponent<EditablePuzzleBlock>();
        Child(go, "Back", typeof(SpriteRenderer)).transform.localPosition = new Vector3(0, 0, 0.1f);
        Child(go, "Front", typeof(SpriteRenderer)).transform.localPosition = new Vector3(0, 0, -0.1f);
        GameObject selected = Child(go, "Selected", typeof(SpriteRenderer));
        Sprited(selected, "Selected");
        selected.SetActive(false);
        foreach (string text in new[] { "BackText", "MiddleText", "FrontText" })
        {
            Child(go, text, typeof(MeshRenderer), typeof(TextMesh));
        }
        string[] colors = Enum.GetNames(typeof(EColorType));
        for (int type = 0; type < block.BlockSprites.Length; type++)
        {
            string name = Enum.GetName(typeof(EBlockType), type);
            block.BlockSprites[type] = new SpriteArray { sprites = new Sprite[(int)EColorType.None + 1] };
            for (int color = 0; color <= (int)EColorType.None; color++)
            {
                block.BlockSprites[type].sprites[color] = new Sprite { name = color == (int)EColorType.None ? name : name + " " + colors[color] };
            }
        }
        for (int i = 0; i < block.GridSprites.Length; i++)
        {
            block.GridSprites[i] = new Sprite { name = Enum.GetName(typeof(EGridType), i) };
        }
        block.gridPrefab = (GameObject)Resources.Load("Prefabs/LevelDesigner/Grid");
        return go;
    }

    /// <summary>A board block: six coloured materials, a highlight and a super marker beside it.</summary>
    static GameObject PizzaBlock()
    {
        GameObject go = Make("Block", typeof(MeshRenderer), typeof(BoxCollider), typeof(Block));
        Block block = go.GetComponent<Block>();
        block.hilight = Child(go, "Hilight", typeof(MeshRenderer));
        block.super = Child(go, "Super", typeof(MeshRenderer));
        // Named after the BlockColor that RandomizeColor records for each index.
        string[] names = { "Red", "Blue", "Green", "Purple", "LightBlue", "Yellow" };
        block.materials = new Material[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            block.materials[i] = new Material { name = names[i] };
        }
        return go;
    }

    static void PizzaBoard()
    {
        // Cells sit at (i - 1, j - 1), the spare at (3, 9) and the back button at (8, 9).
        ToolCamera(3.5f, 4f, 9f);
        GameDataObject();
        StoredBlock board = Make("Board", typeof(StoredBlock)).GetComponent<StoredBlock>();
        board.block = (GameObject)Resources.Load("Prefabs/Pizza Block");
        board.moveTime = 0.25f;
        board.revertBadMoves = true;
        board.back = Make("Back", typeof(BoxCollider), typeof(Button)).GetComponent<Button>();
        board.back.transform.position = new Vector3(8, 9, 4);
        board.pointsText = Make("Points", typeof(GUIText)).GetComponent<GUIText>();
        board.pointsText.transform.position = new Vector3(0.05f, 0.95f, 0);
    }
}
