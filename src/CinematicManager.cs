/*
 * Plays a cinematic as a run of CinematicInfo rows. It starts at the row whose CinematicName
 * matches GameData.Instance.cinematicName and moves forward one row at a time. SetupSceneData
 * applies each row by copying its columns into fields, then setting up, in a fixed order, the
 * black fade, music, background material, character animations, speech or narration text and extra
 * scene objects. Update drives that shared state every frame: it steps the fade, routes touches to
 * the skip button, counts unpaused time and reveals bubbles once the screen is clear. It also ends
 * or advances the row on an action, a time limit or a click. EndCinematic either applies the next
 * row or, for "Play Game" and "Goto Map", loads another scene once, guarded by loadingNext.
 */
using System;
using System.Text;
using UnityEngine;

/// <summary>
/// Inherits touch button handling (currentButton, TouchDown, TouchCancel, HitObject) from
/// UIButtonManager; only TouchUp is overridden here, to open the skip confirmation.
/// </summary>
public class CinematicManager : UIButtonManager
{
    private ScaleformUI sfUI;

    /// <summary>
    /// Maximum span, in characters measured from the previous break, before InsertLineFeeds turns a
    /// space into a newline.
    /// </summary>
    private int lineWidth = 23;

    public Sprite MessageBubbleSprite;

    public Sprite MessageBubbleSpritePink;

	/// <summary>
	/// Row index of this cinematic's first row; showText compares currentScene with it to hold back
	/// bubbles on the first row until Update reveals them after the fade.
	/// </summary>
	private int startCinematic;

	/// <summary>
	/// Row index into CinematicInfo that is being shown; EndCinematic and the skip loop in Update
	/// move it forward.
	/// </summary>
	private int currentScene;

	private bool endScene;

	private string sceneName;

	private string startLevel;

	private float startTime;

	private float startSceneTime;

	private float elapsedTime;

	/// <summary>
	/// Seconds of unpaused time a row stays up before it ends; 0 means the row has no time limit.
	/// </summary>
	private float timeLimit;

	/// <summary>
	/// Set once a scene load starts; it stops processFade, stops Update after the ticker step and
	/// makes later EndCinematic calls return at once.
	/// </summary>
	private bool loadingNext;

	/// <summary>
	/// Action column of the current row; any non-empty value makes Update call EndCinematic on the
	/// first frame past the fade.
	/// </summary>
	private string endAction;

	private string giveObject;

	/// <summary>
	/// UserAbort column; the value "No" stops a click from ending or advancing the row.
	/// </summary>
	private string userAbort;

	private string backgroundName;

	private Material backgroundSprite;

	private GameObject galsafen;

	private GameObject mivilin1;

	private GameObject mivilin2;

	private GalsafenHelper galsafenHelper;

	private MivilinHelper mivilin1Helper;

	private MivilinHelper mivilin2Helper;

	private string animGalsafen;

	private string animMivilin1;

	private string animMivilin2;

	private int backgroundMusic;

	private AudioSource musicSource;

	private string textGalsafen;

	private string textMivilin1;

	private string textMivilin2;

	private string textMessage;

	private string tickerMessage;

	private GameObject dialogBubble;

	private GameObject messageBubble;

	private bool tickerRunning;

	private int tickerCount;

	private int tickerDelay;

	private float bubbleTime;

	/// <summary>
	/// Both scales are read in Awake from the shared dialog bubble; the Mivilin one has x negated
	/// so the bubble is drawn mirrored for Mivilin lines.
	/// </summary>
	private Vector3 bubbleScaleGalsafen;

	private Vector3 bubbleScaleMivilin;

	private Vector3 bubbleScaleMessage;

	private Texture2D speechBubble;

	private GameObject textObjectNarration;

	private TextMesh textMeshNarration;

	private GameObject textObjectMivilin;

	private TextMesh textMeshMivilin;

	private GameObject textObjectGalsafen;

	private TextMesh textMeshGalsafen;

	/// <summary>
	/// FadeIn and FadeOut columns, compared with "Yes"; setupFade clears whichever one it starts,
	/// so a later call can only start the other.
	/// </summary>
	private string fadeIn;

	private string fadeOut;

	/// <summary>
	/// True fades from black to clear (alpha goes down); false fades to black (alpha goes up).
	/// </summary>
	private bool fadeAction;

	private bool firstTime;

	private Texture2D fadeTexture;

	private bool fadeRunning;

	/// <summary>
	/// Alpha change per second; at 0.7 a full fade from 1 to 0 takes about 1.43 seconds.
	/// </summary>
	private float fadeSpeed = 0.7f;

	private float fadeSpeedSlow = 0.1f;

	private float fadeSpeedFast = 1f;

	/// <summary>
	/// Opacity of the black overlay, from 0 (clear) to 1 (black); Update needs exactly 0 before it
	/// shows bubbles, runs the ticker, checks the time limit or takes clicks.
	/// </summary>
	private float fadeAlpha;

	private int fadeDir;

	private bool fadeBlack;

	private bool canDoFade;

    private bool cinematicHasEnded;

    // The background music manager
    private MusicContainer musicContainer;

    // Music tracks - allow us to change the music file from the inspector
    public GameObject[] musicTracks;

    /// <summary>
    /// Black overlay object; Awake activates it and takes its material as fadeMat, whose alpha
    /// processFade sets.
    /// </summary>
    public GameObject BlackEnd;

