/*
 * Ties the Chartboost session to this component's lifetime: it starts when enabled, follows app
 * pause and resume, and shuts down when disabled.
 */
using UnityEngine;

public class ChartboostRunner : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnEnable() {
		Chartboost.CBBinding.init("YOUR_CHARTBOOST_APP_ID", "YOUR_CHARTBOOST_APP_SIGNATURE");
	}

	void OnApplicationPause(bool paused) {
		// Passes the app's pause state on to the SDK.
		Chartboost.CBBinding.pause(paused);
	}

	void OnDisable() {
		// Disabling the component ends the ad session; enabling it again starts a new one.
		Chartboost.CBBinding.destroy();
	}

	void OnGUI() {
		if(GameData.Instance.IsDistribution)
		{
		}
		else
		{
			// In non-distribution builds, IMGUI controls are disabled while an ad impression is on
			// screen.
			GUI.enabled = (Chartboost.CBBinding.isImpressionVisible() ? false : true);
		}
	}

}
