/*
 * Adds the game's own social features on top of SocialManager: asking friends for lives and items,
 * giving lives and items, spawning and returning items, leaderboard upload and fetch, and
 * downloading, merging and uploading the save. Most friend flows follow one path: a public method
 * stores the caller's callback and user data in fields and opens a Facebook app-request dialog.
 * The dialog's callback parses the reply with parseFacebookResponse, maps the returned ids to
 * known friends, and passes them to the base interactWithFriend or interactAndUpload. A server
 * callback then updates local social data, notifies the caller and clears the fields. Each flow
 * has a single callback slot, so starting the same flow again before it finishes replaces the
 * stored callback. Update moves queued social interactions into the message center, one per call.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimpleJSON;


public class LorvalorSocialManager : SocialManager
{
    /// <summary>
    /// These values are cast to int and sent as the interaction type, so each value's number is its
    /// position in this list: RequestLife is 0 and GiveClothing is 8. Reordering or inserting
    /// members changes the numbers sent for every later member.
    /// </summary>
    public enum LorvalorInteractionTypes
    {
        RequestLife,
        RequestItem,
        GiveLife,
        GiveItem,
        SpawnItem,
        ReturnItem,
        GiveBooster,
        GiveCurrency,
        GiveClothing
    }

    /// <summary>
    /// The level argument receives connectionCallback.intData, which is the zero-based level index
    /// passed to getHighScoresForLevel, not the one-based level number sent in the query.
    /// </summary>
    public delegate void GetHighScoresCallback(System.Object pUserData, List<HighScore> highScores, int level, bool success);
    public delegate void UploadHighScoreCallback(System.Object pUserData, bool success);

    public delegate void LoadAndSyncSaveCallback(System.Object pUserData, bool success);
    public delegate void UploadSaveCallback(System.Object pUserData, bool success);

    /// <summary>
    /// One leaderboard row. getHighScoresCallback and getHighScoresFailedCallback build lists of
    /// these, and the player's own row uses a SocialFriend made on the spot with the Strings.me
    /// name.
    /// </summary>
    public class HighScore
    {
        public SocialFriend socialFriend;
        public int score;
        public HighScore (SocialFriend socialFriend, int score)
        {
            this.socialFriend = socialFriend;
            this.score = score;
        }
    }

    //Request Life
    // Used to keep track of requestLife member variables after we finish sending request
    private SocialManager.InteractWithFriendCallback requestLifeUserCallback = null;
    private System.Object pRequestLifeUserData = null;

    //Request Item
    // Used to keep track of requestItem member variables after we finish sending request
    private SocialManager.InteractWithFriendCallback requestItemUserCallback = null;
    private System.Object pRequestItemUserData = null;
    /// <summary>
    /// Set by requestItem when the dialog opens and read later by requestItemFacebookCallback to
    /// build the "requestId,episode" data string. It stays -1 until the first request.
    /// </summary>
    private int lastRequestedEpisodeIndex = -1;

    //Gift Life
    // Used to keep track of giftLife member variables after we finish sending the request through facebook
    private SocialManager.InteractWithFriendCallback giftLifeToFriendUserCallback = null;
    private System.Object pGiftLifeToFriendUserData = null;

    //Gift Item
    // Used to keep track of giftItem member variables afte rwe finish sending the request through facebook
    private SocialManager.InteractWithFriendCallback giftItemToFriendUserCallback = null;
    private System.Object pGiftItemToFriendUserData = null;
    /// <summary>
    /// A one-element array that carries the chosen friend from giftItemFacebookCallback across the
    /// download-and-sync step to giftItemDownloadAndSyncCallback. The server callbacks reset it to
    /// null.
    /// </summary>
    private SocialFriend[] giftItemToFriendUsers = null;
    /// <summary>
    /// Holds "requestId,episode" between the Facebook reply and the later interactAndUpload call,
    /// because the sync step runs in between.
    /// </summary>
    private string giftItemToFriendRequestData = string.Empty;
    private int lastGiftedEpisodeIndex = -1;

    //Spawn Item
    // Used to keep track of spawnItem member variables after we finish sending the request through facebook
    private SocialManager.InteractWithFriendCallback spawnItemForFriendUserCallback = null;
    private System.Object pSpawnItemForFriendUserData = null;
    private int lastSpawnedEpisodeIndex = -1;

    //LoadAndSyncSave
    private bool loadingAndSyncingSave = false;
    /// <summary>
    /// The load-and-sync callback slot and the upload slot are separate, so an upload with
    /// syncFirst can hold its own callback while downloadAndSyncSave holds
    /// downloadAndSyncSaveCallback. The two busy flags stop a second sync or upload from starting
    /// while one is in flight.
    /// </summary>
    private LoadAndSyncSaveCallback loadAndSyncSaveUserCallback = null;
    private System.Object pLoadAndSyncSaveUserData = null;
    private bool uploadingSave = false;
    private UploadSaveCallback uploadSaveUserCallback = null;
    private System.Object pUploadSaveUserData = null;

    //update world map stars after sync/login
    private bool needMapUpdate = false;

    //trigger invites flag
    private bool shouldTriggerFriendInvite = false;
    /// <summary>
    /// Set true by the login handler when the invite confirmation popup is shown, and set back to
    /// false by triggerInviteFriendDialog. UI code reads it through isShowingFriendInvitePrompt.
    /// </summary>
    private bool showingFriendInvitePrompt = false;

    /// <summary>
    /// UI component taken from GameData. Start and Update both fill it in while it is still null,
    /// and getHighScoresCallback reads it without a null check.
    /// </summary>
    private ScaleformUI sfUI = null;

    /// <summary>
    /// Holds only the most recent getHighScoresForLevel request, so StopGettingHighScores cancels
    /// that one alone. uploadDownloadHighScoreCallback uses a local of the same name, so upload
    /// requests never replace this field.
    /// </summary>
    private SocialManager.ConnectionCallback connectionCallback;

    /// <summary>
    /// Registers the static login and metadata handlers with this instance as the user data. The
    /// static methods cast that object back to LorvalorSocialManager to reach instance state.
    /// </summary>
    public LorvalorSocialManager(string baseUrl, byte [] randomData) : base(baseUrl, randomData)
    {
        setLoginEventCallback(new LoginEventCallback(loginEventCallback), this);
        setMetaDataUserCallback(new MetaDataCallback(metaDataUpdateWorldMapCallback), this);
    }

    /// <summary>
    /// Forwards the server bytes and the two flags to MirerelSaveManager.Load. fileSize is accepted
    /// so callers can pass the byte count along, but it is not passed to Load. retrieveCallback
    /// treats a null result as a failed sync.
    /// </summary>
    private static string _UnityLoadFromData(byte[] encryptedData, int fileSize, bool shouldBackup = false, bool shouldDecryptAndCheckHash = true)
    {
        return MirerelSaveManager.Load(encryptedData, shouldBackup, shouldDecryptAndCheckHash);
    }

    /// <summary>
    /// Arms the invite prompt for the next login. loginEventCallback clears the flag once it has
    /// shown the prompt, or when the tutorial blocks it.
    /// </summary>
    public void setShouldTriggerFriendInvite(bool trigger)
    {
        this.shouldTriggerFriendInvite = trigger;
    }

    public void setShowingFriendInvitePrompt(bool showing)
    {
        this.showingFriendInvitePrompt = showing;
    }

    public bool isShowingFriendInvitePrompt()
    {
        return this.showingFriendInvitePrompt;
    }

    /// <summary>
    /// Static handler registered in the constructor, and only login events do anything. The order
    /// is: record analytics, start the save download and sync, re-upload high scores, then decide
    /// on the invite prompt. The sync and the score uploads run asynchronously, so none of them has
    /// finished by the time the prompt check runs.
    /// </summary>
    private static void loginEventCallback(System.Object pUserData, SocialServiceType socialServiceType, LoginEventType eventType)
    {
        LorvalorSocialManager socialManager = (LorvalorSocialManager) pUserData;

        if (eventType == LoginEventType.LoginEventType_Login)
        {            
            //record login event in game analytics
            GameAnalytics.GetInstance().RecordSocialLogin(socialServiceType.ToString());
            //download and sync game state
            socialManager.downloadAndSyncSave(loginSyncCallback, socialManager);
            //update highscore for user
            for (int i=0; i <= GameData.Instance.GetLevelInfo().GetHighestLevelComplete(); ++i)
            {
                // Walks every level index from 0 to the highest completed level, inclusive. With a
                // highest value of 4 this makes five calls, for levels 0 through 4. Each call
                // first fetches that level's leaderboard, and the upload happens in that fetch's
                // callback.
                socialManager.uploadHighScore(i);
            }
            //show friend invites prompt

            ScaleformUI sfUI = GameData.Instance.GetComponent<ScaleformUI>();

            // While the tutorial is unfinished or on screen, the request is dropped instead of
            // kept, so a later login will not show the prompt unless setShouldTriggerFriendInvite
            // is called again.
            if (!GameData.Instance.IsTutorialComplete || sfUI.IsUIActive(ScaleformUI.UIScreen.Tutorial))
            {
                socialManager.shouldTriggerFriendInvite = false;
            }else if ( socialServiceType == SocialServiceType.SocialServiceType_Facebook && socialManager.shouldTriggerFriendInvite &&
                Application.loadedLevelName != "Cutscene01" && !sfUI.IsUIActive(ScaleformUI.UIScreen.Tutorial) &&
                GameData.Instance.IsTutorialComplete)
            {
                // If there is a popup already or on the level select menu, show it
                if (sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps) || sfUI.IsUIActive(ScaleformUI.UIScreen.LevelWindows))
                {
                    socialManager.shouldTriggerFriendInvite = false;
                    // The prompt is shown only when a popup or the level windows are already
                    // active. In any other UI state the flag stays set, so a later login can show
                    // it.
                    sfUI.SetPopupDetails(PopUps.Popup.ConfirmationDialog, Strings.inviteFriends, Strings.facebookInvitePrompt);
                    sfUI.ShowPopup(PopUps.Popup.ConfirmationDialog, socialManager, GameData.Instance.purchaseLevel);

                    // If inviting friends because you just beat the last level,
                    // need to reshow the level complete menu
                    if (sfUI.IsUIActive(ScaleformUI.UIScreen.LevelWindows))
                    {
                        // Redraws the level menu that was open. A just-completed level shows the
                        // completion menu with the stars just earned, otherwise the level select
                        // menu shows the stars stored for the selected level.
                        if (GameData.Instance.JustCompletedLevel)
                        {
                            sfUI.DisplayLevelMenu(LevelWindows.LevelMenu.LevelComplete, GameData.Instance.MostRecentStarsEarned);
                        }
                        else
                        {
                            LevelInfo levelInfo = GameData.Instance.GetLevelInfo();
                            sfUI.DisplayLevelMenu(LevelWindows.LevelMenu.LevelSelect, levelInfo.GetLevelNumOfStarsEarned(levelInfo.GetSelectedLevelIndex()));
                        }
                    }

                    socialManager.showingFriendInvitePrompt = true;
                }
            }

            
            
            
        }
    }

    /// <summary>
    /// Opens the Facebook invite dialog with no preselected friends. inviteFriendsCallback receives
    /// the reply. The prompt flag is cleared right away, not when the reply arrives.
    /// </summary>
    public void triggerInviteFriendDialog()
    {
        SocialFacebook SF = (SocialFacebook) this.getSocialServiceWithType(SocialServiceType.SocialServiceType_Facebook);
        SF.sendAppRequest(Strings.facebookInviteBody, Strings.facebookInviteTitle, string.Empty, new Facebook.FacebookDelegate(this.inviteFriendsCallback));
        this.showingFriendInvitePrompt = false;
        GameAnalytics.GetInstance().RecordSocialInviteStarted(SF.getType().ToString());
    }

    /// <summary>
    /// The number of invited friends is the length of the "to" list in the reply. If parsing fails,
    /// for example when the dialog was cancelled and no ids came back, no invite analytics are
    /// recorded.
    /// </summary>
    public void inviteFriendsCallback(FBResult result)
    {
        string response = result.Text;

        string requestId = string.Empty;
        string[] friends = new string[0];
        if (!this.parseFacebookResponse(response, out requestId, out friends)) return;

        int numInvitedFriends = friends.Length;

        GameAnalytics gameAnalytics = GameAnalytics.GetInstance();
        if (gameAnalytics!=null)
        {
            gameAnalytics.InviteFriends(numInvitedFriends);
            gameAnalytics.RecordSocialInviteSent(SocialServiceType.SocialServiceType_Facebook.ToString());
        }
    }

    /// <summary>
    /// Static handler registered in the constructor for base metadata updates. It only raises
    /// needMapUpdate, and the world map polls isMapUpdateNeeded and then calls setMapUpdated to
    /// lower it.
    /// </summary>
    private static void metaDataUpdateWorldMapCallback(System.Object pUserData)
    {
        LorvalorSocialManager socialManager = (LorvalorSocialManager)pUserData;
        socialManager.needMapUpdate = true;
    }

    public bool isMapUpdateNeeded()
    {
        return this.needMapUpdate;
    }

    public void setMapUpdated()
    {
        this.needMapUpdate = false;
    }

    /// <summary>
    /// Used as the login sync callback. Only a successful merge raises needMapUpdate. A missing
    /// server save or a failed load leaves the map as it is.
    /// </summary>
    private static void loginSyncCallback(System.Object userData, bool success)
    {
        LorvalorSocialManager socialManager = (LorvalorSocialManager)userData;
        if (success)
        {
            socialManager.needMapUpdate = true;
        }
    }

    void Start()
    {
        // Fills the UI reference early. Update also fills it while it is still null, so nothing
        // here depends on Start having run.
        sfUI = GameData.Instance.GetComponent<ScaleformUI>();
    }

    /// <summary>
    /// base.Update runs before the UI check, so base processing continues while the UI is blocked
    /// or a scene is loading. Only the handling of queued interactions is held back.
    /// </summary>
    public override void Update()
    {
        if (sfUI == null)
        {
            sfUI = GameData.Instance.GetComponent<ScaleformUI>();
        }
        base.Update();

        if (sfUI != null) 
        {
            if (sfUI.BlockUITimer > 0.0f || sfUI.LoadingNewScene || GameData.Instance.ReturnToMap)
            {
                return;
            }
        }

        // Each call takes at most one interaction, so a backlog drains over several updates.
        SocialInteraction socialInteraction = popSocialInteraction();
        if (socialInteraction != null)
        {
            // When AddMessage returns false the interaction is not shown. It has already been
            // popped, so it is not retried. When it returns true, the new message is the last one,
            // at index count - 1. That index goes to the UI, the badge count is refreshed and the
            // game is saved.
            if (GameData.Instance.GetMessageCenterData().AddMessage(socialInteraction))
            {
                GameData.Instance.AddMessageCenterMessageToSFUI(GameData.Instance.GetMessageCenterData().getMessageCount() - 1);
                GameData.Instance.SetMessageCenterNumMessages(GameData.Instance.GetMessageCenterData().getMessageCount());
                //save game since a new social interaction was added
                GameData.Instance.Save(false, false, false);
            }
        }
    }

    /// <summary>
    /// Reads a Facebook app-request reply of the form {"request": id, "to": [ids]}. For example,
    /// {"request":"77","to":["10","20"]} gives requestId "77", friendIds ["FB_10","FB_20"] and
    /// returns true. Unparsable JSON, a missing "to" key or an empty "to" list returns false, with
    /// requestId set to empty and an empty id array.
    /// </summary>
    public bool parseFacebookResponse(string response, out string requestId, out string[] friendIds)
    {
        JSONNode json = JSON.Parse(response);
        if (json == null)
        {
            requestId = string.Empty;
            friendIds = new string[0];
            return false;
        }


        JSONNode to = json["to"];
        if (to == null)
        {
            requestId = string.Empty;
            friendIds = new string[0];
            return false;
        }

        List<string> list = new List<string>();
        for (int i = 0; i < to.AsArray.Count; ++i)
        {
            // Adds the FB_ prefix so the ids are in the form looked up with getFriendWithId in
            // every Facebook callback here.
            string id = "FB_" + (string)to[i];
            list.Add(id);
        }

        // Read before the empty-list check, so the empty branch below must overwrite it to keep
        // the failure outputs blank.
        requestId = (string)json["request"];
        if (list.Count == 0)
        {
            requestId = string.Empty;
            friendIds = new string[0];
            return false;
        }
        else
        {
            friendIds = list.ToArray();
            return true;
        }
    }

    // REQUEST LIFE
    // =============================================================================================
    public bool requestLives(SocialManager.InteractWithFriendCallback callback, System.Object userData)
    {
        // The callback is stored before the dialog opens because the Facebook reply arrives later
        // in requestLivesFacebookCallback. A second call before that reply replaces it.
        this.requestLifeUserCallback = callback;
        this.pRequestLifeUserData = userData;

        SocialFacebook SF = (SocialFacebook)getSocialServiceWithType(SocialServiceType.SocialServiceType_Facebook);
        SF.sendAppRequest(Strings.facebookRequestLivesBody, Strings.facebookRequestLivesTitle, string.Empty, new Facebook.FacebookDelegate(this.requestLivesFacebookCallback));

        GameAnalytics.GetInstance().RecordSocialLifeRequestStart(SF.getType().ToString());

        // Returns true once the dialog has been asked for. Whether friends were chosen is reported
        // only through the stored callback.
        return true;
    }

    public void requestLivesFacebookCallback(FBResult result)
    {
        string response = result.Text;

        string requestId = string.Empty;
        string[] friends = new string[0];
        if (!this.parseFacebookResponse(response, out requestId, out friends))
        {
            // A failed or empty reply reports failure with a null friend array and clears the slot
            // so a new request can be made.
            this.requestLifeUserCallback(this.pRequestLifeUserData, null, false);
            this.requestLifeUserCallback = null;
            this.pRequestLifeUserData = null;
        }
        else
        {
            // Ids that getFriendWithId cannot resolve are skipped, so friendsList can be shorter
            // than the number of ids Facebook returned.
            List<SocialFriend> friendsList = new List<SocialFriend>();
            for (int i = 0; i < friends.Length; ++i)
            {
                SocialFriend thisFriend = this.getFriendWithId(friends[i]);
                if (thisFriend != null)
                {
                    friendsList.Add(thisFriend);
                }
            }

            if (friendsList.Count > 0)
            {
                // The interaction data is the bare Facebook request id. The caller's own callback
                // goes to the base class, so the base reports the server result directly. That is
                // why the fields can be cleared right after this call.
                this.interactWithFriend(friendsList.ToArray(), (int)(LorvalorSocialManager.LorvalorInteractionTypes.RequestLife), requestId, this.requestLifeUserCallback, this.pRequestLifeUserData);
                GameAnalytics.GetInstance().RecordSocialLifeRequestComplete(SocialServiceType.SocialServiceType_Facebook.ToString());

                this.requestLifeUserCallback = null;
                this.pRequestLifeUserData = null;
            }

        }
    }

    // REQUEST ITEM
    // =============================================================================================
    public bool requestItem(int episodeIndex, SocialManager.InteractWithFriendCallback callback, System.Object userData)
    {
        this.requestItemUserCallback = callback;
        this.pRequestItemUserData = userData;

        SocialFacebook SF = (SocialFacebook)getSocialServiceWithType(SocialServiceType.SocialServiceType_Facebook);
        // Remembered for requestItemFacebookCallback, which puts it after the request id in the
        // interaction data.
        this.lastRequestedEpisodeIndex = episodeIndex;

        SF.sendAppRequest(Strings.facebookRequestItemBody, Strings.facebookRequestItemTitle, string.Empty, new Facebook.FacebookDelegate(this.requestItemFacebookCallback));
        GameAnalytics.GetInstance().RecordSocialItemRequestStart(SF.getType().ToString());
        return true;
    }

    public void requestItemFacebookCallback(FBResult result)
    {
        string response = result.Text;

        string requestId = string.Empty;
        string[] friends = new string[0];
        if (!this.parseFacebookResponse(response, out requestId, out friends))
        {
            this.requestItemUserCallback(this.pRequestItemUserData, null, false);
            this.requestItemUserCallback = null;
            this.pRequestItemUserData = null;
        }
        else
        {
            // For example, request id "77" with episode 2 gives "77,2". The episode index is
            // zero-based here.
            string requestData = requestId + "," + this.lastRequestedEpisodeIndex;

            List<SocialFriend> friendsList = new List<SocialFriend>();
            for (int i = 0; i < friends.Length; ++i)
            {
                SocialFriend thisFriend = this.getFriendWithId(friends[i]);
                if (thisFriend != null)
                {
                    friendsList.Add(thisFriend);
                }
            }

            if (friendsList.Count > 0)
            {
                this.interactWithFriend(friendsList.ToArray(), (int)(LorvalorSocialManager.LorvalorInteractionTypes.RequestItem), requestData, this.requestItemUserCallback, this.pRequestItemUserData);
                GameAnalytics.GetInstance().RecordSocialItemRequestComplete(SocialServiceType.SocialServiceType_Facebook.ToString());

                this.requestItemUserCallback = null;
                this.pRequestItemUserData = null;
            }
        }
    }

    // GIFT LIFE
    // =============================================================================================
    public bool giftLifeToFriend(List<SocialFriend> socialFriends, SocialManager.InteractWithFriendCallback callback, System.Object userData)
    {
        // The caller's callback is held here until giftLifeServerCallback runs, unlike
        // requestLives, which hands it straight to the base class.
        this.giftLifeToFriendUserCallback = callback;
        this.pGiftLifeToFriendUserData = userData;

        SocialFacebook SF = (SocialFacebook)getSocialServiceWithType(SocialServiceType.SocialServiceType_Facebook);
        // The dialog is aimed at the given friends. giftLifeFacebookCallback receives the ids
        // Facebook confirms.
        SF.sendAppRequestToFriend(socialFriends, Strings.facebookGiveLifeBody, Strings.facebookGiveLifeTitle, string.Empty, new Facebook.FacebookDelegate(this.giftLifeFacebookCallback));

        GameAnalytics gameAnalytics = GameAnalytics.GetInstance();
        if (gameAnalytics != null)
        {
            // -1 is the value passed in the second GiftSent argument for lives. The item and spawn
            // gifts pass a one-based episode number there instead.
            gameAnalytics.GiftSent("Lives", -1);
            gameAnalytics.RecordSocialLifeGiftStart(SF.getType().ToString());
        }
        return true;
    }

    public void giftLifeFacebookCallback(FBResult result)
    {
        Debug.Log("Gift Life Facebook Callback");

        string response = result.Text;

        string requestId = string.Empty;
        string[] friends = new string[0];
        if (!this.parseFacebookResponse(response, out requestId, out friends))
        {
            this.giftLifeToFriendUserCallback(this.pGiftLifeToFriendUserData, null, false);
            this.giftLifeToFriendUserCallback = null;
            this.pGiftLifeToFriendUserData = null;
        }
        else
        {
            List<SocialFriend> friendsList = new List<SocialFriend>();
            for (int i = 0; i < friends.Length; ++i)
            {
                SocialFriend thisFriend = this.getFriendWithId(friends[i]);
                if (thisFriend != null)
                {
                    friendsList.Add(thisFriend);
                }
            }

            if (friendsList.Count > 0)
            {
                // The data is the request id followed by ",1", for example "77,1".
                // giftLifeServerCallback is passed as the callback, with this as user data, so
                // local gift records are updated before the caller hears back.
                this.interactWithFriend(friendsList.ToArray(), (int)LorvalorSocialManager.LorvalorInteractionTypes.GiveLife, requestId + ",1", this.giftLifeServerCallback, this);
                GameAnalytics.GetInstance().RecordSocialLifeGiftComplete(SocialServiceType.SocialServiceType_Facebook.ToString());
            }
        }
    }

    /// <summary>
    /// On success each friend is recorded through GiftLifeToFriend. The caller is notified only
    /// when both the stored callback and its user data are non-null, so a caller that passed null
    /// userData gets no result. Both fields are cleared in every case.
    /// </summary>
    public void giftLifeServerCallback(System.Object pUserData, SocialFriend[] socialFriends, bool success)
    {
        if (success)
        {
            for (int i = 0; i < socialFriends.Length; ++i)
            {
                GameData.Instance.GetSocialData().GiftLifeToFriend(socialFriends[i]);
            }
        }

        if (giftLifeToFriendUserCallback != null && pGiftLifeToFriendUserData != null)
        {
            giftLifeToFriendUserCallback(pGiftLifeToFriendUserData, socialFriends, success);
        }

        giftLifeToFriendUserCallback = null;
        pGiftLifeToFriendUserData = null;
    }

    // GIFT ITEM
    // =============================================================================================
    public bool giftItemToFriend(SocialFriend socialFriend, int episodeIndex, SocialManager.InteractWithFriendCallback callback, System.Object userData)
    {
        // interactingAndUploading is a base-class flag. While it is set the gift is refused before
        // anything is stored, so the previous caller's callback is left in place.
        if (interactingAndUploading)
        {
            return false;
        }

        this.giftItemToFriendUserCallback = callback;
        this.pGiftItemToFriendUserData = userData;

        // If the friend cannot receive an item, the method returns false, but the callback and
        // user data assigned just above stay stored.
        if (GameData.Instance.GetSocialData().CanGiftItemToFriend(socialFriend))
        {
            SocialFacebook SF = (SocialFacebook)getSocialServiceWithType(SocialServiceType.SocialServiceType_Facebook);
            this.lastGiftedEpisodeIndex = episodeIndex;

            List<SocialFriend> friends = new List<SocialFriend>();
            friends.Add(socialFriend);

            SF.sendAppRequestToFriend(friends, string.Format(Strings.facebookGiveItemBody), Strings.facebookGiveItemTitle, string.Empty, new Facebook.FacebookDelegate(this.giftItemFacebookCallback));

            GameAnalytics gameAnalytics = GameAnalytics.GetInstance();
            if (gameAnalytics != null)
            {
                // Analytics get the one-based episode number, for example episodeIndex 0 is
                // reported as 1.
                gameAnalytics.GiftSent("Item", episodeIndex + 1);
                gameAnalytics.RecordSocialItemGiftStart(SF.getType().ToString());
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only the first returned id is used, since the dialog was opened for one friend. A download
    /// and sync runs before the upload, so the save sent with the gift reflects the server state.
    /// </summary>
    public void giftItemFacebookCallback(FBResult result)
    {
        string response = result.Text;

        string requestId = string.Empty;
        string[] friends = new string[0];
        if (!this.parseFacebookResponse(response, out requestId, out friends))
        {
            this.giftItemToFriendUserCallback(this.pGiftItemToFriendUserData, null, false);
        }
        else
        {
            List<SocialFriend> friendsList = new List<SocialFriend>();
            string requestData = requestId + "," + this.lastGiftedEpisodeIndex;

            if (friends.Length > 0)
            {
                SocialFriend friend = getFriendWithId(friends[0]);
                if (friend != null)
                {
                    this.giftItemToFriendRequestData = requestData;
                    this.giftItemToFriendUsers = new SocialFriend[1];
                    this.giftItemToFriendUsers[0] = friend;

                    // If the sync cannot start, because one is already running or the player is
                    // not logged in, the continuation is called directly with false so the gift
                    // still goes through with the local save.
                    if (!downloadAndSyncSave(this.giftItemDownloadAndSyncCallback, this))
                    {
                        giftItemDownloadAndSyncCallback(this, false);
                    }
                    GameAnalytics.GetInstance().RecordSocialItemGiftComplete(SocialServiceType.SocialServiceType_Facebook.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Saves first so the bytes read next include anything the sync just merged. In the editor the
    /// save is read from the "GameData" PlayerPrefs string as UTF-8. On devices it is read from
    /// save.dat in persistentDataPath.
    /// </summary>
    private void giftItemDownloadAndSyncCallback(System.Object pUserData, bool success)
    {
        //save game
        GameData.Instance.Save(false, false, false);


        byte[] saveData = null;

        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            string saveFile = PlayerPrefs.GetString("GameData");
            saveData = System.Text.Encoding.UTF8.GetBytes(saveFile);
        }
        else
        {
            using (FileStream fs = File.Open(Application.persistentDataPath + "/save.dat", FileMode.Open))
            {
                saveData = new BinaryReader(fs).ReadBytes((int)fs.Length);
            }
        }
        // Progress goes to the server as the highest completed level index in decimal text.
        string progress = GameData.Instance.GetLevelInfo().GetHighestLevelComplete().ToString();

        // Eligibility is checked again because the sync may have changed the local social data
        // since giftItemToFriend checked it. If the gift is no longer allowed, the caller gets the
        // stored friend array and the sync's success flag, not a gift result, and the slot is
        // cleared.
        if (giftItemToFriendUsers != null &&
            giftItemToFriendUsers[0] != null &&
            GameData.Instance.GetSocialData().CanGiftItemToFriend(giftItemToFriendUsers[0]))
        {
            // Sends the gift interaction and the whole save file in one request.
            // giftItemServerCallback is called with the result.
            this.interactAndUpload(giftItemToFriendUsers, (int)LorvalorSocialManager.LorvalorInteractionTypes.GiveItem, this.giftItemToFriendRequestData, saveData, saveData.Length, progress, this.giftItemServerCallback, this);
        }
        else
        {
            if (giftItemToFriendUserCallback != null && pGiftItemToFriendUserData != null)
            {
                giftItemToFriendUserCallback(pGiftItemToFriendUserData, giftItemToFriendUsers, success);
            }

            giftItemToFriendUsers = null;
            giftItemToFriendUserCallback = null;
            pGiftItemToFriendUserData = null;
        }
    }

    /// <summary>
    /// On success each friend is recorded through GiftItemToFriend and the map is flagged for a
    /// redraw. The same null checks as the life gift decide whether the caller is notified, and all
    /// item-gift state is cleared afterwards.
    /// </summary>
    public void giftItemServerCallback(System.Object pUserData, SocialFriend[] socialFriends, bool success)
    {
        if (success)
        {
            for (int i = 0; i < socialFriends.Length; ++i)
            {
                GameData.Instance.GetSocialData().GiftItemToFriend(socialFriends[i]);
            }
            needMapUpdate = true;
        }

        if (giftItemToFriendUserCallback != null && pGiftItemToFriendUserData != null)
        {
            giftItemToFriendUserCallback(pGiftItemToFriendUserData, socialFriends, success);
        }

        giftItemToFriendUsers = null;
        giftItemToFriendUserCallback = null;
        pGiftItemToFriendUserData = null;
    }

    // SPAWN ITEM
    // =============================================================================================
    public bool spawnItemForFriend(SocialFriend socialFriend, int episodeIndex, SocialManager.InteractWithFriendCallback callback, System.Object userData)
    {
        // Spawning uses the same eligibility check as giving an item, so a friend who already
        // received an item cannot be sent a spawn either.
        this.spawnItemForFriendUserCallback = callback;
        this.pSpawnItemForFriendUserData = userData;

        if (GameData.Instance.GetSocialData().CanGiftItemToFriend(socialFriend))
        {
            SocialFacebook SF = (SocialFacebook)getSocialServiceWithType(SocialServiceType.SocialServiceType_Facebook);
            this.lastSpawnedEpisodeIndex = episodeIndex;

            List<SocialFriend> friends = new List<SocialFriend>();
            friends.Add(socialFriend);

            // The message body gets the one-based episode number, for example index 2 is formatted
            // as 3.
            SF.sendAppRequestToFriend(friends, string.Format(Strings.facebookSpawnItemBody, episodeIndex + 1), Strings.facebookSpawnItemTitle, string.Empty, new Facebook.FacebookDelegate(this.spawnItemFacebookCallback));
            
            GameAnalytics gameAnalytics = GameAnalytics.GetInstance();
            if (gameAnalytics != null)
            {
                gameAnalytics.GiftSent("Item Spawn", episodeIndex + 1);
                gameAnalytics.RecordSocialItemSpawnStart(SF.getType().ToString());
            }

            return true;
        }

        return false;
    }

    public void spawnItemFacebookCallback(FBResult result)
    {
        string response = result.Text;

        string requestId = string.Empty;
        string[] friends = new string[0];
        if (!this.parseFacebookResponse(response, out requestId, out friends))
        {
            this.spawnItemForFriendUserCallback(this.pSpawnItemForFriendUserData, null, false);
        }
        else
        {
            // Built the same way as the item request data, for example "77,2" for request id "77"
            // and episode index 2.
            string requestData = requestId + "," + this.lastSpawnedEpisodeIndex;

            List<SocialFriend> friendsList = new List<SocialFriend>();
            for (int i = 0; i < friends.Length; ++i)
            {
                SocialFriend thisFriend = this.getFriendWithId(friends[i]);
                if (thisFriend != null)
                {
                    friendsList.Add(thisFriend);
                }
            }

            if (friendsList.Count > 0)
            {
                // spawnItemServerCallback receives the result, so local records are updated before
                // the caller is notified.
                this.interactWithFriend(friendsList.ToArray(), (int)(LorvalorSocialManager.LorvalorInteractionTypes.SpawnItem), requestData, this.spawnItemServerCallback, this);
                GameAnalytics.GetInstance().RecordSocialItemSpawnComplete(SocialServiceType.SocialServiceType_Facebook.ToString());
            }
        }
    }

    /// <summary>
    /// A successful spawn is recorded through GiftItemToFriend, the same record an item gift uses.
    /// The caller is notified under the same null checks as the other gift flows, and the slot is
    /// cleared.
    /// </summary>
    public void spawnItemServerCallback(System.Object pUserData, SocialFriend[] socialFriends, bool success)
    {
        if (success)
        {
            for (int i = 0; i < socialFriends.Length; ++i)
            {
                GameData.Instance.GetSocialData().GiftItemToFriend(socialFriends[i]);
            }
        }

        if (spawnItemForFriendUserCallback != null && pSpawnItemForFriendUserData != null)
        {
            spawnItemForFriendUserCallback(pSpawnItemForFriendUserData, socialFriends, success);
        }

        spawnItemForFriendUserCallback = null;
        pSpawnItemForFriendUserData = null;
    }

    // RETURN ITEM
    // =============================================================================================
    public bool returnItem(SocialFriend socialFriend, int levelIndex, SocialManager.InteractWithFriendCallback callback, System.Object userData)
    {
        List<SocialFriend> friends = new List<SocialFriend>();
        friends.Add(socialFriend);

        return this.interactWithFriend(friends.ToArray(), (int)(LorvalorSocialManager.LorvalorInteractionTypes.ReturnItem), levelIndex.ToString(), callback, userData);
    }

    // POST HIGH SCORES
    // =============================================================================================
    public bool uploadHighScore(int levelIndex)
    {
        // Not being logged in returns false without any request.
        if (!this.isLoggedIn())
        {
            return false;
        }

        // The upload does not happen here. The leaderboard for the level is fetched first, and
        // uploadDownloadHighScoreCallback uploads once that finishes. getHighScoresCallback raises
        // the local high score to the server's value before then, so the value uploaded is the
        // larger of the two.
        return this.getHighScoresForLevel(levelIndex, this.uploadDownloadHighScoreCallback, this);
    }

    /// <summary>
    /// Runs only after a successful fetch. The registered ConnectionCallback has a null callback
    /// and null user data, so the upload result handlers find no caller to notify for these
    /// requests. intData still records the level.
    /// </summary>
    public void uploadDownloadHighScoreCallback(System.Object userData, List<HighScore> highScores, int levelIndex, bool success)
    {
        if (success)
        {
            SocialManager.ConnectionCallback connectionCallback = new SocialManager.ConnectionCallback();
            connectionCallback.urlConnection = new UrlConnection();
            connectionCallback.callback = null;
            connectionCallback.userData = null;
            connectionCallback.intData = levelIndex;
            this.connectionCallbacks.Add(connectionCallback);

            // Read after the fetch, so it already includes any higher score that
            // getHighScoresCallback merged in from the server.
            int highScore = GameData.Instance.GetLevelInfo().GetLevelHighscore(levelIndex);

            string queryBaseString = string.Empty;
            queryBaseString += "v=";
            queryBaseString += this.dataVersion;
            queryBaseString += "&l=";
            queryBaseString += (levelIndex + 1);
            queryBaseString += ("&s=");
            queryBaseString += highScore;

            // Each of the three id parameters is always written. Services beyond the registered
            // count, and registered services that are not logged in, get the key with an empty
            // value. For example, with one logged-in service the query ends "&id1=<that
            // id>&id2=&id3=".
            for (int i = 0; i < 3; ++i)
            {
                //append all ids
                if (i < this.socialServices.Count)
                {
                    queryBaseString += ("&id" + (i + 1) + "=");
                    SocialService thisService = this.getSocialService(i);
                    if (thisService != null && thisService.isLoggedIn())
                    {
                        queryBaseString += thisService.getUserId();
                    }
                    else
                    {
                        Debug.Log("Social Service (" + (i+1) + ") does not exist or is not logged in");
                    }
                }
                else
                {
                    queryBaseString += ("&id" + (i + 1) + "=");
                }
            }


            string queryString = queryBaseString;

            // The request is signed by taking the MD5 of the server's salt followed by the query,
            // and appending it as the h parameter. The salt itself is not sent. The server can
            // check the request only if the query is hashed exactly as it is sent, so parameter
            // order matters.
            string interactionQuerySalt = this.serverOptions.getInteractionQuerySalt();
            string saltedQuerystring = interactionQuerySalt + queryString;

            string hash = Md5Util.Md5(saltedQuerystring);

            string url = string.Empty;
            url += this.serverOptions.getBaseUrl();
            url += "/saveleaderboard.php?";
            url += queryString;
            url += "&h=";
            url += hash;

            Debug.Log("Upload-Download High Score Callback: \n" + url);

            // The last argument, 20f, is the request timeout value given to UrlConnection.
            connectionCallback.urlConnection.NewRequest(url, this.uploadHighScoreCallback, this.uploadHighScoreFailedCallback, this, 20f);
        }
    }

    /// <summary>
    /// The server must reply with exactly "OK" for success. Bytes that fail to decode count as an
    /// empty reply and are reported as failure. It is decoded with Encoding.Default, which depends
    /// on the platform.
    /// </summary>
    public void uploadHighScoreCallback(System.Object pUserData, byte[] pData, UrlConnection u)
    {
        LorvalorSocialManager lorvalorSocialManager = (LorvalorSocialManager)pUserData;

        SocialManager.ConnectionCallback connectionCallback = this.findCallbackForUrlConnection(u);
        if (connectionCallback != null && connectionCallback.callback != null && connectionCallback.userData != null)
        {
            LorvalorSocialManager.UploadHighScoreCallback callback = (LorvalorSocialManager.UploadHighScoreCallback)connectionCallback.callback;
            string response = string.Empty;

            try
            {
                response = Encoding.Default.GetString(pData);
            }
            catch (Exception e)
            {
                response = string.Empty;
            }

            if (response.Equals("OK"))
            {
                callback(connectionCallback.userData, true);
            }
            else
            {
                callback(connectionCallback.userData, false);
            }
        }
    }

    /// <summary>
    /// Any transport failure is reported as false, but only when a caller callback and user data
    /// were registered for this connection.
    /// </summary>
    public void uploadHighScoreFailedCallback(System.Object pUserData, UrlConnection u)
    {
        LorvalorSocialManager lorvalorSocialManager = (LorvalorSocialManager)pUserData;

        SocialManager.ConnectionCallback connectionCallback = this.findCallbackForUrlConnection(u);
        if (connectionCallback != null && connectionCallback.callback != null && connectionCallback.userData != null)
        {
            LorvalorSocialManager.UploadHighScoreCallback callback = (LorvalorSocialManager.UploadHighScoreCallback)connectionCallback.callback;
            callback(connectionCallback.userData, false);
        }
    }

    // GET HIGH SCORES
    // =============================================================================================

    public bool getHighScoresForLevel(int levelIndex, GetHighScoresCallback callback, System.Object userData)
    {
        // Needs a logged-in Facebook service and returns false without a request otherwise.
        SocialService fBService = this.getSocialServiceWithType(SocialServiceType.SocialServiceType_Facebook);
        if (fBService == null || !fBService.isLoggedIn())
        {
            return false;
        }

        // Stored in the field as well as the shared list, so StopGettingHighScores can cancel this
        // particular request.
        this.connectionCallback = new SocialManager.ConnectionCallback();
        this.connectionCallback.urlConnection = new UrlConnection();
        this.connectionCallback.callback = callback;
        this.connectionCallback.userData = userData;
        this.connectionCallback.intData = levelIndex;
        this.connectionCallbacks.Add(this.connectionCallback);

        //make query Ex:(version=1&level=1&ids=0,1,2,3,4,5 - where you ids would be all of your friends from all services you are connected to)
        string queryBaseString = string.Empty;
        queryBaseString += "v=";
        queryBaseString += this.dataVersion;
        queryBaseString += "&l=";
        queryBaseString += (levelIndex + 1);
        queryBaseString += "&ids=";
        queryBaseString += fBService.getUserId();

        // Every friend in the base friend list is added after the player's own id. For example,
        // with two friends the query becomes "v=<version>&l=1&ids=<own id>,<friend 1>,<friend 2>"
        // for level index 0.
        for (int i = 0; i < this.socialFriends.Count; ++i)
        {
            queryBaseString += ",";
            SocialFriend friend = this.socialFriends[i];
            queryBaseString += friend.getUserId();
        }
        string queryString = queryBaseString;

        string interactionQuerySalt = this.serverOptions.getInteractionQuerySalt();
        string saltedQuerystring = interactionQuerySalt + queryString;

        string hash = Md5Util.Md5(saltedQuerystring);

        string url = string.Empty;
        url += this.serverOptions.getBaseUrl();
        url += "/getleaderboard.php?";
        url += queryString;
        url += "&h=";
        url += hash;

        Debug.Log("Get High Scores For Level: \n" + url);

        // Returns whatever NewRequest reports about starting the request. The result arrives later
        // in getHighScoresCallback or getHighScoresFailedCallback.
        bool connectionSuccess = connectionCallback.urlConnection.NewRequest(url, this.getHighScoresCallback, this.getHighScoresFailedCallback, this, 20f);
        return connectionSuccess;
    }

    /// <summary>
    /// Cancels only the request held in the connectionCallback field and stops the handheld
    /// activity indicator. Uploads started from uploadDownloadHighScoreCallback are not affected.
    /// </summary>
    public void StopGettingHighScores()
    {
        if (connectionCallback != null)
        {
            if (connectionCallback.urlConnection != null)
            {
                connectionCallback.urlConnection.StopRequest();
                Handheld.StopActivityIndicator();
            }
        }
    }

    private void getHighScoresCallback(System.Object pUserData, byte[] pData, UrlConnection u)
    {
        Debug.LogError("Inside getHighScores Callback");
        // While the UI is in the InGame state the reply is dropped and the caller's callback is
        // never called.
        if (sfUI.getScaleformState() == ScaleformUI.gameStates.InGame)
        {
            Debug.LogError("Abort the fetch");
            return;
        }
        LorvalorSocialManager lorvalorSocialManager = (LorvalorSocialManager)pUserData;
        SocialService userService = this.getSocialServiceWithType(SocialServiceType.SocialServiceType_Facebook);

        SocialManager.ConnectionCallback connectionCallback = this.findCallbackForUrlConnection(u);
        if (connectionCallback != null && connectionCallback.callback != null && connectionCallback.userData != null)
        {
            LorvalorSocialManager.GetHighScoresCallback callback = (LorvalorSocialManager.GetHighScoresCallback)connectionCallback.callback;
            List<LorvalorSocialManager.HighScore> highScores = new List<LorvalorSocialManager.HighScore>();

            string response = string.Empty;

            try
            {
                response = Encoding.Default.GetString(pData);
            }
            catch (Exception e)
            {
                // Bytes that cannot be decoded still report success, with an empty list.
                callback(connectionCallback.userData, highScores, connectionCallback.intData, true);
                return;
            }

            JSONObject jsonScore = new JSONObject(response);
            bool bHasSelf = false;
            if (jsonScore != null && jsonScore.type != JSONObject.Type.NULL)
            {
                // Each entry has an "id" and a numeric "score". A missing id reads as empty and a
                // missing score as 0.
                JSONObject jsonScoreEntries = jsonScore.GetField("scores");
                for (int i = 0; i < jsonScoreEntries.list.Count; ++i)
                {
                    
                    JSONObject jsonScoreEntry = jsonScoreEntries[i];
                    string rId = jsonScoreEntry.GetFieldString("id", string.Empty);
                    SocialFriend rFriend = this.getFriendWithId(rId);
                    int rScore = (int)jsonScoreEntry.GetFieldNumber("score", 0);

                    // The player's own entry writes back the larger of the server and local
                    // scores. The third argument to SetLevelHighscore is false. The row is then
                    // placed before the first row with a lower score. For example, rows [900, 700,
                    // 300] with 800 become [900, 800, 700, 300].
                    if (rId.Equals(userService.getUserId()))
                    {
                        int localHighScore = GameData.Instance.GetLevelInfo().GetLevelHighscore(connectionCallback.intData);
                        int highestScore = Mathf.Max(rScore, localHighScore);
                        GameData.Instance.GetLevelInfo().SetLevelHighscore(connectionCallback.intData, highestScore, false);
                        LorvalorSocialManager.HighScore highScore = new LorvalorSocialManager.HighScore(new SocialFriend(Strings.me, string.Empty, rId, string.Empty, string.Empty, userService.getUserImageUrl(), SocialServiceType.SocialServiceType_Facebook), highestScore);
                        bool inserted = false;
                        for (int j = 0; j < highScores.Count; ++j)
                        {
                            if (highestScore > highScores[j].score)
                            {
                                highScores.Insert(j, highScore);
                                inserted = true;
                                break;
                            }
                        }
                        if (!inserted)
                        {
                            highScores.Add(highScore);
                        }

                        bHasSelf = true;
                    }
                    else if (rFriend != null)
                    {
                        highScores.Add(new LorvalorSocialManager.HighScore(rFriend, rScore));
                    }
                }
            }
            else
            {
                Debug.LogWarning("Get High Scores Callback - Invalid JSON: " + response);
            }
            // If the server had no row for the player, the local high score is inserted with the
            // same ordering rule, after all server rows have been processed.
            if (!bHasSelf)
            {
                int localHighScore = GameData.Instance.GetLevelInfo().GetLevelHighscore(connectionCallback.intData);
                LorvalorSocialManager.HighScore highScore = new LorvalorSocialManager.HighScore(new SocialFriend(Strings.me, string.Empty, userService.getUserId(), string.Empty, string.Empty, userService.getUserImageUrl(), SocialServiceType.SocialServiceType_Facebook), localHighScore);
                bool inserted = false;
                for (int j = 0; j < highScores.Count; ++j)
                {
                    if (localHighScore > highScores[j].score)
                    {
                        highScores.Insert(j, highScore);
                        inserted = true;
                        break;
                    }
                }
                if (!inserted)
                {
                    highScores.Add(highScore);
                }
            }


            // Success is reported as true even when the JSON was invalid, in which case the list
            // holds only the player's local row.
            callback(connectionCallback.userData, highScores, connectionCallback.intData, true);
        }
    }

    /// <summary>
    /// On a transport failure the caller still gets success true with a list holding only the
    /// player's local score. If the level windows are open, a friend-highscore message is shown
    /// with an empty text.
    /// </summary>
    private void getHighScoresFailedCallback(System.Object pUserData, UrlConnection u)
    {
        LorvalorSocialManager lorvalorSocialManager = (LorvalorSocialManager)pUserData;
        SocialService userService = this.getSocialServiceWithType(SocialServiceType.SocialServiceType_Facebook);

        SocialManager.ConnectionCallback connectionCallback = this.findCallbackForUrlConnection(u);
        if (connectionCallback != null && connectionCallback.callback != null && connectionCallback.userData != null)
        {
            LorvalorSocialManager.GetHighScoresCallback callback = (LorvalorSocialManager.GetHighScoresCallback)connectionCallback.callback;
            List<LorvalorSocialManager.HighScore> highScores = new List<LorvalorSocialManager.HighScore>();
            int localHighScore = GameData.Instance.GetLevelInfo().GetLevelHighscore(connectionCallback.intData);
            LorvalorSocialManager.HighScore highScore = new LorvalorSocialManager.HighScore(new SocialFriend(Strings.me, string.Empty, userService.getUserId(), string.Empty, string.Empty, userService.getUserImageUrl(), SocialServiceType.SocialServiceType_Facebook), localHighScore);
            highScores.Add(highScore);
            callback(connectionCallback.userData, highScores, connectionCallback.intData, true);

            ScaleformUI sfUI = GameData.Instance.GetComponent<ScaleformUI>();
            if (sfUI.IsUIActive(ScaleformUI.UIScreen.LevelWindows))
            {
                sfUI.DisplayHighscoreFriendMessage(true, string.Empty);
            }
        }
    }

    // GAMESTATE
    // =============================================================================================
    //When a login occurs, we need to synchronize game states
    //(1) Download Save File from Server
    //           -If there is no data on the server use local (true)
    //           -If there is a difference, pick the one with more progress.
    //           -If there is no difference, sync save files (true)
    //(2) Update With
    //Set-Ups
    public bool downloadAndSyncSave(LorvalorSocialManager.LoadAndSyncSaveCallback callback, System.Object userData)
    {
        // A second call while a sync is in flight returns false without touching the stored
        // callback, so the first caller's callback is kept.
        if (this.loadingAndSyncingSave)
        {
            return false;
        }

        this.loadAndSyncSaveUserCallback = callback;
        this.pLoadAndSyncSaveUserData = userData;

        // Service index 0 is treated as the Facebook service. Its user id is the key for the
        // server gamestate.
        SocialService facebook = this.getSocialService(0);
        if (facebook == null || !facebook.isLoggedIn())
        {
            return false;
        }

        // The busy flag takes the start result, so a request that fails to start leaves the flag
        // false and allows a retry.
        this.loadingAndSyncingSave = this.retrieveGamestateForUserId(facebook.getUserId(), this.retrieveCallback, this);
        return this.loadingAndSyncingSave;
    }

    /// <summary>
    /// Every branch except a decode exception notifies the caller, clears the slot and calls
    /// CheckShopSetup. The callback runs before loadingAndSyncingSave is cleared, so a callback
    /// that starts another sync right away gets false.
    /// </summary>
    private void retrieveCallback(System.Object pUserData, string userId, byte[] pData, int numBytes)
    {
        string response;
        try
        {
            response = Encoding.Default.GetString(pData);
        }
        catch (Exception e)
        {
            // A decode failure only resets the busy flag. The stored callback and user data are
            // left as they are.
            this.loadingAndSyncingSave = false;
            return;
        }

        // "NO_DATA" is the server's reply when it has no save for this user. It is reported as
        // false, and the local save is left as it is.
        if (response.Equals("NO_DATA"))
        {
            if (this.loadAndSyncSaveUserCallback != null && this.pLoadAndSyncSaveUserData != null)
            {
                this.loadAndSyncSaveUserCallback(this.pLoadAndSyncSaveUserData, false);
            }
            this.loadingAndSyncingSave = false;
            this.loadAndSyncSaveUserCallback = null;
            this.pLoadAndSyncSaveUserData = null;
            GameData.Instance.CheckShopSetup();
        }
        else
        {
            // In the editor the server save is never applied, and the sync is reported as false.
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
            {
                if (this.loadAndSyncSaveUserCallback != null && this.pLoadAndSyncSaveUserData != null)
                {
                    this.loadAndSyncSaveUserCallback(this.pLoadAndSyncSaveUserData, false);
                }
                this.loadingAndSyncingSave = false;
                this.loadAndSyncSaveUserCallback = null;
                this.pLoadAndSyncSaveUserData = null;
                GameData.Instance.CheckShopSetup();
            }
            else
            {
                //save is encrypted first, so we need to decrypt it, and also backup and server save file before doing anything
                string universalSaveFile = _UnityLoadFromData(pData, numBytes, false);


                if (universalSaveFile == null)
                {
                    if (this.loadAndSyncSaveUserCallback != null && this.pLoadAndSyncSaveUserData != null)
                    {
                        this.loadAndSyncSaveUserCallback(this.pLoadAndSyncSaveUserData, false);
                    }
                    this.loadingAndSyncingSave = false;
                    this.loadAndSyncSaveUserCallback = null;
                    this.pLoadAndSyncSaveUserData = null;
                    GameData.Instance.CheckShopSetup();
                }
                else
                {
                    JSONObject gamestateObject = new JSONObject(universalSaveFile);
                    // The game data lives under "gd". Its sections are merged into the matching
                    // systems: "b" for boosters, "li" for level info, "pd" for player data and
                    // "pp" for preferences. How each value is merged is up to those Sync methods.
                    JSONObject json = gamestateObject.GetField("gd");

                    GameData.Instance.Sync(json);
                    GameData.Instance.GetBoosterInfo().Sync(json.GetField("b"));
                    GameData.Instance.GetLevelInfo().Sync(json.GetField("li"));
                    GameData.Instance.GetPlayerData().Sync(json.GetField("pd"));
                    GameData.Instance.Prefs.Sync(json.GetField("pp"));

                    if (this.loadAndSyncSaveUserCallback != null && this.pLoadAndSyncSaveUserData != null)
                    {
                        this.loadAndSyncSaveUserCallback(this.pLoadAndSyncSaveUserData, true);
                    }
                    this.loadingAndSyncingSave = false;
                    this.loadAndSyncSaveUserCallback = null;
                    this.pLoadAndSyncSaveUserData = null;
                    GameData.Instance.CheckShopSetup();
                }
            }
        }
    }

    public bool uploadSave(bool syncFirst, UploadSaveCallback callback, System.Object userData)
    {
        // Only one upload at a time. A call while one is running returns false, and the pending
        // caller keeps its callback.
        if (this.uploadingSave)
        {
            return false;
        }

        if (!this.isLoggedIn())
        {
            return false;
        }

        this.uploadSaveUserCallback = callback;
        this.pUploadSaveUserData = userData;

        if (syncFirst)
        {
            // With syncFirst the upload is chained through downloadAndSyncSaveCallback, and the
            // busy flag reflects only whether the sync started.
            this.uploadingSave = this.downloadAndSyncSave(this.downloadAndSyncSaveCallback, this);
        }
        else if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor)
        {
            byte[] compressedData;
            using (FileStream fs = File.Open(Application.persistentDataPath + "/save.dat", FileMode.Open))
            {
                compressedData = new BinaryReader(fs).ReadBytes((int)fs.Length);
            }
            string progress = GameData.Instance.GetLevelInfo().GetHighestLevelComplete().ToString();
            this.uploadingSave = this.uploadGamestate(compressedData, compressedData.Length, progress, this.uploadCallback, this);
        }
        return this.uploadingSave;
    }

    /// <summary>
    /// A successful merge is saved to disk first, so the file read next includes the server data. A
    /// failed sync still goes on to upload the local file, on devices only.
    /// </summary>
    private void downloadAndSyncSaveCallback(System.Object pUserData, bool success)
    {
        if (success)
        {
            GameData.Instance.Save(false, true, false);
        }

        if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor)
        {
            byte[] compressedData;
            using (FileStream fs = File.Open(Application.persistentDataPath + "/save.dat", FileMode.Open))
            {
                compressedData = new BinaryReader(fs).ReadBytes((int)fs.Length);
            }
            string progress = GameData.Instance.GetLevelInfo().GetHighestLevelComplete().ToString();
            this.uploadingSave = this.uploadGamestate(compressedData, compressedData.Length, progress, this.uploadCallback, this);
        }
    }

    /// <summary>
    /// Completion of uploadGamestate for both upload paths. The caller is notified only when both
    /// its callback and user data are non-null. The busy flag and slot are then cleared for the
    /// next upload.
    /// </summary>
    public void uploadCallback(System.Object pUserData, bool success)
    {
        if (this.uploadSaveUserCallback != null && this.pUploadSaveUserData != null)
        {
            this.uploadSaveUserCallback(this.pUploadSaveUserData, success);
        }
        this.uploadingSave = false;
        this.uploadSaveUserCallback = null;
        this.pUploadSaveUserData = null;
    }

    // SOCIAL UTIL FUNCTIONS
    // =============================================================================================
    public int getLevelProgressForFriend(SocialFriend socialFriend)
    {
        string meta = socialFriend.getMetaData();
        string[] split = meta.Split(new char[] { ':' });
        string s_highestLevel = split[0];
        int highestLevel = 0;
        if (!int.TryParse(s_highestLevel, out highestLevel))
        {
            highestLevel = -1;
        }
        return highestLevel;
    }

    // SOCIAL BRAGGING
    // =============================================================================================
    public bool postScoreBragMessageToFriend(SocialFriend socialFriend, int levelIndex, int score)
    {
        SocialFacebook SF = (SocialFacebook)getSocialServiceWithType(SocialServiceType.SocialServiceType_Facebook);
        SF.postMessageToFriend(socialFriend, string.Format(Strings.facebookBeatScore, levelIndex + 1, score), Strings.facebookBeatScoreLink, Strings.facebookBeatScoreLinkName, Strings.facebookBeatScoreLinkCaption, Strings.facebookBeatScoreImageUrl, null, null);
        return true;
    }

    /// <summary>
    /// Same as the score brag but with the progress texts, again formatting the level one-based. It
    /// returns true without waiting for the post.
    /// </summary>
    public bool postProgressBragMessageToFriend(SocialFriend socialFriend, int levelIndex)
    {
        SocialFacebook SF = (SocialFacebook)getSocialServiceWithType(SocialServiceType.SocialServiceType_Facebook);
        SF.postMessageToFriend(socialFriend, string.Format(Strings.facebookBeatProgress, levelIndex + 1), Strings.facebookBeatProgressLink, Strings.facebookBeatProgressLinkName, Strings.facebookBeatProgressLinkCaption, Strings.facebookBeatProgressImageUrl, null, null);
        return true;
    }

    /// <summary>
    /// Adds an interaction to the base socialInteractionQueue directly, with no server round trip,
    /// so local testing can feed the message center.
    /// </summary>
    public void debugPushSocialInteraction(SocialInteraction interaction)
    {
        this.socialInteractionQueue.Add(interaction);
    }
}
