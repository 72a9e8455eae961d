/*
 * Keeps every interface text in a public static string field and fills all of them from one binary
 * resource per language. A caller picks a language with load(languageID). That method opens the
 * resource named from the id, passes a BinaryReader to load(BinaryReader), and only then records
 * the id in __languageLoaded. The parameterless load stands for load("EN"), and reload repeats
 * whatever id was last recorded. load(BinaryReader) pulls exactly 294 entries in one hard-coded
 * sequence, so the bytes of each language file and the sequence of read statements must line up
 * entry for entry. The fields are process-wide shared state: they hold null until a load reaches
 * them, and each later load overwrites them in place.
 */
using UnityEngine;
using System.IO;
using System.Text;

/// <summary>
/// Every member is static, so one set of texts is visible to all callers at once. Switching
/// language overwrites the same 294 fields rather than building a separate set, and any code that
/// cached a field's old value keeps that old text.
/// </summary>
public class Strings {
    /// <summary>
    /// Assigned only as the last step of load(string), after all 294 entries were read without an
    /// exception, so it names the language whose resource last loaded completely. It stays null
    /// until then, and reload checks for that null and does nothing. The parameterless load leaves
    /// "EN" here.
    /// </summary>
    public static string __languageLoaded;

    /// <summary>
    /// Entry 1 of 294 and the first value taken from the stream; its two-byte length prefix sits at
    /// offset 0 of the resource. The declaration order of these fields matches the read order in
    /// load(BinaryReader), but only the read order decides which bytes land in which field.
    /// </summary>
    public static string socialBody;

    /// <summary>
    /// Entry 2. Its length prefix begins right after entry 1's text. For example, if socialBody's
    /// prefix says 10, this prefix starts at offset 12: 2 prefix bytes plus 10 text bytes.
    /// </summary>
    public static string deleteBody;

    /// <summary>
    /// Entry 3. Continuing the example, if deleteBody is empty it takes only its 2 prefix bytes, so
    /// this entry's prefix sits at offset 14 and its text starts at offset 16.
    /// </summary>
    public static string delete;

    /// <summary>
    /// Entry 4. No entry has a stored offset, so the only way to reach it is to read entries 1 to 3
    /// first. That is why load(BinaryReader) always walks the whole sequence and cannot fetch one
    /// text on its own.
    /// </summary>
    public static string notificationBody;

    public static string howToPlay;

    /// <summary>
    /// Entry 6. The field holds the decoded text as stored; nothing in this class inserts numbers
    /// or other values into it.
    /// </summary>
    public static string level;

    public static string selectBoosters;

    public static string points;

    public static string failMessage;

    /// <summary>
    /// Entry 10, first of the five *Target fields (entries 10 to 14), which are read back to back.
    /// </summary>
    public static string mudTarget;

    public static string feedTarget;

    public static string flowerTarget;

    public static string cureTarget;

    public static string timeTarget;

    public static string scoreTarget;

    public static string highScore;

    public static string me;

    /// <summary>
    /// Entries 18 to 40 form an unbroken run from facebookRequestLivesTitle to
    /// facebookInvitePrompt. A field added anywhere inside it needs a matching read at the same
    /// point in load(BinaryReader) and a matching entry in every language resource, or every later
    /// entry shifts by one.
    /// </summary>
    public static string facebookRequestLivesTitle;

    public static string facebookRequestLivesBody;

    public static string facebookRequestItemTitle;

    public static string facebookRequestItemBody;

    public static string facebookGiveLifeTitle;

    public static string facebookGiveLifeBody;

    public static string facebookGiveItemTitle;

    public static string facebookGiveItemBody;

    public static string facebookSpawnItemTitle;

    public static string facebookSpawnItemBody;

    public static string facebookBeatScore;

    public static string facebookBeatScoreLink;

    public static string facebookBeatScoreLinkName;

    public static string facebookBeatScoreLinkCaption;

