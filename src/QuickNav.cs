/*
 * Backs the in-game quick-navigation overlay, a Scaleform movie whose button callbacks arrive at
 * the public On... methods. Each handler plays the click sound, then either toggles an audio
 * preference or hands off to the owning ScaleformUI to show a menu, change state or load a scene.
 * The movie can only be used after OnSWFAwakeCallback stores it and sets isMovieReady. Before
 * that, visibility is only recorded and CallScaleformMethod returns false. The SFX and music
 * toggles also feed a byte-wide shift register, which checkDebugCode compares against two hidden
 * codes after every press.
 */
using System;
using UnityEngine;
using Scaleform;

public class QuickNav : Movie, IScaleformCallInvoker
{
    /// <summary>
    /// Both codes are compared against the last eight audio-toggle presses held in m_debugCode.
    /// </summary>
    private const byte SwrveIdCode = 0x2b;  // "Cheat" code 1011 to bring up Swrve ID
    private const byte SaveDeleteCode = 0x44;
    public bool IsQuickNavShowing = false;
    /// <summary>
    /// Acts once: it skips the click sound for the next accepted quick-nav press, then resets to
    /// false.
    /// </summary>
    public bool SuppressSound = false;

    public QuickNav(ScaleformUI parent, SFManager sfmgr, SFMovieCreationParams cp) : base(sfmgr, cp)
    {
        this.parent = parent;
        SFMgr = sfmgr;

        // Starts unfocused, so AcceptMouseEvents and AcceptTouchEvents return false until focus is
        // given.
        SetFocus(false);

        m_debugCode = 0x00;                         // The "cheat" code to bring up the Swrve ids.
        // Complementing zero leaves 0xFF, which matches neither code, so a match needs enough
        // fresh presses to shift in its zero bits.
        m_debugCode = (byte)~m_debugCode;
    }
    public void OnSWFAwakeCallback(Value movie)
    {
        this.movie = movie;
        // Applies the visibility that IsVisible recorded before the movie existed, then marks the
        // movie ready so CallScaleformMethod starts forwarding calls.
        SFDisplayInfo info = this.movie.GetDisplayInfo();
        info.Visible = isVisible;
        this.movie.SetDisplayInfo(info);
        isMovieReady = true;
        // Sends the localized labels, then syncs the audio buttons with the saved preferences.
        this.movie.Invoke("setText", new object[] {
            Strings.options,
            Strings.play.ToUpper(),
            Strings.moreGames
        });
        updateAudioUI();
    }
    public void OnQuickNavButton(bool showing)
    {
        // Presses are ignored while quick-nav input is disabled or while BlockUITimer is zero or
        // above.
        if (parent.IsUIInputEnabled(ScaleformUI.UIScreen.GameQuickNav) && parent.BlockUITimer < 0.0f)
        {
            IsQuickNavShowing = showing;
            if (!SuppressSound)
            {
                GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
            }
            SuppressSound = false;
            // While the menu shows, the boosters on the game HUD or the bottom panel on the map
            // HUD are hidden; showing false brings them back.
            if (parent.IsUIActive(ScaleformUI.UIScreen.GameHUD))
            {
                parent.HideBoosters(showing);
            }
            else if (parent.IsUIActive(ScaleformUI.UIScreen.MapHUD))
            {
                parent.HideMapBottomPanel(showing);
            }
        }
    }
    public void OnSFXClicked(int placeholder)
    {
        // The log names the new state, because it reads the preference before it is flipped.
        Debug.Log("Settings: SFX " + (GameData.Instance.Prefs.IsSFXEnabled ? "Disabled" : "Enabled"));
        GameData.Instance.Prefs.IsSFXEnabled = !GameData.Instance.Prefs.IsSFXEnabled;
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
        updateAudioUI();

        // SFX presses shift a 1 into the low bit and Music presses shift in a 0; the byte cast
        // drops the oldest bit. Starting from 0xFF, Music then SFX gives 0xFE, then 0xFD.
        m_debugCode = (byte)((m_debugCode << 1) | 0x1);
        checkDebugCode();
    }
    public void OnMusicClicked(int placeholder)
    {
        Debug.Log("Settings: Music " + (GameData.Instance.Prefs.IsMusicEnabled ? "Disabled" : "Enabled"));
        GameData.Instance.Prefs.IsMusicEnabled = !GameData.Instance.Prefs.IsMusicEnabled;
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
        updateAudioUI();

        // Masking with 0xFE clears the low bit and also drops the bit shifted past eight.
        m_debugCode = (byte)((m_debugCode << 1) & 0xFE);
        checkDebugCode();
    }
    public void OnHelpClicked(int placeholder)
    {
        Debug.Log("Settings: Help Clicked!");
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
        parent.DisplayHelpMenu();
    }
    public void OnSettingsClicked(int placeholder)
    {
        Debug.Log("Settings: Settings Clicked!");
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
        parent.DisplaySettingsMenu();
        parent.SetSettingsSocialLoginState(GameData.Instance.GetSocialManager().isLoggedIn(SocialServiceType.SocialServiceType_Facebook) && (Application.internetReachability != NetworkReachability.NotReachable));
        parent.SetSettingsNotificationState(GameData.Instance.Prefs.NotificationsEnabled);
    }
    public void OnQuitClicked(int placeholder)
    {
        Debug.Log("Settings: Quit Clicked!");
        GameData data = GameData.Instance;
        data.AudioClips.PlaySound(EAudioClips.Audio_Button);
        // Inside the match scene the quit is only flagged on the parent; elsewhere the main menu
        // loads at once.
        if (Application.loadedLevelName == "MatchThree")
        {
            parent.IsQuitRequested = true;
        }
        else
        {
            data.LoadSceneFromScaleform("MainMenu");
        }
    }
    private void checkDebugCode()
    {
        // Runs after every toggle, so a code fires whenever the last eight presses match it.
        switch (m_debugCode)
        {
            case 0x2b:
                // Puts the Swrve user ID and the changed resource names into the about text;
                // skipped when no Swrve instance exists.
                if (GameData.Instance.Swrve != null)
                {
                    parent.SetAboutSid(GameData.Instance.Swrve.SDK.UserId + "\n" + GameData.Instance.GetSwrveChangedResourceNames());
                }
                break;
            case SaveDeleteCode:
                // Runs only in non-distribution builds, and deletes the cloud save by uploading an
                // empty game state for level "-1".
                if (!GameData.Instance.IsDistribution)
                {
                    const string levelToDelete = "-1";
                    // If the upload cannot be started, the callback runs at once with failure, so
                    // a result is shown either way.
                    if (!GameData.Instance.GetSocialManager().uploadGamestate(new byte[0], 0, levelToDelete, saveDeleteCallback, this))
                    {
                        saveDeleteCallback(null, false);
                    }
                }
                break;
        }
    }
    public void saveDeleteCallback(object pUserData, bool success)
    {
        if (success)
        {
            // Success opens the settings menu; failure opens the help menu.
            parent.DisplaySettingsMenu();
        }
        else
        {
            parent.DisplayHelpMenu();
        }
    }