	// Use this for initialization
	private void Start()
	{
        // Start runs after Awake, so the character, bubble and text references that SetupSceneData
        // uses below are already found.
        base.Start();

        sfUI = GameData.Instance.GetComponent<ScaleformUI>();   // Not sure why we need to do this to get a reference to ScaleformUI - but we do, so...
        if (sfUI != null)
        {
            // Clears any earlier popup result, because Update treats Ok as a confirmed skip.
            sfUI.PopupResult = PopUps.ResultType.None;
            sfUI.setScaleformState(ScaleformUI.gameStates.InGame);
            sfUI.setSkipCinematics(false);
        }

        Debug.Log("Cinematic Manager wants to run : " + GameData.Instance.cinematicName);
		// Both the first row and the current row begin at the matched index.
		currentScene = startCinematic = this.FindCinematicDataStart(GameData.Instance.cinematicName);
		startTime = Time.time;
		loadingNext = false;
		startTime = Time.time;
		endScene = false;
		elapsedTime = 0f;
        userAbort = string.Empty;
		fadeRunning = false;
		// ignoreBACK stays set while the cinematic plays; EndCinematic clears it only when it
		// loads MatchThree or WorldMap.
		GameData.Instance.ignoreBACK = true;
        endAction = string.Empty;

		musicSource = null;
		Debug.Log("START CINEMATIC=" + GameData.Instance.cinematicName + " At Index=" + startCinematic + " At " + startTime);

		// Applies the first row; EndCinematic applies the later rows.
		this.SetupSceneData();
	}

	/// <summary>
	/// Linear search over all rows that returns the first whose CinematicName equals the argument
	/// exactly (ordinal, case-sensitive). With no match it asks the application to quit and still
	/// returns -1, because Application.Quit does not end this method.
	/// </summary>
	public int FindCinematicDataStart(string cinematic)
	{
		Debug.Log("FetchCinematicData for=" + cinematic);
		for (int i = 0; i < CinematicInfo.getDataCount(); i++)
		{
			if (CinematicInfo.getData(i).CinematicName.Equals(cinematic))
			{
				Debug.Log("Found The Cinematic at slot=" + i);
				return i;
			}
		}
		Debug.Log("Found Nothing...now what?");
		Application.Quit();
        return -1;
	}

    /// <summary>
    /// Runs before Start: it finds the characters, bubbles and text objects, hides them and clears
    /// all text so nothing shows until the first row sets it up. Each lookup expects its object to
    /// exist; a missing one makes the following line throw NullReferenceException.
    /// </summary>
    private void Awake()
	{
		GameData.Instance.lastLoadedCinematic.skipped = false;

		this.galsafen = GameObject.FindGameObjectWithTag("Galsafen");
		this.galsafen.SetActive(false);
		this.galsafenHelper = this.galsafen.GetComponent<GalsafenHelper>();
		this.mivilin1 = GameObject.FindGameObjectWithTag("Mivilin");
		this.mivilin1.SetActive(false);
		this.mivilin1Helper = this.mivilin1.GetComponent<MivilinHelper>();

        // Mivilin2 is looked up in processAnimations the first time a row animates it.
        this.mivilin2 = null;

		this.dialogBubble = GameObject.Find("MessageBubble");
		this.bubbleScaleMivilin = this.dialogBubble.renderer.transform.localScale;
		this.bubbleScaleGalsafen = this.dialogBubble.renderer.transform.localScale;
		// Negating x mirrors the shared dialog bubble for Mivilin, while Galsafen keeps the
		// original orientation.
		this.bubbleScaleMivilin.x = -this.bubbleScaleMivilin.x;
		this.messageBubble = GameObject.Find("MessageBubble2");
		this.bubbleScaleMessage = this.messageBubble.renderer.transform.localScale;
		this.textObjectNarration = GameObject.Find("TextObject Narration");
		this.textMeshNarration = (this.textObjectNarration.GetComponentInChildren(typeof(TextMesh)) as TextMesh);
		this.textObjectMivilin = GameObject.Find("TextObject Mivilin");
		this.textMeshMivilin = (this.textObjectMivilin.GetComponentInChildren(typeof(TextMesh)) as TextMesh);
		this.textObjectGalsafen = GameObject.Find("TextObject Galsafen");
		this.textMeshGalsafen = (this.textObjectGalsafen.GetComponentInChildren(typeof(TextMesh)) as TextMesh);

		this.dialogBubble.renderer.enabled = false;
		this.messageBubble.renderer.enabled = false;
		this.textObjectNarration.renderer.enabled = false;
		this.textObjectMivilin.renderer.enabled = false;
		this.textObjectGalsafen.renderer.enabled = false;
		this.textGalsafen = string.Empty;
		this.textMivilin1 = string.Empty;
		this.textMivilin2 = string.Empty;
		this.textMessage = string.Empty;
		this.tickerMessage = string.Empty;
        BlackEnd.SetActive(true);
        // processFade writes the overlay alpha into this material's colour on each frame that a
        // fade runs.
        fadeMat = BlackEnd.renderer.material;
    }