    /// <summary>
    /// Entry 32. Like every field here, it receives whatever UTF-8 text the resource holds at this
    /// slot; load does no check on its form or content.
    /// </summary>
    public static string facebookBeatScoreImageUrl;

    public static string facebookBeatProgress;

    public static string facebookBeatProgressLink;

    public static string facebookBeatProgressLinkName;

    public static string facebookBeatProgressLinkCaption;

    /// <summary>
    /// Entry 37, the last of the facebookBeatProgress* group (entries 33 to 37). It mirrors the
    /// facebookBeatScore* group (entries 28 to 32) in shape, but each is read from its own slot.
    /// </summary>
    public static string facebookBeatProgressImageUrl;

    public static string facebookInviteBody;

    public static string facebookInviteTitle;

    public static string facebookInvitePrompt;

    /// <summary>
    /// Entry 41, the first entry after the facebook* run. Its read immediately follows the read for
    /// facebookInvitePrompt.
    /// </summary>
    public static string outOfMovesTitle;

    public static string outOfLivesTitle;

    public static string levelGateTitle;

    public static string livesPackTitle;

    public static string continueGameBtn;

    public static string askFriendsBtn;

    public static string getMoreLivesBtn;

    public static string buyItemBtn;

    public static string continueBtn;

    public static string askYourFriendsLives;

    public static string timeUntilNextLife;

    /// <summary>
    /// Entry 52. When the resource stores a zero length at this slot, this field becomes an empty
    /// string rather than null, so once a load has passed this entry callers never see null here.
    /// </summary>
    public static string levelNum;

    public static string askForHelpLevel;

    public static string playLevelLorvalorItem;

    public static string lorvalorItemsRatio;

    public static string haveEnoughLorvalorItems;

    public static string ratingPrompt;

    public static string needsMoreLorvalorItem;

    public static string getPoints;

    /// <summary>
    /// Entry 60, first of the eight *LevelInfo texts (entries 60 to 67). Their matching
    /// *LevelInfoTitle fields are read much later, as entries 109 to 116, so the two groups are not
    /// adjacent in the stream.
    /// </summary>
    public static string mudLevelInfo;

    public static string feedLevelInfo;

    public static string timeAttackLevelInfo;

    public static string flowerLevelInfo;

    public static string cureLevelInfo;

    public static string scoreAttackLevelInfo;

    public static string earthquakeLevelInfo;

    public static string leafLevelInfo;

    /// <summary>
    /// Entries 68 to 93 are the messageCenter* run, from this field to
    /// messageCenterGiveClothingBody. messageCenterFBNag and messageCenterNoMessages share the
    /// prefix but are read far later, as entries 184 and 185.
    /// </summary>
    public static string messageCenterRequestLifeTitle;

    public static string messageCenterRequestLifeBody;

    public static string messageCenterRequestLifeErrorTitle;

    public static string messageCenterRequestLifeErrorBody;

    public static string messageCenterRequestItemTitle;

    public static string messageCenterRequestItemBody;

    public static string messageCenterRequestItemErrorTitle;

    public static string messageCenterRequestItemErrorBody;

    public static string messageCenterGiveLifeTitle;

    public static string messageCenterGiveLifeBody;

    public static string messageCenterGiveMultipleLivesBody;

    public static string messageCenterGiveItemTitle;

    public static string messageCenterGiveItemBody;

    public static string messageCenterSpawnItemTitle;

    public static string messageCenterSpawnItemBody;

    public static string messageCenterReturnItemTitle;

    public static string messageCenterReturnItemBody;

    public static string messageCenterGiveBoosterTitle;

    public static string messageCenterGiveBoosterBody;

    /// <summary>
    /// Entry 87, between the booster pair (85 and 86) and the coins pair (88 and 89).
    /// </summary>
    public static string messageCenterAlreadyGiftedMessage;

    public static string messageCenterGiveCoinsTitle;

    public static string messageCenterGiveCoinsBody;

