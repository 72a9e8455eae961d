/*
 * Turns weather particle systems on and off from four flags that trigger colliders set according
 * to their tag. Awake stops any emitter already playing and warns about unassigned ones. Update
 * then plays or stops each emitter to match its flag, and the trigger callbacks set the flag for
 * the region entered and clear it for the region left.
 */
using UnityEngine;

public class ParticleManager : MonoBehaviour
{
	public bool snow = false;
	public bool rain = false;
	public bool fallingLeaves = false;
	public bool dandelion = false;
	public ParticleSystem snowEmitter;
	public ParticleSystem rainEmitter;
	public ParticleSystem fallingLeavesEmitter;
	public ParticleSystem fallingLeavesRedEmitter;
	public ParticleSystem fallingLeavesBrownEmitter;
	public ParticleSystem dandelionEmitter;

	// Use this for initialization
	void Awake ()
	{
		// Unity's bool test on an object is false when it is unassigned or destroyed, so each
		// check covers both.
		if (snowEmitter && snowEmitter.isPlaying)
		{
			snowEmitter.Stop();
		}
		else if(!snowEmitter)
		{
			Debug.LogWarning("Snow Emitter is Unassigned.");
		}
		
		if (rainEmitter && rainEmitter.isPlaying)
		{
			rainEmitter.Stop();
		}
		else if(!rainEmitter)
		{
			Debug.LogWarning("Rain Emitter is Unassigned.");
		}
		
		if (fallingLeavesEmitter != null && fallingLeavesEmitter.isPlaying)
		{
			fallingLeavesEmitter.Stop();
		}
		else if(!fallingLeavesEmitter)
		{
			Debug.LogWarning("Falling Leaves Emitter is Unassigned.");
		}
		
		if (fallingLeavesBrownEmitter != null && fallingLeavesBrownEmitter.isPlaying)
		{
			fallingLeavesBrownEmitter.Stop();
		}
		else if(!fallingLeavesBrownEmitter)
		{
			Debug.LogWarning("Falling Leaves Brown Emitter is Unassigned.");
		}
		
		if (fallingLeavesRedEmitter != null && fallingLeavesRedEmitter.isPlaying)
		{
			fallingLeavesRedEmitter.Stop();
		}
		else if(!fallingLeavesRedEmitter)
		{
			Debug.LogWarning("Falling Leaves Red Emitter is Unassigned.");
		}
		
		if (dandelionEmitter != null && dandelionEmitter.isPlaying)
		{
			dandelionEmitter.Stop();
		}
		else if(!dandelionEmitter)
		{
			Debug.LogWarning("Dandelion Emitter is Unassigned.");
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (snow && snowEmitter && snowEmitter.isStopped)
		{
			snowEmitter.Play();
		}
		else if (!snow && snowEmitter && snowEmitter.isPlaying)
		{
			snowEmitter.Stop();
		}
		
		// Unlike the other emitters, rain is played or stopped every frame without checking its
		// current state.
		if (rain && rainEmitter)
		{
			rainEmitter.Play();
		}
		else if (!rain && rainEmitter)
		{
			rainEmitter.Stop();
		}

		// Only the plain leaf emitter is checked; the brown and red ones are played and stopped
		// along with it.
		if (fallingLeaves && fallingLeavesEmitter && fallingLeavesEmitter.isStopped)
		{
			fallingLeavesEmitter.Play();
			fallingLeavesBrownEmitter.Play();
			fallingLeavesRedEmitter.Play();
		}
		else if (!fallingLeaves && fallingLeavesEmitter && fallingLeavesEmitter.isPlaying)
		{
			fallingLeavesEmitter.Stop();
			fallingLeavesBrownEmitter.Stop();
			fallingLeavesRedEmitter.Stop();
		}

		if (dandelion && dandelionEmitter && dandelionEmitter.isStopped)
		{
			dandelionEmitter.Play();
		}
		else if (!dandelion && dandelionEmitter && dandelionEmitter.isPlaying)
		{
			dandelionEmitter.Stop();
		}
	}

	void OnTriggerEnter(Collider other)
	{	
		Debug.Log("Enter the " +other.tag);
		switch (other.tag)
		{
		case "Snow Region":
			snow = true;
			break;
		case "Leaf Region":
			fallingLeaves = true;
			break;
		case "Rain Region":
			rain = true;
			break;
		case "Dandelion Region":
			dandelion = true;
			break;
		// A collider whose tag matches no region clears all four flags, stopping any weather
		// already running.
		default:
			snow = false;
			rain = false;
			fallingLeaves = false;
			dandelion = false;
			break;
		}
	}
	
	void OnTriggerExit(Collider other)
	{
		// Logs the collider's name, while the switch reads its tag.
		Debug.Log("Leaving the " +other.name);
		switch (other.tag)
		{
		case "Snow Region":
			snow = false;
			break;
		case "Leaf Region":
			fallingLeaves = false;
			break;
		case "Rain Region":
			rain = false;
			break;
		case "Dandelion Region":
			dandelion = false;
			break;
		// Leaving such a collider also clears every flag, even if a region collider still
		// overlaps.
		default:
			snow = false;
			rain = false;
			fallingLeaves = false;
			dandelion = false;
			break;
		}
	}
}