    public void OnPlayButtonClicked(int placeholder)
    {
        Debug.Log("Settings: Play Clicked!");
        GameData data = GameData.Instance;

        data.AudioClips.PlaySound(EAudioClips.Audio_Button);
        parent.HideUI(ScaleformUI.UIScreen.PopUps);

        GameAnalytics.GetInstance().MainMenuLeave();

        // Until level 0 is complete, play goes through the first cutscene, and afterwards straight
        // to the world map; the same test further down picks the scene to load.
        if (data.GetLevelInfo().GetLevelState(0) != LevelInfo.LevelState.Complete)
        {
            Debug.LogError("RUN Cutscene");
            parent.setScaleformState(ScaleformUI.gameStates.CutScene);
        }
        else
        {
            Debug.LogError("GOTO WorldMap");
            parent.setScaleformState(ScaleformUI.gameStates.WorldMap);
        }


        // The tutorial-start event is sent only while level 0 is below Complete, and only if an
        // analytics instance exists.
        bool levelComplete = (data.GetLevelInfo().GetLevelState(0) >= LevelInfo.LevelState.Complete);

        if (!levelComplete)
        {
            GameAnalytics analytics = GameAnalytics.GetInstance();

            if (analytics != null)
                analytics.TutorialEvent( (int)TutorialEvents.TutorialStart, (int)LevelPath.LevelType01 );
        }


        if (data.GetLevelInfo().GetLevelState(0) != LevelInfo.LevelState.Complete)
        {
            // Load the first cinematic
            //takes the cinematic info from the start of the cinematic list

            data.lastLoadedCinematic.cinematicId = 0;
            data.cinematicName = "Cinematic01";
            data.LoadSceneFromScaleform("Cinematic01");
        }
        else
        {
            //if the first level is complete load the world map
            data.LoadSceneFromScaleform("WorldMap");
        }

    }

    public void OnMoreButtonClicked(int param)
    {
        Debug.Log("More games was clicked=" + Strings.moreGamesLink);
        GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
        Application.OpenURL("http://moregames.example/games.php?pid=8");
    }

    /// <summary>
    /// Does nothing and returns false until OnSWFAwakeCallback has marked the movie ready.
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

    public bool CallScaleformMethod(string methodToInvoke, params object[] objs)
    {
        // A null argument array falls back to the overload without arguments.
        if (objs == null)
            return CallScaleformMethod(methodToInvoke);

        if (isMovieReady)
        {
            movie.Invoke(methodToInvoke, objs);
            return true;
        }
        return false;
    }

    public ScaleformUI.UIScreen UIType
    {
        get { return ScaleformUI.UIScreen.GameQuickNav; }
    }

    public bool isReady
    {
        get { return isMovieReady; }
    }

    public bool IsVisible
    {
        get { return isVisible; }
        set
        {
            // The value is always stored; with no movie yet, OnSWFAwakeCallback applies it when
            // the movie wakes.
            isVisible = value;
            if (movie != null)
            {
                SFDisplayInfo info = movie.GetDisplayInfo();
                info.Visible = isVisible;
                movie.SetDisplayInfo(info);
            }
        }
    }

    public bool AcceptInput
    {
        get { return IsFocused; }
        set { IsFocused = value; }
    }

    //Called by flash
    public override bool AcceptMouseEvents()
    {
        return IsFocused;
    }
    public override bool AcceptTouchEvents()
    {
        return IsFocused;
    }

    private void updateAudioUI()
    {
        if (parent != null)
        {
            // Mirrors both saved audio preferences onto the buttons; does nothing without a
            // parent.
            parent.SetAudioButtons(GameData.Instance.Prefs.IsSFXEnabled, GameData.Instance.Prefs.IsMusicEnabled);
        }
    }

    #region Protected data members
    /// <summary>
    /// Defaults to false, so the movie wakes hidden unless IsVisible was set first.
    /// </summary>
    protected bool isVisible;
    protected bool isMovieReady;

    protected ScaleformUI parent;
    protected Value movie;
    /// <summary>
    /// Shift register of the latest eight audio-toggle presses, compared by checkDebugCode.
    /// </summary>
    private byte m_debugCode;
    #endregion
}