    public static string messageCenterGiveStarsTitle;

    public static string messageCenterGiveStarsBody;

    public static string messageCenterGiveClothingTitle;

    public static string messageCenterGiveClothingBody;

    /// <summary>
    /// Entry 94. The name's all-caps form is used as it stands; the read treats it exactly like
    /// every other entry.
    /// </summary>
    public static string IAP_POPUP_DISCLAIMER;

    /// <summary>
    /// Entry 95, read between IAP_POPUP_DISCLAIMER and IAPLimitTitle, so in the stream it sits
    /// inside the IAP* group even though its name does not match that group.
    /// </summary>
    public static string ok;

    public static string IAPLimitTitle;

    public static string IAPLimitContent;

    public static string IAPNetworkErrorTitle;

    public static string IAPNetworkErrorContent;

    public static string IAPDisabledTitle;

    public static string IAPDisabledContent;

    public static string IAPReceiptErrorTitle;

    public static string IAPReceiptErrorContent;

    public static string IAPReceiptSuccessTitle;

    public static string IAPReceiptSuccessContent;

    public static string IAPReceiptInvalidTitle;

    public static string IAPReceiptInvalidContent;

    /// <summary>
    /// Entry 108, the last of the IAP* entries read in a row (96 to 108). IAPRestorePurchases
    /// shares the prefix but is read separately, as entry 198.
    /// </summary>
    public static string IAPCancelled;

    /// <summary>
    /// Entry 109, first of the eight *LevelInfoTitle entries (109 to 116). Their order (mud, feed,
    /// timeAttack, flower, cure, scoreAttack, earthquake, leaf) matches the order of the *LevelInfo
    /// texts at entries 60 to 67.
    /// </summary>
    public static string mudLevelInfoTitle;

    public static string feedLevelInfoTitle;

    public static string timeAttackLevelInfoTitle;

    public static string flowerLevelInfoTitle;

    public static string cureLevelInfoTitle;

    public static string scoreAttackLevelInfoTitle;

    public static string earthquakeLevelInfoTitle;

    public static string leafLevelInfoTitle;

    public static string NeedLife;

    public static string full;

    /// <summary>
    /// Entry 119. Field names here mix leading capitals and lower case; only the read position
    /// matters to load, never the name.
    /// </summary>
    public static string Stalemate;

    public static string quitLevelFail;

    public static string outOfTimeTitle;

    public static string newLifeArrived;

    public static string newLifeArrivedAction;

    public static string fullLife;

    public static string mudFailMessage;

    public static string feedFailMessage;

    public static string flowerFailMessage;

    public static string cureFailMessage;

    /// <summary>
    /// Entry 129. It is preceded by the four *FailMessage entries (125 to 128), which share that
    /// shape but not the full set of mud, feed, flower and cure names used elsewhere.
    /// </summary>
    public static string colorLorvalor;

    public static string colorLorvalorRainbow;

    /// <summary>
    /// Entries 131 to 134 are pink, yellow, blue and red, read in that order. Swapping two of their
    /// read lines would swap the texts the two fields receive without raising any error.
    /// </summary>
    public static string pink;

    public static string yellow;

    public static string blue;

    public static string red;

    /// <summary>
    /// Entry 135. The all-caps name is used as it stands; it decodes like any other entry.
    /// </summary>
    public static string TARGET;

    public static string boosterUnlockedTitle;

    public static string boosterUnlockedDesc;

    /// <summary>
    /// Entry 138. Any code that shows this text before the first load completes reads a null field,
    /// because nothing is set until load(BinaryReader) reaches this position.
    /// </summary>
    public static string loading;

    public static string deleteForReals;

    public static string noValidMoves;

    public static string CannotUseBooster;

    public static string BoosterIsLockedTitle;

    public static string BoosterIsLocked;

    public static string BoosterShopLocked;

    public static string AppStoreIsNotValid;

