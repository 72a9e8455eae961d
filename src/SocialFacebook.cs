/*
 * Adapts the game's social-service interface to the Facebook SDK, covering login, the player's
 * profile and picture, the friend list, feed posts and app requests. SocialFacebook runs each SDK
 * reply through a callback that parses its JSON with SimpleJSON. On login, the profile fields are
 * stored and the handler registered through setLoginEventHandler is raised. On updateFriends, a
 * SocialFriend is built per entry and handed to the stored friend callback. When running in the
 * Windows or macOS editor, the login, logout, friend and app-request paths skip the SDK and feed
 * the JSON strings kept in fields into those callbacks directly. Every Facebook id is stored with
 * an "FB_" prefix, which is stripped again before it is sent back to the SDK. SocialInteraction
 * rebuilds records from a colon-separated string and accepts one only if its salted MD5 hash
 * matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook;
using SimpleJSON;

public class SocialFacebook : SocialService
{
    public const bool FacebookEnabled = true;

    /// <summary>
    /// Profile JSON that OnInitComplete and login pass to UserDataCallback in the editor; it
    /// carries the first_name, last_name, id and picture.data.url keys that callback reads.
    /// </summary>
    private string facebookUserDataResponse = "{" +
            "  \"first_name\": \"Jamie\", " +
            "  \"last_name\": \"Testerson\", " +
            "  \"id\": \"100000000000001\", " +
            "  \"picture\": {" +
            "    \"data\": {" +
            "      \"url\": \"https://images.example/user.jpg\", " +
            "      \"width\": 101, " +
            "      \"height\": 100, " +
            "      \"is_silhouette\": false" +
            "    }" +
            "  }" +
            "}";

    /// <summary>
    /// Friend-list JSON that updateFriends passes to UpdateFriendsCallback in the editor: a data
    /// array in which only some entries have an installed key and some picture urls end in ".gif",
    /// which exercises both branches of that callback; the paging object is never read.
    /// </summary>
    private string facebookFriendDataResponse = "{" +
            "  \"data\": [" +
            "    {" +
            "      \"first_name\": \"Ava\", " +
            "      \"last_name\": \"Stone\", " +
            "      \"id\": \"100000000000011\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/01.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Ben\", " +
            "      \"last_name\": \"Rivers\", " +
            "      \"id\": \"100000000000012\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/02.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Cara\", " +
            "      \"last_name\": \"Hill\", " +
            "      \"id\": \"100000000000013\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/03.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Dan\", " +
            "      \"last_name\": \"Brooks\", " +
            "      \"id\": \"100000000000014\", " +
            "      \"installed\": true, " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/04.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Eve\", " +
            "      \"last_name\": \"Marsh\", " +
            "      \"id\": \"100000000000015\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/05.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Finn\", " +
            "      \"last_name\": \"Lake\", " +
            "      \"id\": \"100000000000016\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/06.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Gia\", " +
            "      \"last_name\": \"Field\", " +
            "      \"id\": \"100000000000017\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/07.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Hal\", " +
            "      \"last_name\": \"Wood\", " +
            "      \"id\": \"100000000000018\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/08.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Ivy\", " +
            "      \"last_name\": \"Glen\", " +
            "      \"id\": \"100000000000019\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/09.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Jon\", " +
            "      \"last_name\": \"Dale\", " +
            "      \"id\": \"100000000000020\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/10.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"©¶©¶©¶©¶©¶©¶©¶©¶©¶\", " +
            "      \"last_name\": \"©£©к©к\", " +
            "      \"id\": \"100000000000021\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/11.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Kai\", " +
            "      \"last_name\": \"Vale\", " +
            "      \"id\": \"100000000000022\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/12.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Lia\", " +
            "      \"last_name\": \"Ford\", " +
            "      \"id\": \"100000000000023\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/13.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Max\", " +
            "      \"last_name\": \"Reed\", " +
            "      \"id\": \"100000000000024\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://fbcdn-profile-a.akamaihd.net/static-ak/rsrc.php/v2/yo/r/UlIqmHJn-SK.gif\", " +
            "          \"is_silhouette\": true" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Nia\", " +
            "      \"last_name\": \"Park\", " +
            "      \"id\": \"100000000000025\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://fbcdn-profile-a.akamaihd.net/static-ak/rsrc.php/v2/yo/r/UlIqmHJn-SK.gif\", " +
            "          \"is_silhouette\": true" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Oli\", " +
            "      \"last_name\": \"Shaw\", " +
            "      \"id\": \"100000000000026\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/16.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Pia\", " +
            "      \"last_name\": \"Moor\", " +
            "      \"id\": \"100000000000027\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/17.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Quin\", " +
            "      \"last_name\": \"Ash\", " +
            "      \"id\": \"100000000000028\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/18.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Ray\", " +
            "      \"last_name\": \"Cole\", " +
            "      \"id\": \"100000000000029\", " +
            "      \"installed\": true, " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/19.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Sia\", " +
            "      \"last_name\": \"Bell\", " +
            "      \"id\": \"100000000000030\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/20.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Tom\", " +
            "      \"last_name\": \"Frost\", " +
            "      \"id\": \"100000000000031\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/21.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Uma\", " +
            "      \"last_name\": \"Grant\", " +
            "      \"id\": \"100000000000032\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/22.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Vic\", " +
            "      \"last_name\": \"Hale\", " +
            "      \"id\": \"100000000000033\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/23.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Wes\", " +
            "      \"last_name\": \"Knox\", " +
            "      \"id\": \"100000000000034\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://fbcdn-profile-a.akamaihd.net/static-ak/rsrc.php/v2/yo/r/UlIqmHJn-SK.gif\", " +
            "          \"is_silhouette\": true" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Xena\", " +
            "      \"last_name\": \"Lowe\", " +
            "      \"id\": \"100000000000035\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/25.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Yan\", " +
            "      \"last_name\": \"Pike\", " +
            "      \"id\": \"100000000000036\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/26.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Zoe\", " +
            "      \"last_name\": \"Quill\", " +
            "      \"id\": \"100000000000037\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://fbcdn-profile-a.akamaihd.net/static-ak/rsrc.php/v2/yo/r/UlIqmHJn-SK.gif\", " +
            "          \"is_silhouette\": true" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Abe\", " +
            "      \"last_name\": \"Rowe\", " +
            "      \"id\": \"100000000000038\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/28.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Bea\", " +
            "      \"last_name\": \"Sage\", " +
            "      \"id\": \"100000000000039\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/29.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Cal\", " +
            "      \"last_name\": \"Tate\", " +
            "      \"id\": \"100000000000040\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://fbcdn-profile-a.akamaihd.net/static-ak/rsrc.php/v2/yo/r/UlIqmHJn-SK.gif\", " +
            "          \"is_silhouette\": true" +
            "        }" +
            "      }" +
            "    }, " +
            "    {" +
            "      \"first_name\": \"Dee\", " +
            "      \"last_name\": \"Voss\", " +
            "      \"id\": \"100000000000041\", " +
            "      \"picture\": {" +
            "        \"data\": {" +
            "          \"url\": \"https://images.example/friends/31.jpg\", " +
            "          \"is_silhouette\": false" +
            "        }" +
            "      }" +
            "    }" +
            "  ], " +
            "  \"paging\": {" +
            "    \"next\": \"https://graph.facebook.com/100000000000001/friends?fields=first_name,last_name,id,picture,installed&limit=5000&offset=5000&__after_id=100000000000041\"" +
            "  }" +
            "}";

    /// <summary>
    /// Reply handed unchanged to the caller's callback by sendAppRequest and sendAppRequestToFriend
    /// in the editor; no code in this class parses it.
    /// </summary>
    private string facebookAppRequestResponse = "{\"to\":[" +
            "\"100000000000014\"" +
            "]," +
            "\"request\":\"1000000000000001\"}";

    /// <summary>
    /// Login state read by isLoggedIn only in the editor; on devices the SDK's FB.IsLoggedIn is
    /// used instead.
    /// </summary>
    private bool facebookLoggedIn = false;

    /// <summary>
    /// Set by OnInitComplete; login on a device does nothing until it is true, so calls made before
    /// FB.Init finishes are dropped rather than queued.
    /// </summary>
    private bool initComplete = false;

    /// <summary>
    /// Set together with gotFriendUserData by each updateFriends call and invoked once per friend
    /// by UpdateFriendsCallback, so a later call replaces the target of any reply still pending.
    /// </summary>
    private GotFriendCallback gotFriendUserCallback;
    private object gotFriendUserData;

    /// <summary>
    /// The four profile fields stay null until UserDataCallback succeeds and keep their old values
    /// when a later reply fails.
    /// </summary>
    private string firstName;
    private string lastName;
    private string userId;
    private string pictureUrl;

    /// <summary>
    /// Invoked directly by UserDataCallback and by logout on a device, so it must be set through
    /// setLoginEventHandler before either can run.
    /// </summary>
    private LoginEventHandler loginEventHandler;
    private object loginEventUserData;

    /// <summary>
    /// FB.Init is started at once, and in the editor its completion leads straight into
    /// UserDataCallback, which raises loginEventHandler; setLoginEventHandler therefore has to be
    /// called before initialization completes.
    /// </summary>
    public SocialFacebook()
	{
        loginEventHandler = null;
        loginEventUserData = null;

        FB.Init(OnInitComplete, OnHideUnity);

	}

    /// <summary>
    /// Called once we are done initializing Facebook internals.
    /// </summary>
    private void OnInitComplete()
    {
        // Set first so that a login call arriving from the code below, or just after it, passes
        // the gate in login.
        initComplete = true;

        // In the editor the player counts as logged in as soon as initialization ends, and the
        // stored profile JSON goes through the same parsing path a real reply would.
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            facebookLoggedIn = true;

            FBResult fbUserResponse = new FBResult(facebookUserDataResponse, null);
            UserDataCallback(fbUserResponse);
        }
        else
        {
            // On a device this picks up a session that already exists: AuthCallback ignores its
            // argument and requests the profile only when the SDK reports a login, so a null
            // result is fine here.
            AuthCallback(null);
        }

        Debug.Log("FB.Init completed");

    }

    /// <summary>
    /// Called when the Unity Window gets hidden or shown.
    /// </summary>
    /// <param name="isGameShown">true when Unity is getting focus</param>
    private void OnHideUnity(bool isGameShown)
    {
        Debug.Log("Is game showing? " + isGameShown);
    }

    /// <summary>
    /// Tells the shared social code which service this instance is, matching the type passed with
    /// every login event.
    /// </summary>
    public override SocialServiceType getType()
    {
        return SocialServiceType.SocialServiceType_Facebook;
    }

    public override void tick(long frameTime)
    {
    }

    /// <summary>
    /// The editor branch repeats the simulated login from OnInitComplete, so calling it again
    /// re-parses the profile and raises the login event again.
    /// </summary>
    public override void login()
    {
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            facebookLoggedIn = true;

            FBResult fbUserResponse = new FBResult(facebookUserDataResponse, null);
            UserDataCallback(fbUserResponse);
        }
        else
        {
            // Does nothing if the SDK is not ready or a session exists; in the second case the
            // profile was already requested from OnInitComplete, and a Login call would be
            // redundant.
            if(initComplete && !FB.IsLoggedIn)
            {
                // The empty string requests no extra permission scopes, and AuthCallback runs once
                // the login dialog returns.
                FB.Login("", AuthCallback);
            }
        }
    }

    /// <summary>
    /// In the editor only the flag is cleared and no logout event is raised; on a device the SDK
    /// session ends and the handler is told right away.
    /// </summary>
    public override void logout()
    {
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            facebookLoggedIn = false;
        }
        else
        {
            FB.Logout();
            loginEventHandler(loginEventUserData, SocialServiceType.SocialServiceType_Facebook, LoginEventType.LoginEventType_Logout);
        }
    }

    /// <summary>
    /// Each caller sees the login source that matches the running platform: the simulated flag in
    /// the editor, the SDK state everywhere else.
    /// </summary>
    public override bool isLoggedIn()
    {
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            return facebookLoggedIn;
        }
        else
        {
            return FB.IsLoggedIn;
        }
    }

    /// <summary>
    /// The result argument is not read; whether the profile is fetched depends only on isLoggedIn,
    /// so a cancelled or failed login leads nowhere.
    /// </summary>
    private void AuthCallback(FBResult result)
    {
        if (isLoggedIn())
        {
            // The profile request asks for the picture at a width and height of 100, and
            // UserDataCallback handles the reply.
            FB.API("/me?fields=first_name,last_name,picture.width(100).height(100)", HttpMethod.GET, UserDataCallback);
        }
    }

    /// <summary>
    /// Any step that finds no usable reply (an SDK error, no text, or JSON that will not parse)
    /// returns quietly, with no login event and no fields changed.
    /// </summary>
    private void UserDataCallback(FBResult result)
    {
        if (result.Error != null)
        {
            return;
        }

        string fbResponse = result.Text;

        if (fbResponse == null)
        {
            return;
        }

        JSONNode fbDictionaryNode = JSONNode.Parse(fbResponse);

        if (fbDictionaryNode == null)
        {
            return;
        }

        // As an example, a reply whose id is "123" leaves userId as "FB_123", the same prefix
        // UpdateFriendsCallback gives friends, so the two sets of ids can be compared directly.
        firstName = (string)fbDictionaryNode["first_name"];
        lastName = (string)fbDictionaryNode["last_name"];
        userId = (string)fbDictionaryNode["id"];
        userId = "FB_" + userId;
        // The picture url sits two levels deep, under picture.data.url, because the request asked
        // for a sized picture object.
        JSONNode picture = fbDictionaryNode["picture"];
        JSONNode picData = picture["data"];
        pictureUrl = (string)picData["url"];

        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
        }
        else
        {
            // On devices the raw id, without the "FB_" prefix, goes to
            // hiveLoginWithFacebookSilently; the editor skips that request entirely.
            hiveLoginWithFacebookSilently(((string)fbDictionaryNode["id"]));
        }

        // Raised after the profile fields are set, so the handler can read getFirstName, getUserId
        // and the rest straight away.
        loginEventHandler(loginEventUserData, SocialServiceType.SocialServiceType_Facebook, LoginEventType.LoginEventType_Login);
    }

    /// <summary>
    /// Stores the handler together with the user data that is passed back as its first argument on
    /// every login or logout event; any earlier handler is replaced.
    /// </summary>
    public override void setLoginEventHandler(LoginEventHandler loginEventHandler, object pUserData)
    {
        this.loginEventHandler = loginEventHandler;
        this.loginEventUserData = pUserData;
    }

    public override string getFirstName()
    {
        return firstName;
    }

    public override string getLastName()
    {
        return lastName;
    }

    /// <summary>
    /// Looks up the image for the current user by passing getUserId to the overload below.
    /// </summary>
    public override Texture2D getUserImage()
    {
        return getUserImage(getUserId());
    }

    /// <summary>
    /// The userID argument is not read; the download always uses the pictureUrl that
    /// UserDataCallback stored, so this only returns the logged-in player's picture after a profile
    /// has arrived.
    /// </summary>
    public override Texture2D getUserImage(string userID)
    {
        WWW WWWConnection = new WWW(pictureUrl);
        Debug.Log("Retrieving Facebook Texture");
        // Spins until the WWW request finishes, so the call does not return until the download has
        // succeeded or failed.
        while (!WWWConnection.isDone)
        {
        }

        // The bundled Facebook icon from Resources is returned when the download fails or when the
        // texture it yields is exactly 8 by 8.
        if ((WWWConnection.error != null) || (WWWConnection.texture.width == 8 && WWWConnection.texture.height == 8))
        {
            Texture2D silhouetteTexture = Resources.Load("Social Icons/facebook") as Texture2D;
            return silhouetteTexture;
        }

        return WWWConnection.texture;
    }

    public override string getUserId()
    {
        return userId;
    }

    /// <summary>
    /// The callback is saved before any request is made, because in the editor
    /// UpdateFriendsCallback runs synchronously within this call and reads it right away.
    /// </summary>
    public override void updateFriends(GotFriendCallback gotFriendCallback, object pUserData)
    {
        gotFriendUserCallback = gotFriendCallback;
        gotFriendUserData = pUserData;

        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            FBResult fbFriendResponse = new FBResult(facebookFriendDataResponse, null);
            UpdateFriendsCallback(fbFriendResponse);
        }
        else
        {
            // The installed field is requested so that UpdateFriendsCallback can mark friends who
            // do not have the app.
            FB.API("/me/friends?fields=first_name,last_name,id,picture.width(100).height(100),installed", HttpMethod.GET, UpdateFriendsCallback);
        }
    }

    public override string getUserImageUrl()
    {
        return pictureUrl;
    }

    /// <summary>
    /// Each friend in the reply's data array is delivered one at a time through
    /// gotFriendUserCallback; the paging object is ignored, so only the friends in this one reply
    /// are delivered.
    /// </summary>
    private void UpdateFriendsCallback(FBResult result)
    {
        if (result.Error != null)
        {
            return;
        }
        
        string fbResponse = result.Text;

        if (fbResponse == null)
        {
            return;
        }

        JSONNode fbDictionaryNode = JSONNode.Parse(fbResponse);

        if (fbDictionaryNode == null)
        {
            return;
        }

        JSONNode fbData = fbDictionaryNode["data"];

        for (int i = 0; i < fbData.Count; ++i)
        {
            JSONNode friendDictionaryNode = fbData[i];

            // A friend counts as having the app whenever the installed lookup compares non-null;
            // the value itself is never read, so the key being present is enough.
            JSONNode installedNode = friendDictionaryNode["installed"];
            bool appInstalled = false;
            if (installedNode != null)
            {
                appInstalled = true;
            }

            string userID = (string)friendDictionaryNode["id"];
            // Friend ids get the same "FB_" prefix as the player's own id, so "456" becomes
            // "FB_456".
            userID = "FB_" + userID;
            string firstName = (string)friendDictionaryNode["first_name"];
            string lastName = (string)friendDictionaryNode["last_name"];
            JSONNode picture = friendDictionaryNode["picture"];
            JSONNode picData = picture["data"];
            string pictureUrl = (string)picData["url"];
            // A picture url ending in ".gif" is replaced with an empty string, so that friend gets
            // no image url at all; is_silhouette is not consulted.
            if (pictureUrl.EndsWith(".gif"))
            {
                pictureUrl = "";
            }
            // The unique id and metadata arguments are passed as empty strings, and the friend
            // type is fixed to Facebook.
            SocialFriend friend = new SocialFriend(firstName, lastName, userID, "", "", pictureUrl, SocialServiceType.SocialServiceType_Facebook);

            // Friends without the app are still delivered, but flagged hidden, so isHidden will
            // report true for them.
            if (!appInstalled)
            {
                friend.setHiddenDueToAppNotInstalled(true);
            }

            gotFriendUserCallback(gotFriendUserData, friend);
        }
    }

    /// <summary>
    /// The single-argument override always reports failure, and the callback and user data are
    /// never invoked; posting needs the overload below, which takes link details.
    /// </summary>
    public override bool postMessage(string message, PostMessageCallback postMessageCallback = null, object pUserData = null)
	{
        return false;
	}
    
    /// <summary>
    /// Opens the SDK feed dialog for the player's own wall, with the message used as the link
    /// description; true is returned once the dialog is requested, whatever its outcome, and the
    /// callback is not used.
    /// </summary>
    public bool postMessage(string message, string link, string linkName, string linkCaption, string pictureUrl, PostMessageCallback postMessageCallback = null, object pUserData = null)
	{
        FB.Feed(toId: null, link: link, linkName: linkName, linkCaption: linkCaption, linkDescription: message, picture: pictureUrl);
		return true;
	}
	
    /// <summary>
    /// A null friend returns false with no dialog shown; otherwise Replace removes every "FB_" in
    /// the stored id, so "FB_456" is sent as "456".
    /// </summary>
    public bool postMessageToFriend(SocialFriend socialFriend, string message, string link, string linkName, string linkCaption, string pictureUrl, PostMessageCallback postMessageCallback = null, object pUserData = null)
	{
		if (socialFriend != null)
		{
            FB.Feed(toId: socialFriend.getUserId().Replace("FB_", ""), link: link, linkName: linkName, linkCaption: linkCaption, linkDescription: message, picture: pictureUrl );
            return true;
		}
		
		return false;
	}
    
    /// <summary>
    /// In the editor the callback runs synchronously with the stored request JSON; on a device the
    /// SDK request dialog opens with no preset recipients, so the player picks them; both paths
    /// return true.
    /// </summary>
    public bool sendAppRequest(string message, string title, string data, FacebookDelegate callback)
    {
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            FBResult fbAppRequestResponse = new FBResult(facebookAppRequestResponse, null);
            callback(fbAppRequestResponse);
        }
        else
        {
            FB.AppRequest(message, null, "", null, null, data, title, callback);
        }

        return true;
    }
    
    /// <summary>
    /// Every friend's id loses its "FB_" prefix before being passed as a recipient; an empty list
    /// gives an empty array, while a null list throws when Count is read on a device.
    /// </summary>
    public bool sendAppRequestToFriend(List<SocialFriend> socialFriends, string message, string title, string data, FacebookDelegate callback)
    {
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            FBResult fbAppRequestResponse = new FBResult(facebookAppRequestResponse, null);
            callback(fbAppRequestResponse);
        }
        else
        {
            List<string> recipients = new List<string>();
            for (int i = 0; i < socialFriends.Count; ++i)
            {
                recipients.Add(socialFriends[i].getUserId().Replace("FB_", ""));
            }

            string[] recipientsArray = recipients.ToArray();

            FB.AppRequest(message, recipientsArray, "", null, null, data, title, callback);
        }

        return true;
    }
    
    /// <summary>
    /// Builds the object id the Graph API call deletes, in the form requestId_userId; with
    /// appRequestId "123" and userId "FB_456" the path is "123_456".
    /// </summary>
    public bool deleteAppRequest(string appRequestId)
    {
        // When there is no request id, or no profile has loaded yet, nothing is sent, but true is
        // still returned as it is on the sending path.
        if (appRequestId != null && userId != null)
        {
            // https://developers.facebook.com/docs/reference/api/requests/
            FB.API(appRequestId + "_" + userId.Replace("FB_", ""), HttpMethod.DELETE, DeleteAppRequestCallback);
        }

        return true;
    }

    /// <summary>
    /// The delete reply is accepted and then discarded, so a failed deletion shows nowhere.
    /// </summary>
    private void DeleteAppRequestCallback(FBResult result)
    {
    }
    
    /// <summary>
    /// Image upload is not supported by this service: it always returns false without calling the
    /// callback.
    /// </summary>
    public override bool uploadImage(byte[] imageData, uint imageDataLength, string caption, ImageUploadCallback imageUploadCallback = null, object pUserData = null)
    {
        return false;
    }
        
    /// <summary>
    /// Builds a GET query string from the raw Facebook id, the device id from SystemShell and a
    /// fixed game number, then sends it through UrlConnection without waiting for a reply; true is
    /// returned in every case.
    /// </summary>
    public bool hiveLoginWithFacebookSilently(string userId)
    {
        string urlString = string.Empty;

        urlString += "http://hive.example";
        urlString += "/facebook.php?";
        urlString += "access_token=";
        // Nothing is appended after the access_token key, so the parameter is sent with an empty
        // value.
        urlString += "";
        urlString += "&facebook_id=";
        urlString += (userId);
        urlString += "&udid2=";
        urlString += SystemShell.getOpenUdid();
        urlString += "&current_game=";
        urlString += "2";

        // The platform parameter is only added on iOS and Android; other players send the query
        // without it.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            urlString += "&platform=ios";
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            urlString += "&platform=android";
        }

        string url = urlString;
        UrlConnection connection = new UrlConnection();
        connection.NewRequest(url, null, null, this, 20.0f);

        return true;
    }
}

/// <summary>
/// A friend record shared across social services, holding the identity fields, an image url or
/// texture, and five independent reasons to hide the friend.
/// </summary>
public class SocialFriend
{
    private SocialServiceType friendType;
    private string firstName;
    private string lastName;
    private string userId;
    private string uniqueId;
    private string metaData;
    private string userImageUrl;
    private Texture2D userImage;

    private bool isUserImageLoaded;
    private bool isUserImageLoading;

    private bool hiddenAsSecondary;
    private bool hiddenByUser;
    private bool hiddenDueToMissingMetadata;
    private bool hiddenDueToServiceLoggedOut;
    private bool hiddenDueToAppNotInstalled;
    
	/// <summary>
	/// Every hidden flag starts false and no image is attached, so a new friend is visible until a
	/// caller sets one of the flags.
	/// </summary>
	public SocialFriend(string firstName, string lastName, string userId, string uniqueId, string metaData, string userImageUrl, SocialServiceType friendType)
	{
        this.firstName = firstName;
        this.lastName = lastName;
        this.userId = userId;
        this.uniqueId = uniqueId;
        this.metaData = metaData;
        this.userImageUrl = userImageUrl;
        this.friendType = friendType;

        this.userImage = null;

        isUserImageLoaded = false;
        isUserImageLoading = false;

        hiddenByUser = false;
        hiddenAsSecondary = false;
        hiddenDueToMissingMetadata = false;
        hiddenDueToServiceLoggedOut = false;
        hiddenDueToAppNotInstalled = false;
    }

    public void tick(long frameTime)
    {
    }

    public SocialServiceType getFriendType()
    {
        return friendType;
    }

    public string getFirstName()
    {
        return firstName;
    }
    
    public string getLastName()
    {
        return lastName;
    }
    
    public string getUserId()
    {
        return userId;
    }
    
    public string getUniqueId()
    {
        return uniqueId;
    }
    
    public string getMetaData()
    {
        return metaData;
    }
    
    public void setFirstName(string firstName)
    {
        this.firstName = firstName;
    }
    
    public void setLastName(string lastName)
    {
        this.lastName = lastName;
    }
    
    public void setUserId(string userId)
    {
        this.userId = userId;
    }
    
    public void setUniqueId(string uniqueId)
    {
        this.uniqueId = uniqueId;
    }
    
    public void setMetaData(string metaData)
    {
        this.metaData = metaData;
    }

    /// <summary>
    /// The texture is stored exactly as given; this class never downloads anything from
    /// userImageUrl itself.
    /// </summary>
    public void setUserImage(Texture2D userImage)
    {
        this.userImage = userImage;
    }

    public void setUserImageUrl(string userImageUrl)
    {
        this.userImageUrl = userImageUrl;
    }

    public Texture2D getUserImage()
    {
        return userImage;
    }

    public string getUserImageUrl()
    {
        return userImageUrl;
    }

    public bool isHiddenAsSecondary()
    {
        return hiddenAsSecondary;
    }

    public bool isHiddenByUser()
    {
        return hiddenByUser;
    }

    public bool isHiddenDueToMissingMetadata()
    {
        return hiddenDueToMissingMetadata;
    }

    public bool isHiddenDueToServiceLoggedOut()
    {
        return hiddenDueToServiceLoggedOut;
    }

    public bool isHiddenDueToAppNotInstalled()
    {
        return hiddenDueToAppNotInstalled;
    }

    /// <summary>
    /// A friend is hidden when any one of the five flags is set; clearing one flag leaves the
    /// friend hidden if another is still true.
    /// </summary>
    public bool isHidden()
    {
        return hiddenAsSecondary || hiddenByUser || hiddenDueToMissingMetadata || hiddenDueToServiceLoggedOut || hiddenDueToAppNotInstalled;
    }

    public void setHiddenAsSecondary(bool hidden)
    {
        hiddenAsSecondary = hidden;
    }

    public void setHiddenByUser(bool hidden)
    {
        hiddenByUser = hidden;
    }

    public void setHiddenDueToMissingMetadata(bool hidden)
    {
        hiddenDueToMissingMetadata = hidden;
    }

    public void setHiddenDueToServiceLoggedOut(bool hidden)
    {
        hiddenDueToServiceLoggedOut = hidden;
    }

    public void setHiddenDueToAppNotInstalled(bool hidden)
    {
        hiddenDueToAppNotInstalled = hidden;
    }

    /// <summary>
    /// Two friends count as duplicates when their userId strings match, which includes the service
    /// prefix such as "FB_"; the other fields are not compared, and a null userId here, or a null
    /// argument, throws NullReferenceException.
    /// </summary>
    public bool isDuplicateOf(SocialFriend socialFriend)
    {
        if (userId.Equals(socialFriend.getUserId()))
        {
            return true;
        }
        return false;
    }
};

/// <summary>
/// A record of one exchange with a friend, holding an id, a numeric type, a free-form data string,
/// the app version and an age value, all read back from the serialized form by deserialize.
/// </summary>
public class SocialInteraction
{
    private string interactionId;
    private long age;
    private SocialFriend socialFriend;
    private int interactionType;
    private string interactionData;
    private string appVersion;

    public SocialInteraction(string interactionId, SocialFriend socialFriend, int interactionType, string interactionData, string appVersion, long age)
    {
        this.interactionId = interactionId;
        this.socialFriend = socialFriend;
        this.interactionType = interactionType;
        this.interactionData = interactionData;
        this.appVersion = appVersion;
        this.age = age;
    }

    public string getInteractionId()
    {
        return interactionId;
    }

    public long getAge()
    {
        return age;
    }

    public SocialFriend getSocialFriend()
    {
        return socialFriend;
    }
    
    public int getInteractionType()
    {
        return interactionType;
    }
    
    public string getInteractionData()
    {
        return interactionData;
    }
    
    public string getAppVersion()
    {
        return appVersion;
    }
    
    public void setInteractionId(string interactionId)
    {
        this.interactionId = interactionId;
    }

    public void setAge(long age)
    {
        this.age = age;
    }

    public void setSocialFriend(SocialFriend socialFriend)
    {
        this.socialFriend = socialFriend;
    }
    
    public void setInteractionType(int interactionType)
    {
        this.interactionType = interactionType;
    }
    
    public void setInteractionData(string interactionData)
    {
        this.interactionData = interactionData;
    }
    
    public void setAppVersion(string appVersion)
    {
        this.appVersion = appVersion;
    }
    
    /// <summary>
    /// Equality is by interactionId alone; a null id on this instance throws when Equals is called.
    /// </summary>
    public bool matches(SocialInteraction socialInteraction)
    {
        if (interactionId.Equals(socialInteraction.getInteractionId()))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Parses fields counted from the end of the string, so the data segment at the front may
    /// itself contain colons; the last piece is never read. For example, "a:b:5:ID:U:Q:0:V:H:99:x"
    /// splits into 11 pieces, giving age 99, hash H, version V, friend type 0, unique id Q, user id
    /// U, interaction id ID, type 5 and data "a:b".
    /// </summary>
    public static SocialInteraction deserialize(string serialized, string dataSalt)
    {
        string[] serializedArr = serialized.Split(':');
        // Nine trailing fields plus at least one data piece make ten, so anything shorter returns
        // null before any index is used.
        if (serializedArr.Length < 10)
        {
            return null;
        }

        long age = 0;
        // A non-numeric age leaves long.TryParse writing 0 into age, so the record still loads
        // with age 0.
        long.TryParse(serializedArr[(serializedArr.Length - 2)], out age);
        
        string dataHash = serializedArr[(serializedArr.Length - 3)];
        
        string appVersion = serializedArr[(serializedArr.Length - 4)];

        SocialServiceType socialFriendType = SocialServiceType.SocialServiceType_Count;

        // int.TryParse sets its out value to 0 on failure, so the 4 set here is overwritten either
        // way and a non-numeric field becomes type 0.
        int socialFriendTypeInt = 4;
        int.TryParse(serializedArr[(serializedArr.Length - 5)], out socialFriendTypeInt);
        socialFriendType = (SocialServiceType)socialFriendTypeInt;

        string uniqueId = serializedArr[(serializedArr.Length - 6)];
        
        string userId = serializedArr[(serializedArr.Length - 7)];

        string interactionId = serializedArr[(serializedArr.Length - 8)];
        
        int interactionType = 0;
        int.TryParse(serializedArr[(serializedArr.Length - 9)], out interactionType);

        string interactionData = string.Empty;
        // The pieces before the nine trailing fields are joined back with ":", so in the 11-piece
        // example indices 0 and 1 rebuild "a:b".
        for (int i = 0; i < serializedArr.Length - 9; ++i)
        {
            if (i != 0)
            {
                interactionData += ":";
            }
            interactionData += serializedArr[i];
        }

        // The hash input puts the fields back in their original order, from data through app
        // version, and leaves out the hash and age pieces, so the age can differ without failing
        // the check.
        string dataHashMatchString = interactionData;

        dataHashMatchString += ":";
        dataHashMatchString += interactionType;

        dataHashMatchString += ":";
        dataHashMatchString += interactionId;

        dataHashMatchString += ":";
        dataHashMatchString += userId;

        dataHashMatchString += ":";
        dataHashMatchString += uniqueId;

        dataHashMatchString += ":";
        // Joining the enum into a string gives its name when the value is defined and its digits
        // otherwise, so the hash must have been computed with the same text.
        dataHashMatchString += socialFriendType;

        dataHashMatchString += ":";
        dataHashMatchString += appVersion;

        // The salt is put in front before hashing, so a record only validates when the same
        // dataSalt was used when it was written.
        string dataString = dataSalt + dataHashMatchString;

        string dataHashMatch = Md5Util.Md5(dataString);

        // Any mismatch, including a difference in letter case between the stored hash and
        // Md5Util's output, rejects the record with null.
        if (!dataHashMatch.Equals(dataHash))
        {
            return null;
        }

        // Only the type, data, version and age are kept; the new object gets an empty interaction
        // id and no friend, so the parsed user and unique ids serve only the hash check.
        SocialInteraction socialInteraction = new SocialInteraction(string.Empty, null, interactionType, interactionData, appVersion, age);

        return socialInteraction;
    }
};
