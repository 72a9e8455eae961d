/*
 * Wraps the in-level score display movie. OnSWFAwakeCallback stores the root movie value, applies
 * the visibility chosen so far, and pushes the localized labels and the one-based level number.
 * Callbacks from the movie only set public fields (boosterIndexClicked, isWinComplete) or play a
 * sound, so game code has to poll those fields and reset them itself. Game code reads screen
 * positions from the movie and invokes named ActionScript methods through CallScaleformMethod.
 * Both kinds of call do nothing until the awake callback has run.
 */
using UnityEngine;
using Scaleform;

public class GameHUD : Scaleform.Movie, IScaleformCallInvoker
{		
	public enum ScoreMarker
	{
		Star1 = 1,
		Star2,
		Star3
	}
	public bool isWinComplete = false;
	public bool isQuitRequested = false;
	
	protected bool isVisible = false;
	protected bool isMovieReady = false;
	protected ScaleformUI parent = null;
	
	protected Value movie;
	
	/// <summary>
	/// -1 means no booster click is waiting; OnBoosterClicked overwrites it with the movie's index,
	/// and nothing in this class resets it.
	/// </summary>
	public int boosterIndexClicked = -1;
	
	public bool isReady
	{ 
		get { return isMovieReady; }
	}
	
	public bool IsVisible 	
	{
		get { return isVisible; } 
		set 
		{
			// The flag is always stored. It reaches the movie only once the awake callback has
			// supplied it. Every change also tells the parent to start or stop the HUD update
			// loop.
			isVisible = value;
			if (movie != null)
			{
				SFDisplayInfo di = movie.GetDisplayInfo();
				di.Visible = isVisible;
				movie.SetDisplayInfo(di);	
			}
			parent.ActiveGameHUDUpdateLoop(value);
		}
	}
		
	public bool AcceptInput 
	{ 
		get { return IsFocused; } 
		set { IsFocused = value; } 
	}
	
	public GameHUD(ScaleformUI parent, SFManager sfmgr, SFMovieCreationParams cp)
	: base(sfmgr, cp)
    {
		this.parent = parent;
        SFMgr = sfmgr;
		
        SetFocus(true);
	}
	
	public ScaleformUI.UIScreen 	UIType { get { return ScaleformUI.UIScreen.GameHUD; } }	
	
	public override bool 		AcceptMouseEvents() 	{ return IsFocused; }
	public override bool 		AcceptTouchEvents() 	{ return IsFocused; }
	
	public void OnSWFAwakeCallback(Value movie)
	{
		this.movie = movie;
		SFDisplayInfo dInfo = this.movie.GetDisplayInfo();
		dInfo.Visible = isVisible;
		
		this.movie.SetDisplayInfo(dInfo);
		
		isMovieReady = true;
		
		// The selected level index is zero-based, so index 0 is shown as level 1.
		CallScaleformMethod("setText", new object[] { Strings.score, Strings.level, GameData.Instance.GetLevelInfo().GetSelectedLevelIndex() + 1, Strings.moves, Strings.targets, Strings.time, Strings.clickTile });
		
		
	}
	
	public void OnBoosterClicked(int boosterIndex)
	{
		UnityEngine.Debug.Log("Game: Booster Clicked: " + boosterIndex);
		boosterIndexClicked = boosterIndex;
	}
	
	public void OnWinAnimationComplete(int placeholder)
	{
		UnityEngine.Debug.Log("OnWinAnimationComplete");
		isWinComplete = true;
	}

	public void ObjectiveCompleteSound(int param)
	{
		AudioData clips = GameData.Instance.AudioClips;
		clips.PlaySound(EAudioClips.Audio_BloomTime1);
	}
	
	public int getRightBound()
	{
		// Returns 0 before the movie exists and when the ActionScript call yields null, so callers
		// cannot tell those cases apart from a real edge at 0.
		if(isMovieReady == false)
			return 0;
		
		Value rightBound = movie.Invoke("getScorePanelRightBound", new object[] {});
		if(rightBound == null)
			return 0;
		
		// The edge is scaled by the smaller of width/960 and height/640. On a 1920x1080 screen
		// these ratios are 2.0 and 1.6875, so an edge at 300 becomes (int)506.25 = 506.
		float scale = (float)UnityEngine.Screen.width / 960.0f;
		scale = Mathf.Min(scale, (float)UnityEngine.Screen.height / 640.0f);
		return (int)((double)rightBound * scale);
	}
	
	public UnityEngine.Vector2 getTargetLocation(int targetNum)
	{
		UnityEngine.Vector2 v2 = new UnityEngine.Vector2();
		
		if(isMovieReady == false)
			return v2;
		
		// These coordinates are returned exactly as the movie reports them, with no screen
		// scaling, and a zero vector is returned before the movie is ready.
		double x = (double)movie.Invoke("getTargetPositionX", new object[] { targetNum });
		double y = (double)movie.Invoke("getTargetPositionY", new object[] { targetNum });
		v2.x = (float)x;
		v2.y = (float)y;
		return v2;
	}
	
	// ********** Method used to broadcast to flash the widget attributes that need to change **********
	public bool CallScaleformMethod(string methodToInvoke)
	{
		bool result = false;
		if(isMovieReady)
		{
			movie.Invoke(methodToInvoke, new object[] {} );
			result = true;
		}
		return result;
	}
	
	// ********** Overloaded Method used to broadcast to flash the widget attributes that need to change **********
	public bool CallScaleformMethod(string methodToInvoke, params object[] objs)
	{
		// A null argument array falls back to the no-argument overload, which invokes with an
		// empty array.
		if (objs == null)
		{
			return CallScaleformMethod(methodToInvoke);
		}
		
		bool result = false;
		if(isMovieReady)
		{
			movie.Invoke(methodToInvoke, objs );
			result = true;
		}
		return result;
	}
}
