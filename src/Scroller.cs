/*
 * Runs a two-row, sideways scrolling gallery of level buttons with a drag bar and edge masks.
 * Awake creates a fixed pool of buttons and sizes everything from the screen's world bounds, and
 * Start lays out the first columns. Update turns one-finger touches into button presses, content
 * drags or scrollbar drags. Scroll moves the shown buttons, keeps the bar in step, and swaps a
 * column of two buttons between the pool and the far side each time a full column scrolls past. An
 * unfinished tutorialDialog limits touches to highlighted objects and blocks scrolling.
 */
using UnityEngine;
using System.Collections.Generic;

public class Scroller : MonoBehaviour
{
	private Scroller currentScroller;
	protected SpriteButton currentButton;
	
	public GameObject ButtonPrefab;
	
	/// <summary>
	/// buttons is the idle pool, taken from its head and returned to its tail. activeButtons holds
	/// the shown buttons in left-to-right column order, top before bottom, and the recycling in
	/// Scroll depends on that order.
	/// </summary>
	protected List<SpriteButton> buttons = new List<SpriteButton>();
	protected List<SpriteButton> activeButtons = new List<SpriteButton>();
	
	protected int poolSize = 14;
	protected int activeSize = 10;
	
	public GameObject ScrollbarPrefab;
	protected GameObject scrollbar;
	
	protected float scrollbarMin;
	protected float scrollbarMax;
	
	protected bool isScrolling = false;
	protected bool isScrollbaring = false;
	
	private float scrollStartDistance = 0.2f;
	
	private Vector3 lastMousePos;
	private float distance;
	
	protected float spacingX = 0.05f;
	protected float spacingY = 0.05f;
	
	protected float offsetY;
	protected float offsetX;
	
	protected Vector3 buttonSize;
	
	protected int buttonCount = 21;
	
	protected float padding = 0.3f;	
	
	/// <summary>
	/// scrollInterval counts whole columns scrolled past, and scrollPosition is the leftover shift,
	/// which Scroll folds back into scrollInterval once it passes a full column. The content offset
	/// used throughout is scrollInterval * scrollIntervalSize - scrollPosition.
	/// </summary>
	private float scrollSize;
	protected float scrollPosition = 0;
	protected int scrollInterval = 0;
	protected int scrollIntervalMax = 0;
	protected float scrollIntervalSize;
	
	
	public bool ScaleToScreenWidth = false;
	
	public SpriteRenderer MaskLeft;
	public SpriteRenderer MaskRight;
	
	protected float MaskPadding= 0.27f;
	
	public TutorialDialog tutorialDialog;

