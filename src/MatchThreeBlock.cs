using UnityEngine;
using System.Collections.Generic;

public class MatchThreeBlock : MonoBehaviour {
	public GameObject			tile;
	public GameObject			underlay;
	public GameObject			foreground; //This is for the foreground animation for things like Vines and Flowers (bushes)

	public GameObject     effects;	
	public GameObject     effectsUnderlay;
  public GameObject     tileTag;
	
	private PuzzlePiece	_forePiece;
	
	public Material ShineMat;
	public Material DefaultMat;
	public Material ShineMatVibrant;
	public Material VibrantMat;
	public Material EffectMat;
	public Material EffectMatVibrant;
  private Material currentDefaultMat;
  private Material currentShineMat;
	
	public float			pulseDuration = 1f;
	public float			pulseIntensity = 0.4f;
	public float			pulseScaleSize = 1.2f;
	private float			idleTimerMin = 2f;
	private float			idleTimerVariance = 3f;
  private float     idleTimer = 5f;
  private float     baseScale = 1f;
	
  private Animator  _animator;
	private Animator  animator
	{
		get
		{
			if (_animator == null)
			{
				_animator = tile.GetComponent<Animator>();
			}
			return _animator;
		}
		set
		{
			_animator = value;
		}			
	}
	
	private Animator _foregroundAnimator;
	private Animator foregroundAnimator
	{
		get
		{
			if (_foregroundAnimator == null)
			{
				_foregroundAnimator = foreground.GetComponent<Animator>();
			}
			return _foregroundAnimator;
		}
		set
		{
			_foregroundAnimator = value;
		}
	}
	
	public PuzzlePiece ForePiece {
		get { return _forePiece; }
		set {
			if (value.blockType != EBlockType.None && matchGame.foreTypes.Contains(value.blockType)) {
				_forePiece = value;
				if (!foreground.activeSelf) {
					foreground.SetActive(true);
				}
				if (foregroundAnimator != null) {
					foregroundAnimator.ResetTrigger("Idle");
					foregroundAnimator.ResetTrigger("Destroy");
					foregroundAnimator.SetInteger("BlockType", (int)_forePiece.blockType);
					foregroundAnimator.SetTrigger("ResetBlock");
				}
				if (value.blockType != EBlockType.None) {
					foreground.layer = gameObject.layer;
					SetFlagsForSpecialBlocks(value.blockType);
				}
			}
			else {
				_forePiece = new PuzzlePiece(EBlockType.None, 0, EColorType.None);
				if (foreground.activeSelf) {
					if (foregroundAnimator != null) {
						foregroundAnimator.ResetTrigger("Idle");
						foregroundAnimator.ResetTrigger("Destroy");
						foregroundAnimator.SetInteger("BlockType", (int)_forePiece.blockType);
						foregroundAnimator.SetTrigger("ResetBlock");
					}
					foreground.SetActive(false);
				}
			}
		}
	}
	
	public  float waitToFallTime = 0f;
	
	private PuzzlePiece	_piece;
	public  PuzzlePiece	piece {
		get { return _piece; }
		set {
			_piece = value;
			BlockType = value.blockType;
			ColorType = value.colorType;
			
			SetFlagsForSpecialBlocks( BlockType);
		}
	}
	public	EBlockType	_nextBlockType;
	public	EBlockType	BlockType {
		get {
			if (transformTime > 0) {
				return transformBlockType;
			}
			else {
				return _piece.blockType;
			}
		}
		set {
			_piece.blockType = value;
      if (_piece.blockType != EBlockType.None)
      {
        tile.layer = gameObject.layer;
        underlay.layer = gameObject.layer;
        effects.layer = gameObject.layer;
        effectsUnderlay.layer = gameObject.layer;
        tileTag.layer = gameObject.layer;
      }
			SetFlagsForSpecialBlocks( value);	
      
			ConvertMiddleTileToFront( value);
		}
	}
	
	// Does BlockType and ColorType needed?
	public	EColorType	_nextColorType = EColorType.None;
	public	EColorType	ColorType {
		get {
			if (transformTime > 0) {
				return transformColorType;
			}
			else {
				return _piece.colorType;
			}
		}
		set {
			_piece.colorType = value;
			if(animator != null)
			{
				animator.SetInteger("BlockType", (int)_piece.blockType);
				animator.SetInteger("ColorType", (int)_piece.colorType);
				animator.SetInteger("Number",_piece.number);
				animator.ResetTrigger("Destroy");
				animator.ResetTrigger("Idle");
				animator.SetTrigger("ResetBlock");
			}
			idleTimer = (float)(Random.value * idleTimerVariance + idleTimerMin);
			if (UseVibrantMat())
			  {
			    currentDefaultMat = VibrantMat;
			    currentShineMat = ShineMatVibrant;

			  }
			  else
			  {
			    currentDefaultMat = DefaultMat;
			    currentShineMat = ShineMat;

			  }
		          
			if(EffectUseVibrantMat())
			{
			  effects.renderer.material = EffectMatVibrant;
			}
			else
			{
			  effects.renderer.material = EffectMat;
			}
            
			if (UseShinyMat())
			{
			  tile.renderer.material = currentShineMat;
			}
			else
			{
			  tile.renderer.material = currentDefaultMat;
			}
			if (TileNeedsRecolor())
			{
			  tileRecolor = GetMaterialRecolor();
			}
			else
			{
			  tileRecolor = Color.white;
			}
			if (EffectNeedsRecolor())
			{
			  effectRecolor = GetMaterialRecolor();
			}
			else
			{
			  effectRecolor = Color.white;
			}
			if (UnderlayNeedsRecolor())
			{
			  underlayRecolor = GetMaterialRecolor();;
			}
			else
			{
			  underlayRecolor = Color.white;
			}
			UpdateMaterialRecolor();
		}
	}
	
	private	bool				_selected = false;
	public	bool				selected {
		get { return _selected; }
		set {
			if (value)
			{
				tile.renderer.material = currentShineMat;
				tile.renderer.material.SetFloat( "_ShineAmount", 0.3f);
			    UpdateMaterialRecolor();
			}
			else if (!pulsing)
			{
				tile.renderer.material = currentDefaultMat;
				UpdateMaterialRecolor();
			}
			_selected = value;
		}
	}
	
