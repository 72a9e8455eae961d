/*
 * Connects the world-map bar movie to the game. After the SWF awake callback, it sets the label
 * text and hides the booster-shop button when a remote setting disables it. Button callbacks
 * either raise public request fields (isLifeUIRequested, isMessageCenterRequested) for game code
 * to poll and reset, or act directly. Acting directly means opening the coin or premium currency
 * shop through the parent's popup screen, or loading the CustomizationShop scene. Message and
 * booster-shop presses are ignored while the parent's quick navigation is showing, and message
 * presses also while a tutorial is visible.
 */
using UnityEngine;
using Scaleform;

public class MapHUD : Scaleform.Movie, IScaleformCallInvoker
{		
	/// <summary>
	/// Both request fields are only raised by this class; whoever handles the request must lower
	/// them.
	/// </summary>
	public bool isMessageCenterRequested = false;
	public bool isLifeUIRequested = false;

	protected bool isVisible = false;
	protected bool isMovieReady = false;
	protected ScaleformUI parent = null;
	
	protected Value movie;
	
	public bool isReady
	{ 
		get { return isMovieReady; }
	}
	
	public bool IsVisible 	
	{
		get { return isVisible; } 
		set 
		{
			// Only the movie's visibility changes here. Before the awake callback, the flag is
			// kept and applied when the movie arrives.
			isVisible = value;
			if (movie != null)
			{
				SFDisplayInfo di = movie.GetDisplayInfo();
				di.Visible = isVisible;
				movie.SetDisplayInfo(di);	
			}
		}
	}
		
	public bool AcceptInput 
	{ 
		get { return IsFocused; } 
		set { IsFocused = value; } 
	}
	
	public MapHUD(ScaleformUI parent, SFManager sfmgr, SFMovieCreationParams cp)
	: base(sfmgr, cp)
    {
		this.parent = parent;
        SFMgr = sfmgr;
		
        SetFocus(true);
	}
	
	public ScaleformUI.UIScreen 	UIType { get { return ScaleformUI.UIScreen.MapHUD; } }	
	
	public override bool 		AcceptMouseEvents() 	{ return IsFocused; }
	public override bool 		AcceptTouchEvents() 	{ return IsFocused; }
	
	public void OnSWFAwakeCallback(Value movie)
	{
		this.movie = movie;
		SFDisplayInfo dInfo = this.movie.GetDisplayInfo();
		dInfo.Visible = isVisible;
		
		this.movie.SetDisplayInfo(dInfo);
		
		isMovieReady = true;
		
		this.movie.Invoke("setText", new object[] { Strings.full });
		
		// Hide the booster shop button if disabled in swrve
		try
		{
			// Only the exact value "0" hides the button. Any exception, from the lookup or from a
			// missing boosterShopBtn member, is logged and swallowed, so the awake callback still
			// completes.
			if(GameData.Instance.GetSwrveValue("boosterShop","enabled") == "0")
			{
				Value bSBtn = movie.GetMember("boosterShopBtn");
				dInfo = bSBtn.GetDisplayInfo();
				dInfo.Visible = false;
				bSBtn.SetDisplayInfo(dInfo);
			}	
		}
		catch(System.Exception e)
		{
			UnityEngine.Debug.LogError("Error hiding booster shop: " + e.Message);
		}
	}
	
	/// <summary>
	/// Sets both the local request field and GameData.lifeButtonClicked; neither is cleared here.
	/// </summary>
	public void SetLifeButtonClicked(int placeholder)
	{
		UnityEngine.Debug.Log("Life Button Pressed");
		isLifeUIRequested = true;
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
		GameData.Instance.lifeButtonClicked = true;
	}
	
	public void MessageButtonClicked(int param)
	{
		if(parent.IsQuickNavShowing() || parent.IsTutorialVisible)
			return;
		
		UnityEngine.Debug.Log("Message button clicked");
		isMessageCenterRequested = true;
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
	}
	
	public void CoinsButtonClicked(int param)
	{
		UnityEngine.Debug.Log("Coin button clicked");
		
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);

		// The currency is given to the popup details first, then the PopUps screen is shown, and
		// then the shop is opened for the same currency.
		parent.SetPopupDetails(PopUps.Popup.CurrencyShop, PopUps.CurrencyType.Coins);
		parent.ShowUI(ScaleformUI.UIScreen.PopUps);
		parent.ShowCurrencyShop(PopUps.CurrencyType.Coins, true);
	}
	
	public void BerryButtonClicked(int param)
	{
		UnityEngine.Debug.Log("Berry button clicked");
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
		
		// Same sequence as the coin button, using the premium currency type.
		parent.SetPopupDetails(PopUps.Popup.CurrencyShop, PopUps.CurrencyType.Premium);
		parent.ShowUI(ScaleformUI.UIScreen.PopUps);
		parent.ShowCurrencyShop(PopUps.CurrencyType.Premium, true);
	}
	
	public void OnBoosterShopBtnClicked(int placeholder)
	{
		if(parent.IsQuickNavShowing())
	            return;
		
	    UnityEngine.Debug.Log("OnBoosterShopBtnClicked");
		
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
	    // If the tutorial dialog is still waiting on the shop button, it is dismissed with that
	    // reason before the scene changes. When the dialog object or its component is missing,
	    // this step is skipped.
	    GameObject tutorialDialogObj = GameObject.Find("Tutorial Dialog");
	    if (tutorialDialogObj != null)
	    {
	        TutorialDialog tutDialog = tutorialDialogObj.GetComponent<TutorialDialog>();
	        if (tutDialog != null && !tutDialog.isFinished())
	        {
	            tutDialog.ProcessDismiss(TutorialData.DismissType.shopButton);
	        }
	    }
		
		// The scene load and the BoosterShop state change are made together, so the parent's state
		// matches the scene being loaded.
		GameData.Instance.LoadSceneFromScaleform("CustomizationShop");
		parent.setScaleformState(ScaleformUI.gameStates.BoosterShop);
	}
	
	// ********** Method used to broadcast to flash the widget attributes that need to change **********
	public bool CallScaleformMethod(string methodToInvoke)
	{
		// Returns false and skips the call until the awake callback has stored the movie.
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