	protected virtual void Awake()
	{
		Resources.UnloadUnusedAssets();
		float scale = 1.0f;
		// World-space corners of the screen at depth 1 from the main camera; widths, padding and
		// edges below are all in these units.
		Vector3 minTouch = Camera.main.ScreenToWorldPoint( new Vector3( 0, 0 ,1) );
		Vector3 maxTouch = Camera.main.ScreenToWorldPoint( new Vector3( Screen.width, Screen.height ,1) );
		Vector2 size = Vector2.zero;
		
		size.x = maxTouch.x-minTouch.x;
		size.y = maxTouch.y-minTouch.y;
		
		for(int i = 0; i < poolSize; i++)
		{
			GameObject button = (GameObject)Instantiate(ButtonPrefab);
			button.transform.parent = this.transform;
			buttons.Add(button.GetComponent<SpriteButton>());
			
			if(i == 0 && buttons[i] != null)
			{
				buttonSize = buttons[i].sRenderer.bounds.size;
			}
			
			button.transform.localScale *= scale;
		}
		
		if(ScaleToScreenWidth)
		{
			// Fits three columns and four gaps across the screen: a world width of 10, button
			// width 3 and spacing 0.05 give scale = 10 / 9.2 ≈ 1.087.
			scale = size.x / (((buttonSize.x + spacingX) * 3) + spacingX);
			
			offsetX *= scale;
			offsetY *= scale;
			
			spacingX *= scale;
			spacingY *= scale;
			
			buttonSize *= scale;
			
			foreach(SpriteButton poolButton in buttons)
			{
				if(poolButton != null)
					poolButton.transform.localScale *= scale;
			}
		}
		
		transform.localPosition = new Vector3(minTouch.x+padding, transform.localPosition.y, transform.localPosition.z);
		
		scrollIntervalSize = buttonSize.x+spacingX;
		//Load the scroll bar prefab.
		scrollbar = (GameObject) Instantiate(ScrollbarPrefab);
		scrollbar.transform.localScale *= scale;
		// The bar travels between these x values, inset from both screen edges and kept its own
		// width short of the right edge; scrollSize is the travel length that the content offset
		// is mapped onto.
		scrollbarMin = minTouch.x+spacingX+padding;
		scrollbarMax = maxTouch.x-spacingX-scrollbar.renderer.bounds.size.x-padding;
		scrollSize = scrollbarMax-scrollbarMin;
		
		Vector3 pos = new Vector3(scrollbarMin, transform.position.y - (buttonSize.y + spacingY), transform.position.z);
		scrollbar.transform.position = pos;
		scrollbar.transform.parent = this.transform;
		
		Vector3 start = new Vector3(minTouch.x-MaskLeft.bounds.size.x+MaskPadding, MaskLeft.transform.position.y, MaskLeft.transform.localPosition.z);
		MaskLeft.transform.position = start;
		
		
		start = new Vector3(maxTouch.x-MaskPadding, MaskRight.transform.position.y, MaskRight.transform.position.z);
		MaskRight.transform.position = start;
	}
	
	protected virtual void Start()
	{
		// Number of column steps the gallery can scroll: with 21 buttons and activeSize 10, (22 -
		// 8) / 2 = 7 in integer division, never below 0.
		scrollIntervalMax = Mathf.Max(0, ((buttonCount+1) - (activeSize - 2)) / 2);
		
		//Initialize first buttons
		int column, row;
		int activeLimit = Mathf.Min(buttonCount, activeSize);
		for(int i = 0; i < activeLimit; i++)
		{
			if(buttons.Count > 0 && buttons[0] != null)
			{
				// column picks the row (0 top, 1 bottom) and row picks the horizontal slot, so i =
				// 3 lands in the second slot of the lower row. Scroll places recycled buttons with
				// the same formula, including the doubled offsetX, so they line up.
				column = i % 2;
				row = i / 2;
				
				Vector3 pos = Vector3.zero;
				
				pos.x = (buttonSize.x * 0.5f)+offsetX + (row * (buttonSize.x + spacingX)) + offsetX;
				pos.y = (buttonSize.y * 0.5f) - ( column * (buttonSize.y + spacingY))+spacingY+offsetY;
				
				ActivatePoolButton(pos, activeButtons.Count, i);
			}
		}
	}
	
