/*
 * Changes scenes behind a Scaleform loading screen. The coroutine loadScene(string) marks the UI
 * as loading, shows the Loading screen with a tip at 0%, and closes any popup. It then passes
 * through EmptyScene, unloads the screens the target does not use and waits until they are gone,
 * and creates the screens the target needs. Finally it loads the level asynchronously while
 * reporting progress, saves the game and hides the loading screen. IsLoadInProgress reports a flag
 * that is set only during that asynchronous load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LoadingScreen : MonoBehaviour {
	
	public Texture2D loadingImage;
	ScaleformUI sfUI;

	bool loadInProgress;

	void Awake()
	{
	}
	// Use this for initialization
	void Start () {
		// loadScene(string) fetches this again if it runs before Start.
		sfUI = GameData.Instance.GetComponent<ScaleformUI>();
	}

	public void SetLoadingImage(Texture2D loadingImage)
	{
		this.loadingImage = loadingImage;
		this.guiTexture.texture = this.loadingImage;
	}

	/// <summary>
	/// Shows the GUI texture only while the level loads; yielding the AsyncOperation resumes the
	/// coroutine once loading completes.
	/// </summary>
	public IEnumerator loadScene(int levelIndex)
	{
		guiTexture.enabled = true;
        AsyncOperation async = Application.LoadLevelAsync(levelIndex);
        yield return async;
		guiTexture.enabled = false;
	}
	
	public IEnumerator loadScene(string levelName)
	{
		if(sfUI == null)
			sfUI = GameData.Instance.GetComponent<ScaleformUI>();

		sfUI.LoadingNewScene = true;

		Debug.LogError("Loading Scene Starting  - Switch state");
		sfUI.setScaleformState( ScaleformUI.gameStates.Loading );

		sfUI.UpdateGameTip();
		sfUI.SetLoadingPercentage ( 0 );

		// Each single-pass loop yields one frame, so the state switch and then the Loading screen
		// take effect before the next step.
		for( int i =0 ; i < 1 ; ++i )
			yield return true;

		sfUI.ShowUI( ScaleformUI.UIScreen.Loading );

		for( int i = 0 ; i < 1 ; ++i )
			yield return true;

		GameData.Instance.JustCompletedLevel = false;
		GameData.Instance.cinematicNoLoadScreen = false;

		if( sfUI.IsPopupActive() )
		{
			sfUI.HidePopup();
			
			// Waits both for the popup to close and for its hide animation to end.
			while( sfUI.IsPopupActive() || !sfUI.IsPopupAnimFinished )
				yield return true;
		}
		
		// Replaces the current level with EmptyScene, then unloads the screens the target scene
		// does not use; scene names not listed here unload nothing.
		Application.LoadLevel("EmptyScene");
		 switch (levelName) 
		 {
        	case "Cinematic01":
			case "Cinematic02":
			case "Cinematic03":
			case "Cinematic04":
			case "Cinematic05":
			case "Cinematic06":
			case "Cinematic07":
			case "Cinematic08":
			case "Cinematic09":
			case "Cinematic10":
				sfUI.UnloadUI( ScaleformUI.UIScreen.GameHUD );
				sfUI.UnloadUI( ScaleformUI.UIScreen.LevelWindows );
				sfUI.UnloadUI( ScaleformUI.UIScreen.MapHUD );
				sfUI.UnloadUI( ScaleformUI.UIScreen.GameQuickNav );
				// Unloading is not immediate, so the coroutine yields every frame until
				// DoesUIExist reports all four screens gone.
				while( sfUI.DoesUIExist( ScaleformUI.UIScreen.GameHUD ) || 
						sfUI.DoesUIExist( ScaleformUI.UIScreen.LevelWindows ) || 
						sfUI.DoesUIExist( ScaleformUI.UIScreen.MapHUD ) ||
						sfUI.DoesUIExist( ScaleformUI.UIScreen.GameQuickNav ) )
				{
					yield return true;
				}
				break;
			case "WorldMap":
				sfUI.UnloadUI( ScaleformUI.UIScreen.GameHUD );
				sfUI.UnloadUI( ScaleformUI.UIScreen.DressHud );
				while( sfUI.DoesUIExist( ScaleformUI.UIScreen.GameHUD ) || sfUI.DoesUIExist( ScaleformUI.UIScreen.DressHud ) )
				{
					yield return true;
				}
				break;
			case "MatchThree":
				sfUI.UnloadUI( ScaleformUI.UIScreen.MapHUD );
				sfUI.UnloadUI( ScaleformUI.UIScreen.GameHUD );
				while( sfUI.DoesUIExist( ScaleformUI.UIScreen.MapHUD ) || sfUI.DoesUIExist( ScaleformUI.UIScreen.GameHUD ) )
				{
					yield return true;
				}
				break;
			case "MainMenu":
				sfUI.UnloadUI( ScaleformUI.UIScreen.GameHUD );
				sfUI.UnloadUI( ScaleformUI.UIScreen.LevelWindows );
				sfUI.UnloadUI( ScaleformUI.UIScreen.MapHUD );
				while( sfUI.DoesUIExist( ScaleformUI.UIScreen.GameHUD ) || 
						sfUI.DoesUIExist( ScaleformUI.UIScreen.LevelWindows ) || 
						sfUI.DoesUIExist( ScaleformUI.UIScreen.MapHUD ) )
				{
					yield return true;
				}
				break;
			case "CustomizationShop":
				sfUI.UnloadUI( ScaleformUI.UIScreen.GameHUD );
				sfUI.UnloadUI( ScaleformUI.UIScreen.LevelWindows );
				sfUI.UnloadUI( ScaleformUI.UIScreen.MapHUD );
				sfUI.UnloadUI( ScaleformUI.UIScreen.GameQuickNav );
				while(	sfUI.DoesUIExist( ScaleformUI.UIScreen.GameHUD ) || 
						sfUI.DoesUIExist( ScaleformUI.UIScreen.LevelWindows ) || 
						sfUI.DoesUIExist( ScaleformUI.UIScreen.MapHUD ) ||
						sfUI.DoesUIExist( ScaleformUI.UIScreen.GameQuickNav ) )
				{
					yield return true;
				}
				break;

		}

		sfUI.ClearCallQueue();

		CreateRequiredUI( levelName );

		AsyncOperation async = Application.LoadLevelAsync( levelName );
		float previousPercentage = 0.0f;

		loadInProgress = true;
			
		while (!async.isDone) 
		{
			// progress runs from 0 to 1, so 0.45 shows 45; a value is sent only when it has
			// changed and is non-zero, which keeps the 0 set earlier on screen.
			float percentage = async.progress * 100f;
			if( previousPercentage != percentage && percentage != 0.0f )
				sfUI.SetLoadingPercentage ( (int)percentage );

			previousPercentage = percentage;

			yield return true;
		}
		
		// Saves once the level has loaded, before the loading screen is hidden and LoadingNewScene
		// is cleared.
		GameData.Instance.Save( true, true, false );

		loadInProgress = false;

		sfUI.HideUI( ScaleformUI.UIScreen.Loading );

		sfUI.LoadingNewScene = false;
	}
	
	public IEnumerator loadAnimatedScene(int levelIndex, int loadScreenIndex)
	{
		// Shows the loading scene synchronously, then yields until the target level has loaded
		// asynchronously.
		Application.LoadLevel(loadScreenIndex);
        AsyncOperation async = Application.LoadLevelAsync(levelIndex);
        yield return async;
	}
	
	public IEnumerator loadAnimatedScene(string levelName, string loadScreenName)
	{
		Application.LoadLevel(loadScreenName);
        AsyncOperation async = Application.LoadLevelAsync(levelName);
        yield return async;
	}
	
	IEnumerator UpdateProgress(float progress)
	{
		Debug.LogError(progress);
		// Sends only whole multiples of 5 below 100, for example 45 but not 47.
		if(progress < 100)
		{
			if(progress%5 == 0)
			{
				sfUI.SetLoadingPercentage ( (int)progress );
			}
			yield return null;
		} 
		else 
		{
			yield return true;
		}
	}

	public bool IsLoadInProgress()
	{
		return loadInProgress;
	}

	/// <summary>
	/// Creates the screens each target scene needs, matching the unload lists in loadScene; for
	/// example, MatchThree gets GameHUD, LevelWindows and GameQuickNav, and names not listed create
	/// nothing.
	/// </summary>
	private void CreateRequiredUI( string levelName )
	{
		switch (levelName) 
		{
        	case "Cinematic01":
			case "Cinematic02":
			case "Cinematic03":
			case "Cinematic04":
			case "Cinematic05":
			case "Cinematic06":
			case "Cinematic07":
			case "Cinematic08":
			case "Cinematic09":
			case "Cinematic10":
				sfUI.CreateUI( ScaleformUI.UIScreen.PopUps );
			break;

			case "WorldMap":
				sfUI.CreateUI( ScaleformUI.UIScreen.MapHUD );
				sfUI.CreateUI( ScaleformUI.UIScreen.LevelWindows );
				sfUI.CreateUI( ScaleformUI.UIScreen.GameQuickNav );
			break;
			
			case "MatchThree":
				sfUI.CreateUI( ScaleformUI.UIScreen.GameHUD );
				sfUI.CreateUI( ScaleformUI.UIScreen.LevelWindows );
				sfUI.CreateUI( ScaleformUI.UIScreen.GameQuickNav );
			break;

			case "MainMenu":
				sfUI.CreateUI( ScaleformUI.UIScreen.GameQuickNav );
			break;

			case "CustomizationShop":
				sfUI.CreateUI( ScaleformUI.UIScreen.DressHud );
			break;
		}

	}
}