	public bool						mouseOver = false;
	public bool						cleared = false;
	public  bool						falling = false;
	public  bool						wall = false;
	public  bool						gap = false;
	public  bool						delayedClear = false;
	public  bool						transformed = false;
	public  bool						stageCleared = false;
	private bool						forePieceCleared = false;
	
	private bool						pulsing = false;
	private float						pulseTimer = 0f;
	private float           takeDamageDelay = 0f;
	private bool            delayedTakeDamage = false;
  private float           clearBlockAnimDelay = 0f;
  private bool            delayedClearBlockAnim = false;
  private float           fadeLevel = 1f;
	
	private float						scaleA = 0f;
	private float						scaleV = 0f;
	private float						scaleToPos = 1f;
	private float						shakeHooke = -5f;
	private float						shakeDamper = 0.05f;
	private float						shakeTime = 0f;
	
	[System.NonSerialized]
	public	MatchThreeGame  matchGame;
	public	Vector2					position;
	public	float						velocity = 0f;
	public	float						acceleration = 0f;
	
	public	float						xDiff = 0f;		//indicates how far this block is
	// from final destintation
	public	Vector3					targetPos;
	
	public	bool						shouldFreeze = false;
	
	public	int							stuckByBlockX;
	public	int							stuckByBlockY;
	
	public	bool						justGenerated = false; // true if falling block has not hit bottom yet
	public	float						spawnerY; // represent blocks falling out of screen
	
	// TargetBlocks are indicated by this EBlockType
	// If this block happens to be a powerTile that has
	// an effect, an animation will be triggered, around each tile this block is effecting
	// This list should save locations of blocks to be animated
	// Animation will be reflected in spriteEffects.cs
	// spriteEffects.cs controlls animation and depth
	public	List<Vector2> targetBlockPositions = new List<Vector2>();

	public	EColorType	targetType = EColorType.None;
	public	EBlockType	destroyerType = EBlockType.RegularTile;
	public	EPowerTileEffectType	_powerTileEffect, _nextPowerTileEffect;

  public  Color[]   colors;
  private Color     tileRecolor;
  private Color     underlayRecolor;
  private Color     effectRecolor;

	public	SpriteEffect destroyingEffect = null;   
  private float     transformTime = 0;
  private EBlockType transformBlockType = EBlockType.Count;
  private EColorType transformColorType = EColorType.None;
  public float      stuckTime = 0;

	private bool      isHandyTarget = false;
	
	// Use this for initialization
	private void Awake () {
		BlockType = EBlockType.RegularTile;
		
		velocity = 0f;
		acceleration = 0f;
		xDiff = 0f;
		spawnerY = 10f;
		
		scaleA = 0;
		scaleV = 0;
    scaleToPos = 1f;
    shakeHooke = -5f;
    shakeDamper = 0.05f;
    shakeTime = 0;
    
    currentDefaultMat = DefaultMat;
    currentShineMat = ShineMat;
	}
	
	private void Start () {
		GameData.Instance.ignoreBACK = false;
		if(matchGame.sfUI)
		{
			matchGame.sfUI.setSkipCinematics(false);
			matchGame.sfUI.setShowingExitApp(false);
		}
	}
	
  public bool isPowerTile()
  {
    if (BlockType == EBlockType.PowerTileHorizontal ||
        BlockType == EBlockType.PowerTileVertical ||
        BlockType == EBlockType.PowerTileGiftbox ||
        BlockType == EBlockType.PowerTileSpellbook ||
        BlockType == EBlockType.PowerTileGiftboxDelay ||
        BlockType == EBlockType.PowerTileSpellbookDelay ||
        BlockType == EBlockType.TNT ||
        
        transformBlockType == EBlockType.PowerTileHorizontal ||
        transformBlockType == EBlockType.PowerTileVertical ||
        transformBlockType == EBlockType.PowerTileGiftbox ||
        transformBlockType == EBlockType.PowerTileSpellbook ||
        transformBlockType == EBlockType.PowerTileGiftboxDelay ||
        transformBlockType == EBlockType.PowerTileSpellbookDelay ||
        transformBlockType == EBlockType.TNT)
    {
      return true;
    }
    return false;
  }
  
  public int getPowerTileLevelValue()
  {
    switch (BlockType)
    {
      case EBlockType.PowerTileHorizontal:
      case EBlockType.PowerTileVertical:
      case EBlockType.TNT:
        return 1;
      case EBlockType.PowerTileGiftbox:
      case EBlockType.PowerTileGiftboxDelay:
        return 2;
      case EBlockType.PowerTileSpellbook:
      case EBlockType.PowerTileSpellbookDelay:
        return 3;
    }
    return 0;
  }
  
  public EBlockType GetLowerType(EBlockType otherBlockType)
  {
    if (BlockType == EBlockType.RegularTile ||otherBlockType == EBlockType.RegularTile)
    {
      return EBlockType.RegularTile;
    }
    else if (BlockType == EBlockType.PowerTileHorizontal ||otherBlockType == EBlockType.PowerTileHorizontal)
    {
      return EBlockType.PowerTileHorizontal;
    }
    else if (BlockType == EBlockType.PowerTileVertical ||otherBlockType == EBlockType.PowerTileVertical)
    {
      return EBlockType.PowerTileVertical;
    }
    else if (BlockType == EBlockType.PowerTileGiftbox ||otherBlockType == EBlockType.PowerTileGiftbox)
    {
      return EBlockType.PowerTileGiftbox;
    }
    else if (BlockType == EBlockType.PowerTileSpellbook ||otherBlockType == EBlockType.PowerTileSpellbook)
    {
      return EBlockType.PowerTileSpellbook;
    }
    return EBlockType.None;
  }
  
#region Point Calculation
 