	/// <summary>
	/// Reads every column of the current row into fields and resets the per-row timers, then
	/// applies them in order: fade, music, background, animations, text, objects. The fade is set
	/// first, so on a fade-in row fadeAlpha is already 1 and Update cannot reveal bubbles under the
	/// black overlay.
	/// </summary>
	private void SetupSceneData()
	{
		Debug.Log("Loading CSV Cinematic Data : The Scene=" + this.currentScene);
		this.startSceneTime = Time.time;
		this.elapsedTime = 0f;
		this.userAbort = string.Empty;
		this.fadeRunning = false;
		// Reset to 0 so that an empty TimeLimit column means no limit, not the previous row's
		// limit.
		this.timeLimit = 0f;

		this.backgroundName = CinematicInfo.getData(this.currentScene).Background;
        this.startLevel = CinematicInfo.getData(this.currentScene).StartLevel;
		this.backgroundMusic = CinematicInfo.getData(this.currentScene).Music;
		this.fadeIn = CinematicInfo.getData(this.currentScene).FadeIn;
		this.fadeOut = CinematicInfo.getData(this.currentScene).FadeOut;
		this.textMessage = CinematicInfo.getData(this.currentScene).MessageText;
		this.animGalsafen = CinematicInfo.getData(this.currentScene).Galsafen;
		this.textGalsafen = CinematicInfo.getData(this.currentScene).GalsafenText;
		this.animMivilin1 = CinematicInfo.getData(this.currentScene).Mivilin1;
		this.textMivilin1 = CinematicInfo.getData(this.currentScene).Mivilin1Text;
		this.animMivilin2 = CinematicInfo.getData(this.currentScene).Mivilin2;
		this.textMivilin2 = CinematicInfo.getData(this.currentScene).Mivilin2Text;
		this.endAction = CinematicInfo.getData(this.currentScene).Action;
		this.giveObject = CinematicInfo.getData(this.currentScene).GiveObject;
		// Parsed with the invariant culture, so "2.5" means two and a half seconds on any device
		// locale; a non-numeric value makes float.Parse throw FormatException.
		string value = CinematicInfo.getData(this.currentScene).TimeLimit;
		if (value.Length > 0)
		{
			this.timeLimit = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
		}
		this.userAbort = CinematicInfo.getData(this.currentScene).UserAbort;
        this.setupFade();
        this.startMusic();
        this.switchBackgrounds();
        this.processAnimations();
        this.showText();
        this.ShowObjects();
    }

	/// <summary>
	/// Each frame: steps the fade, then stops while a fade runs or Scaleform is loading a scene.
	/// Otherwise it handles, in order, touches, time, ending actions, bubble reveal, the narration
	/// ticker, the time limit, clicks and a confirmed skip.
	/// </summary>
	private void Update()
	{
		// Once a scene load has started, the overlay is left where it is.
		if (!this.loadingNext)
		{
			this.processFade();
		}

        // While fading, no input, timing or ending is processed, so a row with an Action still
        // plays its full fade first.
        if ( fadeRunning || sfUI.LoadingNewScene )
            return;
	
        // With one finger, a new touch starts a button press and the end or cancel of that touch
        // finishes it; a second finger cancels the press.
        if( Input.touchCount == 1 )
        {
            Touch touch = Input.GetTouch(0);

            if( currentButton == null && touch.phase == TouchPhase.Began && !sfUI.IsPopupActive() && !sfUI.LoadingNewScene)
            {
                TouchDown( touch.position );
            }
            else if( currentButton != null )
            {
                if( touch.phase == TouchPhase.Ended )
                {
                    TouchUp( touch.position );
                }
                else if( touch.phase == TouchPhase.Canceled )
                {
                    TouchCancel();
                }
            }
        }
        else if( currentButton != null && Input.touchCount > 1 )
        {
            TouchCancel();
        }

        // Time does not count while the exit dialog or a popup is up, so the time limit pauses
        // with them.
        if (!sfUI.isShowingExitApp() && !sfUI.IsPopupActive())
		    this.elapsedTime += Time.deltaTime;

		// A row with any Action ends on the first frame that gets past the fade check;
		// EndCinematic decides from the value whether to load another scene or the next row.
		if (this.endAction.Length > 0)
		{
			this.EndCinematic("EndAction has been determeined - Exit the cinematic");
            cinematicHasEnded = false;
            return;
		}


		// On the first row showText leaves the bubble hidden, so it appears here once the overlay
		// is fully clear. Mivilin text takes the bubble first, and Galsafen gets it only if the
		// bubble is still off.
		if (this.fadeAlpha == 0f)
		{	
			if (this.textMivilin1.Length > 0 || this.textMivilin2.Length > 0)
			{
				if (!this.dialogBubble.renderer.enabled)
				{
					this.dialogBubble.renderer.enabled = true;
					this.textMeshMivilin.renderer.enabled = true;
				}
			}
			if (this.textGalsafen.Length > 0 && !this.dialogBubble.renderer.enabled){
				this.dialogBubble.renderer.enabled = true;
				this.textMeshGalsafen.renderer.enabled = true;
			}
		}
		// Typewriter narration: tickerDelay counts 3, 2, 1, 0, -1, so one more character appears
		// every fourth frame. tickerCount is the shown length plus one; with a 5-character
		// message, counts 2 to 6 show 1 to 5 characters, and the tick after 6 stops the ticker.
		if (this.textMessage.Length > 0 && this.tickerRunning && this.fadeAlpha == 0f)
		{
			this.messageBubble.renderer.enabled = true;
			this.tickerDelay--;
			if (this.tickerDelay < 0)
			{
				if (this.tickerCount <= this.textMessage.Length){
					this.tickerCount++;
				}
				else{
					this.tickerRunning = false;
				}
				this.tickerMessage = this.textMessage.Substring(0, this.tickerCount - 1);
				textMeshNarration.text = this.tickerMessage;
				this.tickerDelay = 3;
			}
		}
		if (this.loadingNext)
		{
			return;
		}
		// The limit only counts once the overlay is clear. For example, TimeLimit 4 ends the row
		// after 4 unpaused seconds, counted from the end of any fade-in, because processFade
		// resets elapsedTime at that point.
		if (this.timeLimit > 0f && this.fadeAlpha == 0f && this.elapsedTime >= this.timeLimit)
		{	
			this.EndCinematic("Time Has Expired");
			return;
		}
		else
		{
			if (this.fadeAlpha > 0f)
			{
				return;
			}
			// With UserAbort "No" the row ignores clicks and ends only by time limit or action.
			if (this.userAbort.Equals("No"))
			{
				return;
			}
            // A click that is not on a UI button first completes a running narration ticker;
            // otherwise it starts the row's fade-out, which ends the row when black; otherwise it
            // ends the row at once.
            if (currentButton == null && !sfUI.IsPopupActive() && !sfUI.LoadingNewScene && Input.GetMouseButtonDown(0))
			{
                if( textMessage.Length > 0 && tickerRunning )
                {
                    // The next ticker step then raises tickerCount to Length + 1 and shows the
                    // whole message.
                    tickerCount = textMessage.Length;
                }
                else if (this.fadeOut.Equals("Yes"))
                {
                    // Setup the fade but continue with the next Background
                    this.setupFade();
                }
                else
                {
                    EndCinematic("User Has Aborted");
                }
			}
		}

        // The User has chosen - No, to leaving this dialog - so back to the Game!
        if (this.sfUI.PopupResult == PopUps.ResultType.Cancel)
        {
        }
        else if (this.sfUI.PopupResult == PopUps.ResultType.Ok && !this.sfUI.IsPopupActive())
        {
            // Confirmed skip: scans forward from the current row to the first row with an Action
            // and ends with that action, marking the cinematic as skipped for the analytics
            // report. The rows passed over are never applied. The scan expects a row with an
            // Action at or after currentScene.
            while (this.endAction.Length == 0)
            {
                this.endAction = CinematicInfo.getData(currentScene).Action;
                if (this.endAction.Length > 0)
                {
                    GameData.Instance.lastLoadedCinematic.skipped = true;
                    EndCinematic("Skipped!");
                    break;
                }
                else
                {
                    currentScene++;
                }
            }
        }
    }

