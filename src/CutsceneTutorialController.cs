/*
 * Plays a tutorial cutscene. On wake it spawns the music and ambience prefabs and switches each on
 * or off from the player's audio preferences. On start it picks the tutorial to load from a
 * one-shot player variable, then swaps the HUD for a skip button. Each frame it waits for the
 * dialog to finish, then clears the overlay UI and loads the MatchThree scene.
 */
using UnityEngine;

public class CutsceneTutorialController : MonoBehaviour
{
	public TutorialDialog tutorialDialog;
	
	private ScaleformUI scaleform;
	
	public GameObject musicTrack;

	public GameObject ambienceTrack;

	void Awake()
	{		
		if (musicTrack != null)
		{
			GameObject music = (GameObject)Instantiate(musicTrack);
			AudioSource musicAudioSource = music.GetComponent<AudioSource>();
			// Music follows the music preference, while the ambience below follows the SFX
			// preference; each prefab must carry an AudioSource.
			musicAudioSource.enabled = GameData.Instance.Prefs.IsMusicEnabled;
		}
		if (ambienceTrack != null)
		{
			GameObject ambience = (GameObject)Instantiate(ambienceTrack);
			AudioSource ambientAudioSource = ambience.GetComponent<AudioSource>();
			ambientAudioSource.enabled = GameData.Instance.Prefs.IsSFXEnabled;
		}
	}
	
	void Start()
	{
		int cinematicId = 1;
		string tutorialId = cinematicId.ToString();
		// The variable is cleared right after it is read, so the next visit starts from "1" again;
		// if the read throws, tutorialId and cinematicId keep that default.
		try {
			tutorialId = GameData.Instance.GetPlayerData().GetTutorialVariable("cinematicId");
			GameData.Instance.GetPlayerData().SetTutorialVariable("cinematicId", null);
			cinematicId = int.Parse(tutorialId);
		} catch (System.Exception) {			
		}

		tutorialDialog.LoadTutorial("Cinematic" + tutorialId);

		this.scaleform = GameData.Instance.GetComponent<ScaleformUI> ();
		if (scaleform) {
			scaleform.HideUI (ScaleformUI.UIScreen.GameHUD);
			scaleform.ShowSkipButton (true, true);
		}

		GameData gameData = GameData.Instance;
		gameData.lastLoadedCinematic.cinematicId = cinematicId;
		gameData.lastLoadedCinematic.skipped 	 = false;		
	}
	
	void Update()
	{
		// The hand-off runs only while the tutorial screen is still active and the dialog reports
		// it has finished, and once: the scene lives on for a few frames of the load it starts.
		if (tutorialDialog.isFinished() && scaleform.IsUIActive(ScaleformUI.UIScreen.Tutorial) && !scaleform.LoadingNewScene) {		
			try {
				scaleform.HideUI(ScaleformUI.UIScreen.PopUps);
				scaleform.ShowSkipButton(false, true);
				if (scaleform.IsPopupActive()) {
					scaleform.HidePopup();
				}
				GameData.Instance.LoadSceneFromScaleform("MatchThree");
			} catch (System.Exception e) {
				Debug.LogError ("Failed to load MatchThree scene: " + e.Message);
			}
		}
	}	
}
