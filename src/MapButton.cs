/*
 * A level button on the map that shows its level number, star rating, level-type sprite, challenge
 * flag and a friend photo, and reacts to presses. Property setters push their values straight to
 * child objects. StarNumber shows stars at once, while Bloom followed by Update reveals them one
 * by one every 0.5 s. ButtonDown swallows presses while level windows, popups or similar UI are
 * open. ButtonUp, only from the Down state, asks the map manager for permission, then selects the
 * level and opens the level menu. GetExtent reports a size along z for the manager's visibility
 * checks.
 */
using UnityEngine;

public class MapButton : SpriteButton {
	public NumberSpriteFont SpriteNumbers;
	private int _levelNumber;
	public int LevelNumber{
		get{return _levelNumber;}
		set{
			_levelNumber = value;
			// LevelNumber is zero-based and the label shows it plus one, so level 0 reads 1.
			SpriteNumbers.Number = value + 1;
		}
	}
	
	private bool _challenge;
	public bool Challenge{
		get{return _challenge;}
		set{
			_challenge = value;
			// SetActive is called only when the flag's state actually differs.
			if (ChallengeFlag.activeSelf!=_challenge){
				ChallengeFlag.SetActive(_challenge);
			}
		}
	}
	
	public UnityEngine.Sprite[] TypeSprites;
	public GameObject ChallengeFlag;		// this flag is for level select map icons only!!
	
	private int _starNumber;
	public int StarNumber{
		get { return _starNumber;}
		set { 
			_starNumber = value;
			// Stars below the count are shown bloomed with their index. A negative count resets
			// and hides every star. Any other star stays visible in its current animator state.
			// E.g. StarNumber 2 with three stars: stars 0 and 1 bloom, and star 2 is shown with no
			// trigger.
			for (int i = 0; i < Stars.Length; i++) {
				if (i < _starNumber && Stars[i] != null){
					Stars[i].gameObject.SetActive(true);
					Stars[i].SetTrigger("Bloomed");
					Stars[i].SetInteger("Number", i);
				} else if (_starNumber < 0){
					Stars[i].SetTrigger("Reset");
					Stars[i].gameObject.SetActive(false);
				} else {
					Stars[i].gameObject.SetActive(true);
				}
			}
		}
	}
	
	private ELevelType _Type;
	public ELevelType Type{
		get {return _Type;}
		set {
			if (_Type != value) {
				// The type's sprite replaces the Up-state sprite; it is drawn now only if the
				// button is Up, otherwise at the next change to Up. A type past the end of
				// TypeSprites keeps the current sprite but is still stored.
				if ((int)value < TypeSprites.Length){
					ButtonStateSprites[(int)EButtonState.Up] = TypeSprites[(int)value];
					if (State == EButtonState.Up)
						sRenderer.sprite = TypeSprites[(int)value];
				}
				_Type = value;
			}
		}
	}
	
	public override EButtonState State {
		get {return _State;}
		set{
			_State = value;
			// The sprite is left as is when the state has no sprite. Down uses DownScale, and
			// every other state uses the scale captured in Awake.
			if (ButtonStateSprites.Length > (int)_State && ButtonStateSprites[(int)_State] != null)
				sRenderer.sprite = ButtonStateSprites[(int)_State];
			if (_State == EButtonState.Down)
				transform.localScale = DownScale;
			else
				transform.localScale = originalScale;
		}
	}
	public GameObject Friend;
	public Texture2D FriendTexture{
		get {return Friend.renderer.material.mainTexture as Texture2D;}
		set {
			// A null texture hides the friend object and is still assigned to the material.
			if (value == null) {
				Friend.SetActive(false);
			} else {
				Friend.SetActive(true);
			}
			Friend.renderer.material.mainTexture=value;
		}
	}
	
	private float bloomTime = 0.5f;
	private float bloomTimer;
	private int bloomStar;
	private bool isBlooming;
	public Animator[] Stars;
	public Vector3 DownScale;
	private Vector3 originalScale = Vector3.zero;
	