	public int getSpecialTilePoints()
	{
		int points = 0;
  
		switch(_forePiece.blockType)
		{
		case EBlockType.Ice:
			points += matchGame.scoreData_.BlockofIce;
			break;
		case EBlockType.CropBlueberry:
		case EBlockType.CropStrawberry:
		case EBlockType.CropCarrot:
		case EBlockType.CropPotato:
			points += matchGame.scoreData_.Flowers;
			break;
		default:
			break;
		}
		
		switch(BlockType)
		{
		case EBlockType.Flytrap:
			points += matchGame.scoreData_.Vine;
			break;
		case EBlockType.Firework:
			points += matchGame.scoreData_.Firework;
			break;
		case EBlockType.PuzzleItem:
			if(_forePiece.blockType != EBlockType.Ice)
				points += matchGame.scoreData_.Item;
			break;
		case EBlockType.Flood:
			points += matchGame.scoreData_.CreepingRoot;
			break;
		case EBlockType.Ants:
			points += matchGame.scoreData_.CursedRoots;
			break;
		case EBlockType.Flowers:
		case EBlockType.Basket:
			if(_forePiece.blockType != EBlockType.Ice)
				points += matchGame.scoreData_.Mushrooms;
			break;
		case EBlockType.CropBlueberry:
		case EBlockType.CropStrawberry:
		case EBlockType.CropCarrot:
		case EBlockType.CropPotato:
			points += matchGame.scoreData_.CropTile;
			break;
		case EBlockType.HourGlass:
			points += matchGame.scoreData_.Hourglass;
			break;
		default:
			break;
		}
		
		return points;
	}
 
  #endregion Point Calculation
  
	public bool ShouldAbsorbHit(){
		if(piece.blockType == EBlockType.Flytrap || piece.blockType == EBlockType.Ants || piece.blockType == EBlockType.Flood)
			return true;
		
		if(_forePiece.blockType == EBlockType.Ice)
			return true;
		
		return false;
	}
	
	#region Update Methods
	private void Update() {
    if (transformBlockType != EBlockType.Count)
    {
      transformTime -= Time.deltaTime;
      if (transformTime <= 0)
      {
        this.BlockType = transformBlockType;
        this.ColorType = transformColorType;
        transformBlockType = EBlockType.Count;
        transformColorType = EColorType.None;
      }
    }

		// in hard mode, block doesn't show up immediately
		// spawnerY represent block falling down screen 
    Vector3 pos = gameObject.transform.position;
		if (pos.y > spawnerY)
		{
			tile.renderer.enabled = false;
			
			return;
		}
		
		if (!tile.renderer.enabled)
		{
			tile.renderer.enabled = true;
		}

		Shake();
		// pulsing, handydudes target blocks and timer target blocks
		if (BlockType == EBlockType.PowerTileGiftboxDelay || BlockType == EBlockType.PowerTileSpellbookDelay
      || isHandyTarget)
		{
			pulseTimer += (Time.deltaTime * 2);
			float shineAmount = 0f;
			float scaleAmount = 1f;
			if (pulseTimer < (pulseDuration * 0.5f))
			{
				shineAmount = ((pulseTimer / (pulseDuration * 0.5f)) * pulseIntensity);
			}
			else
			{
				shineAmount = (((pulseDuration) - pulseTimer) / (pulseDuration * 0.5f)) * pulseIntensity;
			}
			// Selected block has all the shineAmount set while the block is selected.
			if (!selected)
			{
				tile.renderer.material.SetFloat( "_ShineAmount", shineAmount);	
			}
			// reset pulseTimer
			// PowerTile or block with handy mod pulses continuously 
			if (pulseTimer > pulseDuration)
			{
				pulseTimer = 0f;				
			}
		}		
		// pulsing block expands/contracts in Update() until it hits pulseDuration
		else if (pulsing)
		{
			pulseTimer += Time.deltaTime;
			float shineAmount = 0f;
			float scaleAmount = 1f;
			if (pulseTimer < (pulseDuration * 0.5f))
			{
				shineAmount = ((pulseTimer / (pulseDuration * 0.5f)) * pulseIntensity);
				scaleAmount = 1 + ((pulseTimer / (pulseDuration * 0.5f)) * (pulseScaleSize-1));
			}
			else
			{
				shineAmount = (((pulseDuration) - pulseTimer) / (pulseDuration * 0.5f)) * pulseIntensity;
				scaleAmount = 1 + (((pulseDuration) - pulseTimer) / (pulseDuration * 0.5f)) * (pulseScaleSize-1);
			}
			if (!selected)
			{
				ScaleTo(scaleAmount );
				tile.renderer.material.SetFloat( "_ShineAmount", shineAmount);	
			}
			if (pulseTimer > pulseDuration)
			{
				pulsing = false;
				pulseTimer = 0f;
				if (!selected)
				{
					tile.renderer.material = currentDefaultMat;	
					UpdateMaterialRecolor();			
					
				}
				ScaleTo(1);
			}
		}
		
		if (delayedTakeDamage)
		{
			takeDamageDelay -= Time.deltaTime;
			if (takeDamageDelay <= 0)
			{
				switch(_forePiece.blockType)
				{
				case EBlockType.Ice:
					if (foreground.activeSelf && foregroundAnimator != null)
					{
						foregroundAnimator.ResetTrigger("Idle");			
						foregroundAnimator.SetTrigger("Destroy");
						forePieceCleared = true;
					}
					break;
				default:
				break;
				}
				switch(_piece.blockType)
				{
				case EBlockType.CropBlueberry:
				case EBlockType.CropStrawberry:
				case EBlockType.CropCarrot:
				case EBlockType.CropPotato:
					if(animator != null)
					{
						animator.SetInteger("Number",_piece.number);
						animator.ResetTrigger("Destroy");
						animator.ResetTrigger("Idle");
						animator.SetTrigger("ResetBlock");
					}
					break;
				case EBlockType.Flytrap:
					if(animator != null)
					{
						animator.SetInteger("Number",_piece.number);
						animator.ResetTrigger("Idle");			
						animator.SetTrigger("Destroy");
					}
					break;
				}
				delayedTakeDamage = false;
			}
		}
		
    // Sound Board : catch power tile destroy timing
    if (delayedClearBlockAnim) 
    {
      clearBlockAnimDelay -= Time.deltaTime;
      if(clearBlockAnimDelay <= 0)
      {
					PlayClearAnimation();
         delayedClearBlockAnim = false;
      }
    }
		if ( (matchGame != null && matchGame.tutorialDialog != null && matchGame.tutorialDialog.isFinished())
		  || ( matchGame != null && matchGame.tutorialDialog == null) )
		{
			if (idleTimer <= 0)
			{
				if(animator != null)
					animator.SetTrigger("Idle");
				
				if(foreground.activeSelf && foregroundAnimator != null)
					foregroundAnimator.SetTrigger("Idle");
			  
				idleTimer = (float)(Random.value * idleTimerVariance + idleTimerMin);
			}
			else
			{
				idleTimer -= Time.deltaTime;
			}
		}
		if (forePieceCleared)
		{
			if (foreground.activeSelf && foregroundAnimator != null)
			{
				if (foregroundAnimator.GetCurrentAnimatorStateInfo(0).IsTag("blank"))			
				{
					_forePiece.Clear();
					ForePiece = _forePiece;
					forePieceCleared = false;
				}				
			}
			else
			{
				forePieceCleared = false;
			}
		}
	}
	#endregion Update Methods
	