	protected virtual void Update()
	{
		if(isScrolling)
		{
			// Vector3.zero means no previous touch position, so the first scrolling frame only
			// records the finger and moves nothing.
			if(lastMousePos.Equals(Vector3.zero))
			{
				if(Input.touchCount==1) //MOBILE
				{
					Touch touch = Input.GetTouch(0);
					lastMousePos = Camera.main.ScreenToWorldPoint(touch.position);
				}
			}else{
				//Calculate delta!
				Vector3 mousePos = lastMousePos;
				if(Input.touchCount==1) //MOBILE
				{
					Touch touch = Input.GetTouch(0);
					mousePos = Camera.main.ScreenToWorldPoint(touch.position);
				}
				// With other than one touch, mousePos stays at the last position and the delta is
				// zero.
				Vector3 delta = mousePos - lastMousePos;
				
				lastMousePos = mousePos;
				
				Scroll(delta);
			}
		}else
		{
			//Determine distance from touch
			if(currentButton != null && !lastMousePos.Equals(Vector3.zero))
			{
				//Calculate delta!
				Vector3 delta = Vector3.zero;
				Vector3 mousePos = Vector3.zero;
				
				if(	Input.touchCount==1) //MOBILE
				{
					Touch touch = Input.GetTouch(0);
					mousePos = Camera.main.ScreenToWorldPoint(touch.position);
					delta = mousePos - lastMousePos;
				}
				
				delta.y = 0;
				delta.z = 0;
				
				if(delta.magnitude > scrollStartDistance)
				{
					
					TouchCancel();
					currentButton = null;
					
					if(this.tutorialDialog==null || this.tutorialDialog.isFinished())
					{
						isScrolling = true;
						// TouchCancel has just reset lastMousePos, so it is restored here to
						// measure the next delta from the current finger position.
						lastMousePos = mousePos;
					}	
				}
			}
		}
		
		/***************************/
		//Touch System; Controls the input and events of mobile
		/***************************/
		if(Input.touchCount==1) //MOBILE
		{
			Touch touch = Input.GetTouch(0);
			
			switch (touch.phase)
			{
				case TouchPhase.Began:
					if(currentButton == null)
					{
						TouchDown(touch.position);
					}
					
					break;
					
				case TouchPhase.Ended:
					if(currentButton != null || isScrolling)
					{
						TouchUp(touch.position);
					}
					
					TouchCancel();
					
					break;
					
				case TouchPhase.Canceled:
					TouchCancel();
					break;
				
				case TouchPhase.Moved:
					break;
					
				default:
					
					break;
			}
		}else if(Input.touchCount > 1){
			TouchCancel();
		}
	}
	#region TOUCH EVENTS
	protected virtual void TouchDown(Vector2 inputPos)
	{
		
		
		GameObject go = HitObject(inputPos);
		if(go != null)
		{
			// While a tutorial dialog is unfinished, touches on objects it does not highlight,
			// matched by GameObject name, are ignored.
			if(this.tutorialDialog!=null && !this.tutorialDialog.isFinished() && !this.tutorialDialog.ObjectHighlighted(go.name)){
				return;
			}
			
			SpriteButton button = go.GetComponent<SpriteButton>();
			//Determine which button was touched
			Scroller nextScroller = null;
			if(button == null)
			{
				nextScroller = go.GetComponent<Scroller>();
			}else if(hasButton(button)) //Verify we are in lump parent
			{
				currentButton = button;
				if(currentButton != null)
					currentButton.ButtonDown();
				
				lastMousePos = Camera.main.ScreenToWorldPoint(inputPos);
			}
			
			//Set if this scroll is being used so the other one can't be manipulated
			if(nextScroller == this)
			{
				isScrolling = true;
			}else if(nextScroller == null && go == scrollbar)
			{
				isScrolling = true;
				isScrollbaring = true;
			}
		}
	}
	
	protected virtual void TouchUp(Vector2 inputPos)
	{
		// ButtonUp fires only when the touch never became a scroll and the finger lifts over the
		// same button it pressed.
		if(!isScrolling)
		{
			GameObject go = HitObject(inputPos);
			
			if(go != null && currentButton == go.GetComponent<SpriteButton>())
			{
				currentButton.ButtonUp();
			}
		}
		
		TouchCancel();
	}
	
	void TouchCancel()
	{
		lastMousePos = Vector3.zero;
		isScrolling = false;
		isScrollbaring = false;
		if(currentButton != null)
			currentButton.ButtonCancel();
		currentButton = null;
	}
	protected GameObject HitObject(Vector2 inputPos)
	{
		GameObject hitObj = null;
		// Casts from the near clip plane through the touch point against 3D colliders and returns
		// the first object hit, or null.
		Ray ray = Camera.main.ScreenPointToRay( new Vector3(inputPos.x, inputPos.y, Camera.main.nearClipPlane) );
		RaycastHit hit;
		
		if(Physics.Raycast(ray, out hit))
		{
			hitObj = hit.collider.gameObject;
		}
		
		inputPos = Vector2.zero;
		
		if(hitObj != null)
		{
			return hitObj;
		}
		return null;
	}
	private bool hasButton(SpriteButton btn)
	{
		return activeButtons.Contains(btn);
	}
	