    void OnGUI()
    {
        if (GUI.Button(new Rect(200, -1000, 125, 25), "DO NOTHING"))
        {
            //do nothing 
        }
    }

	/// <summary>
	/// Starts at most one fade per call: a fade-in if FadeIn is "Yes", otherwise a fade-out if
	/// FadeOut is "Yes". On a row with both, SetupSceneData starts the fade-in and a later click's
	/// call starts the fade-out.
	/// </summary>
	private void setupFade()
	{
		Debug.Log("setupFade In=" + this.fadeIn + " Out=" + this.fadeOut);
		if (this.fadeIn.Length == 0 && this.fadeOut.Length == 0)
		{
			return;
		}
		if (this.fadeIn.Equals("Yes"))
		{
			this.fadeAlpha = 1f;
			this.fadeRunning = true;
			this.fadeAction = true;
			this.fadeBlack = true;
            this.fadeIn = string.Empty;
		}
		else
		{
			if (this.fadeOut.Equals("Yes"))
			{
				// Starts just above 0 so fadeAlpha no longer equals 0, which stops bubble reveal,
				// the ticker, the time limit and clicks from the first frame of the fade-out.
				this.fadeAlpha = 0.0001f;
				this.fadeRunning = true;
				this.fadeAction = false;
				this.fadeBlack = true;
				this.fadeOut = string.Empty;
				this.canDoFade = false;
			}
		}
	}

    Material fadeMat;
	/// <summary>
	/// Moves fadeAlpha toward its target by fadeSpeed per second, clamped to 0..1, and writes it to
	/// the overlay. A fade-out that reaches 1 ends the row through EndCinematic. A fade-in that
	/// reaches 0 stops and, if the row has a time limit, restarts its timer.
	/// </summary>
	private void processFade()
	{
		if (this.fadeRunning)
		{
			if (!this.fadeAction)
			{
				if (this.fadeAlpha < 1f)
				{
					this.fadeAlpha += this.fadeSpeed * Time.deltaTime;
					this.fadeAlpha = Mathf.Clamp01(this.fadeAlpha);
					if (this.fadeAlpha >= 1f)
					{
						this.fadeRunning = false;
						this.EndCinematic("Fade Has Ended");
					}
				}
			}
			else
			{
				if (this.fadeAlpha > 0f)
				{
					if (!this.loadingNext)
					{
					}
					this.fadeAlpha -= this.fadeSpeed * Time.deltaTime;
					this.fadeAlpha = Mathf.Clamp01(this.fadeAlpha);
					if (this.fadeAlpha <= 0f)
					{
						this.fadeRunning = false;
						if (this.timeLimit != 0f)
						{
							this.startSceneTime = Time.time;
							this.elapsedTime = 0f;
						}
					}
				}
			}
            // Written after the end checks, so the final 0 or 1 reaches the material on the frame
            // the fade stops.
            fadeMat.color = new Color(0,0,0,fadeAlpha);
		}
	}

	/// <summary>
	/// Music is an index into musicTracks, and an index outside the array, such as -1, leaves the
	/// current track playing. A new track is instantiated with its AudioSource enabled according to
	/// the music preference. The MusicContainer on this object then hands over: the old source is
	/// disabled and its object destroyed before the new source is stored.
	/// </summary>
	private void startMusic()
	{
		if (this.musicTracks.Length > 0 && this.backgroundMusic >= 0 && this.backgroundMusic < this.musicTracks.Length)
		{
			GameObject musicPrefab = this.musicTracks[this.backgroundMusic];
			if (musicPrefab != null)
			{
				GameObject musicObject = (GameObject)UnityEngine.Object.Instantiate(musicPrefab);
				AudioSource musicSource = musicObject.GetComponent<AudioSource>();
                musicSource.enabled = GameData.Instance.Prefs.IsMusicEnabled;
                musicContainer = this.GetComponent<MusicContainer>();
				if (this.musicContainer != null)
				{
					if (this.musicContainer.source != null)
					{
						this.musicContainer.source.enabled = false;
						UnityEngine.Object.Destroy(this.musicContainer.source.gameObject);
					}
					this.musicContainer.source = musicSource;
				}
			}
		}
	}

