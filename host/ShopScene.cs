/*
 * The CustomizationShop scene (the wardrobe): the shop's scroller with its pooled item button and
 * scrollbar prefabs, edge masks, the empty-list text and the shop tutorial's dialog; the heroine and
 * her mirror image, both dressed by GalsafenHelper; and ShopUI with its back-to-map button. Buttons
 * are blank sprites named after what they show, so `look` tells an item's state and icons.
 */
using System;
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    const string ShopPrefabs = "Prefabs/Shop/";

    static void RegisterShop()
    {
        EngineHost.Scenes["CustomizationShop"] = CustomizationShop;
        EngineHost.Prefabs[ShopPrefabs + "ShopButton"] = ShopButtonPrefab;
        EngineHost.Prefabs[ShopPrefabs + "Scrollbar"] = () => Sprited(Make("Scrollbar", typeof(SpriteRenderer), typeof(BoxCollider)), "Scrollbar");
    }

    /// <summary>An edge mask: its pivot on its left edge, as the scroller places it by its width.</summary>
    static SpriteRenderer ShopMask(string name)
    {
        SpriteRenderer mask = Make(name, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        mask.sprite = new Sprite { name = "Mask", bounds = new Bounds(new Vector3(0.5f, 0, 0), new Vector3(1, 3, 0)) };
        mask.transform.position = new Vector3(0, -2, -1);
        return mask;
    }

    /// <summary>An item tile: state sprites, its picture, type and currency icons, lock, tick, overlay and price.</summary>
    static GameObject ShopButtonPrefab()
    {
        GameObject go = Make("ShopButton", typeof(SpriteRenderer), typeof(BoxCollider), typeof(ShopButton));
        ShopButton b = go.GetComponent<ShopButton>();
        b.ButtonStateSprites = Enum.GetNames(typeof(SpriteButton.EButtonState)).Select(n => new Sprite { name = "Button" + n }).ToArray();
        b.sRenderer.sprite = b.ButtonStateSprites[0];
        Func<string, GameObject> icon = n => Sprited(Child(go, n, typeof(SpriteRenderer)), n);
        b.ItemSprite = icon("Item").GetComponent<SpriteRenderer>();
        b.TypeIcon = icon("TypeIcon").GetComponent<SpriteRenderer>();
        b.TypeIcons = Enum.GetNames(typeof(EClothingType)).Select(n => new Sprite { name = "Type" + n }).ToArray();
        b.SelectBox = icon("SelectBox");
        b.StarIcon = icon("StarIcon");
        b.CoinIcon = icon("CoinIcon");
        b.LockIcon = icon("LockIcon");
        b.CheckIcon = icon("CheckIcon");
        b.Overlay = icon("Overlay");
        b.CostText = Child(go, "CostText", typeof(TextMesh), typeof(MeshRenderer)).GetComponent<TextMesh>();
        foreach (Transform t in go.transform)
        {
            t.localScale = new Vector3(0.3f, 0.3f, 1);
        }
        // The pool's buttons stay hidden until the scroller lays them out.
        go.SetActive(false);
        return go;
    }

    static void CustomizationShop()
    {
        Camera();
        GameDataObject();

        // The heroine in the room and her image in the mirror beside her.
        GalsafenHelper heroine = Heroine("Galsafen");
        heroine.transform.position = new Vector3(-1.2f, 2, 0);
        GalsafenHelper mirror = Heroine("GalsafenMirror");
        mirror.transform.position = new Vector3(1.4f, 2, 0);
        mirror.transform.localScale = new Vector3(-1, 1, 1);

        GameObject go = Make("ShopScroller");
        go.transform.position = new Vector3(0, -2, 0);
        ShopScroller scroller = go.AddComponent<ShopScroller>();
        scroller.galsafen = heroine;
        scroller.galsafenMirror = mirror;
        scroller.ButtonPrefab = (GameObject)Resources.Load(ShopPrefabs + "ShopButton");
        scroller.ScrollbarPrefab = (GameObject)Resources.Load(ShopPrefabs + "Scrollbar");
        scroller.MaskLeft = ShopMask("MaskLeft");
        scroller.MaskRight = ShopMask("MaskRight");
        scroller.emptyText = Make("EmptyText", typeof(TextMesh), typeof(MeshRenderer), typeof(WordWrapTextMesh)).GetComponent<WordWrapTextMesh>();
        scroller.emptyText.transform.position = new Vector3(0, -2, -1);
        scroller.tutorialDialog = Make("TutorialDialog", typeof(TutorialDialog)).GetComponent<TutorialDialog>();
        scroller.tutorialDialog.punctuationObjects = new GameObject[0];

        // The shop's own button layer, apart from the items' so ShopUI leaves them alone.
        ShopUI ui = Make("ShopUI", typeof(ShopUI)).GetComponent<ShopUI>();
        ui.ButtonLayer = 1;
        GameObject back = Sprited(Make("BackToMap", typeof(SpriteRenderer), typeof(BoxCollider), typeof(ShopUIButton)), "BackToMap");
        back.transform.position = new Vector3(-2.3f, 4.4f, 0);
        ShopUIButton button = back.GetComponent<ShopUIButton>();
        button.ButtonLayer = 1;
        button.ButtonStateSprites = new[] { new Sprite { name = "BackToMap" }, new Sprite { name = "BackToMapDown" } };
        button.Command = ShopUI.EShopButtons.BackToMap;
        ui.ButtonList = new UIButton[] { button };
    }
}