    /// <summary>
    /// Entry 146. playBtn, entry 234, is a separate slot, so the resource may hold different texts
    /// for the two.
    /// </summary>
    public static string play;

    /// <summary>
    /// Entry 147. Although the name suggests a link, load applies no URL parsing or checking; the
    /// stored text is kept exactly as decoded.
    /// </summary>
    public static string moreGamesLink;

    public static string lorvalorSpeechDialog;

    public static string lorvalorListening;

    public static string lorvalorThinking;

    public static string lorvalorSpeechConfirm;

    /// <summary>
    /// Entry 152, read just before the credits run.
    /// </summary>
    public static string aboutBody;

    /// <summary>
    /// Entries 153 to 173 run from credits to special without a break. leadTechArt, qaManager and
    /// assistantProducer are read later, as entries 176, 177 and 268, so they are not next to this
    /// run in the stream.
    /// </summary>
    public static string credits;

    public static string devTeam;

    public static string leadProg;

    public static string leadArt;

    public static string programmers;

    public static string artists;

    public static string service;

    public static string qaLead;

    public static string gameDesigner;

    public static string designer;

    public static string qa;

    public static string audio;

    public static string producer;

    public static string exProducer;

    public static string vpProDev;

    public static string salesMarketing;

    public static string vpBusDev;

    public static string vpMarketing;

    public static string sales;

    public static string marketTeam;

    /// <summary>
    /// Entry 173, last of the unbroken run that begins at credits.
    /// </summary>
    public static string special;

    public static string deviceIDCopied;

    public static string youDidIt;

    public static string endOfTheRoad;

    public static string leadTechArt;

    public static string qaManager;

    public static string featureDisabled;

    public static string pleaseWait;

    public static string crappyDeviceMessage;

    /// <summary>
    /// Entry 182. As with other link-named fields, the value is whatever text sits at this slot and
    /// is not checked here.
    /// </summary>
    public static string ratingLink;

    public static string boosterShopTitle;

    public static string messageCenterFBNag;

    public static string messageCenterNoMessages;

    /// <summary>
    /// Entry 186. This value comes from the language resource rather than from code, so each
    /// language file carries its own copy and switching language can change it.
    /// </summary>
    public static string versionNumber;

    public static string restoreText;

    public static string onedayRetetion;

    public static string useExtraBoosterOnFail;

    public static string IAPRestorePurchases;

    public static string NoInternetConnection;

    public static string couldntRetrieveInfo;

    public static string noFriendsAtLevel;

    /// <summary>
    /// Entry 194. Entries from here to endLevel (294) follow the same format; no header, count or
    /// version value is read anywhere in the stream.
    /// </summary>
    public static string options;

    public static string helpers;

    public static string targets;

    public static string leaderboards;

    public static string levelCompleted;

    public static string coinsEarned;

    /// <summary>
    /// Entry 200, inside the run options to endGameBtn (194 to 206).
    /// </summary>
    public static string score;

    public static string moves;

    public static string time;

    public static string levelFailed;

    public static string replay;

    public static string next;

    public static string playOn;

    public static string endGameBtn;

    public static string galsafensWardrobe;

    public static string buy;

    public static string settingsTitle;

    public static string socialLogin;

    public static string help;

    public static string notifications;

    public static string deleteProgress;

    public static string inviteFriends;

    public static string about;

    public static string connect;

    /// <summary>
    /// Entries 218 and 219 are on and off, read next to each other, so their texts must appear in
    /// that order in every resource.
    /// </summary>
    public static string on;

    public static string off;

    public static string disconnect;

    /// <summary>
    /// Entry 221. It is distinct from getMoreLivesBtn (entry 48), and each has its own slot in the
    /// resource.
    /// </summary>
    public static string getMoreLivesTitle;

    public static string itemFriendsTitle;

    public static string askForHelpBtn;

    public static string congratulationsTitle;

    public static string cancel;

    public static string acceptAll;

