/*
 * Wraps the Scaleform movie of the clothing shop. The SWF calls the public int-parameter methods,
 * which either set the wardrobe filter and purchase or cancel flags for Unity-side code to read,
 * or open the coin and premium currency shops through the parent ScaleformUI. Calls into the movie
 * go through CallScaleformMethod, which does nothing and returns false until OnSWFAwakeCallback
 * has stored the movie. Visibility set before then is kept and applied on wake.
 */
using UnityEngine;

public class DressHud : Scaleform.Movie, IScaleformCallInvoker
{
	#region Member Variables
	protected bool isVisible = false;
	protected bool isMovieReady = false;
	protected ScaleformUI parent;
	protected Scaleform.Value movie;
	/// <summary>
	/// 0 shows all, 1 purchased, 2 not purchased and 3 new items, as set by the Show callbacks.
	/// </summary>
	public int WardrobeFilter = 0;
	/// <summary>
	/// Set by the callbacks and never cleared in this class, so the code that reads them must reset
	/// them.
	/// </summary>
	public bool PurchaseClothing = false;
	public bool CancelClothing = false;
	#endregion
	
	#region Constructors
	public DressHud(ScaleformUI parent, Scaleform.SFManager sfmgr, Scaleform.SFMovieCreationParams cp )
		:base ( sfmgr, cp )
	{
		this.parent = parent;
		this.SFMgr = sfmgr;
		this.SetFocus(true);
	}
	#endregion
	
	#region Interface Implementation
	/// <summary>
	/// The movie is stored and marked ready before the setup calls, because CallScaleformMethod
	/// sends nothing until isMovieReady is true; the coin and premium totals are sent, then the
	/// parent switches to the DressHUD state.
	/// </summary>
	public void OnSWFAwakeCallback(Scaleform.Value movie)
	{
		this.movie = movie;
		// for initialising things that may not be ready at creation time
		Scaleform.SFDisplayInfo info = this.movie.GetDisplayInfo();
		info.Visible = isVisible;
		this.movie.SetDisplayInfo(info);
		isMovieReady = true;
		this.movie.Invoke("setText", new object[] { Strings.cancel});
		this.movie.Invoke("showUI", new object[] { });
		PlayerData playerData = GameData.Instance.GetPlayerData();
		CallScaleformMethod("setNumberOfCoins", new object[] { playerData.TotalCoins });
		CallScaleformMethod("setNumberOfBerries", new object[] { playerData.TotalPremiumCurrency });
		UnityEngine.Debug.Log("DressHUD - Booster Shop");
		parent.setScaleformState (ScaleformUI.gameStates.DressHUD);  
	}
	
	public void ReturnToMap(int param)
	{
		// Only raises the flag; it is never lowered here.
		if (!GameData.Instance.ReturnToMap)
		{
			GameData.Instance.ReturnToMap = true;
		}
	}

	
	public void BuyCoins(int param)
	{	
		// Popup details are set before the popup screen is shown and the currency shop is opened
		// on it.
		parent.SetPopupDetails(PopUps.Popup.CurrencyShop, PopUps.CurrencyType.Coins);
		parent.ShowUI(ScaleformUI.UIScreen.PopUps);
		parent.ShowCurrencyShop(PopUps.CurrencyType.Coins, false);
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
	}
	
	public void BuyBerries(int param)
	{
		parent.SetPopupDetails(PopUps.Popup.CurrencyShop, PopUps.CurrencyType.Premium);
		parent.ShowUI(ScaleformUI.UIScreen.PopUps);
		parent.ShowCurrencyShop(PopUps.CurrencyType.Premium, false);
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
	}
	
	public void BuyClothing(int param)
	{
		PurchaseClothing = true;
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
	}
	
	public void ShowAll(int param)
	{
		WardrobeFilter = 0;
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
	}
	
	public void ShowPurchased(int param)
	{
		WardrobeFilter = 1;
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
	}
	
	public void ShowNonPurchased(int param)
	{
		WardrobeFilter = 2;
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
	}
	
	public void ShowNewItems(int param)
	{
		WardrobeFilter = 3;
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
	}
	
	public void OnExitBuyBtnPressed(int param)
	{
		CancelClothing = true;
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
	}
	
	public bool CallScaleformMethod(string methodToInvoke)
	{
		if (isMovieReady)
		{
			movie.Invoke(methodToInvoke, new object[] { });
			return true;
		}
		else
		{
			return false;
		}
	}
	
	/// <summary>
	/// A null argument array falls back to the no-argument overload; both return false without
	/// calling while the movie is not ready.
	/// </summary>
	public bool CallScaleformMethod(string methodToInvoke, params object[] objs)
	{
		if (objs == null)
		{
			return CallScaleformMethod(methodToInvoke);
		}
		else
		{
			if (isMovieReady)
			{
				movie.Invoke(methodToInvoke, objs);
				return true;
			}
			else
			{
				return false;
			}
		}
	}
	#endregion
	
	#region Properties
	public ScaleformUI.UIScreen UIType
	{
		get
		{
			return ScaleformUI.UIScreen.GameQuickNav;
		}
	}
	
	public bool isReady
	{
		get
		{
			return isMovieReady;
		}
	}
	
	public bool IsVisible
	{
		get
		{
			return isVisible;
		}
		// The value is stored even before the movie exists; OnSWFAwakeCallback applies it when the
		// movie wakes.
		set
		{
			isVisible = value;
			if (movie != null)
			{
				Scaleform.SFDisplayInfo info = movie.GetDisplayInfo();
				info.Visible = isVisible;
				movie.SetDisplayInfo(info);
			}
		}
	}
	
	public bool AcceptInput
	{
		get
		{
			return IsFocused;
		}
		set
		{
			IsFocused = value;
		}
	}
	#endregion
	
	#region Base Class Overrides
	/// <summary>
	/// Mouse and touch input follow focus, which the constructor sets to true.
	/// </summary>
	public override bool AcceptMouseEvents () 
	{
		return IsFocused;
	}
	
	public override bool AcceptTouchEvents () 
	{
		return IsFocused;
	}
	#endregion
}
