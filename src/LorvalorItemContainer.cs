/*
 * Animates a collectible item in one of two modes chosen by state, and both modes pause while
 * sleepTime counts down. In Display the item scales in x and y from startScale to endScale and
 * slides by moveOffset over startLifeTime seconds. In Eating it returns toward startScale over
 * eatSteps bites of eatTime seconds each, then drops to zero scale. Setting finished stops further
 * change until InitializeState resets scale, step count and state.
 */
using UnityEngine;

public class LorvalorItemContainer : MonoBehaviour {
	public float lifeTime;
	public float startLifeTime;
	public float eatTime = 1.0f;
	public float sleepTime;
	public int currentEatStep;
	public int eatSteps = 4;
	public float startScale;
	public float endScale = 1.0f;
	Vector3 startPosition;
	public Vector3 moveOffset;
	public bool finished;
	public LorvalorItemState state;

	// Use this for initialization
	void Start () {
		startPosition = transform.localPosition;
	}
	
	// Update is called once per frame
	void Update () {
		if( sleepTime > 0.0f )
		{
			sleepTime -= Time.deltaTime;
		}
		else
		{
			switch( state )
			{
				case LorvalorItemState.Display:
					if( lifeTime <= startLifeTime && startLifeTime > 0.0f && !finished )
					{
						// step runs from 0 to 1; for example, lifeTime 0.5 of startLifeTime 1.0,
						// with scales 0 and 1, gives scale 0.5 and half of moveOffset.
						float step = lifeTime / startLifeTime;
						Vector3 newScale = transform.localScale;
						newScale.x = startScale + ((endScale - startScale) * step);
						newScale.y = startScale + ((endScale - startScale) * step);
						transform.localScale = newScale;
						
						Vector3 newPosition = transform.localPosition;
						newPosition = startPosition + (moveOffset * step);
						transform.localPosition = newPosition;
						
						lifeTime += Time.deltaTime;
					}
					else
					{
						if( lifeTime > startLifeTime )
							finished = true;
					}
				break;
				
				case LorvalorItemState.Eating:
				
					if( lifeTime <= eatTime && eatTime > 0.0f && !finished)
					{
						float step = lifeTime / eatTime;
						// Scale changes only in the last quarter of each bite, where the factor
						// rises from currentEatStep/eatSteps to (currentEatStep+1)/eatSteps; for
						// example, eatSteps 4, currentEatStep 1 and step 0.875 give 0.25 +
						// 0.125*4*0.25 = 0.375.
						if( step >= 0.75f )
						{
							//a quarter of each eat intermediate step will only playback the current scaling
							//octave phase without adding the whole logarithmic step value.
							Vector3 newScale = transform.localScale;
							float newScaleValue = endScale + ( (startScale - endScale) * ( (float) currentEatStep / eatSteps + (step - 0.75f) * 4.0f * ( 1f/eatSteps) )) ;
							newScale.x = newScaleValue;
							newScale.y = newScaleValue;
							transform.localScale = newScale;
						}
						lifeTime += Time.deltaTime;
					}
					else
					{
						if( lifeTime > eatTime && !finished )
						{
							// Each bite that runs past eatTime advances the step and restarts
							// lifeTime; the last bite hides the item at zero scale.
							currentEatStep++;
							if( currentEatStep >= eatSteps )
							{
								Vector3 newScale = transform.localScale;
								float newScaleValue = 0;
								newScale.x = newScaleValue;
								newScale.y = newScaleValue;
								transform.localScale = newScale;
								lifeTime = 0.0f;
								finished = true;
							}
							else
							{
								lifeTime = 0.0f;
							}
						}
					}
				break;
			}
		}
	}
	
	public void InitializeState()
	{
		Vector3 newScale = transform.localScale;
		newScale.x = startScale;
		newScale.y = startScale;
		transform.localScale = newScale;
		transform.localPosition = startPosition;
		finished = false;
		currentEatStep = 0;
		state = LorvalorItemState.Display;
	}
}