    public static string repairNow;

    public static string clothingUnlocked;

    public static string clothingUnlockedBody;

    public static string playBtn;

    public static string uhOh;

    public static string currencyShop;

    public static string starShop;

    public static string back;

    public static string moreGames;

    public static string timeToNextPlay;

    public static string itemPlayTitle;

    public static string earnLorvalorItemsBtn;

    public static string hammersClearBlocker;

    /// <summary>
    /// Entry 240. From here onward all slots are read after every earlier one, so an error in any
    /// earlier entry, such as a negative length, means this field is never reached in that load.
    /// </summary>
    public static string episodeComplete;

    public static string episodeHelped;

    public static string newAreaOpened;

    public static string clickTile;

    public static string helpMatchThree;

    public static string helpCreatePowerTile;

    public static string helpExecutePowerTile;

    public static string helpPowerCombo;

    public static string helpBook;

    public static string checkFriends;

    public static string connectNow;

    public static string helperUnlocked;

    public static string ratingHeader;

    public static string endGameTitle;

    public static string myMessagesTitle;

    /// <summary>
    /// Entry 255. The read assigns the text exactly as decoded, with no trimming or substitution.
    /// </summary>
    public static string emptyShop;

    public static string shopLockedTitle;

    public static string shopLocked;

    public static string enoughLives;

    public static string enoughLivesTitle;

    public static string lastBlockerTitle;

    public static string lastBlocker;

    public static string levelLocked;

    public static string noTimberTargetTitle;

    public static string noTimberTargetBody;

    public static string greedyTimeBody;

    public static string skipCinematicTitle;

    public static string skipCinematic;

    public static string assistantProducer;

    /// <summary>
    /// Entry 269, start of a run that ends with termsURL at 276.
    /// </summary>
    public static string gameInfo;

    public static string privacyPolicy;

    public static string termsOfUse;

    public static string developerInfo;

    public static string companyInfo;

    public static string legalSupport;

    /// <summary>
    /// Entries 275 and 276 are privacyURL and termsURL. Like every entry they are decoded as plain
    /// UTF-8 text with no format check.
    /// </summary>
    public static string privacyURL;

    public static string termsURL;

    public static string dressGalsafen;

    public static string whatsNew;

    public static string newFeatures;

    public static string newClothes;

    /// <summary>
    /// Entries 281 to 290 are twentyFourNotification1 to twentyFourNotification10. The number in
    /// each name matches its position within this run, but they are separate fields rather than an
    /// array, so each one is reached only by name.
    /// </summary>
    public static string twentyFourNotification1;

    public static string twentyFourNotification2;

    public static string twentyFourNotification3;

    public static string twentyFourNotification4;

    public static string twentyFourNotification5;

    public static string twentyFourNotification6;

    public static string twentyFourNotification7;

    public static string twentyFourNotification8;

    public static string twentyFourNotification9;

    /// <summary>
    /// Entry 290, the last of the numbered notification fields.
    /// </summary>
    public static string twentyFourNotification10;

    /// <summary>
    /// Entry 291; the name is used as it stands.
    /// </summary>
    public static string mirerel;

    public static string exitGameTitle;

    public static string exitGame;

    /// <summary>
    /// Entry 294 and the last one read. Bytes after its text are never read, so a resource may be
    /// longer than needed. It must not be shorter, or a read before this point fails.
    /// </summary>
    public static string endLevel;

    /// <summary>
    /// Loads the English texts by passing "EN" to load(string). Afterwards __languageLoaded holds
    /// "EN", so reload will reread the English resource.
    /// </summary>
    public static void load() {
        Strings.load("EN");
    }

