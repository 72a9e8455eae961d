/*
 * One character model's animation choices, filled in the inspector of AnimationHelper. Arrays of
 * states are indexed by EMivilinState, arrays of triggers by EMivilinAnimTrigger, and TouchTriggers
 * by ELevelType and then by touch area. The field names are the serialized names of the prefab
 * data, so they must not change.
 */
using UnityEngine;

[System.Serializable]
public class AnimationSetup {

	/// <summary>
	/// A set of interchangeable animations; GetRandomAnim picks one of them at random.
	/// </summary>
	[System.Serializable]
	public class AnimList {
		public AnimationManager.LorvalorAnimState[] anims = new AnimationManager.LorvalorAnimState[0];

		public AnimationManager.LorvalorAnimState GetRandomAnim()
		{
			return anims[Random.Range(0, anims.Length)];
		}
	}

	/// <summary>
	/// A count range; callers draw from it with the integer Random.Range.
	/// </summary>
	[System.Serializable]
	public class CountRange {
		public int min;
		public int max;
	}

	/// <summary>
	/// The trigger fired by a touch on each touch area.
	/// </summary>
	[System.Serializable]
	public class TouchTriggerList {
		public EMivilinAnimTrigger[] Triggers = new EMivilinAnimTrigger[0];
	}

	public AnimationManager.LorvalorAnimState[] IdleAnimations = new AnimationManager.LorvalorAnimState[0];
	public AnimList[] IdleRandomAnimations = new AnimList[0];
	public AnimList[] IdleRandomRareAnimations = new AnimList[0];
	public CountRange IdleRandomRange = new CountRange();
	public CountRange IdleRandomRareRange = new CountRange();
	public AnimList[] TriggeredAnimations = new AnimList[0];
	public AnimList[] TriggeredRareAnimations = new AnimList[0];
	public CountRange[] TriggeredRareRange = new CountRange[0];
	public TouchTriggerList[] TouchTriggers = new TouchTriggerList[0];
}
