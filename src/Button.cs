/*
 * Marks a scene object as pressed when it is clicked, but not when the Scaleform UI overlay sits
 * under the pointer.
 */
using UnityEngine;

public class Button : MonoBehaviour
{
	public bool pressed = false;
	private ScaleformUI sfUI;
	
	public AudioClip pressSound;
	
	// Use this for initialization
	void Start ()
	{
		sfUI = GameData.Instance.GetComponent<ScaleformUI>();
	}
	
	void OnMouseDown()
	{	
		if(sfUI != null)
		{
			// A hit on the overlay means the UI took the click, so the object underneath ignores
			// it.
			if(!sfUI.GetSFManager().DoHitTest(Input.mousePosition.x, Input.mousePosition.y))
			{
				Debug.Log(gameObject.name + " Pressed");	
				if(pressSound != null && GameData.Instance.Prefs.IsSFXEnabled)
				{
					AudioSource.PlayClipAtPoint(pressSound, Camera.main.transform.position);
				}
				// This class only ever sets the flag to true; it stays set until other code clears
				// it.
				pressed = true;
			}
		}
	}
}
