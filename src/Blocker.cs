/*
 * A SpriteButton with a stay-on-clear flag, a standing point and a runtime index.
 */
using UnityEngine;
using System;

public class Blocker : SpriteButton 
{
	public bool StayOnClear = false;//If we step on it, blocker stays in place.
	public Transform StandingPoint;
	
	//created dynamically
	[NonSerialized]
	public int index;
}
