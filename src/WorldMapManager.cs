/*
 * The world map scene's controller, on the object named "World Map Manager". Map buttons ask it
 * whether the map tutorial lets a level be chosen and tell it when one was; a touched gate
 * (blocker) asks it to offer the gate's unlock; GameData asks it to rebuild the markers when the
 * hammers change. Gate g holds back map zone g + 1 and needs zone g's itemsRequired hammers.
 */
using UnityEngine;

public class WorldMapManager : MonoBehaviour {
	public MapButtonManager mapButtonManager;

	//	Seconds to the next challenge level when the map was last reset.
	public int PrevTimeToNextChallenge;

	private TutorialDialog GetTutorial()
	{
		GameObject tutorialDialogObj = GameObject.Find("Tutorial Dialog");
		return (tutorialDialogObj == null ? null : tutorialDialogObj.GetComponent<TutorialDialog>());
	}

	public void ResetMap()
	{
		if (mapButtonManager != null)
		{	mapButtonManager.Reset();	}
	}

	public bool CanUseMapButton(int levelNumber)
	{
		TutorialDialog tutorial = GetTutorial();
		return (tutorial == null || tutorial.CanUseMapButton(levelNumber));
	}

	public void DismissTutorialOnLevelSelect()
	{
		TutorialDialog tutorial = GetTutorial();
		if (tutorial != null)
		{	tutorial.ProcessDismiss(TutorialData.DismissType.selectLevel);	}
	}

	public void AttemptToUnlockLevelGate(int blockerIndex)
	{
		TutorialDialog tutorial = GetTutorial();
		if (tutorial != null)
		{
			if (!tutorial.CanUseGate(blockerIndex))
			{	return;	}
			tutorial.ProcessDismiss(TutorialData.DismissType.gateTouched);
		}
		GameData data = GameData.Instance;
		if (blockerIndex < 0 || blockerIndex + 1 < data.GetFirstLockedGate())
		{	return;	}
		ScaleformUI ui = data.GetComponent<ScaleformUI>();
		ui.SetReqNumOfHammers(data.GetPlayerData().numHammers, MapZoneData.getData(blockerIndex).itemsRequired);
		ui.ShowPopup(PopUps.Popup.LevelGate, this);
	}
}
