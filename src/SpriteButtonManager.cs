/*
 * Tracks one finger over sprite buttons. A touch that begins on a SpriteButton presses it, and
 * lifting over the same button releases it and plays the button sound. A cancelled touch or a
 * second finger cancels the press. Only buttons whose ButtonLayer matches the manager's are
 * pressed or released.
 */
using UnityEngine;

public class SpriteButtonManager : MonoBehaviour 
{
	public int ButtonLayer = 0;
	
	protected SpriteButton currentButton;
	
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	protected virtual void Update() 
	{
		/***************************/
		//Touch System; Controls the input and events of mobile
		/***************************/
		if(Input.touchCount==1) //MOBILE
		{
			Touch touch = Input.GetTouch(0);
			
			if(currentButton == null &&
				(touch.phase == TouchPhase.Began) )
			{
				TouchDown(touch.position);
			}else if(currentButton != null)
			{
				if(touch.phase == TouchPhase.Ended)
				{
					TouchUp(touch.position);
				}else if(touch.phase == TouchPhase.Canceled)
				{
					TouchCancel();
				}
			}
		}else if(currentButton != null && Input.touchCount > 1)
		{
			TouchCancel();
		}
	}
	
	#region TOUCH EVENTS
	protected virtual void TouchDown(Vector2 inputPos)
	{
		//Determine which button we hit
		currentButton = HitObject(inputPos);
		
		
		if(currentButton != null)
		{
			if(currentButton.ButtonLayer == ButtonLayer)
			{
				currentButton.ButtonDown();
			}
		}
	}
	
	
	
	protected virtual void TouchUp(Vector2 inputPos)
	{
		SpriteButton btn = HitObject(inputPos);
		
		if(currentButton == btn)
		{
			if(currentButton.ButtonLayer == ButtonLayer)
			{
				currentButton.ButtonUp();
				GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button, 0);
			}
		}
		TouchCancel();
		
	}
	
	protected virtual void TouchCancel()
	{
		if(currentButton != null)
			currentButton.ButtonCancel();
		currentButton = null;
	}
	#endregion
	
	/// <summary>
	/// Returns the SpriteButton on the first 3D collider under the touch, or null when nothing is
	/// hit or the object has none.
	/// </summary>
	protected SpriteButton HitObject(Vector2 inputPos)
	{
		GameObject hitObj = null;
		
		Ray ray = Camera.main.ScreenPointToRay( new Vector3(inputPos.x, inputPos.y, Camera.main.nearClipPlane) );
		RaycastHit hit;
		
		if(Physics.Raycast(ray, out hit))
		{
			hitObj = hit.collider.gameObject;
		}
		
		inputPos = Vector2.zero;
		
		if(null != hitObj)
		{
			SpriteButton button = hitObj.GetComponent<SpriteButton>();
			return button;
		}
		
		return null;
	}
}
