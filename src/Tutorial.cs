/*
 * Wraps a Scaleform movie for the tutorial overlay screen, carrying calls from its ActionScript
 * into the game and from the game into the movie. The movie's root value only arrives in
 * OnSWFAwakeCallback. Until then, visibility changes are stored and applied there, and
 * CallScaleformMethod refuses to invoke anything. CloseMenu hands closing back to the owning
 * ScaleformUI. Whether the movie accepts mouse or touch input follows its focus, which starts off.
 */
using UnityEngine;
using Scaleform;

public class Tutorial : Movie, IScaleformCallInvoker
{
	protected bool isVisible = false;
	protected bool isMovieReady = false;
	protected ScaleformUI parent;
	protected Value movie;
	
	
	/// <summary>
	/// Starts unfocused, so AcceptMouseEvents and AcceptTouchEvents report false until AcceptInput
	/// is set to true.
	/// </summary>
	public Tutorial(ScaleformUI parent,SFManager sfmgr, SFMovieCreationParams cp):base(sfmgr, cp)
	{
		this.parent = parent;
		this.SFMgr = sfmgr;
		SetFocus(false);
		
	}
#region SETUP/INIT
	//=============================================================================================================================
	//_SETUP/INIT
	//=============================================================================================================================
	public void OnSWFAwakeCallback(Value movie)
	{
		// Keeps the root so later Invoke and SetDisplayInfo calls have a target, then pushes the
		// visibility IsVisible held before the movie loaded.
		this.movie = movie;
		SFDisplayInfo df = this.movie.GetDisplayInfo();
		df.Visible = isVisible;
	    this.movie.SetDisplayInfo(df);
		
		isMovieReady = true;
	}
#endregion
	
	
#region CALLBACKS
	//=============================================================================================================================
	//_CALLBACKS
	//=============================================================================================================================
	//called from as3 scripts
	public void OnMenuEnterScene(int param)
	{
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_ViewChange, 0);
		
	}
	/// <summary>
	/// Clears the parent's tutorial and veil flags as well as hiding the screen, so the parent's
	/// state matches what is shown.
	/// </summary>
	public void CloseMenu(int param)
	{
		parent.HideUI(ScaleformUI.UIScreen.Tutorial);
		parent.IsTutorialVisible = false;
		parent.IsVeilVisible = false;
	}
	public void PlayButtonSound(int param)
	{	
		//No mouse events. must register.
		GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button, 0);
		parent.RegisterScaleformTouch(this);	
	}
#endregion
	
	//=============================================================================================================================
	//_PUBLIC INTERFACE
	//=============================================================================================================================
#region INTERFACE From IScaleformCallInvoker
	public ScaleformUI.UIScreen UIType { get{return ScaleformUI.UIScreen.Tutorial; } }
	
	public bool CallScaleformMethod(string methodToInvoke)
	{
		if(isMovieReady)
		{
			this.movie.Invoke(methodToInvoke, new object[0]);
			return true;
		}
		return false;
	}
	/// <summary>
	/// A null argument array falls back to the no-argument overload; both return false without
	/// invoking while the movie is not ready.
	/// </summary>
	public bool CallScaleformMethod(string methodToInvoke, params object[] objs)
	{
		if(objs==null)
			return CallScaleformMethod(methodToInvoke);
	
		if(isMovieReady)
		{
			this.movie.Invoke(methodToInvoke, objs);
			return true;
		}
		return false;
	}
#endregion	

	public bool isReady
	{
		get{ return isMovieReady; }
	}
	public bool IsVisible
	{
		get
		{
			return isVisible;
		}
		set
		{
			// The value is kept even before the movie exists, and OnSWFAwakeCallback applies it
			// once the movie is ready.
			isVisible = value;
			
			if(movie!=null)
			{
				SFDisplayInfo df = movie.GetDisplayInfo();
				df.Visible = isVisible;
			    movie.SetDisplayInfo(df);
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
	
	public override bool AcceptMouseEvents()
	{
		return IsFocused;
	}
	
	public override bool AcceptTouchEvents()
	{
		return IsFocused;
	}
}
