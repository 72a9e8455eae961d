/*
 * Moves a finger sprite in a loop along waypoints taken from a TutorialData record.
 * UpdateWithTutorialData creates the finger from the prefab on first use, sets its rotation and
 * scale, and copies the positions and travel times. Update then moves it smoothly between
 * consecutive waypoints and from the last one back to the first. Stop destroys the finger and
 * drops the path, so Update returns at once.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class FloatingSprite : MonoBehaviour
{
	private List<Vector3> positions;
	private int initPositionIndex;
	public GameObject finger;
	private float[]  travelTimeToNextPosition;
	private float currentTime;
	public GameObject prefab;
	private Vector3 originalFingerScale;

	// Use this for initialization
	void Start () 
	{
		initPositionIndex = 0; 
		currentTime = 0.0f; 
	}

	/// <summary>
	/// Only records with more than one travel time set up a new path. Any other record just resets
	/// the index and timer, and the previous path starts again from its first leg.
	/// </summary>
	public void UpdateWithTutorialData(TutorialData.Data tutorialData)
	{
		if(tutorialData != null)
		{
			initPositionIndex = 0;
			currentTime = 0.0f;
			
			if(tutorialData.fingerTravelTime__count > 1)
			{
				if(finger == null)
				{
					finger = (GameObject)Instantiate(prefab);
                    // Initial scale is set in prefab (and travel vector)
                    originalFingerScale = finger.transform.localScale;

					// Finger has scaled slightly up so put it in tutorial layer
					finger.renderer.sortingLayerName = "ForeEffect";
				}
				if(finger == null)
				{
					Debug.Log("Failed to instantiate finger prefab");
				}
				else
				{
                    finger.transform.rotation = tutorialData.fingerRotation.Length == 3 ? Quaternion.Euler(tutorialData.fingerRotation[0],tutorialData.fingerRotation[1],tutorialData.fingerRotation[2]) : Quaternion.identity;
				
					positions = new List<Vector3>();
					for (int i = 0; i < tutorialData.fingerTravelTime__count; i++)
					{
						// Waypoint i reads fingerPositions at i*3, i*3+1 and i*3+2, so two travel
						// times need six floats.
						positions.Add(new Vector3(tutorialData.fingerPositions[i*3],tutorialData.fingerPositions[i*3+1],tutorialData.fingerPositions[i*3+2]));
					}
					
					travelTimeToNextPosition = new float[tutorialData.fingerTravelTime__count];
					for (int i = 0; i < tutorialData.fingerTravelTime__count; i++)
					{
						travelTimeToNextPosition[i] = tutorialData.fingerTravelTime[i];
					}
				
					finger.transform.position = positions.ElementAt(0); 
				}
				// Scales relative to the prefab; a fingerScale of 1.5 makes the finger one and a
				// half times the prefab's size.
				finger.transform.localScale = originalFingerScale * tutorialData.fingerScale;
			}
		}
	}
	
	public void Stop()
	{
		initPositionIndex = 0;
		currentTime = 0.0f; 
		
		if(finger != null)
		{		
			Destroy(finger);
			finger = null;
		}
		
		if (positions != null)
		{		
			positions.Clear();
			positions = null;
			travelTimeToNextPosition = null;
		}
	}

	//-Update is called once per frame
	void Update () 
	{
		if(positions == null)
		{
			//-error case
			return;
		}
		
		int numberOfPositions = positions.Count;
		if (numberOfPositions > 1) // a single position has nothing to travel between
		{
			// At the last waypoint, the last travel time covers the move back to the first one;
			// when it ends, the cycle restarts at index 0.
			if (initPositionIndex >= numberOfPositions-1)
			{
				float travelTime = travelTimeToNextPosition[numberOfPositions-1];
				if (currentTime < travelTime)
				{
					currentTime += Time.deltaTime;
					// currentTime/travelTime can go past 1 on the final frame, and Vector3.Lerp
					// clamps it to 1.
					finger.transform.position = Vector3.Lerp(positions.ElementAt(numberOfPositions-1), positions.ElementAt(0), currentTime/travelTime);
				}
				else
				{
					currentTime = 0.0f; 
					initPositionIndex = 0;
					finger.transform.position = positions.ElementAt(0); 
				}
			}
			else
			{
				float travelTime = travelTimeToNextPosition[initPositionIndex];
				if (currentTime < travelTime)
				{
					currentTime += Time.deltaTime;
					finger.transform.position = Vector3.Lerp(positions.ElementAt(initPositionIndex), positions.ElementAt(initPositionIndex + 1), currentTime/travelTime);
				}
				else
				{
					// With three points and times [1, 2, 1.5], the finger moves 0→1 in 1s, 1→2 in
					// 2s and 2→0 in 1.5s, then repeats.
					currentTime = 0.0f; 
					initPositionIndex++;
					finger.transform.position = positions.ElementAt(initPositionIndex); 
				}
			}
		}
	}
}