	/// <summary>
	/// An empty Background column keeps the previous background. Otherwise this loads the material
	/// Cinematics/Materials/&lt;name&gt; from Resources, puts it on the object tagged Background
	/// and copies position and scale from MoveBackgroundObject. A missing material or Background
	/// object leads to Application.Quit.
	/// </summary>
	private void switchBackgrounds()
	{
        Debug.LogError("BG-LENGTH="+backgroundName.Length);
        if (backgroundName.Length == 0)
		{
			return;
		}
		Debug.Log("New Background=" + this.backgroundName);
		GameObject background = GameObject.FindGameObjectWithTag("Background");

		backgroundSprite = Resources.Load<Material>("Cinematics/Materials/" + this.backgroundName);
		if (backgroundSprite == null)
		{
			Debug.Log("MISSING BACKGROUND - ABORT");
			Application.Quit();
		}
		Debug.Log("got it");
		if (background != null)
		{
			background.renderer.material = backgroundSprite;
		}
		else
		{
            Debug.LogError("No Sprite renderer?");
			Application.Quit();
		}

		if (background == null)
		{
			return;
		}

		GameObject moveBackgroundObject = GameObject.Find("MoveBackgroundObject");
		Vector3 position = new Vector3(moveBackgroundObject.transform.position.x, moveBackgroundObject.transform.position.y, moveBackgroundObject.transform.position.z);

		if (moveBackgroundObject != null)
		{
            background.transform.position = position;
            background.transform.localScale = moveBackgroundObject.transform.localScale;
		}
		else
		{
            Debug.LogError("MISSING BACKGROUNDOBJECT");
			Application.Quit();
		}
	}

	/// <summary>
	/// For each character column, "Hide" deactivates the character, "Show" activates it, and any
	/// other text activates it and fires the matching trigger through its helper. An empty column
	/// hides Galsafen and Mivilin1 but leaves Mivilin2 as the previous row set it.
	/// </summary>
	private void processAnimations()
	{
		// Galsafen animations
		if (this.animGalsafen.Length > 0)
		{
			if (this.animGalsafen.Equals("Hide"))
			{
				this.galsafen.SetActive(false);
			}
			else{
				if (this.animGalsafen.Equals("Show"))
				{
					this.galsafen.SetActive(true);
				}
				else
				{
					Debug.Log("PLAY GALSAFEN ANIM =" + this.animGalsafen);
					galsafen.SetActive(true);
					Animator animator = galsafen.GetComponent<Animator>();
					this.galsafenHelper.Trigger(FindGalsafenAnimation(this.animGalsafen));
				}
			}
		}
		else
		{
			this.galsafen.SetActive(false);
		}
		
		if (this.animMivilin1.Length > 0)
		{
			if (this.animMivilin1.Equals("Hide"))
			{
				this.mivilin1.SetActive(false);
			}
			else
			{
				if (this.animMivilin1.Equals("Show"))
				{
					this.mivilin1.SetActive(true);
				}
				else
				{
					Debug.Log("PLAY MIVILIN1 ANIM =" + this.animMivilin1);
					mivilin1.SetActive(true);
					Animator animator = mivilin1.GetComponent<Animator>();
					// Clears any pending Idle trigger before the requested trigger is set.
					animator.ResetTrigger("Idle");

					this.mivilin1Helper.Trigger(FindMivilinAnimation(this.animMivilin1));
				}
			}
		}
		else
		{
			this.mivilin1.SetActive(false);
		}

		if (this.animMivilin2.Length > 0)
		{
            // Found by tag the first time a row uses it; later rows reuse the same reference.
            if (this.mivilin2 == null)
            {
                Debug.Log("Get Mivilin2");
                this.mivilin2 = GameObject.FindGameObjectWithTag("Mivilin2");
                this.mivilin2Helper = this.mivilin2.GetComponent<MivilinHelper>();
            }
            Debug.Log("AnimMivilin2 Instruction =" + this.animMivilin2);
			if (this.animMivilin2.Equals("Hide"))
			{
				this.mivilin2.SetActive(false);
			}
			else
			{
				if (this.animMivilin2.Equals("Show"))
				{
					this.mivilin2.SetActive(true);
				}
				else
				{
                    this.mivilin2Helper = this.mivilin2.GetComponent<MivilinHelper>();
                    Animator mivilin2Animator = mivilin2.GetComponent<Animator>();
                    mivilin2Animator.ResetTrigger("IdleG");

                    this.mivilin2Helper.Trigger(FindMivilinAnimation(this.animMivilin2));
				}
			}
		}
        Debug.Log("Animations Processed");
    }

