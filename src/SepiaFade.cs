/*
 * Each frame sets the material's _Strength to a value that rises from 0 to 1 and falls back over
 * four seconds, using PingPong on half the elapsed time.
 */
using UnityEngine;

public class SepiaFade : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		float sepiaFactor = Mathf.PingPong (Time.time / 2f, 1.0f);
		renderer.material.SetFloat("_Strength", sepiaFactor);
	}
}