    /// <summary>
    /// Turns a language id into a resource name, reads all 294 entries from that resource into the
    /// static fields, closes the reader, and finally records the id.
    /// </summary>
    public static void load(string languageID) {
        // The name is built by plain concatenation, so "EN" gives "Strings_EN.bytes". The id is
        // used as given, with no case change or check. A null id adds nothing, giving
        // "Strings_.bytes".
        string filename = "Strings_";
        filename += languageID;
        filename += ".bytes";
        // ResourceManager.LoadBinaryStream supplies the stream. From here on it is read strictly
        // forward from its current position, never rewound.
        System.IO.Stream stream = ResourceManager.LoadBinaryStream(filename);
        // BinaryReader decodes ReadInt16 as little-endian, so prefix bytes 0x05 0x00 mean 5. Only
        // ReadInt16 and ReadBytes are used, so the reader's own text encoding never comes into
        // play; the UTF-8 decoding happens in load(BinaryReader).
        System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
        // All 294 entries are read within this one call. If any read throws, the lines below do
        // not run: __languageLoaded keeps its previous value, while fields already read hold text
        // from the new resource and later fields keep the old one.
        Strings.load(reader);
        // BinaryReader.Close also closes the stream it wraps.
        reader.Close();
        stream.Close();
        // Set last, so reload only ever repeats a language whose resource was read to the end
        // without an exception.
        Strings.__languageLoaded = languageID;
    }

