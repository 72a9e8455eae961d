/*
 * Drives the currency shop through a GameRun: each test starts the game, dismisses the splash and
 * compatibility popup, opens a shop type and sends PopUps calls as taps would. Billing is answered
 * by AndroidPlugin, whose recorded Calls and AnalyticsEvents the tests inspect. Totals from
 * GameData's player data are read before and after each purchase to prove what was or was not
 * granted. The tests cover a cancelled purchase, a paid one whose receipt is refused on repeat and
 * after a restart, and purchases refused while another purchase or a restore is still pending.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The currency shop with real money: billing answers unpaid unless the test marks a product paid.</summary>
public class CurrencyShopTests
{
    /// <summary>
    /// The waits give each scripted popup call a second to take effect before the shop is checked
    /// or used.
    /// </summary>
    static GameRun ShopOpen(int type)
    {
        var run = new GameRun().Start();
        run.Do("sf Loading HideSplashScreen 0", "frames 40", "sf PopUps ShowDeviceCompatibilityMessage 0", "sf PopUps CloseMenu 0",
            "wait 1", "sf PopUps SetTheCurrencyShop " + type, "sf PopUps ShowTheCurrencyShop 0", "wait 1");
        return run;
    }

    static PlayerData Player => GameData.Instance.GetPlayerData();

    [Fact]
    public void AnUnpaidPurchaseShowsTheFailureAndGrantsNothingAndBackLeavesTheShop()
    {
        var run = ShopOpen(1);
        Assert.Contains("[PopUps] displayMenu(0)", run.Text);
        Assert.Contains("[PopUps] addStoreEntry(\"10 Stars\", \"$0.99\", \"10\", 1, 1)", run.Text);
        Assert.Contains("[PopUps] addStoreEntry(\"15000 Coins\", \"$19.99\", \"15000\", 10, 0)", run.Text);
        int stars = Player.TotalPremiumCurrency;

        run.Do("sf PopUps BuyCurrency 0", "wait 1.2");
        Assert.Contains("buyItem(stars_1)", AndroidPlugin.Calls);
        Assert.Contains("[Google Play] purchase of stars_1 cancelled", run.Text);
        Assert.Contains("[PopUps] setPopupDetails(13, \"cancel\", \"IAPCancelled\")", run.Text);
        Assert.Contains(AndroidPlugin.AnalyticsEvents, e => e.StartsWith("FP ") && e.Contains("Purchase Name:10 Stars") && e.Contains("Fail Method:User canceled"));
        Assert.Equal(stars, Player.TotalPremiumCurrency);
        Assert.False(IAPUnityShell.IAPPending);
        Assert.Equal(-1, GameData.Instance.PendingPurchaseID);

        run = ShopOpen(0);
        // Escape only asks the popup to go back; the Swrve leave event and the inactive popup are
        // checked after the separate CloseMenu call.
        run.Do("key Escape", "frames 5");
        Assert.Contains("[PopUps] backButton()", run.Text);
        run.Do("sf PopUps CloseMenu 0");
        Assert.Contains("[Swrve] event UI.Store.Leave", run.Text);
        Assert.False(GameData.Instance.GetComponent<ScaleformUI>().IsPopupActive());
    }

    [Fact]
    public void APaidPurchaseGrantsThePackOnceARepeatedReceiptGrantsNothingAndTheGameIsSaved()
    {
        var run = ShopOpen(0);
        AndroidPlugin.PaidProducts.Add("coins_2");
        int coins = Player.TotalCoins;
        // The save file's write time is taken first, so a later time shows the purchase made the
        // game write it.
        string save = System.IO.Path.Combine(run.Saves, "save.dat");
        System.DateTime saved = System.IO.File.GetLastWriteTimeUtc(save);
        // Entry 6 of this shop buys coins_2, which the assertions below show grants 1200 coins.
        run.Do("sf PopUps BuyCurrency 6", "wait 1.2");
        Assert.True(System.IO.File.GetLastWriteTimeUtc(save) > saved);
        Assert.Contains("[Google Play] purchase of coins_2 completed", run.Text);
        Assert.Equal(coins + 1200, Player.TotalCoins);
        string receipt = GameData.Instance.getTransactionReceipt();

        // The plug-in reports the same purchase again: its receipt was recorded, so nothing more is granted.
        run.Do("plugin TransactionComplete coins_2", "frames 2");
        Assert.Contains("Duplicate Transaction, discard", run.Text);
        Assert.Equal(coins + 1200, Player.TotalCoins);

        // The next start has the coins and still refuses the receipt.
        run.Restart().Do("plugin TransactionReceipt " + receipt, "plugin TransactionComplete coins_2");
        Assert.Equal(coins + 1200, Player.TotalCoins);
        Assert.Contains("Duplicate Transaction, discard", run.Text);
    }

    [Fact]
    public void APurchaseIsRefusedWhileAnotherOrARestoreIsPendingAndARestoreTimesOut()
    {
        var run = ShopOpen(1);
        // The second tap comes while the first purchase is still waiting for billing's answer.
        run.Do("sf PopUps BuyCurrency 1", "sf PopUps BuyCurrency 2", "wait 1.2");
        Assert.Single(AndroidPlugin.Calls, c => c.StartsWith("buyItem"));

        run.Do("sf PopUps OnScreenMessageClicked 0", "sf PopUps CloseMenu 0", "wait 1",
            "sf PopUps RestorePurchases 0", "frames 5", "sf PopUps BuyCurrency 3", "frames 5");
        Assert.True(IAPUnityShell.IAPPending);
        Assert.Single(AndroidPlugin.Calls, c => c.StartsWith("buyItem"));

        // Android has no restore call: once the app has been away and back, the restore times out as a failure.
        run.Do("pause on", "pause off", "wait 61");
        Assert.False(IAPUnityShell.IAPPending);
        Assert.DoesNotContain("[Exception]", run.Text);
        // Two cancel popups in all: the first purchase, which billing left unpaid, and the
        // timed-out restore; the refused purchases add none.
        Assert.Equal(2, run.Text.Split('\n').Count(l => l.StartsWith("[PopUps] setPopupDetails(13, \"cancel\"")));
    }
}