  #region Matchgame touch
  public void OnTouchDown ()
  {
    if (matchGame.moveState == MatchThreeGameState.None && matchGame.endGameState == EndGameState.None)
    {
      if (!IsBlockStuck() && matchGame.CanUseTile((int)position.x, (int)position.y))
      {
        matchGame.travelBlock[0] = this;
        matchGame.dragCount = 1;
        selected = true;
        mouseOver = true;
        #if UNITY_IPHONE
        Handheld.Vibrate();
        #endif
      }
      if (matchGame.sfUI 
        && !matchGame.sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps) 
        && matchGame.sfUI.IsQuickNavShowing())
      {
        matchGame.sfUI.SetQuickNav(false,true);
      }
    }
    else if (matchGame.moveState == MatchThreeGameState.SelectBlock)
    {
      if (CanSelectForBooster() && matchGame.CanUseTile((int)position.x, (int)position.y))
      {
        matchGame.travelBlock[0] = this;
        selected = true;
      }
      //tell the user they can't select this block
      else if (matchGame.sfUI 
        && !matchGame.sfUI.IsUIActive(ScaleformUI.UIScreen.LevelWindows)
        && !matchGame.sfUI.IsPopupActive()
        && !matchGame.sfUI.IsUIActive(ScaleformUI.UIScreen.PopUps))
      {
        if (matchGame.sfUI.IsQuickNavShowing())
        {
          matchGame.sfUI.SetQuickNav(false,false);
        }
        matchGame.sfUI.SetPopupDetails(PopUps.Popup.MessageWindow,Strings.uhOh, Strings.CannotUseBooster, false, 0);
        matchGame.sfUI.ShowPopup(PopUps.Popup.MessageWindow,this,GameData.Instance.GetLevelInfo().GetSelectedLevelIndex()+1);
      }
    }
  }
  
  public void OnTouchUp () {

    selected = false;

    if (matchGame.moveState == MatchThreeGameState.None && matchGame.dragCount > 1
      && matchGame.endGameState == EndGameState.None) 
    {
    if (!IsBlockStuck() && matchGame.CanUseTile((int)position.x, (int)position.y)) {
      matchGame.StartResolveMoves();
      #if UNITY_IPHONE
      Handheld.Vibrate();
      #endif
      }
    }
    else if (matchGame.moveState == MatchThreeGameState.None 
              && matchGame.endGameState == EndGameState.None) 
    {
      mouseOver = false;
      matchGame.dragCount = 0;
      
      if (!IsBlockStuck() && matchGame.travelBlock[0] == this)
      {
      }
    }
  }
  
  public void OnTouchOver () {
    
    if (Input.GetMouseButtonUp(0) && matchGame.travelBlock[0] != null && matchGame.travelBlock[0] == this
        && matchGame.BoosterClickType != BoosterInfo.BoosterType._Count 
        && matchGame.moveState == MatchThreeGameState.SelectBlock && Destroyable() )
    {
      matchGame.travelBlock[0] = null;
      matchGame.HandleBoostClick((int)position.x,(int)position.y);
    }
  
  }
  
  public void OnTouchEnter () {
    if (matchGame.moveState == MatchThreeGameState.None 
      && matchGame.endGameState == EndGameState.None 
      && !IsBlockStuck() && matchGame.CanUseTile((int)position.x, (int)position.y)) 
    {
      if (mouseOver) 
      {
        for (int i = matchGame.dragCount - 1; i >= 0; i--) 
        {
          if (matchGame.travelBlock[i] == this) 
          {
            matchGame.dragCount = i + 1;
            break;
          }
          matchGame.travelBlock[i].mouseOver = false;
        }
      } 
      else 
      {
        if (matchGame.dragCount > 0 && matchGame.dragCount < matchGame.travelDistance) 
        {
          int lastDragCount = matchGame.dragCount - 1;
          if (Mathf.Abs(matchGame.travelBlock[lastDragCount].position.x - position.x) + 
                Mathf.Abs(matchGame.travelBlock[lastDragCount].position.y - position.y) == 1) 
          {
            mouseOver = true;
            matchGame.travelBlock[matchGame.dragCount] = this;
            matchGame.dragCount++;
          }
        }
        if (matchGame.moveState == MatchThreeGameState.None && matchGame.dragCount > 1 && !IsBlockStuck()) 
        {
          matchGame.StartResolveMoves();
          #if UNITY_IPHONE
          Handheld.Vibrate();
          #endif
        }
      }
      
    }
  }
  
  public void OnTouchExit () {
  }
  
  public bool IsSelected () {
    return selected;
  }
  
  public bool IsMouseOver () {
    return mouseOver;
  }
  #endregion MatchGame Touch
  
	//This method changes BlockType, ColorType
	public void SetCleared (float delayTime) {
		
		matchGame.CountCleared(piece); // add score
		
		cleared = true;
		wall = false;
		gap = false;
		
		selected = false;
		mouseOver = false;
		falling = false;

    if(_forePiece.number > 0)
		  _forePiece.number = 0;	
		if(_piece.number > 0)
			_piece.number = 0;
			
			destroyerType = EBlockType.RegularTile;
			waitToFallTime = 0;
			
			// if there is sequential activation, wait a little bit before activating block
			if(delayTime > 0)
			{
				clearBlockAnimDelay = delayTime;
				delayedClearBlockAnim = true;
			}
			else
			{
				PlayClearAnimation();
			}
			
  }
  
  private void PlayClearAnimation()
  {
    if (animator != null) {
      animator.ResetTrigger("Idle");
      //BIG EVENT ANIM
      //Triggers the destroy anim in the animator for the background tile.
      if (isPowerTile() && _powerTileEffect == EPowerTileEffectType.BoxBoxCombo)
      {
        animator.SetTrigger("DestroyBig");
        tile.renderer.sortingOrder = 1;
        tile.transform.FindChild("TileTag").renderer.sortingOrder = 2;
      }
      else if (isPowerTile() && _powerTileEffect == EPowerTileEffectType.PotBoxCombo)
      {
        animator.SetTrigger("DestroyMega");
        tile.renderer.sortingOrder = 1;
        tile.transform.FindChild("TileTag").renderer.sortingOrder = 2;
      }
      else if (!isPowerTile() || _powerTileEffect != EPowerTileEffectType.None)
      {
        //EVENT ANIM
        animator.SetTrigger("Destroy");
      }
    }
    if (foreground.activeSelf && foregroundAnimator != null) {
      foregroundAnimator.ResetTrigger("Idle");			
    }
  }
  
  public void ClearBlockType()
  {
	// it keeps the sortingorder in tile animation afterwards, unless overriden
	if (tile.renderer.sortingOrder == 1)
	{
	  tile.renderer.sortingOrder = 0;
	  tile.transform.FindChild("TileTag").renderer.sortingOrder = 1;
	}
	BlockType = _nextBlockType;
	ColorType = _nextColorType;
	_nextBlockType = EBlockType.None;
	_nextColorType = EColorType.None;
	_powerTileEffect = _nextPowerTileEffect;
	_nextPowerTileEffect = EPowerTileEffectType.Normal;
	targetType = EColorType.None;
	
	_forePiece.Clear();
	ForePiece = _forePiece;
    if (transformed)
    {
      ResetScale();
    }
    destroyingEffect = null;
    transformed = false;
	isHandyTarget = false;
  }
  
  public void Fade()
  {
    //This is how the tile fades when it is moving to it's destination.
    if (animator != null && animator.GetCurrentAnimatorStateInfo(0).IsTag("destroy") || delayedClearBlockAnim)
    {
      //If We have a state written in the animator to handle fading manually it will not fade through this...
      return;
    }
    SetFadeLevel(fadeLevel *= .8f);
  }
	
  public void FadeTo(float alpha)
  {
    //This is how the tile fades when it is moving to it's destination.
    if (animator != null && animator.GetCurrentAnimatorStateInfo(0).IsTag("destroy") || delayedClearBlockAnim)
    {
      //If We have a state written in the animator to handle fading manually it will not fade through this...
      return;
    }
    SetFadeLevel(alpha);
  }
  
  private void SetFadeLevel(float alpha)
  {
    fadeLevel = alpha;
    Color temp;
    if (tile.renderer is SpriteRenderer) {
      temp = tileRecolor;
      temp.a = alpha;
      ((SpriteRenderer)tile.renderer).color = temp;
    }
    if (effects.renderer is SpriteRenderer) {
      temp = effectRecolor;
      temp.a = alpha;
      ((SpriteRenderer)effects.renderer).color = temp;
    }
    if (underlay.renderer is SpriteRenderer) {
      temp = underlayRecolor;
      temp.a = alpha;
      ((SpriteRenderer)underlay.renderer).color = temp;
    }
    if (effectsUnderlay.renderer is SpriteRenderer) {
      temp = underlayRecolor;
      temp.a = alpha;
      ((SpriteRenderer)effectsUnderlay.renderer).color = temp;
    }
  }

  public void ScaleTo(float scale)
  {
    if (animator != null && animator.GetCurrentAnimatorStateInfo(0).IsTag("destroy") || delayedClearBlockAnim)
    {
      //If We have a state written in the animator to handle fading manually it will not fade through this...
      return;
    }
    //Block pulsing logic
    float localScale = baseScale * scale;
    
    if (Mathf.Approximately(localScale, transform.localScale.x)
         && Mathf.Approximately(localScale, transform.localScale.y)
         && Mathf.Approximately(localScale, transform.localScale.z))
    {
           return;
    }
    transform.localScale = new Vector3(localScale,localScale,localScale);
    float fScale = 1/baseScale;
    foreground.transform.localScale = new Vector3(fScale,fScale,fScale);
  }
  public void SquashYTo(float scale)
  {
    transform.localScale = new Vector3(baseScale * (2 - scale), baseScale * scale, baseScale);
    foreground.transform.localScale = new Vector3(1/baseScale, 1/baseScale, 1/baseScale);
  }
  public void Shake()
  {
    if (!falling && shakeTime > 0f)
	  {
      scaleA = ((scaleToPos - 1f) * shakeHooke) - (scaleV * shakeDamper);
      
      scaleA = Mathf.Max(-1, Mathf.Min(1, scaleA));
      
      scaleV += scaleA;
      scaleToPos += scaleV * Time.deltaTime;
      scaleToPos = Mathf.Clamp(scaleToPos, 0.9f, 1.1f);
      SquashYTo(scaleToPos);

      shakeTime -= Time.deltaTime;
      if (shakeTime - Time.deltaTime <= 0)
      {
        ScaleTo(1);
        shakeTime = 0f;
      }
    }
  }
  //Used by the matchThreeGame to shake the tile being
  public void StartShake(float shakeTime, float shakeHooke, float shakeDamper)
  {
    this.shakeTime = shakeTime;
    this.shakeHooke = shakeHooke;
    this.shakeDamper = shakeDamper;
    scaleA = 0;
    scaleV = 0;
    scaleToPos = 0;
  }
  public void SetBaseScale(float scale)
  {
    baseScale = scale;
  }
  public void Pulse()
  {
    //Block pulsing is basically it's selected with a block shine around it.
    //This can be used to signify something special is going on.
    pulsing = true;
    if (!selected)
    {
      tile.renderer.material = currentShineMat;
      UpdateMaterialRecolor();
    }
  }

  public void SetFadeValue(float fadeToValue)
	{
    if (animator != null && animator.GetCurrentAnimatorStateInfo(0).IsTag("destroy") ||
      foreground.activeSelf && foregroundAnimator != null && foregroundAnimator.GetCurrentAnimatorStateInfo(0).IsTag("destroy") ||
      delayedClearBlockAnim)
    {
      //If We have a state written in the animator to handle fading manually it will not fade through this...
      //(ie. iceTrap)
      return;
    }
		SetFadeLevel(fadeToValue);
	}
	
  public float GetFadeValue()
  {
    if (animator != null)
    {
      if (animator.GetCurrentAnimatorStateInfo(0).IsTag("destroy"))
      {
        return Mathf.Max(1f - animator.GetCurrentAnimatorStateInfo(0).normalizedTime,0);
      }
    }
    if (foreground.activeSelf && foregroundAnimator != null)
    {
      if (foregroundAnimator.GetCurrentAnimatorStateInfo(0).IsTag("destroy"))
      {
        return Mathf.Max(1f - foregroundAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime,0);
      }
    }
    if (delayedClearBlockAnim)
    {
      return 0;
    }
		//FadeLevel is used because of the animator tags potentially fading.
		
    if (ColorType == EColorType.None || BlockType == EBlockType.TNT)
    {
      return fadeLevel;
    }
    
    Color color = ((SpriteRenderer)tile.renderer).color;
    return color.a;
  }
  
  public bool IsFadeOut()
  {
    // Animations does not necessarily end in fadeOut state
    if (animator != null)
    {
      if (animator.GetCurrentAnimatorStateInfo(0).IsTag("destroy"))
      {
        if (foreground.activeSelf && foregroundAnimator != null)
          {
            if (foregroundAnimator.GetCurrentAnimatorStateInfo(0).IsTag("destroy"))
            {
              return Mathf.Min(animator.GetCurrentAnimatorStateInfo(0).normalizedTime, foregroundAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime) >= 1f;
            }
          }
        return animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f;
      }
    } 
    if (foreground.activeSelf && foregroundAnimator != null)
    {
      if (foregroundAnimator.GetCurrentAnimatorStateInfo(0).IsTag("destroy"))
      {
        return foregroundAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f;
      }
    }
    if (delayedClearBlockAnim)
    {
      return false;
    }
	//FadeLevel is used because of the animator tags potentially fading.
    if (ColorType == EColorType.None || BlockType == EBlockType.TNT)
    {
      return fadeLevel < 0.3f;      
    }
    
    Color color = ((SpriteRenderer)tile.renderer).color;
    return color.a <= 0.3f;
  }
  
 public bool IsFadeOutToLevel(float percentage)
 {
   // Animations does not necessarily end in fadeOut state
    if (animator != null)
    {
      if (animator.GetCurrentAnimatorStateInfo(0).IsTag("destroy"))
      {
        if (foreground.activeSelf && foregroundAnimator != null)
          {
            if (foregroundAnimator.GetCurrentAnimatorStateInfo(0).IsTag("destroy"))
            {
              return Mathf.Min(animator.GetCurrentAnimatorStateInfo(0).normalizedTime, foregroundAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime) >= 1 - percentage;
            }
          }
        return animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1 - percentage;
      }
    } 
    if (foreground.activeSelf && foregroundAnimator != null)
    {
      if (foregroundAnimator.GetCurrentAnimatorStateInfo(0).IsTag("destroy"))
      {
        return foregroundAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1 - percentage ;
      }
    }
    if (delayedClearBlockAnim)
    {
      return percentage <= 0;
    }
    
	//FadeLevel is used because of the animator tags potentially fading.
    if (ColorType == EColorType.None || BlockType == EBlockType.TNT)
    {
      return fadeLevel < percentage;      
    }
    Color color = ((SpriteRenderer)tile.renderer).color;
    return color.a <= percentage;
 }
	
	//These are set up for clearing to go to a new tile,
	//Like when you match a power tile's anims sets it's next type to the targeted power tile.
	public void setNextBlockType(EBlockType bType, EColorType cType ,EPowerTileEffectType pType = EPowerTileEffectType.Normal)
	{
		_nextBlockType = bType;
		_nextColorType = cType;
		_nextPowerTileEffect = pType;
		cleared = false;
		transformed = true;
	}

	public bool TakeDamage (float delayTime = 0)
	{
		switch(_forePiece.blockType)
		{
		case EBlockType.Ice:
			if(_forePiece.number > 0)
			{
				_forePiece.number --;				
				if(isHandyTarget)
				{
					isHandyTarget = false;
					tile.renderer.material = currentDefaultMat;
				}
				if (_forePiece.number < 1)
				{
					ClearFlags();
					if(delayTime > 0)
					{
						takeDamageDelay = delayTime;
						delayedTakeDamage = true;
					}
					else if(foreground.activeSelf && foregroundAnimator != null)
					{
						// NORMAL
						foregroundAnimator.ResetTrigger("Idle");			
						foregroundAnimator.SetTrigger("Destroy");
						forePieceCleared = true;
					}
				}
				stageCleared = true;
				
				return false;
			}			
			break;
		default:
			break;
		}
	
			switch(piece.blockType)
			{
			case EBlockType.CropBlueberry:
			case EBlockType.CropStrawberry:
			case EBlockType.CropCarrot:
			case EBlockType.CropPotato:
				if(_piece.number < 4)
				{					
				  _piece.number ++;					
				}
			  else
			  { 
			    _piece.number = 1;
			  } 
				if(delayTime > 0)
				{
					takeDamageDelay = delayTime;
					delayedTakeDamage = true;
				}
				else if(animator != null)
				{
					animator.SetInteger("Number",_piece.number);
					animator.ResetTrigger("Destroy");
					animator.ResetTrigger("Idle");
					animator.SetTrigger("ResetBlock");
				}
				
				if(isHandyTarget)
				{
					isHandyTarget = false;
					tile.renderer.material = currentDefaultMat;
				}
				stageCleared = true;
				return false;
			case EBlockType.Flytrap:
				if(piece.number > 0)
				{
					_piece.number --;				
					if(isHandyTarget)
					{
						isHandyTarget = false;
						tile.renderer.material = currentDefaultMat;
					}
					if(delayTime > 0)
					{
						takeDamageDelay = delayTime;
						delayedTakeDamage = true;
					}
					else if(animator != null)
					{
						animator.SetInteger("Number",_piece.number);
						animator.ResetTrigger("Idle");			
						animator.SetTrigger("Destroy");
					}
					if(_piece.number == 0)
					{
						matchGame.CountCleared( piece);
					}
					else
					{
						stageCleared = true;
						return false;
					}
				}
				
				break;
			case EBlockType.Flood: case EBlockType.Ants:
				break;
			case EBlockType.TNT:
				break;
			}	
		return true;
	}
	

	public bool IsBlockStuck()
	{
		return cleared || wall || gap;
	}
	
	public bool IsMatchCandidate(MatchThreeBlock block)
	{
		return ColorType != EColorType.None && !CannotUseToMatch()&&
			block.ColorType != EColorType.None && !block.CannotUseToMatch() && this.ColorType == block.ColorType;
	}
	
	public bool CannotUseToMatch()
	{
		// If any of this condition is met,
		// it cannot be matched				
		return (cleared || gap || wall &&( BlockType == EBlockType.None || BlockType == EBlockType.Flytrap || 
				BlockType == EBlockType.CropBlueberry ||
				BlockType == EBlockType.CropStrawberry ||
				BlockType == EBlockType.CropCarrot ||
				BlockType == EBlockType.CropPotato ||
				BlockType == EBlockType.Flood || BlockType == EBlockType.Ants) ||
				ColorType == EColorType.None || BlockType == EBlockType.Flowers ||
				BlockType == EBlockType.Basket ||
				BlockType == EBlockType.Firework ||
				BlockType == EBlockType.PuzzleItem ||
				BlockType == EBlockType.Hammer ||
				BlockType == EBlockType.PowerTileSpellbook ||
				BlockType == EBlockType.PowerTileSpellbookDelay ||
				BlockType == EBlockType.PowerTileGiftboxDelay);
	}
	
  public bool Destroyable()
  {
    if (_forePiece.number > 0)
    {
      return true;
    }
    return (!cleared && !gap && (!wall || BlockType != EBlockType.None) &&
			BlockType != EBlockType.Flowers && BlockType != EBlockType.Basket && BlockType != EBlockType.PuzzleItem && 
			BlockType != EBlockType.Hammer);
  }
  
  public bool DestroyableByPowerTile()
  {
    if (_forePiece.number > 0)
    {
      return true;
    }
    return (!cleared && !gap && (!wall || BlockType != EBlockType.None) &&
			BlockType != EBlockType.Flowers && BlockType != EBlockType.Basket && BlockType != EBlockType.PuzzleItem && 
			BlockType != EBlockType.Hammer && BlockType != EBlockType.PowerTileGiftboxDelay && BlockType != EBlockType.PowerTileSpellbookDelay);
  }
  
  public bool CanBeShuffled()
  {
    return (BlockType == EBlockType.RegularTile || BlockType == EBlockType.PowerTileHorizontal || 
            BlockType == EBlockType.PowerTileVertical || BlockType == EBlockType.PowerTileGiftbox ||
			BlockType == EBlockType.PowerTileSpellbook || BlockType == EBlockType.HourGlass) && 
			_forePiece.blockType != EBlockType.Ice;
  }

	// this is used for timber mod
	public bool IsSpecialTile(PuzzlePiece puzzlePiece)
	{
		return (puzzlePiece.blockType == EBlockType.Flytrap  
		        || puzzlePiece.blockType == EBlockType.CropBlueberry
		        || puzzlePiece.blockType == EBlockType.CropStrawberry
		        || puzzlePiece.blockType == EBlockType.CropCarrot
		        || puzzlePiece.blockType == EBlockType.CropPotato
		        || puzzlePiece.blockType == EBlockType.Flood  
		        || puzzlePiece.blockType == EBlockType.Ants);

	}

	// trap is needed to also be a special tile so the path is not interruped
	public bool IsTimberTarget(PuzzlePiece puzzlePiece)
	{
		return (puzzlePiece.blockType == EBlockType.Flytrap
		        || puzzlePiece.blockType == EBlockType.Flood  
		        || puzzlePiece.blockType == EBlockType.Ants);
	}
	
	// this is used for rootMod
	// when Root mod checks it it doesn't expand to walled areas 
	// (since people can still destroy walls with matches)
	public bool RootExpandable()
	{
		return !gap && !wall && BlockType != EBlockType.None &&
			BlockType != EBlockType.PuzzleItem && BlockType != EBlockType.Basket && BlockType != EBlockType.Flood &&
			BlockType != EBlockType.Whirlpool && BlockType != EBlockType.Ants && BlockType != EBlockType.Hammer;
	}
	
  public void SetFlagsForSpecialBlocks(EBlockType blockType)
  {
    switch (blockType)
    {
      case EBlockType.Flytrap:
      case EBlockType.CropBlueberry:
      case EBlockType.CropStrawberry:
      case EBlockType.CropCarrot:
      case EBlockType.CropPotato:

      case EBlockType.Flowers:
      case EBlockType.Ice:
      case EBlockType.Whirlpool:
      case EBlockType.Flood:
      case EBlockType.Ants:
        wall = true;
        break;
    }
  }

	public void ClearFlags( )
	{
		wall = false;
		gap = false;
		cleared = false;
    transformed = false;
	}

	public void SetFlagsForSpecialGrid(GridProperties prop)
	{
		if (	prop.gTypes.Contains(EGridType.Wall)) {
			wall = true;
		}
		if ( prop.gTypes.Contains(EGridType.Gap)) {
			gap = true;
		}
	}
  
	public void ConvertMiddleTileToFront (EBlockType blockType) {
	}
	
	public bool IsBlockFallOutBoard(){
		return false;
	}
  
  private void RecursivelyChangeLayer(GameObject gameObj, int layer)
  {
    gameObj.layer = layer;
    for (int i = 0; i < gameObj.transform.childCount; i++)
    {
      RecursivelyChangeLayer(gameObj.transform.GetChild(i).gameObject,layer);
    }
  }
  
  private void RecursivelyChangeMaterialFloat(GameObject gameObj, string name, float num)
  {
    Renderer rend = gameObj.renderer;
    if (rend != null && rend.material != null)
    {
      rend.material.SetFloat(name, num);
    }
    for (int i = 0; i < gameObj.transform.childCount; i++)
    {
      RecursivelyChangeMaterialFloat(gameObj.transform.GetChild(i).gameObject,name,num);
    }
  }
  private void RecursivelyChangeMaterial(GameObject gameObj, Material mat)
  {
    Renderer rend = gameObj.renderer;
    if (rend != null &&  rend.material != null)
    {
      rend.material = mat;
    }
    for (int i = 0; i < gameObj.transform.childCount; i++)
    {
      RecursivelyChangeMaterial(gameObj.transform.GetChild(i).gameObject,mat);
    }
  }
  private void RecursivelyChangeShader(GameObject gameObj, Shader shader)
  {
    Renderer rend = gameObj.renderer;
    if (rend != null &&  rend.material != null)
    {
      rend.material.shader = shader;
    }
    for (int i = 0; i < gameObj.transform.childCount; i++)
    {
      RecursivelyChangeShader(gameObj.transform.GetChild(i).gameObject,shader);
    }
  }
  
	public GameObject GetFakeMesh(GameObject newParent)
	{
		GameObject other = (GameObject) Instantiate(this.gameObject);
		other.transform.parent = newParent.transform;
		other.transform.localPosition = new Vector3(this.gameObject.transform.localPosition.x,this.gameObject.transform.localPosition.y,0);
		
		return other;
	}

  public bool CanSelectForBooster()
  {
    return CanSelectForBooster(matchGame.BoosterClickType);
  }
  public bool CanSelectForBooster(BoosterInfo.BoosterType bType)
  {
    switch (bType)
    {
		case BoosterInfo.BoosterType.Handy:
			return Destroyable();
      default:
        return false;
    }
  }
  
  public void SetPieceNumber(int n)
  {
    _piece.number = n;
    if(animator != null)
    {
      animator.SetInteger("Number",_piece.number);
      animator.ResetTrigger("Destroy");
      animator.ResetTrigger("Idle");
      animator.SetTrigger("ResetBlock");
    }
  }
  
  public int GetPieceNumber()
  {
    return _piece.number;
  }
  
  //Vibrant Colors
  public bool UseVibrantMat()
  {
    if (BlockType == EBlockType.PowerTileGiftbox || BlockType == EBlockType.PowerTileGiftboxDelay || BlockType == EBlockType.HourGlass)
    {
      return true;
    }
    return false;
  }
  public bool EffectUseVibrantMat()
  {
    if (BlockType == EBlockType.PowerTileGiftbox || BlockType == EBlockType.PowerTileGiftboxDelay || BlockType == EBlockType.Firework)
    {
      return true;
    }
    return false;
  }
  public bool UseShinyMat()
  {
    if (BlockType == EBlockType.PowerTileGiftboxDelay || BlockType == EBlockType.PowerTileSpellbookDelay)
    {
      return true;
    }
    return false;
  }
  
  public bool TileNeedsRecolor()
  {
    if (BlockType == EBlockType.PowerTileGiftbox || BlockType == EBlockType.PowerTileGiftboxDelay || BlockType == EBlockType.HourGlass)
    {
      return true;
    }
    return false;
  }
  public bool EffectNeedsRecolor()
  {
    if (BlockType == EBlockType.PowerTileGiftbox || BlockType == EBlockType.PowerTileGiftboxDelay || BlockType == EBlockType.Firework)
    {
      return true;
    }
    return false;
  }
  public bool UnderlayNeedsRecolor()
  {
    if (BlockType == EBlockType.PowerTileHorizontal || BlockType == EBlockType.PowerTileVertical || 
      BlockType == EBlockType.PowerTileGiftbox || BlockType == EBlockType.PowerTileGiftboxDelay
      || BlockType == EBlockType.Firework || BlockType == EBlockType.TNT || BlockType == EBlockType.HourGlass)
    {
      return true;
    }
    return false;
  }
  public Color GetMaterialRecolor()
  {
    return GetMaterialRecolor(_piece.colorType);
  }
  private Color GetMaterialRecolor(EColorType colorType)
  {
	if ((int)colorType < 6)
    {
      return colors[(int)colorType];
    }
    return colors[6];
  }
  private void UpdateMaterialRecolor()
  {
    if (tile.renderer is SpriteRenderer)
    {
      ((SpriteRenderer)tile.renderer).color = tileRecolor;
    }
    if (effects.renderer is SpriteRenderer)
    {
      ((SpriteRenderer)effects.renderer).color = effectRecolor;
    }
    if (underlay.renderer is SpriteRenderer)
    {
      ((SpriteRenderer)underlay.renderer).color = underlayRecolor;
    }
    if (effectsUnderlay.renderer is SpriteRenderer)
    {
      ((SpriteRenderer)effectsUnderlay.renderer).color = underlayRecolor;
    }
  }
  public void ResetScale()
  {
    transform.localScale = new Vector3(baseScale,baseScale,baseScale);
  }
  
  public void SetTransformBlock(float timer, EBlockType bt, EColorType ct)
  {
    transformTime = timer;
    transformBlockType = bt;
    transformColorType = ct;
  }
  public void SetAsHandyTarget()
  {
	isHandyTarget = true;
	tile.renderer.material = currentShineMat;
  }
}