	/// <summary>
	/// Hides all bubbles and text, then shows one text source: narration if present, else Mivilin1
	/// and/or Mivilin2 in the shared mirrored bubble, with Mivilin2's text replacing Mivilin1's in
	/// the same mesh. The Galsafen branch hangs off the Mivilin2 test, so it runs whenever Mivilin2
	/// text is empty, even after Mivilin1 has set the bubble.
	/// </summary>
	private void showText()
	{
		this.dialogBubble.renderer.enabled = false;
		this.messageBubble.renderer.enabled = false;
		this.textObjectNarration.renderer.enabled = false;
		this.textObjectMivilin.renderer.enabled = false;
		this.textObjectGalsafen.renderer.enabled = false;
		this.bubbleTime = Time.time;
		if (this.textMessage.Length > 0)
		{
			// Wrapped once per row; the wrapped string replaces the field, and the ticker then
			// slices that string.
			this.textMessage = this.InsertLineFeeds(this.textMessage);
			// In ticker mode the text starts empty with tickerCount 1 and Update types it out;
			// otherwise the full text shows at once.
			if (this.tickerRunning){
				this.textMeshNarration.text = string.Empty;
				this.tickerCount = 1;
				this.messageBubble.renderer.enabled = false;
			}
			else{
				this.textMeshNarration.text = this.textMessage;
				this.messageBubble.renderer.enabled = true;
			}
			this.textMeshNarration.renderer.enabled = true;
		}
		else
		{
			if (this.textMivilin1.Length > 0)
			{
                (this.dialogBubble.renderer as SpriteRenderer).sprite = MessageBubbleSprite;
				this.dialogBubble.renderer.transform.localScale = this.bubbleScaleMivilin;
				this.textMivilin1 = InsertLineFeeds(this.textMivilin1);
				this.textMeshMivilin.text = this.textMivilin1;
				if (currentScene - this.startCinematic > 0) 
				{
				    this.dialogBubble.renderer.enabled = true;
				    this.textMeshMivilin.renderer.enabled = true;
				}
			}
			if (this.textMivilin2.Length > 0)
			{
                (this.dialogBubble.renderer as SpriteRenderer).sprite = MessageBubbleSprite;
                this.dialogBubble.renderer.transform.localScale = this.bubbleScaleMivilin;
				this.textMivilin2 = InsertLineFeeds(this.textMivilin2);
				this.textMeshMivilin.text = this.textMivilin2;
				if (currentScene - this.startCinematic > 0) 
				{
				    this.dialogBubble.renderer.enabled = true;
				    this.textMeshMivilin.renderer.enabled = true;
				}
			}
			else
			{
				if (this.textGalsafen.Length > 0)
				{
                    (this.dialogBubble.renderer as SpriteRenderer).sprite = MessageBubbleSpritePink;
					this.dialogBubble.renderer.transform.localScale = this.bubbleScaleGalsafen;
					this.textGalsafen = InsertLineFeeds(this.textGalsafen);
					this.textMeshGalsafen.text = this.textGalsafen;
					if (currentScene - this.startCinematic > 0) 
					{
					    this.textMeshGalsafen.renderer.enabled = true;
					    this.dialogBubble.renderer.enabled = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Greedy word wrap done in place. At each space and at the last character it measures from the
	/// last break, and past lineWidth the previous space becomes a newline. For "The quick brown
	/// fox jumps over", the space after "jumps" (index 25) is 25 from the start, so the space at 19
	/// becomes a newline. The result is "The quick brown fox" and "jumps over", and the length is
	/// unchanged.
	/// </summary>
	private string InsertLineFeeds(string inputString)
	{
		char[] chars = inputString.ToCharArray();
		int lineStart = 0;
		int lastSpace = 0;
		for (int i = 0; i < inputString.Length; i++)
		{
			if (chars[i] == 32 || i == inputString.Length - 1)
			{
				if (i - lineStart > lineWidth)
				{
					chars[lastSpace] = '\n';
					lineStart = lastSpace;
					lastSpace = i;
				}
				else
				{
					lastSpace = i;
				}
			}
		}
		inputString = new string(chars);
        return inputString;
	}

	/// <summary>
	/// Routes by endAction: "Play Game" loads MatchThree and "Goto Map" loads WorldMap. Each runs
	/// only once because of loadingNext, reports completion to GameAnalytics and then hides the
	/// cinematic objects. An empty action or "Next Scene" applies the next row, and any other value
	/// does nothing.
	/// </summary>
	private void EndCinematic(string reason)
	{
		if (this.loadingNext)
		{
            return;
		}
		Debug.Log("Ended Cinematic : reason = " + reason);
        //...play button - remotepop
        if( endAction.Equals("Play Game") )
        {
            GameData.Instance.ignoreBACK = false;
			Debug.Log("Play The Game");
			this.loadingNext = true;
            sfUI.enabled = true;
            // The analytics name falls back to the numeric cinematic id when CinematicInfo has no
            // row for that id.
            string cinematicName = GameData.Instance.lastLoadedCinematic.cinematicId.ToString();
            CinematicInfo.Data dataInfo = CinematicInfo.getData(GameData.Instance.lastLoadedCinematic.cinematicId);
            if (dataInfo != null)
                cinematicName = dataInfo.CinematicName;
            GameAnalytics.GetInstance().CinematicComplete(cinematicName, GameData.Instance.lastLoadedCinematic.skipped);
            GameData.Instance.LoadSceneFromScaleform("MatchThree");
            this.DeactivateObjects();
        }
        //...map button - remotepop
        else if( endAction.Equals("Goto Map") )
        {
            GameData.Instance.ignoreBACK = false;
            Debug.Log("Load World Map - Run UnlockBlocker/Episode complete ");
            this.loadingNext = true;
            sfUI.enabled = true;
            string cinematicName = GameData.Instance.lastLoadedCinematic.cinematicId.ToString();
            CinematicInfo.Data dataInfo = CinematicInfo.getData(GameData.Instance.lastLoadedCinematic.cinematicId);
            if (dataInfo != null)
                cinematicName = dataInfo.CinematicName;
            GameAnalytics.GetInstance().CinematicComplete(cinematicName, GameData.Instance.lastLoadedCinematic.skipped);
            GameData.Instance.LoadSceneFromScaleform("WorldMap");
            this.DeactivateObjects();
        }
        else if ( endAction.Length == 0 || endAction.Equals("Next Scene"))
        {
            Debug.Log("Next Scene");
            currentScene+=1;
            SetupSceneData();
        }
    }

	/// <summary>
	/// Runs the four Object columns through processObject, which toggles renderers or fires
	/// Animator triggers, and ObjectsOther through processOtherObjects, which toggles active state
	/// or plays the legacy Animation.
	/// </summary>
	private void ShowObjects()
	{
		string command = CinematicInfo.getData(this.currentScene).Object1;
		if (command.Length > 0)
		{
			this.processObject(command);
		}
		command = CinematicInfo.getData(this.currentScene).Object2;
		if (command.Length > 0)
		{
			this.processObject(command);
		}
		command = CinematicInfo.getData(this.currentScene).Object3;
		if (command.Length > 0)
		{
			this.processObject(command);
		}
		command = CinematicInfo.getData(this.currentScene).Object4;
		if (command.Length > 0)
		{
			this.processObject(command);
		}
		command = CinematicInfo.getData(this.currentScene).ObjectsOther;
		if (command.Length > 0)
		{
			this.processOtherObjects(command);
		}
	}

	/// <summary>
	/// Parses "Verb Argument", and the command must contain a space or Substring(0, -1) throws.
	/// "Play Door Open" finds Door, shows its renderer and sets Animator trigger Open. "Show" and
	/// "Hide" switch only the renderer and keep the object active. "Stop" only logs, and other
	/// verbs or unfound names do nothing.
	/// </summary>
	private void processObject(string objectCommand)
	{
        string command, argument, objectName, trigger;
		int space = objectCommand.IndexOf(' ', 0);
		command = objectCommand.Substring(0, space);
		argument = objectCommand.Substring(space + 1, objectCommand.Length - (space + 1));
		Debug.Log("Process Object1 Command=" + objectCommand);
		Debug.Log("Command=[" + command + "][" + argument + "]");
		if (command.Equals("Play"))
		{
			space = argument.IndexOf(' ', 0);
			objectName = argument.Substring(0, space);
			trigger = argument.Substring(space + 1, argument.Length - (space + 1));
			Debug.Log("PLAY ANIM - The Object=" + objectName + " The Anim=" + trigger);
			GameObject target = GameObject.Find(objectName);
			if (target == null)
			{
				return;
			}
            Animator animator = target.GetComponent<Animator>();
			target.renderer.enabled = true;
            animator.SetTrigger(trigger);
		}
		else
		{
			GameObject target = GameObject.Find(argument);
			if (target == null)
			{
				return;
			}
			Debug.Log("<<<FOUND THE OBJECT>>>");
			if (command.Equals("Show"))
			{
				Debug.Log("SHOW");
				target.renderer.enabled = true;
			}
			else
			{
				if (command.Equals("Hide"))
				{
					Debug.Log("HIDE");
					target.renderer.enabled = false;
				}
				else
				{
					if (command.Equals("Stop"))
					{
						Debug.Log("Stop");
					}
				}
			}
		}
	}

	/// <summary>
	/// Uses the same "Verb Name" format and also needs a space, but here "Show" and "Hide" change
	/// the GameObject's active state and "Play" starts the default clip of its legacy Animation
	/// component.
	/// </summary>
	private void processOtherObjects(string objectCommand)
	{
        string command, objectName;
		int space = objectCommand.IndexOf(' ', 0);
		command = objectCommand.Substring(0, space);
		objectName = objectCommand.Substring(space + 1, objectCommand.Length - (space + 1));
		Debug.Log("Process OtherObjects Command=" + objectCommand);
		Debug.Log("Command=[" + command + "][" + objectName + "]");
		GameObject target = GameObject.Find(objectName);
		if (target == null)
		{
			return;
		}
		Debug.LogError("<<<FOUND THE OTHER OBJECT>>>");
		if (command.Equals("Play"))
		{
			Debug.LogError("PLAY ANIMATION");
            target.animation.Play();
			return;
		}
		if (command.Equals("Show"))
		{
			Debug.Log("SHOW");
			target.SetActive(true);
			return;
		}
		if (command.Equals("Hide"))
		{
			Debug.Log("HIDE");
			target.SetActive(false);
		}
    }

    /// <summary>
    /// Maps a Galsafen column value to its trigger enum by exact match, with "Idle03" mapping to
    /// Idle01. An unknown name logs an error, asks the application to quit and returns Pose.
    /// </summary>
    public EGalsafenAnimTriggers FindGalsafenAnimation(string animation)
    {
        Debug.Log("Find Galsafen Animation=" + animation);
        if (animation.Equals("Idle01"))
        {
            return EGalsafenAnimTriggers.Idle01;
        }
        if (animation.Equals("Idle02"))
        {
            return EGalsafenAnimTriggers.Idle02;
        }
        if (animation.Equals("Idle03"))
        {
            return EGalsafenAnimTriggers.Idle01;
        }
        if (animation.Equals("Walk"))
        {
            return EGalsafenAnimTriggers.Walk;
        }
        if (animation.Equals("Yawn"))
        {
            return EGalsafenAnimTriggers.Yawn;
        }
        if (animation.Equals("Anxious"))
        {
            return EGalsafenAnimTriggers.Anxious;
        }
        if (animation.Equals("Sad"))
        {
            return EGalsafenAnimTriggers.Sad;
        }
        if (animation.Equals("Happy01"))
        {
            return EGalsafenAnimTriggers.Happy01;
        }
        if (animation.Equals("Happy02"))
        {
            return EGalsafenAnimTriggers.Happy02;
        }
        if (animation.Equals("Dance"))
        {
            return EGalsafenAnimTriggers.Dance;
        }
        if (animation.Equals("Talk01"))
        {
            return EGalsafenAnimTriggers.Talk01;
        }
        if (animation.Equals("Talk02"))
        {
            return EGalsafenAnimTriggers.Talk02;
        }
        if (animation.Equals("Cry"))
        {
            return EGalsafenAnimTriggers.Cry;
        }
        if (animation.Equals("Sweep"))
        {
            return EGalsafenAnimTriggers.Sweep;
        }
        if (animation.Equals("Potion"))
        {
            return EGalsafenAnimTriggers.Potion;
        }
        if (animation.Equals("Stopwatch"))
        {
            return EGalsafenAnimTriggers.Stopwatch;
        }
        if (animation.Equals("Pose"))
        {
            return EGalsafenAnimTriggers.Pose;
        }
        if (animation.Equals("SadStop"))
        {
            return EGalsafenAnimTriggers.SadStop;
        }
        if (animation.Equals("Impatient"))
        {
            return EGalsafenAnimTriggers.Impatient;
        }
        if (animation.Equals("HoldBroomTalk"))
        {
            return EGalsafenAnimTriggers.HoldBroomTalk;
        }
        if( animation.Equals("HoldBroomIdle"))
        {
            return EGalsafenAnimTriggers.HoldBroomIdle;
        }
        Debug.LogError("Missing Smurfete ANIMATION!");
        Application.Quit();

        return EGalsafenAnimTriggers.Pose;
    }


    /// <summary>
    /// Maps Mivilin1 and Mivilin2 column values to triggers by exact match; an unknown name logs an
    /// error, asks the application to quit and returns Idle01.
    /// </summary>
    public EMivilinAnimTriggers FindMivilinAnimation(string animation)
    {
        Debug.Log("Find Mivilin Animation=" + animation);
        if (animation.Equals("Idle01"))
        {
            return EMivilinAnimTriggers.Idle01;
        }
        if (animation.Equals("Talk01"))
        {
            return EMivilinAnimTriggers.Talk01;
        }
        if (animation.Equals("Idle02"))
        {
            return EMivilinAnimTriggers.Idle02;
        }
        if (animation.Equals("Talk02"))
        {
            return EMivilinAnimTriggers.Talk02;
        }
        if (animation.Equals("Walk"))
        {
            return EMivilinAnimTriggers.Walk;
        }
        if (animation.Equals("Run"))
        {
            return EMivilinAnimTriggers.Run;
        }
        if (animation.Equals("Timber"))
        {
            return EMivilinAnimTriggers.Timber;
        }
        if (animation.Equals("BrainyHit"))
        {
            return EMivilinAnimTriggers.BrainyHit;
        }
        if (animation.Equals("Jokey"))
        {
            return EMivilinAnimTriggers.Jokey;
        }
        if (animation.Equals("HandyTalks"))
        {
            return EMivilinAnimTriggers.HandyTalks;
        }
        if (animation.Equals("Handy"))
        {
            return EMivilinAnimTriggers.Handy;
        }
        if (animation.Equals("Greedy"))
        {
            return EMivilinAnimTriggers.Greedy;
        }
        if (animation.Equals("TimberEnd"))
        {
            return EMivilinAnimTriggers.TimberEnd;
        }
        if (animation.Equals("BrainyDizzy"))
        {
            return EMivilinAnimTriggers.BrainyDizzy;
        }
        if (animation.Equals("Finished"))
        {
            return EMivilinAnimTriggers.Finished;
        }
        if (animation.Equals("EvilLaugh"))
        {
            return EMivilinAnimTriggers.EvilLaugh;
        }
        if (animation.Equals("TalkHoldingItem"))
        {
            return EMivilinAnimTriggers.TalkHoldingItem;
        }
        if (animation.Equals("IdleHoldingItem"))
        {
            return EMivilinAnimTriggers.IdleHoldingItem;
        }
        if (animation.Equals("IdleG"))
        {
            return EMivilinAnimTriggers.IdleG;
        }
        if (animation.Equals("IdleG2"))
        {
            return EMivilinAnimTriggers.IdleG2;
        }
        if (animation.Equals("TalkG"))
        {
            return EMivilinAnimTriggers.TalkG;
        }
        if( animation.Equals("TalkG2"))
        {
            return EMivilinAnimTriggers.TalkG2;
        }
        if (animation.Equals("IdleHoldLong"))
        {
            return EMivilinAnimTriggers.IdleHoldLong;
        }
        if (animation.Equals("TalkHoldingItem2"))
        {
            return EMivilinAnimTriggers.TalkHoldingItem2;
        }
        Debug.LogError("Missing Mivilin ANIMATION!");
        Application.Quit();

        return EMivilinAnimTriggers.Idle01;
    }

    /// <summary>
    /// A press counts only if it is released over the same button on this manager's layer. The skip
    /// button flags skipping to Scaleform and opens a confirmation dialog, and Update acts once the
    /// result is Ok. The press is always cleared afterwards.
    /// </summary>
    protected override void TouchUp( Vector2 inputPos )
    {
        if( currentButton == HitObject(inputPos) && currentButton.ButtonLayer == ButtonLayer )
        {
            currentButton.ButtonUp();
            GameData.Instance.AudioClips.PlaySound( EAudioClips.Audio_Button, 0 );

            if( currentButton.name.Equals("SkipButton") && sfUI != null )
            {
                sfUI.setSkipCinematics(true);
                sfUI.EnableUIInput( true, ScaleformUI.UIScreen.PopUps );
                sfUI.SetPopupDetails( PopUps.Popup.ConfirmationDialog, Strings.skipCinematicTitle, Strings.skipCinematic, false, 0);
                sfUI.ShowPopup( PopUps.Popup.ConfirmationDialog, 0);
            }
        }

        TouchCancel();
    }

    /// <summary>
    /// Deactivates the objects found under each of these tags once a scene load has begun.
    /// </summary>
    private void DeactivateObjects()
    {
        GameObject[] gObjs = GameObject.FindGameObjectsWithTag("MessageBubble");
        DeactivateObjects(gObjs);
        gObjs = GameObject.FindGameObjectsWithTag("MessageBubble2");
        DeactivateObjects(gObjs);
        gObjs = GameObject.FindGameObjectsWithTag("Background");
        DeactivateObjects(gObjs);
        gObjs = GameObject.FindGameObjectsWithTag("Mivilin");
        DeactivateObjects(gObjs);
        gObjs = GameObject.FindGameObjectsWithTag("Respawn");
        DeactivateObjects(gObjs);
    }

    private void DeactivateObjects(GameObject[] gObjs)
    {
        for( int i = 0; i < gObjs.Length; i++ )
        {
            gObjs[i].SetActive(false);
        }
    }
}
