/*
 * Moves anchored UIButtons to the screen edges once, at Start. TetheredScreenMin and
 * TetheredScreenMax give the screen edges each button was placed against. The button is shifted by
 * the gap between those and the camera's real edges, so it keeps its distance from the chosen edge
 * or corner on any screen size. The list comes from the inspector or, with FindButtonsOnStart,
 * from the scene.
 */
using UnityEngine;


public class UIButtonManager : SpriteButtonManager 
{
	public enum EAnchor{
		None,
		BottomRight,
		Bottom,
		BottomLeft,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right
	}
	
	public UIButton[] ButtonList;
	public bool FindButtonsOnStart;
	
	public Camera UICamera;
	
	
	public virtual void Start()
	{
		if(UICamera == null)
		{
			UICamera = Camera.main;
		}
		
		Vector3 minTouch = UICamera.ScreenToWorldPoint( new Vector3( 0, 0 ,1) );
		Vector3 maxTouch = UICamera.ScreenToWorldPoint( new Vector3( UICamera.pixelWidth, UICamera.pixelHeight ,1) );
		
		if(FindButtonsOnStart)
		{
			ButtonList = FindObjectsOfTypeArray<UIButton>(this);
		}
		
		foreach(UIButton btn in ButtonList)
		{
			if(btn.Anchor != EAnchor.None)
			{
				Vector3 adjustment = Vector3.zero;
				
				
				// Example for BottomLeft: tethered min (-4, -3) and real screen min (-5, -3.5)
				// shift the button by (-1, -0.5). Single-edge anchors leave the other axis
				// unchanged.
				switch(btn.Anchor)
				{
				case EAnchor.BottomRight:
					adjustment = new Vector3(maxTouch.x - btn.TetheredScreenMax.x, minTouch.y - btn.TetheredScreenMin.y, 0);
					break;
				case EAnchor.Bottom:
					adjustment = new Vector3(					 0				 , minTouch.y - btn.TetheredScreenMin.y, 0);
					break;
				case EAnchor.BottomLeft:
					adjustment = new Vector3(minTouch.x - btn.TetheredScreenMin.x, minTouch.y - btn.TetheredScreenMin.y, 0);
					break;
				case EAnchor.Left:
					adjustment = new Vector3(minTouch.x - btn.TetheredScreenMin.x, 					0, 				0);
					break;
				case EAnchor.TopLeft:
					adjustment = new Vector3(minTouch.x - btn.TetheredScreenMin.x, maxTouch.y - btn.TetheredScreenMax.y, 0);
					break;	
				case EAnchor.Top:
					adjustment = new Vector3(					0, maxTouch.y - btn.TetheredScreenMax.y, 0);
					break;
				case EAnchor.TopRight:
					adjustment = new Vector3(maxTouch.x - btn.TetheredScreenMax.x, maxTouch.y - btn.TetheredScreenMax.y, 0);
					break;
				case EAnchor.Right:
					adjustment = new Vector3(maxTouch.x - btn.TetheredScreenMax.x,					0,				0);
					break;
				}

				btn.transform.localPosition += adjustment;
			}
		}
	}
	
	public T FindObjectOfTypeSingle<T>(UnityEngine.Object unityObject) where T: UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectOfType(typeof(T)) as T;
	}
	
	public T[] FindObjectsOfTypeArray<T>(UnityEngine.Object unityObject) where T: UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectsOfType(typeof(T)) as T[];
	}
}