    /// <summary>
    /// Reads one entry per field in a fixed sequence. Each entry is a signed 16-bit little-endian
    /// byte count followed by that many bytes of UTF-8 text. For example, 05 00 48 65 6C 6C 6F
    /// gives "Hello" and advances 7 bytes. The caller owns the reader and its stream; this method
    /// neither closes nor rewinds them, and it stops after exactly 294 entries.
    /// </summary>
    public static void load(System.IO.BinaryReader reader) {
        // The length counts bytes, not characters. The text "aé" needs a prefix of 3, because é
        // takes two bytes in UTF-8. The largest positive prefix, 32767, limits each entry's
        // encoded size.
        Strings.socialBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        // A prefix of 0 makes ReadBytes return an empty array, so the field becomes "", never
        // null.
        Strings.deleteBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        // A negative prefix, such as bytes FF FF read as -1, makes ReadBytes throw
        // ArgumentOutOfRangeException. The load stops there, and later fields keep their earlier
        // values.
        Strings.delete = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        // If the stream ends inside a text, ReadBytes returns only the bytes that remain instead
        // of throwing, so that field is cut short. The next ReadInt16 then throws
        // EndOfStreamException.
        Strings.notificationBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        // Bytes that are not valid UTF-8 decode through Encoding.UTF8's replacement behaviour,
        // giving U+FFFD characters in the field rather than an exception.
        Strings.howToPlay = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.level = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.selectBoosters = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.points = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.failMessage = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.mudTarget = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.feedTarget = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.flowerTarget = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.cureTarget = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.timeTarget = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.scoreTarget = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.highScore = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.me = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        // Nothing in the stream names an entry, so the only link between a field and its text is
        // the position of this read line. Moving one line up or down silently hands each affected
        // field its neighbour's text.
        Strings.facebookRequestLivesTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookRequestLivesBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookRequestItemTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookRequestItemBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookGiveLifeTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookGiveLifeBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookGiveItemTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookGiveItemBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookSpawnItemTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookSpawnItemBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookBeatScore = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookBeatScoreLink = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookBeatScoreLinkName = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookBeatScoreLinkCaption = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookBeatScoreImageUrl = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookBeatProgress = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookBeatProgressLink = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookBeatProgressLinkName = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookBeatProgressLinkCaption = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookBeatProgressImageUrl = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookInviteBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookInviteTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.facebookInvitePrompt = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.outOfMovesTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.outOfLivesTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.levelGateTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.livesPackTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.continueGameBtn = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.askFriendsBtn = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.getMoreLivesBtn = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.buyItemBtn = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.continueBtn = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.askYourFriendsLives = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.timeUntilNextLife = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.levelNum = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.askForHelpLevel = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.playLevelLorvalorItem = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.lorvalorItemsRatio = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.haveEnoughLorvalorItems = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.ratingPrompt = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.needsMoreLorvalorItem = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.getPoints = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        // The eight level info texts read here and their titles read from the mudLevelInfoTitle
        // line onward must stay in the same mud, feed, timeAttack, flower, cure, scoreAttack,
        // earthquake, leaf order, or titles and bodies pair up wrongly without any error.
        Strings.mudLevelInfo = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.feedLevelInfo = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.timeAttackLevelInfo = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.flowerLevelInfo = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.cureLevelInfo = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.scoreAttackLevelInfo = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.earthquakeLevelInfo = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.leafLevelInfo = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        // By this point 67 entries have been consumed. Each one used 2 prefix bytes plus its text,
        // so this prefix starts 134 bytes plus the total text length of entries 1 to 67 into the
        // stream.
        Strings.messageCenterRequestLifeTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterRequestLifeBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterRequestLifeErrorTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterRequestLifeErrorBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterRequestItemTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterRequestItemBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterRequestItemErrorTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterRequestItemErrorBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterGiveLifeTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterGiveLifeBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterGiveMultipleLivesBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterGiveItemTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterGiveItemBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterSpawnItemTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterSpawnItemBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterReturnItemTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterReturnItemBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterGiveBoosterTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterGiveBoosterBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterAlreadyGiftedMessage = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterGiveCoinsTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterGiveCoinsBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterGiveStarsTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterGiveStarsBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterGiveClothingTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterGiveClothingBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        // Reads continue in the same form whatever a field's name looks like; the all-caps name
        // changes nothing about how its entry is decoded.
        Strings.IAP_POPUP_DISCLAIMER = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.ok = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.IAPLimitTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.IAPLimitContent = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.IAPNetworkErrorTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.IAPNetworkErrorContent = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.IAPDisabledTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.IAPDisabledContent = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.IAPReceiptErrorTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.IAPReceiptErrorContent = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.IAPReceiptSuccessTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.IAPReceiptSuccessContent = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.IAPReceiptInvalidTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.IAPReceiptInvalidContent = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.IAPCancelled = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        // This read must come after the IAPCancelled read and before the leafLevelInfoTitle group
        // ends, matching entry 109's position in every language resource.
        Strings.mudLevelInfoTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.feedLevelInfoTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.timeAttackLevelInfoTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.flowerLevelInfoTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.cureLevelInfoTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.scoreAttackLevelInfoTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.earthquakeLevelInfoTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.leafLevelInfoTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.NeedLife = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.full = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.Stalemate = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.quitLevelFail = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.outOfTimeTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.newLifeArrived = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.newLifeArrivedAction = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.fullLife = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.mudFailMessage = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.feedFailMessage = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.flowerFailMessage = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.cureFailMessage = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.colorLorvalor = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.colorLorvalorRainbow = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        // Four colour entries read back to back; a resource that stores them in another order
        // would assign the wrong colour names with no error raised.
        Strings.pink = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.yellow = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.blue = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.red = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.TARGET = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.boosterUnlockedTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.boosterUnlockedDesc = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.loading = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.deleteForReals = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.noValidMoves = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.CannotUseBooster = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.BoosterIsLockedTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.BoosterIsLocked = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.BoosterShopLocked = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.AppStoreIsNotValid = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.play = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.moreGamesLink = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.lorvalorSpeechDialog = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.lorvalorListening = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.lorvalorThinking = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.lorvalorSpeechConfirm = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.aboutBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        // The credits entries from here through special are plain texts; any grouping or layout of
        // them happens outside this method.
        Strings.credits = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.devTeam = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.leadProg = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.leadArt = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.programmers = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.artists = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.service = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.qaLead = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.gameDesigner = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.designer = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.qa = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.audio = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.producer = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.exProducer = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.vpProDev = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.salesMarketing = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.vpBusDev = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.vpMarketing = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.sales = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.marketTeam = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.special = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.deviceIDCopied = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.youDidIt = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.endOfTheRoad = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.leadTechArt = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.qaManager = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.featureDisabled = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.pleaseWait = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.crappyDeviceMessage = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.ratingLink = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.boosterShopTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterFBNag = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.messageCenterNoMessages = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        // This entry is decoded from the language resource like the rest, so its value depends on
        // which language was loaded.
        Strings.versionNumber = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.restoreText = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.onedayRetetion = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.useExtraBoosterOnFail = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.IAPRestorePurchases = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.NoInternetConnection = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.couldntRetrieveInfo = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.noFriendsAtLevel = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.options = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.helpers = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.targets = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.leaderboards = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.levelCompleted = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.coinsEarned = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.score = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.moves = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.time = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.levelFailed = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.replay = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.next = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.playOn = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.endGameBtn = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.galsafensWardrobe = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.buy = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.settingsTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.socialLogin = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.help = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.notifications = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.deleteProgress = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.inviteFriends = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.about = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.connect = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        // on and off are read in that fixed order; each resource must store the text for on first.
        Strings.on = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.off = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.disconnect = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.getMoreLivesTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.itemFriendsTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.askForHelpBtn = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.congratulationsTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.cancel = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.acceptAll = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.repairNow = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.clothingUnlocked = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.clothingUnlockedBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.playBtn = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.uhOh = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.currencyShop = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.starShop = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.back = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.moreGames = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.timeToNextPlay = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.itemPlayTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.earnLorvalorItemsBtn = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.hammersClearBlocker = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.episodeComplete = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.episodeHelped = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.newAreaOpened = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.clickTile = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.helpMatchThree = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.helpCreatePowerTile = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.helpExecutePowerTile = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.helpPowerCombo = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.helpBook = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.checkFriends = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.connectNow = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.helperUnlocked = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.ratingHeader = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.endGameTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.myMessagesTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.emptyShop = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.shopLockedTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.shopLocked = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.enoughLives = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.enoughLivesTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.lastBlockerTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.lastBlocker = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.levelLocked = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.noTimberTargetTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.noTimberTargetBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.greedyTimeBody = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.skipCinematicTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.skipCinematic = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.assistantProducer = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.gameInfo = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.privacyPolicy = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.termsOfUse = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.developerInfo = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.companyInfo = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.legalSupport = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.privacyURL = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.termsURL = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.dressGalsafen = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.whatsNew = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.newFeatures = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.newClothes = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        // Ten consecutive reads fill the numbered notification fields. Swapping two lines swaps
        // which texts they receive, and no error shows it.
        Strings.twentyFourNotification1 = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.twentyFourNotification2 = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.twentyFourNotification3 = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.twentyFourNotification4 = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.twentyFourNotification5 = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.twentyFourNotification6 = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.twentyFourNotification7 = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.twentyFourNotification8 = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.twentyFourNotification9 = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.twentyFourNotification10 = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.mirerel = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.exitGameTitle = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        Strings.exitGame = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
        // Final read. The reader is left just after this entry's text, and no check is made for
        // leftover bytes. With every text empty, a resource still needs 294 × 2 = 588 bytes of
        // prefixes.
        Strings.endLevel = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(((int)(reader.ReadInt16()))));
    }

    /// <summary>
    /// Rereads the resource for the last fully loaded language and overwrites every field again.
    /// Before any successful load it does nothing, and the fields stay as they are, null if never
    /// set.
    /// </summary>
    public static void reload() {
        // Without this null check, a reload before any load would go through load(string) and ask
        // for "Strings_.bytes", since concatenating null adds nothing.
        if ((Strings.__languageLoaded != null)) {
            // Goes through load(string), so the same resource-name rule applies and
            // __languageLoaded is assigned the same id again once the reread succeeds.
            Strings.load(Strings.__languageLoaded);
        }
    }
}
