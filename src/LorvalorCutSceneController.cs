/*
 * Tracks a cutscene's playback state: lookAround starts the object's animation and sets a flag,
 * and Update, while the state is Ready, waits for that animation to stop. It then moves the state
 * to Recording and clears the flag.
 */
using UnityEngine;

public class LorvalorCutSceneController : MonoBehaviour{
	//Cut Scene States
	public enum LorvalorCutSceneState
	{
		Ready,     //State before any cutscene is played
		Recording, //State while the cutscene script is running and recording animation.
		PlayBack, //State while cutscene is playing back the recorded animation sequence.
		Done  //Final state when cutscene has finished playng back recorder animation sequence.
	};
	
	public LorvalorCutSceneState LorvalorCSState;

	bool animationStarted;
	void Awake()
	{
		animationStarted = false;
	}

	// Use this for initialization
	void Start ()
	{
		LorvalorCSState = LorvalorCutSceneState.Ready;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(LorvalorCSState == LorvalorCutSceneState.Ready)
		{
			if(animationStarted)
			{
				if(animation.isPlaying == false)
				{
					LorvalorCSState = LorvalorCutSceneState.Recording;
					animationStarted = false;
				}	
			}
		}
		else if(LorvalorCSState == LorvalorCutSceneState.Recording)
		{

		}
	}
	
	/// <summary>
	/// The Ready state only advances after this is called, because Update checks the flag before it
	/// checks whether the animation has stopped.
	/// </summary>
	public void lookAround()
	{
		animation.Play();
		animationStarted = true;
	}
}
