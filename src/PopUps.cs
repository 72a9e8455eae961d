/*
 * Runs the game's pop-up layer as a Scaleform movie, with the movie calling back into these public
 * methods when its buttons are pressed. Most handlers play a sound, register the touch with the
 * parent ScaleformUI, and then either act at once (open a URL, toggle notifications, start a
 * purchase, handle an inbox message) or set a public flag or result that other game code polls.
 * Purchases share state through GameData's PendingPurchaseID and ReturnToPurchaseID, where -1
 * means none, and the IAP shell's pending flag. Calls into the movie go through
 * CallScaleformMethod, which does nothing until OnSWFAwakeCallback has stored the movie and marked
 * it ready.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Scaleform;

/// <summary>
/// Implements IScaleformCallInvoker so the parent can record which screen a touch came from; the
/// parent decides which popup is shown and when it hides.
/// </summary>
public class PopUps : Movie, IScaleformCallInvoker
{

    /// <summary>
    /// Answer of the last confirmation-style popup; the OK, Cancel, screen-message and IAP handlers
    /// write it, and Ok is only set by the IAP button while no purchase is pending.
    /// </summary>
    public enum ResultType
    {
        None,
        Yes,
        No,
        Ok,
        Cancel,
        Retry,
        Replay,
        Record,
        Skip,
        NA = -1
    }

    /// <summary>
    /// Values 0 to 19 run in order, then the list jumps to 25 to 28, so 20 to 24 are unused; None
    /// is 99 rather than the next number and marks "no popup" for the displayed and hidden fields.
    /// </summary>
    public enum Popup
    {
        CurrencyShop = 0,
        Settings,
        MessageCenter,
        GetMoreLives,
        OutOfLivesTimer,
        PurchaseWindow,
        LevelGate,
        ItemsHelp,
        ItemsPlay,
        ItemsPlayTimer,
        LevelGateCompleted,
        EpisodeComplete,
        IntroMessage,
        MessageWindow,
        ConfirmationDialog,
        LevelTypesWindow,
        UnlockBoosters,
        TutorialMessage,
        HelpMenu,
        AboutMenu,
        EULA = 25,
		WhatsNew = 26,
		OutOfMoves = 27,
		EndGame = 28,
        None = 99,
        NA = -1,
    }

    public enum CurrencyType
    {
        Coins = 0,
        Premium
    }

    /// <summary>
    /// Count is a sentinel equal to the number of bundles (10), not a bundle itself.
    /// </summary>
    public enum CurrencyBundle
    {
        Stars1 = 0,
        Stars2,
        Stars3,
        Stars4,
        Stars5,
        Coins1,
        Coins2,
        Coins3,
        Coins4,
        Coins5,
        Count
    }

    public enum PurchaseType
    {
        Papa = 0,
        Miner,
        Jokey,
        Farmer,
        Handy,
        Heafty,
        Greedy,
        Timber,
        ExtraLives,
        Hammer
    }

    private const char Separator = ':';

    /// <summary>
    /// Request flags raised by the button callbacks below; nothing in this class clears them, so
    /// they stay true until another reader resets them.
    /// </summary>
    public bool shouldQuit = false;
    public bool shouldContinue = false;
    public bool closePopupRequested = false;
    public bool shouldAskFriends = false;
    public bool shouldEarnItems = false;
    public bool shouldPlayLevel = false;
    public bool shouldRemoveObstacle = false;
    public bool shouldBuyIAP = false;
    public bool shouldSkip = false;
    public bool yesBtnClicked = false;
    public bool noBtnClicked = false;
    public bool[] boosterListed = new bool[10];
    public ResultType result = ResultType.None;
    public bool returnToAbout = false;

    /// <summary>
    /// Both start as None; in this class they are only read, through LastPopupDisplayed and
    /// LastPopupHidden.
    /// </summary>
    protected Popup popupDisplayed = Popup.None;
    protected Popup popupHidden = Popup.None;

    private bool _showingCurrencyShop = false;
    /// <summary>
    /// Reports store entry and exit to analytics only when the value actually changes, so setting
    /// true twice logs a single entry.
    /// </summary>
    public bool showingCurrencyShop
    {
        get { return _showingCurrencyShop; }
        set
        {
            if (value != _showingCurrencyShop)
            {
                _showingCurrencyShop = value;
                if (value)
                    GameAnalytics.GetInstance().StoreEnter();
                else
                    GameAnalytics.GetInstance().StoreLeave();
            }
        }
    }
    /// <summary>
    /// Chosen by SetTheCurrencyShop from the movie's 0 or 1 argument.
    /// </summary>
    public CurrencyType currencyShopType;

    /// <summary>
    /// Remembered even before the movie exists, so OnSWFAwakeCallback can apply the visibility that
    /// was asked for earlier.
    /// </summary>
    protected bool isVisible = false;
    protected bool isMovieReady = false;

    protected ScaleformUI parent;
    protected Scaleform.Value movie;
    /// <summary>
    /// Fetched lazily from GameData the first time a social action needs it.
    /// </summary>
    private LorvalorSocialManager socialManager;
    /// <summary>
    /// Set by HandleAllMessages so each message in a batch skips the per-message button sound;
    /// HandleMessageMore clears it only when it reaches its normal end.
    /// </summary>
    private bool skipSave;
    /// <summary>
    /// Filled from the customer service ID when the movie wakes, and copied to the clipboard by
    /// CopySupportID.
    /// </summary>
    private string deviceID = string.Empty;

    /// <summary>
    /// Takes focus at once, so AcceptInput, mouse and touch events are on from creation.
    /// </summary>
    public PopUps(ScaleformUI parent, Scaleform.SFManager sfmgr, Scaleform.SFMovieCreationParams cp)
        : base(sfmgr, cp)
    {
        this.parent = parent;
        SFMgr = sfmgr;
        SetFocus(true);
    }

    /// <summary>
    /// Called by Scaleform when the movie has loaded; until isMovieReady is set here every
    /// CallScaleformMethod call returns false without reaching the movie.
    /// </summary>
    public void OnSWFAwakeCallback(Scaleform.Value movie)
    {
        this.movie = movie;
        var di = this.movie.GetDisplayInfo();
        // Applies the visibility that IsVisible may have recorded before the movie was available.
        di.Visible = isVisible;
        this.movie.SetDisplayInfo(di);
        isMovieReady = true;
        // The movie reads these labels by position, so inserting or reordering one shifts every
        // later label onto the wrong text field; playBtn appears twice (55 and 62) and the last
        // slot is an empty string.
        movie.Invoke("setText",
            Strings.settingsTitle,      // 0
            Strings.socialLogin,        // 1
            Strings.help,               // 2
            Strings.notifications,      // 3
            Strings.deleteProgress,     // 4
            Strings.connect,            // 5
            Strings.howToPlay,          // 6
            Strings.helpMatchThree,     // 7
            Strings.helpCreatePowerTile,// 8
            Strings.helpExecutePowerTile,//9
            Strings.helpPowerCombo,      // 10
            Strings.disconnect,         // 11
            Strings.on,                 // 12
            Strings.off,                // 13
            Strings.about,              // 14
            Strings.credits,            // 15
            Strings.devTeam,            // 16
            Strings.leadProg,           // 17
            Strings.leadArt,            // 18
            Strings.programmers,        // 19
            Strings.artists,            // 20
            Strings.service,            // 21
            Strings.qaLead,             // 22
            Strings.gameDesigner,       // 23
            Strings.qa,                 // 24
            Strings.audio,              // 25
            Strings.producer,           // 26
            Strings.exProducer,         // 27
            Strings.vpProDev,           // 28
            Strings.salesMarketing,     // 29
            Strings.vpBusDev,           // 30
            Strings.sales,              // 31
            Strings.marketTeam,         // 32
            Strings.special,            // 33
            Strings.vpMarketing,        // 34
            Strings.leadTechArt,        // 35
            Strings.qaManager,          // 36
            Strings.restoreText,        // 37
            Strings.outOfMovesTitle,    // 38
            Strings.endGameTitle,       // 39
            Strings.getMoreLivesTitle,  // 40
            Strings.outOfLivesTitle,    // 41
            Strings.levelGateTitle,     // 42
            Strings.itemFriendsTitle,   // 43
            Strings.itemPlayTitle,      // 44
            Strings.congratulationsTitle,// 45
            Strings.livesPackTitle,     // 46
            Strings.boosterUnlockedTitle,// 47
            Strings.continueGameBtn,    // 48
            Strings.endGameBtn,         // 49
            Strings.askFriendsBtn,      // 50
            Strings.getMoreLivesBtn,    // 51
            Strings.buyItemBtn,         // 52
            Strings.earnLorvalorItemsBtn,   // 53
            Strings.askForHelpBtn,      // 54
            Strings.playBtn,            // 55
            Strings.continueBtn,        // 56
            Strings.full,               // 57
            Strings.inviteFriends,      // 58
            Strings.cancel,             // 59
            Strings.acceptAll,          // 60
            Strings.repairNow,          // 61
            Strings.playBtn,            // 62
            Strings.clothingUnlocked,   // 63
            Strings.next,               // 64
            Strings.clothingUnlockedBody, // 65
            Strings.ok,                 // 66
            Strings.currencyShop,       // 67
            Strings.starShop,           // 68
            Strings.back,               // 69
            Strings.helpBook,           // 70
            Strings.myMessagesTitle,    // 71
            Strings.designer,           // 72
            Strings.IAPNetworkErrorContent, // 73
            Strings.assistantProducer,  // 74
            Strings.gameInfo,           // 75
            Strings.privacyPolicy,      // 76
            Strings.termsOfUse,         // 77
            Strings.developerInfo,      // 78
            Strings.companyInfo,        // 79
            Strings.legalSupport,       // 80
            Strings.dressGalsafen,     // 81
            string.Empty                // 82
			);

        // Fills the about text with the app version and customer service ID; aboutBody must hold
        // two format placeholders in that order.
        string sidText = string.Format(Strings.aboutBody, SystemShell.GetAppVersion(), SystemShell.getCustomerServiceID());
        CallScaleformMethod("setVariableText", sidText);
        deviceID = SystemShell.getCustomerServiceID();
    }

    /// <summary>
    /// Same about text as at wake-up but with a caller-supplied ID; it does not update the deviceID
    /// field that CopySupportID copies.
    /// </summary>
    public void setSid(string deviceID)
    {
        string sidText = string.Format(Strings.aboutBody, SystemShell.GetAppVersion(), deviceID);
        CallScaleformMethod("setVariableText", sidText);
    }

    /// <summary>
    /// Leaving the currency shop clears showingCurrencyShop first so the store-leave analytics
    /// event fires before the screen hides.
    /// </summary>
    public void CloseMenu(Int32 param)
    {
        if (parent.ActivePopup == PopUps.Popup.CurrencyShop)
            showingCurrencyShop = false;
        
        parent.HideUI(ScaleformUI.UIScreen.PopUps);
        // Lets the parent finish its popup hide sequence only when it still reports a popup as
        // active.
        if (parent.IsPopupActive())
            parent.PopUpFinishedHiding();
    }

    /// <summary>
    /// Registering the touch tells the parent which Scaleform screen consumed the press.
    /// </summary>
    public void PlayButtonSound(Int32 param)
    {
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
        parent.RegisterScaleformTouch(this);
    }

    public void CancelButtonSound(Int32 param)
    {
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Cancel);
        parent.RegisterScaleformTouch(this);
    }

    /// <summary>
    /// Only records the help menu exit with analytics; closing itself is done by the movie or
    /// CloseMenu.
    /// </summary>
    public void HelpMenuCloseSwrve(Int32 param)
    {
        GameAnalytics.GetInstance().HelpMenuLeave();
    }

    /// <summary>
    /// Does not delete anything here; it opens a confirmation dialog, whose Yes or No ends up in
    /// the result and button flags.
    /// </summary>
    public void DeleteGame(int param)
    {
        parent.SetPopupDetails(Popup.ConfirmationDialog, Strings.deleteProgress, Strings.deleteForReals);
        parent.ShowPopup(Popup.ConfirmationDialog);
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
    }

    /// <summary>
    /// Toggles the Facebook session: logs out and updates the settings button when logged in,
    /// otherwise starts a login whose outcome is not handled here.
    /// </summary>
    public void LaunchFacebook(int param)
    {
        Debug.LogError("LaunchFacebook");
        // Without a connection the method returns before the button sound plays.
        if (!GameData.Instance.androidConnected())
        {
            return;
        }

        if (socialManager == null)
            socialManager = GameData.Instance.GetSocialManager();
        if (socialManager != null) // null check
        {
            if (socialManager.isLoggedIn(SocialServiceType.SocialServiceType_Facebook))
            {
                socialManager.logout(SocialServiceType.SocialServiceType_Facebook);
                parent.SetSettingsSocialLoginState(false);
            }
            else
            {
                socialManager.login(SocialServiceType.SocialServiceType_Facebook);
            }
        }
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
    }

    /// <summary>
    /// Flips the stored preference each press, so the movie's on or off display must stay in step
    /// with the number of presses.
    /// </summary>
    public void DisableNotifications(int param)
    {
        GameData.Instance.Prefs.NotificationsEnabled = !GameData.Instance.Prefs.NotificationsEnabled;
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
    }

    /// <summary>
    /// Ignored while any popup is active, so the "copied" message cannot stack on another popup.
    /// </summary>
    public void CopySupportID(int param)
    {
        if (parent.IsPopupActive())
            return;

        // The Java call below needs the current thread attached to the JVM.
        AndroidJNI.AttachCurrentThread();

        // Calls a static clipboard helper on the Android plugin activity, passing the ID saved at
        // wake-up.
        AndroidJavaClass rootClass = new AndroidJavaClass("com.capcommobile.plugin.MainActivity");
        rootClass.CallStatic("CopyToClipboard", deviceID);
        parent.SetPopupDetails(PopUps.Popup.MessageWindow, Strings.deviceIDCopied);
        parent.ShowPopup(PopUps.Popup.MessageWindow);
        // Marks that closing the "copied" message should go back to the about page.
        returnToAbout = true;
    }

    /// <summary>
    /// Shows a please-wait popup with a small spinner and starts the platform restore; stopping the
    /// spinner and closing the popup are left to whatever handles the restore result.
    /// </summary>
    public void RestorePurchases(int param)
    {
        Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Small);
        parent.SetPopupDetails(PopUps.Popup.IntroMessage, Strings.pleaseWait);
        parent.ShowPopup(Popup.IntroMessage);
        Handheld.StartActivityIndicator();
        IAPUnityShell.RestoreTransactions();
    }

    /// <summary>
    /// The social manager is fetched lazily here as in LaunchFacebook, but this path has no
    /// connection or null check before use.
    /// </summary>
    public void InviteFriends(int param)
    {
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);

        if (socialManager == null)
            socialManager = GameData.Instance.GetSocialManager();

        socialManager.triggerInviteFriendDialog();
    }

    /// <summary>
    /// Drops the message from the data and from the on-screen list at the same index, so both must
    /// hold the same order.
    /// </summary>
    public void RemoveMessage(int index)
    {
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);

        GameData.Instance.GetMessageCenterData().removeMessage(index);
        CallScaleformMethod("removeEntry", index);
    }

    /// <summary>
    /// Single-message entry point from the movie; a failed life or item request shows an error
    /// popup instead of removing the message.
    /// </summary>
    public bool HandleMessage(int index)
    {
        return HandleMessageMore(index);
    }

    /// <summary>
    /// Returns true when a message was found and handled, false when the index has no message or a
    /// friend request could not be granted; with removeOnFail a failed request is still removed but
    /// false is still returned.
    /// </summary>
    private bool HandleMessageMore(int index, bool removeOnFail = false)
    {
        // Batch handling sets skipSave so the button sound plays once for Accept All rather than
        // once per message.
        if (!skipSave)
            GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);

        MessageCenterData.MessageCenterMessage message = GameData.Instance.GetMessageCenterData().getMessage(index);
        if (message != null)
        {
            GameAnalytics gameData = GameAnalytics.GetInstance();
            // Customer service gifts are reported against the player's current episode; friend
            // gifts report the message's zero-based episodeIndex plus one, so episodeIndex 2 is
            // logged as episode 3.
            if (message.hammerCSGift)
            {
                if (gameData != null)
                    gameData.GiftReceived(message.type.ToString(), GameData.Instance.GetEpisode());
            }
            else
            {
                if (gameData != null)
                    gameData.GiftReceived(message.type.ToString(), message.episodeIndex + 1);
            }

            // Builds a one-item list with the sender, since the life gift call takes a list; the
            // entry is whatever the lookup by senderId returns.
            List<SocialFriend> friends = new List<SocialFriend>();
            friends.Add(GameData.Instance.GetSocialManager().getFriendWithId(message.senderId));

            Debug.Log("Handle Message " + message.type);
            switch (message.type)
            {
                // Adds the gifted lives directly, then clears the message from the data and the
                // screen list.
                case MessageCenterData.MessageCenterMessageType.GiveLife:
                    GameData.Instance.GetPlayerData().Lives += message.lifeQuantity;
                    GameData.Instance.GetMessageCenterData().removeMessage(index);
                    CallScaleformMethod("removeEntry", index);
                    break;
                case MessageCenterData.MessageCenterMessageType.RequestLife:
                    {
                        // A life request is answered with a gift back to the sender only if the
                        // social data allows gifting that friend now.
                        if (GameData.Instance.GetSocialData().CanGiftLifeToFriend(friends.ElementAt(0)))
                        {
                            GameData.Instance.GetSocialManager().giftLifeToFriend(friends, null, null);
                            CallScaleformMethod("removeEntry", index);
                            GameData.Instance.GetMessageCenterData().removeMessage(index);
                        }
                        else
                        {
                            Debug.Log("Can't send Life Gift");
                            // Batch mode removes the unanswerable request silently; single mode
                            // keeps it and shows an error that returns the player to the inbox.
                            if (removeOnFail)
                            {
                                CallScaleformMethod("removeEntry", index);
                                GameData.Instance.GetMessageCenterData().removeMessage(index);
                            }
                            else
                            {
                                parent.ReturnToMessages = true;
                                parent.SetPopupDetails(PopUps.Popup.MessageWindow, Strings.messageCenterRequestLifeErrorTitle, Strings.messageCenterRequestLifeErrorBody);
                                parent.ShowPopup(PopUps.Popup.MessageWindow);
                            }

                            // Returning false here skips the skipSave reset at the end of the
                            // method.
                            return false;
                        }
                    }
                    break;
                case MessageCenterData.MessageCenterMessageType.GiveItem:
                    // Customer service hammer gifts go to the episode before the first locked
                    // gate, for example gate 4 locked gives episode 3; friend gifts use the
                    // episode carried in the message.
                    if (message.hammerCSGift == true)
                    {
                        Debug.Log("Customer Service hammer gift!!");
                        GameData.Instance.ReceiveHammerGift(GameData.Instance.GetFirstLockedGate() - 1, message.hammerQuantity);
                    }
                    else
                        GameData.Instance.ReceiveHammerGift(message.episodeIndex, message.hammerQuantity);

                    CallScaleformMethod("removeEntry", index);
                    GameData.Instance.GetMessageCenterData().removeMessage(index);
                    // Only friend gifts are recorded against the sender, customer service gifts
                    // are not.
                    if (friends.Count > 0 && message.hammerCSGift == false)
                        GameData.Instance.GetSocialData().ReceiveItemFromFriend(friends.ElementAt(0), message.episodeIndex);
                    break;
                case MessageCenterData.MessageCenterMessageType.RequestItem:
                    {
                        // Unlike the life request, this checks that the friend list is non-empty
                        // before testing whether an item can be gifted.
                        if (friends.Count > 0 && GameData.Instance.GetSocialData().CanGiftItemToFriend(friends.ElementAt(0)))
                        {
                            GameData.Instance.GetSocialManager().giftItemToFriend(friends.ElementAt(0), message.episodeIndex, null, null);
                            CallScaleformMethod("removeEntry", index);
                            GameData.Instance.GetMessageCenterData().removeMessage(index);
                        }
                        else
                        {
                            Debug.Log("Can't send Item Gift");
                            if (removeOnFail)
                            {
                                CallScaleformMethod("removeEntry", index);
                                GameData.Instance.GetMessageCenterData().removeMessage(index);
                            }
                            else
                            {
                                parent.ReturnToMessages = true;
                                parent.SetPopupDetails(PopUps.Popup.MessageWindow, Strings.messageCenterRequestItemErrorTitle, Strings.messageCenterRequestItemErrorBody);
                                parent.ShowPopup(PopUps.Popup.MessageWindow);
                            }

                            return false;
                        }
                    }
                    break;
                case MessageCenterData.MessageCenterMessageType.GiveCurrency:
                    // Currency type 0 adds coins and 1 adds premium currency; any other value adds
                    // nothing, but the message is still removed.
                    switch (message.currencyType)
                    {
                        case 0: GameData.Instance.GetPlayerData().AddCoins(message.currencyQuantity, true, false); break;
                        case 1: GameData.Instance.GetPlayerData().AddPremiumCurrency(message.currencyQuantity, true); break;
                    }
                    CallScaleformMethod("removeEntry", index);
                    GameData.Instance.GetMessageCenterData().removeMessage(index);
                    break;
                case MessageCenterData.MessageCenterMessageType.GiveClothing:
                    // Grows the purchased list up to the clothing index when needed: with 3
                    // entries and clothingType 5, indices 3 and 4 are added as false and index 5
                    // as true, giving 6 entries.
                    if (message.clothingType >= GameData.Instance.GetGalsafenData().Purchased.Count)
                    {
                        for (int i = GameData.Instance.GetGalsafenData().Purchased.Count; i < message.clothingType; ++i)
                            GameData.Instance.GetGalsafenData().Purchased.Add(false);
                        GameData.Instance.GetGalsafenData().Purchased.Add(true);
                    }
                    else
                        GameData.Instance.GetGalsafenData().Purchased[message.clothingType] = true;

                    // Clears the unlocked flag for that outfit when the list is long enough, so it
                    // no longer counts as merely unlocked once owned.
                    if (message.clothingType < GameData.Instance.GetGalsafenData().Unlocked.Count)
                        GameData.Instance.GetGalsafenData().Unlocked[message.clothingType] = false;
                    CallScaleformMethod("removeEntry", index);
                    GameData.Instance.GetMessageCenterData().removeMessage(index);
                    break;
                case MessageCenterData.MessageCenterMessageType.GiveBooster:
                    // A booster type outside the booster array adds nothing, but the message is
                    // still removed.
                    if (message.boosterType < GameData.Instance.Boosters.Length)
                    {
                        GameData.Instance.ChangeBoosterAmount(message.boosterType, message.boosterQuantity);
                    }
                    CallScaleformMethod("removeEntry", index);
                    GameData.Instance.GetMessageCenterData().removeMessage(index);
                    break;
            }
            // Reached only after a handled message, ending the silent batch mode for this call.
            skipSave = false;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Accept All handles messages in one pass, passing removeOnFail so failed requests leave the
    /// list instead of opening error popups.
    /// </summary>
    public void HandleAllMessages(int param)
    {
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Confirm);

        int index = 0;
        // The index moves forward only when no message left the list; after a removal (a refused
        // request included) the next message has moved to the same index.
        while (index <= GameData.Instance.GetMessageCenterData().getMessageCount())
        {
            // Set before every call because HandleMessageMore clears it after each handled
            // message.
            skipSave = true;
            int count = GameData.Instance.GetMessageCenterData().getMessageCount();
            HandleMessageMore(index, true);
            if (count == GameData.Instance.GetMessageCenterData().getMessageCount())
                ++index;
        }
    }

    // callback from Unity
    public void OnAskFriendsBtnClicked(Int32 placeholder)
    {
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);

        if (!GameData.Instance.androidConnected())
            return;

        Debug.Log("OnAskFriendsBtnClicked");
        // Only raises a flag; the friend request itself is started by whoever polls
        // shouldAskFriends.
        shouldAskFriends = true;
        parent.RegisterScaleformTouch(this);
    }

    // callback from Unity
    public void OnGetMoreLivesBtnClicked(Int32 placeholder)
    {
        Debug.Log("OnGetMoreLivesBtnClicked");
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
        shouldBuyIAP = true;
        parent.RegisterScaleformTouch(this);
    }

    // callback from Unity
    public void OnScreenMessageClicked(Int32 placeholder)
    {
        Debug.Log("OnScreenMessageClicked");
        parent.RegisterScaleformTouch(this);
        // The touch is registered first, but while a purchase is pending the tap is otherwise
        // ignored so the please-wait popup stays up.
        if (IAPUnityShell.IAPPending || GameData.Instance.PendingPurchaseID > -1)
            return;
        // Returns to level select when the level types window is open with no owner or when the
        // parent asked to go back to level select; both branches reopen it with the star count of
        // the selected level.
        if ((parent.PopupOwner == null) && parent.IsPopupActive(PopUps.Popup.LevelTypesWindow))
        {
            LevelInfo levelInfo = GameData.Instance.GetLevelInfo();
            parent.ShowUI(ScaleformUI.UIScreen.LevelWindows);
            parent.DisplayLevelMenu(LevelWindows.LevelMenu.LevelSelect, levelInfo.GetLevelNumOfStarsEarned(levelInfo.GetSelectedLevelIndex()));
        }
        else if (parent.ReturnToLevelSelect)
        {
            LevelInfo levelInfo = GameData.Instance.GetLevelInfo();
            parent.ShowUI(ScaleformUI.UIScreen.LevelWindows);
            parent.DisplayLevelMenu(LevelWindows.LevelMenu.LevelSelect, levelInfo.GetLevelNumOfStarsEarned(levelInfo.GetSelectedLevelIndex()));
        }
        // The popup is hidden before the result is set to Ok.
        parent.HidePopup();
        result = ResultType.Ok;
    }

    // callback from Unity
    public void OnBuyIAPBtnClicked(Int32 placeholder)
    {
        Debug.Log("OnBuyIAPBtnClicked");
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);

        // A press while a store transaction is pending plays the sound but leaves the result
        // unchanged.
        if (!IAPUnityShell.IAPPending)
            result = ResultType.Ok;
        parent.RegisterScaleformTouch(this);
    }

    // callback from Unity
    public void OnPlayLevelBtnClicked(Int32 placeholder)
    {
        Debug.Log("OnPlayLevelBtnClicked");
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Confirm);
        shouldPlayLevel = true;
        parent.RegisterScaleformTouch(this);
    }

    // callback from Unity
    public void OnHammersCompleteBtnClicked(Int32 placeholder)
    {
        parent.RegisterScaleformTouch(this);
        Debug.Log("OnHammersCompleteBtnClicked");
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Confirm);
        shouldRemoveObstacle = true;
    }

    // callback from Unity
    public void OnNextBtnClicked(Int32 placeholder)
    {
        parent.RegisterScaleformTouch(this);
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Confirm);
        // Selects the level after the highest completed one, for example highest 12 selects 13,
        // then opens level select with 0 stars shown.
        GameData.Instance.GetLevelInfo().SetSelectLevel(GameData.Instance.GetLevelInfo().GetHighestLevelComplete() + 1);
        parent.DisplayLevelMenu(LevelWindows.LevelMenu.LevelSelect, 0);
    }

    // callback from Unity
    public void OnOKBtnClicked(Int32 placeholder)
    {
        Debug.Log("OnOKBtnClicked");
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Confirm);
        yesBtnClicked = true;
        result = ResultType.Ok;
        parent.RegisterScaleformTouch(this);

        // When this OK answers the exit-app prompt, the session is ended here in addition to
        // setting the result.
        if (parent.isShowingExitApp())
        {
            Debug.LogError("Exit App via BACK - save and exit");
            GameData.Instance.AndroidEndSession();
        }
    }


    // callback from Unity
    public void OnCancelBtnClicked(Int32 placeholder)
    {
        Debug.Log("OnCancelBtnClicked");
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Cancel);
        noBtnClicked = true;
        result = ResultType.No;
        parent.RegisterScaleformTouch(this);

        // Cancelling the exit-app prompt clears its flag so later dialogs are not treated as exit
        // prompts.
        if (parent.isShowingExitApp())
        {
            parent.setShowingExitApp(false);
        }
    }

    // callback from Unity
    public void BuyCurrency(int idx)
    {
        // Refuses a new purchase while one is pending, a popup is hiding, the store reports a
        // transaction in progress, or the please-wait popup is up; the touch is still registered
        // so it is consumed.
        if (GameData.Instance.PendingPurchaseID > -1 || parent.HidingPopup ||
            IAPUnityShell.IAPPending || parent.IsPopupActive(Popup.IntroMessage))
        {
            parent.RegisterScaleformTouch(this);
            return;
        }
        Debug.Log("OnListItemClicked[" + idx + "]");
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
        if (IAPUnityShell.CanMakePayments())
        {
            Debug.LogError("CanMakePayments - please wait");
            // Recording the bundle index marks a purchase as pending until OnDLCPurchaseComplete
            // or ForgetPendingPurchaseID sets it back to -1.
            GameData.Instance.PendingPurchaseID = idx;
            parent.SetPopupDetails(PopUps.Popup.IntroMessage, Strings.pleaseWait);
            parent.ShowPopup(PopUps.Popup.IntroMessage, GameData.Instance.purchaseLevel);
            Handheld.StartActivityIndicator();
            // The store calls OnDLCPurchaseComplete with the outcome; the view-item analytics
            // event is sent right after the request starts.
            IAPUnityShell.PurchaseDlc(idx, OnDLCPurchaseComplete);
            GameAnalytics.GetInstance().StoreViewItem(idx);
        }
        else
        {
            parent.SetPopupDetails(PopUps.Popup.MessageWindow, Strings.uhOh, Strings.NoInternetConnection);
            parent.ShowPopup(PopUps.Popup.MessageWindow, GameData.Instance.purchaseLevel);
        }
        parent.RegisterScaleformTouch(this);
    }

    // callback from Unity
    public void OnLevelGateBuyBtnClicked(Int32 placeholder)
    {
        Debug.Log("OnLevelGateBuyBtnClicked");
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
        shouldBuyIAP = true;
        parent.RegisterScaleformTouch(this);
    }

    // callback from Unity
    public void OnEarnLorvalorItemsBtnClicked(Int32 placeholder)
    {
        Debug.Log("OnEarnLorvalorItemsBtnClicked");
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
        shouldEarnItems = true;
        parent.RegisterScaleformTouch(this);
    }

    // callback from Unity
    public void OnMenuEnterScene(Int32 param)
    {
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_ViewChange);
    }

    // callback from Unity
    public void ForgetPendingPurchaseID(Int32 param)
    {
        // Drops any pending purchase and the saved return target, and lets the paused timer run
        // again.
        GameData.Instance.PendingPurchaseID = -1;
        parent.ShouldReturnToPurchaseWindow = false;
        GameData.Instance.ReturnToPurchaseID = -1;
        parent.ResumeTimer = true;
    }

    public void ShowTheCurrencyShop(Int32 param)
    {
        // Saves the pending bundle so the purchase window can be reopened after the shop, then
        // clears the pending ID so the shop's own purchases are not blocked.
        GameData.Instance.ReturnToPurchaseID = GameData.Instance.PendingPurchaseID;
        parent.ShouldReturnToPurchaseWindow = true;
        GameData.Instance.PendingPurchaseID = -1;
        parent.ShowPopup(Popup.CurrencyShop, GameData.Instance.purchaseLevel);
    }

    // callback from Unity
    public void SetTheCurrencyShop(Int32 param)
    {
        // Any value other than 0 or 1 leaves the previous shop type unchanged.
        if (param == 0)
            currencyShopType = CurrencyType.Coins;
        else if (param == 1)
            currencyShopType = CurrencyType.Premium;
    }

    // callback from Unity
    public void OnPrivacyBtnClicked(Int32 param)
    {
        Application.OpenURL(Strings.privacyURL);
    }
    // callback from Unity
    public void OnTermsBtnClicked(Int32 param)
    {
        Application.OpenURL(Strings.termsURL);
    }
    // callback from Unity
    public void OnDressBtnClicked(Int32 param)
    {
        // Records the costume shop as the last purchase screen before loading the customization
        // scene and switching the UI state to BoosterShop.
        GameData.Instance.lastPurchaseUI = LastPurchaseUI.CostumeShop;
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
        GameData.Instance.LoadSceneFromScaleform("CustomizationShop");
        parent.setScaleformState(ScaleformUI.gameStates.BoosterShop);
    }

    //Callback from Unity, called when close button tapped on Device Compability warning
    public void ShowDeviceCompatibilityMessage(Int32 param)
    {
        // Marks the device compatibility warning as seen; OnDLCPurchaseComplete shows its success
        // message only after this flag is set.
        GameData.Instance.IAPWarningDisplayed = true;
        Debug.Log("ShowDeviceCompatability-IAPwarning displayed");
        parent.HidePopup();
    }
    /// <summary>
    /// Returns false and drops the call when the movie has not woken yet, so early calls are lost
    /// rather than queued.
    /// </summary>
    public bool CallScaleformMethod(string methodToInvoke)
	{
		if (isMovieReady)
		{
			movie.Invoke(methodToInvoke);
			return true;
		}
		return false;
	}

	/// <summary>
	/// With a null argument array the argument-free overload is called, and the ready check then
	/// runs again on this path.
	/// </summary>
	public bool CallScaleformMethod(string methodToInvoke, params object[] objs)
	{
        if (objs == null)
            CallScaleformMethod(methodToInvoke);

		if (isMovieReady)
		{
			movie.Invoke(methodToInvoke, objs);
			return true;
		}
		return false;
	}
    public ScaleformUI.UIScreen UIType
    {
        get { return ScaleformUI.UIScreen.PopUps; }
    }

	public Popup LastPopupHidden
	{
		get { return popupHidden; }
	}

	public Popup LastPopupDisplayed
	{
		get { return popupDisplayed; }
	}

    public bool isReady
    {
        get { return isMovieReady; }
    }

    /// <summary>
    /// Stores the flag even without a movie; the wake callback applies it later.
    /// </summary>
    public bool IsVisible
    {
        get { return isVisible; }
        set
        {
            isVisible = value;
            if (movie != null)
            {
                var di = movie.GetDisplayInfo();
                di.Visible = isVisible;
                movie.SetDisplayInfo(di);
            }
        }
    }

    /// <summary>
    /// Input acceptance is the movie focus, which mouse and touch acceptance below also follow.
    /// </summary>
    public bool AcceptInput
    {
        get { return IsFocused; }
        set { IsFocused = value; }
    }
	
	public override bool AcceptMouseEvents()
	{
		return IsFocused;
	}
	
	public override bool AcceptTouchEvents()
	{
		return IsFocused;
	}

    /// <summary>
    /// Runs for every purchase outcome: clears the purchase timeout, stops the spinner and releases
    /// the pending ID before looking at success.
    /// </summary>
    public void OnDLCPurchaseComplete(bool success)
    {
        GameData.Instance.SetPurchaseTimeout(false);
        Handheld.StopActivityIndicator();
        GameData.Instance.PendingPurchaseID = -1;
        if (success)
        {
            // The success message is shown only after the compatibility warning was seen and while
            // no tutorial is visible or still incomplete; a failed purchase shows nothing here.
            if (GameData.Instance.IAPWarningDisplayed && !parent.IsTutorialVisible && GameData.Instance.IsTutorialComplete)
            {
                parent.SetPopupDetails(Popup.MessageWindow, Strings.IAPReceiptSuccessTitle, Strings.IAPReceiptSuccessContent);
                parent.ShowPopup(Popup.MessageWindow, GameData.Instance.purchaseLevel);
            }
        }
    }
}