	#endregion
	
	/************************/
	/*! Button Pool Handler */
	/************************/
	protected virtual void ActivatePoolButton(Vector3 pos, int insertIndex, int dataIndex = 0)
	{ 
		// Takes the pool's first button, places it at the local position pos, shows it and inserts
		// it at insertIndex, or appends it when the index is past the end. This does nothing when
		// the pool is empty.
		if(buttons.Count > 0 && buttons[0] != null)
		{
			buttons[0].transform.localPosition = pos;
			buttons[0].gameObject.SetActive(true);
			
			if(insertIndex > activeButtons.Count)
			{
				activeButtons.Add(buttons[0]);
			}else{
				activeButtons.Insert(insertIndex, buttons[0]);
			}
			buttons.RemoveAt(0);
			
		}
	}
	
	protected virtual void ReleasePoolButton(int index)
	{
		// Hides the button and returns it to the pool's tail; an out-of-range index is ignored.
		if(index >= 0 && index < activeButtons.Count)
		{
			activeButtons[index].gameObject.SetActive(false);
			buttons.Add(activeButtons[index]);
			activeButtons.RemoveAt(index);
		}
	}
	
	#region SCROLLER
	/******************/
	/*! SCROLL LOGIC  */
	/******************/
	protected void Scroll(Vector3 delta)
	{
		// While the bar is dragged, delta becomes the content move that matches the bar's place.
		// Example: bar ratio 0.5, scrollIntervalSize 1 and scrollIntervalMax 7 give a target
		// offset of 3.5. From an offset of 3, the content moves by -0.5, rounded down to
		// hundredths.
		if(isScrollbaring)
		{
			Vector3 pos = new Vector3( Mathf.Clamp(scrollbar.transform.position.x+(delta.x), scrollbarMin, scrollbarMax), scrollbar.transform.position.y, scrollbar.transform.position.z);
			if(scrollIntervalMax == 0)
			{
				pos.x = scrollbarMin;
			}
			scrollbar.transform.position = pos;
			
			float dif = pos.x-scrollbarMin;
			
			float ratio = dif/scrollSize;
			float goTo = ratio * scrollIntervalSize * scrollIntervalMax;
			
			float currPosition = -scrollPosition + (scrollInterval * scrollIntervalSize);
			
			float scroll = goTo - currPosition;
			
			scroll = Mathf.Floor(scroll * 100)/100;
			
			delta.x = -scroll;
		}
		
		//CLAMP
		if( 	-1.0f * scrollPosition + (scrollInterval * scrollIntervalSize) - delta.x < 0)
		{
			delta.x = -1.0f * scrollPosition + (scrollInterval * scrollIntervalSize) - 0.01f;
		}
		// Caps the offset at scrollIntervalMax * scrollIntervalSize.
		if(scrollPosition + delta.x < 0 && scrollInterval - Mathf.FloorToInt((scrollPosition + delta.x) / scrollIntervalSize) > scrollIntervalMax)
		{
			delta.x = -1.0f * scrollPosition + -1 * (scrollIntervalMax - scrollInterval) * scrollIntervalSize;
		}
		

		//Update the scrollbar to the correct location
		if(!isScrollbaring)
		{
			UpdateScrollBar();
		}
		
		scrollPosition += delta.x;
		
		delta.y = 0;
		delta.z = 0;
		foreach(SpriteButton sButton in activeButtons)
		{
			sButton.transform.position += delta;
		}
		
		
		//Code to determine if I manage the data pool
		if(scrollPosition/scrollIntervalSize < -1 )
		{
			//Determine maximum interval
			int steps = (int)Mathf.Abs(scrollPosition / scrollIntervalSize);
			for(int i = 0; i < steps; i++)
			{
				if(scrollInterval != scrollIntervalMax-1)
				{
					if(activeButtons.Count > 0 && activeButtons[0] != null)
					{
						//Release button because it is no longer visible
						ReleasePoolButton(0);
					}
					
					if(activeButtons.Count > 0 && activeButtons[0] != null)
					{
						ReleasePoolButton(0);
					}
					if(buttons.Count > 0 && buttons[0] != null)
					{
						//Re-use button by repositioning it, act as data object
						Vector3 pos1 = Vector3.zero;
						pos1.x = (buttonSize.x * 0.5f) + offsetX + (activeSize * 0.5f * (buttonSize.x + spacingX)) + offsetX + scrollPosition;
						pos1.y = (buttonSize.y * 0.5f)+offsetY+spacingY;
						
						ActivatePoolButton(pos1, activeButtons.Count,
							(scrollInterval * 2)+activeSize);
					}
					
					if(buttons.Count > 0 && buttons[0] != null)
					{
						Vector3 pos2 = Vector3.zero;
						pos2.x = (buttonSize.x * 0.5f) + offsetX + (activeSize * 0.5f * (buttonSize.x + spacingX)) + offsetX + scrollPosition;
						pos2.y = (buttonSize.y * 0.5f) - ( (buttonSize.y + spacingY))+offsetY+spacingY;
						
						ActivatePoolButton(pos2, activeButtons.Count,
							(scrollInterval * 2)+activeSize+1);
					}
				}
				
				scrollInterval++;
				scrollPosition += scrollIntervalSize;
			}
			Resources.UnloadUnusedAssets();
			
		}else if(scrollPosition > 0 && scrollInterval > 0)
		{
			int steps = (int)(scrollPosition / scrollIntervalSize) + 1;
			for(int i = 0; i < steps; i++)
			{
				scrollPosition -= scrollIntervalSize;
				scrollInterval--;
				
				if(scrollInterval != scrollIntervalMax - 1)
				{
					if(activeButtons.Count > 0 && activeButtons[activeButtons.Count-1] != null)
					{
						//Release button because it is no longer visible
						ReleasePoolButton(activeButtons.Count - 1);
					}
					
					if(activeButtons.Count > 0 && activeButtons[activeButtons.Count-1] != null)
					{
						ReleasePoolButton(activeButtons.Count - 1);
					}
					
					Vector3 pos1 = Vector3.zero;
					pos1.x = (buttonSize.x * 0.5f) + offsetX + offsetX + scrollPosition;
					pos1.y = (buttonSize.y * 0.5f)+offsetY+spacingY;
					
					ActivatePoolButton(pos1, 0, (scrollInterval * 2));
					
					pos1.x = (buttonSize.x * 0.5f) + offsetX + offsetX + scrollPosition;
					pos1.y = (buttonSize.y * 0.5f) - ( (buttonSize.y + spacingY))+offsetY+spacingY;
					
					ActivatePoolButton(pos1, 1,
						(scrollInterval * 2)+1);
				}
			}
			Resources.UnloadUnusedAssets();
		}
		
	}
	
	protected void UpdateScrollBar()
	{
		float ratio;
		if(scrollIntervalMax > 0)
		{
			// The fraction of the full scroll range already passed, placed along scrollSize and
			// clamped to the track; with scrollIntervalMax 0 the bar rests at scrollbarMin.
			ratio = ( -1.0f * scrollPosition + (scrollInterval * scrollIntervalSize)) / (scrollIntervalSize * scrollIntervalMax);
		}else
		{
			ratio = 0.0f;
		}
		
		float pos = ratio * scrollSize + scrollbarMin;
		
		Vector3 scrollPos = new Vector3(Mathf.Clamp( pos, scrollbarMin, scrollbarMax), scrollbar.transform.position.y, scrollbar.transform.position.z);
		scrollbar.transform.position = scrollPos;
	}
	#endregion
}
