/*
 * Runs the loading-screen movie. The constructor asks the parent to show it at once. When the SWF
 * awake callback arrives, it sends the loading label and every game tip to the movie as one array.
 * When the movie calls HideSplashScreen, the screen is hidden and followed either by the
 * purchase-notice popup or, once that notice has been displayed, by a Chartboost interstitial.
 */
using UnityEngine;
using Scaleform;

public class LoadingUI : Scaleform.Movie, IScaleformCallInvoker
{
	protected bool isVisible = false;
	protected bool isMovieReady = false;
	protected ScaleformUI parent = null;
	protected Value movie;
	
	public LoadingUI(ScaleformUI parent, SFManager sfmgr, SFMovieCreationParams cp)
	: base(sfmgr, cp)
	{
		this.parent = parent;
		SFMgr = sfmgr;
		SetFocus(true);
		
		// The screen is requested as soon as the wrapper is built, before the movie has reported
		// that it is awake.
		parent.ShowUI(ScaleformUI.UIScreen.Loading);
	}
	
	public ScaleformUI.UIScreen 	UIType { get { return ScaleformUI.UIScreen.Loading; } }	
	
	public bool 					isReady { get { return isMovieReady; } }
	public bool 					IsVisible 	{
		get { return isVisible; } 
		set 
		{
			isVisible = value;
			if (movie != null)
			{
				SFDisplayInfo di = movie.GetDisplayInfo();
				di.Visible = isVisible;
				movie.SetDisplayInfo(di);	
			}
		}
	}
	
	public bool 					AcceptInput {
		get { return IsFocused; } 
		set { IsFocused = value; } 
	}
	public override bool 			AcceptMouseEvents() 	{ return IsFocused; }
	public override bool 			AcceptTouchEvents() 	{ return IsFocused; }
	
	public void OnSWFAwakeCallback(Value movie)
	{
		this.movie = movie;
		SFDisplayInfo dInfo = this.movie.GetDisplayInfo();
		dInfo.Visible = isVisible;
		
		this.movie.SetDisplayInfo(dInfo);
		
		isMovieReady = true;
		
		Scaleform.Value tipsArray = CreateArray();
		tipsArray.SetValueType(Value.ValueType.VT_Array);
		// The array is sized to the tip count before it is filled index by index; with no tips, an
		// empty array is sent.
		tipsArray.SetArraySize((uint)GameTips.getDataCount());
		for (int i = 0; i < GameTips.getDataCount(); i++) 
		{
			tipsArray.SetElement((uint)i, GameTips.getData(i).gameTip);
		}	
		
		movie.Invoke("setText", new object[] { Strings.loading, //Loading text
												tipsArray } 	// Tips array
			       );
	}
	
	public void HideSplashScreen( int param )
	{
		parent.HideUI(ScaleformUI.UIScreen.Loading);
		CallScaleformMethod("advanceFrame");
		// While IAPWarningDisplayed is false, every hide shows the notice popup instead of the
		// interstitial, and nothing in this class sets that flag. The notice is formatted from
		// Strings.IAP_POPUP_DISCLAIMER with a caption and two store names.
		if(GameData.Instance.IAPWarningDisplayed == false)
		{
			string reason = string.Format(Strings.IAP_POPUP_DISCLAIMER, Strings.facebookBeatScoreLinkCaption, "Google Play","Google Play Store");
			parent.SetPopupDetails( PopUps.Popup.EULA, Strings.mirerel, reason, false );
			parent.ShowPopup( PopUps.Popup.EULA );
		}
		else
		{
			Chartboost.CBBinding.showInterstitial("Default");
		}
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
		if (objs == null)
		{
			return CallScaleformMethod(methodToInvoke);
		}
		
		bool result = false;
		// Like the no-argument overload, it returns false and skips the call until the awake
		// callback has stored the movie.
		if(isMovieReady)
		{
			movie.Invoke(methodToInvoke, objs );
			result = true;
		}
		return result;
	}
}
