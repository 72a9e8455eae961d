using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The wardrobe shop: ShopScroller's filters, previews, purchases and wear rules on both GalsafenHelper views.</summary>
public class WardrobeShopTests
{
    static ShopScroller Scroller => (ShopScroller)Object.FindObjectOfType(typeof(ShopScroller));
    static int[] Outfit => Scroller.galsafen.CurrentOutfit;
    static GalsafenData Saved => GameData.Instance.GetGalsafenData();
    static PlayerData Player => GameData.Instance.GetPlayerData();

    static ShopButton Button(string icon) => GameObject.Find("ShopButton_" + icon).GetComponent<ShopButton>();

    /// <summary>Taps an item's button where the screen shows it.</summary>
    static void Tap(GameRun run, string icon)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(Button(icon).transform.position);
        run.Do(string.Format(CultureInfo.InvariantCulture, "click {0:0} {1:0}", p.x, p.y), "frames 2");
    }

    static GameRun Shop()
    {
        var run = new GameRun().Start("CustomizationShop");
        run.Do("frames 20");
        return run;
    }

    static bool Owned(int item) => Saved.Purchased.Count > item && Saved.Purchased[item];

    [Fact]
    public void TwoItemsTriedOneBoughtWithStarsAndTheOutfitComesBack()
    {
        var run = Shop();
        Tap(run, "IconStrawHat");
        Assert.Contains("[DressHud] showBuyInfo(200, false)", run.Text);
        Assert.Equal(6, Outfit[0]);
        // No coins: the coin shop opens and the hat stays on trial.
        run.Do("sf DressHud BuyClothing 0", "frames 2");
        Assert.Contains("[PopUps] displayMenu(0)", run.Text);
        Assert.False(Owned(6));
        Assert.Equal(6, Outfit[0]);
        run.Do("sf PopUps CloseMenu 0", "wait 1");

        Tap(run, "IconBlueDress");
        Assert.Contains("[DressHud] showBuyInfo(15, true)", run.Text);
        run.Do("sf DressHud BuyClothing 0", "frames 2");
        Assert.Equal(5, Player.TotalPremiumCurrency);
        Assert.True(Owned(8));
        Assert.Equal(new[] { 0, 8, -1, 4, 5 }, Outfit);
        Assert.Equal(Outfit, Scroller.galsafenMirror.CurrentOutfit);

        // The filters rebuild the grid from their lists.
        run.Do("sf DressHud ShowPurchased 0", "frames 2");
        Assert.Equal(new[] { "BlueDress", "Dress", "Hair", "Pants", "Shoes", "Top" }.Select(n => "ShopButton_Icon" + n),
            Scroller.GetComponentsInChildren<ShopButton>().Select(b => b.name).OrderBy(n => n, System.StringComparer.Ordinal));
        run.Do("sf DressHud ShowNonPurchased 0", "frames 2");
        Assert.Equal(3, Scroller.GetComponentsInChildren<ShopButton>().Length);
        // A drag to the left scrolls the first column out of the grid.
        run.Do("sf DressHud ShowAll 0", "frames 2", "touch 640 454", "drag 400 454", "drag 100 454", "release 100 454");
        Assert.Null(GameObject.Find("ShopButton_IconHair"));

        Assert.DoesNotContain("[Exception]", run.Text);
        run.Do("sf DressHud ReturnToMap 0", "frames 30");
        Assert.Equal("WorldMap", Application.loadedLevelName);
        run.Restart();
        Assert.Equal(new[] { 0, 8, -1, 4, 5 }, Saved.Clothes);
        Assert.True(Owned(8));
        Assert.Equal(5, Player.TotalPremiumCurrency);
    }

    [Fact]
    public void PurchasesSpendTheRightCurrencyOrOpenItsShopAndCancelRestoresTheOutfit()
    {
        var run = Shop();
        Player.AddCoins(250);
        // Nothing on trial: nothing is bought.
        run.Do("sf DressHud BuyClothing 0", "frames 2");
        Assert.Equal(250, Player.TotalCoins);

        Tap(run, "IconStrawHat");
        run.Do("sf DressHud BuyClothing 0", "frames 2");
        Assert.Equal(50, Player.TotalCoins);
        Assert.True(Owned(6));
        Assert.False(Saved.Unlocked[6]);
        Assert.Equal(6, Saved.Clothes[0]);
        Assert.Equal(SpriteButton.EButtonState.Selected, Button("IconStrawHat").State);

        int[] worn = (int[])Outfit.Clone();
        Tap(run, "IconStripedTop");
        Assert.Equal(7, Outfit[1]);
        run.Do("sf DressHud OnExitBuyBtnPressed 0", "frames 2");
        Assert.Equal(worn, Outfit);
        Assert.Equal(SpriteButton.EButtonState.First, Button("IconStripedTop").State);

        // Ten stars short of the boots after the dress: the star shop opens instead.
        Tap(run, "IconBlueDress");
        run.Do("sf DressHud BuyClothing 0", "frames 2");
        Tap(run, "IconRedBoots");
        run.Do("sf DressHud BuyClothing 0", "frames 2");
        Assert.Contains("[PopUps] setCurrencyPanelDetails(0, 1)", run.Text);
        Assert.False(Owned(9));
        Assert.Equal(5, Player.TotalPremiumCurrency);
        run.Do("sf PopUps CloseMenu 0", "wait 1");

        // With every unlocked item bought, the unlocked filter shows the empty-shop message as it is written.
        Player.AddCoins(300);
        Player.AddPremiumCurrency(5);
        Tap(run, "IconStripedTop");
        run.Do("sf DressHud BuyClothing 0", "frames 2");
        Tap(run, "IconRedBoots");
        run.Do("sf DressHud BuyClothing 0", "frames 2", "sf DressHud ShowNonPurchased 0", "frames 2", "look EmptyText");
        Assert.Contains("EmptyText: text \"emptyShop\" at", run.Text);

        // The shop's back button goes to the map.
        Vector3 back = Camera.main.WorldToScreenPoint(GameObject.Find("BackToMap").transform.position);
        run.Do(string.Format(CultureInfo.InvariantCulture, "click {0:0} {1:0}", back.x, back.y), "frames 30");
        Assert.Equal("WorldMap", Application.loadedLevelName);
    }

    [Fact]
    public void OwnedItemsGoOnWornOnesComeOffToTheDefaultsAndLockedOnesSayWhy()
    {
        var run = Shop();
        // Pants over the default dress bring the default top with them, on both views.
        Tap(run, "IconPants");
        Assert.Equal(new[] { 0, 2, 3, 4, 5 }, Outfit);
        Assert.Equal(Outfit, Scroller.galsafenMirror.CurrentOutfit);
        Assert.Equal(SpriteButton.EButtonState.Selected, Button("IconTop").State);
        Assert.Equal(SpriteButton.EButtonState.Up, Button("IconDress").State);
        // Default pieces stay on.
        Tap(run, "IconPants");
        Assert.Equal(3, Outfit[2]);

        Tap(run, "IconBlueDress");
        run.Do("sf DressHud BuyClothing 0", "frames 2");
        Assert.Equal(new[] { 0, 8, -1, 4, 5 }, Outfit);
        // A bought dress comes off to the default dress.
        Tap(run, "IconBlueDress");
        Assert.Equal(new[] { 0, 1, -1, 4, 5 }, Saved.Clothes);
        Assert.Equal(SpriteButton.EButtonState.Up, Button("IconBlueDress").State);

        Tap(run, "IconScarf");
        Assert.Contains("[PopUps] setPopupDetails(13, \"shopLockedTitle\", \"shopLocked 5\")", run.Text);
        Assert.Equal(5, Outfit[4]);
    }

    [Fact]
    public void TheShopTutorialShowsOnTheFirstVisitAfterALevelAndEndsWhenAnItemIsPutOn()
    {
        var run = new GameRun().Start();
        run.Do("sf Loading HideSplashScreen 0", "frames 40", "sf PopUps ShowDeviceCompatibilityMessage 0", "sf PopUps CloseMenu 0");
        GameData.Instance.GetLevelInfo().SetSelectLevel(0);
        GameData.Instance.GetLevelInfo().SetLevelState(LevelInfo.LevelState.Complete);
        run.Do("sf PopUps OnDressBtnClicked 0", "frames 40");
        Assert.Equal("CustomizationShop", Application.loadedLevelName);
        Assert.Contains("[Tutorial] showTutorial([\"This is the wardrobe.", run.Text);
        // A tap turns the first page; then only the highlighted items take a touch, and putting one on ends it.
        run.Do("wait 2", "click 360 1000", "frames 5");
        Tap(run, "IconPants");
        Assert.Equal(-1, Outfit[2]);
        Tap(run, "IconTop");
        Assert.Equal(1, Player.highestShopTutorialSeen);
        Assert.True(Scroller.tutorialDialog.isFinished());
        Assert.DoesNotContain("[Exception]", run.Text);
    }
}
