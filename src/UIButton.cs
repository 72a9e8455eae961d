/*
 * A SpriteButton carrying the anchor and tethered screen edges that UIButtonManager reads.
 */
using UnityEngine;

public class UIButton : SpriteButton 
{
	public UIButtonManager.EAnchor Anchor; 
	public Vector2 TetheredScreenMin = Vector2.zero;
	public Vector2 TetheredScreenMax = Vector2.zero;
	
	void Start () {
	
	}
	
	void Update () {
	
	}
}