	/// <summary>
	/// Captures the prefab's scale before any state change, so State can restore it after Down.
	/// </summary>
	void Awake(){
		originalScale = transform.localScale;
	}
	
	void Start () {}
	
	void Update () {
		if (isBlooming){
			bloomTimer -= Time.deltaTime;
			// bloomTime is added rather than assigned, so leftover frame time carries over. With
			// StarNumber 3, stars bloom at about 0.5, 1.0 and 1.5 s after Bloom, and blooming
			// stops at the expiry near 2.0 s.
			if (bloomTimer<0){
				if (bloomStar < StarNumber) {
					Stars[bloomStar].SetInteger("Number", bloomStar);
					Stars[bloomStar].SetTrigger("Bloom");
					bloomStar++;
					bloomTimer += bloomTime;
				} else {
					isBlooming = false;
				}
			}
		}
    }//End Update

    public override void ButtonDown() {
        if (State == EButtonState.Up) {
            GameData gd = GameData.Instance;
            ScaleformUI ui = gd.GetComponent<ScaleformUI>();
            // While any of these UI states is active the press is swallowed, except when the veil
            // is visible.
            if (ui.IsUIActive(ScaleformUI.UIScreen.LevelWindows) || ui.IsPopupActive() || ui.IsUIActive(ScaleformUI.UIScreen.PopUps	 ) || ui.AnimatingListUI ||
               ui.IsMessageCenterRequested || ui.IsLifeUIRequested) {
                if (ui.IsVeilVisible) {//for level set complete popup!
                	base.ButtonDown ();
				}
                   return; //don't let buttons get pressed while the ui is open
            }
        }
        base.ButtonDown();
    }

    public override void ButtonUp() {
        // A release with no accepted press does nothing. If the map manager refuses the level,
        // nothing further runs, not even base.ButtonUp.
        if (State == EButtonState.Down) {//has to be in down state to be able to press
            GameData gd = GameData.Instance;
            ScaleformUI ui = gd.GetComponent<ScaleformUI>();
            GameObject manager = GameObject.Find("World Map Manager");
            WorldMapManager worldMap = null;
            if (manager != null) {
                worldMap = manager.GetComponent<WorldMapManager>();
            }
            if (worldMap != null && !worldMap.CanUseMapButton(LevelNumber)) {
                return;
            }
            base.ButtonUp();
			// The level is selected first, and the menu is then given the stars earned on it.
			gd.GetLevelInfo().SetSelectLevel(LevelNumber);
			ui.DisplayLevelMenu(LevelWindows.LevelMenu.LevelSelect,gd.GetLevelInfo().GetLevelNumOfStarsEarned(LevelNumber) );
            if (ui.IsPopupActive()) {
                ui.HidePopup();
            }
            if (worldMap != null) {
                worldMap.DismissTutorialOnLevelSelect();
            }
            gd.AudioClips.PlaySound(EAudioClips.Audio_Button, 0);
        }
    }//End ButtonUp ()

    public float GetExtent() {
        Bounds r = sRenderer.bounds;
        // Iterating transform visits direct children only; inactive children still count unless
        // they carry a TextMesh.
        foreach (Transform t in transform) {
            if (t.gameObject.renderer != null) {
                if (t.gameObject.activeSelf || t.gameObject.GetComponent<TextMesh>() == null) //we must include the value as long as it isn't a text object, but it does not have to be active.
                    r.Encapsulate(t.gameObject.renderer.bounds);
            }
        }

        // Returns the larger absolute z edge of the combined world-space bounds.
        return Mathf.Max(Mathf.Abs(r.max.z), Mathf.Abs(r.min.z));// for the X use: bounds.max.x or bounds.min.x to get the extent
    }//End GetExtent ()

    //called externally
    public void Bloom(int starNumber) {
        // Writes _starNumber directly, bypassing the StarNumber setter, so no star shows
        // immediately and Update reveals them in turn.
        bloomTimer = bloomTime;
        _starNumber = starNumber;
        isBlooming = true;
        bloomStar = 0;
    }
}//End class MapButton
