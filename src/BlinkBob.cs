/*
 * Moves a sprite back and forth between its start position and start plus PeakDeltaPosition,
 * moving alpha to PeakAlpha and back in step. It moves linearly over TowardTime on the way out and
 * ReturnTime on the way back, and repeats forever. Rates come from the values seen in Start, so
 * later changes to the peak values have no effect on speed.
 */
using UnityEngine;

public class BlinkBob : MonoBehaviour {

	public Vector3 PeakDeltaPosition;
	public float PeakAlpha;
	public float TowardTime;
	public float ReturnTime;
	
	public SpriteRenderer sRenderer;

	private Vector3 peakPosition;

	private Vector3 startPosition;
	private float startAlpha;
	private Color currentColor;

	private Vector3 towardsRate; // delta position per second
	private Vector3 returnRate;

	private float towardAlphaRate;
	private float returnAlphaRate; 

	private float timer;

	// Use this for initialization
	void Start () {
		startPosition = transform.localPosition;
		peakPosition = startPosition + PeakDeltaPosition;

		currentColor = sRenderer.color;
		startAlpha = currentColor.a;
		towardAlphaRate = (PeakAlpha - startAlpha) / TowardTime;
		returnAlphaRate = (PeakAlpha - startAlpha) / ReturnTime;

		towardsRate = PeakDeltaPosition / TowardTime;
		returnRate = PeakDeltaPosition / ReturnTime;
	}
	
	// Update is called once per frame
	void Update () {
		timer += Time.deltaTime;

		// Wraps the timer into one cycle. The period check keeps a zero-length cycle from looping
		// forever.
		while(timer >= TowardTime + ReturnTime && timer > 0.0f && TowardTime + ReturnTime > 0.0f)
		{
			timer -= TowardTime + ReturnTime;
		}

		if(timer <= TowardTime)
		{
			transform.localPosition = startPosition + timer * towardsRate;

			currentColor.a = startAlpha + timer * towardAlphaRate;
			sRenderer.color = currentColor;
		}
		else
		{
			// Example: with TowardTime 1, ReturnTime 0.5 and a delta of 1 on y, at t = 1.25 the
			// sprite is 0.5 below the peak, because the return rate is 2 per second.
			transform.localPosition = peakPosition - (timer - TowardTime) * returnRate;

			currentColor.a = PeakAlpha - (timer - TowardTime) * returnAlphaRate;
			sRenderer.color = currentColor;
		}
	}
}
