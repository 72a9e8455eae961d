/*
 * Draws an immediate-mode drop-down: a button showing the selected entry which, once clicked,
 * opens a one-column list below it where a click changes SelectedItemIndex. SetList must supply
 * entries before anything is drawn, and OnGUI draws only while Hide is false. A static control id
 * shared by all instances lets only the most recently clicked drop-down stay open.
 */
using UnityEngine;
using System;

 
public class DropDownBox : MonoBehaviour
{

	private bool isClickedComboButton = false;
	
	[System.NonSerialized]
	public bool Hide = true;
	
	[System.NonSerialized]
	public Vector2 RectPosition = new Vector2(300,300);
	
	[System.NonSerialized]
	public Vector2 RectSize = new Vector2(120,20);
	
	GUIContent[] comboBoxList;
	
	private GUIStyle listStyle = new GUIStyle();
	
	[System.NonSerialized]
	public int SelectedItemIndex = 0;
	// Use this for initialization
	void Start () {
		listStyle.normal.textColor = Color.white;
		listStyle.hover.background = new Texture2D(2,2);
		listStyle.fontSize = 11;
		listStyle.padding.bottom = 4;
	}
	
	public void OnGUI()
	{
		if(Hide == false && comboBoxList != null)
		{
		  	GUI.depth = 0;
		    // SelectedItemIndex must lie within the list, and SetList does not reset it.
		    List( new Rect(RectPosition.x, RectPosition.y, RectSize.x, RectSize.y),comboBoxList[SelectedItemIndex].text, comboBoxList, listStyle);
		}
	}
	
	public void SetList(string[] stringArray)
	{
		comboBoxList = new GUIContent[stringArray.Length];
		for(int i = 0; i < stringArray.Length; i++)
		{
			comboBoxList[i] = new GUIContent(stringArray[i]);
		}
	}
	
	private void List(Rect rect, string buttonText, GUIContent[] listContent, GUIStyle listStyle) {
        List( rect, new GUIContent(buttonText), listContent, "button", "box", listStyle );
 
    }
	
	/// <summary>
	/// Shared by every instance; holds the control id of the drop-down clicked last, and stays -1
	/// until the first click.
	/// </summary>
	static private int useControlID = -1;
	
	public void List ( Rect rect, GUIContent buttonContent, GUIContent[] listContent, GUIStyle buttonStyle, GUIStyle boxStyle, GUIStyle listStyle)
	{
        bool wasClicked = false;
		// Control ids follow the order of GUI calls in OnGUI, so this id stays stable across
		// events only while that order does.
		int controlID = GUIUtility.GetControlID(FocusType.Passive);
	    // Another drop-down was clicked more recently, so this one closes.
	    if (useControlID != controlID) {
	        isClickedComboButton = false;
	    }
 
        // A mouse-up while the list is open marks it to close at the end of this call, after
        // SelectionGrid below has had the chance to take the click.
        if (Event.current.GetTypeForControl(controlID) == EventType.MouseUp) {
            if (isClickedComboButton) {
                wasClicked = true;
            }
        }
 
        if (GUI.Button(rect, buttonContent, buttonStyle)) {
            if (useControlID == -1) {
                useControlID = controlID;
                isClickedComboButton = false;
            }
 
            if (useControlID != controlID) {
                useControlID = controlID;
            }
 
            // The button reports its click on mouse-up, but wasClicked was computed while the list
            // was still closed, so the opening click does not close it again.
            isClickedComboButton = true;
        }
		
		if (isClickedComboButton) {
			
			// The list starts one row height below the button's top, not below its full height,
			// and has one row per entry: 18-pixel rows and 5 entries give 90 pixels. listContent
			// needs at least one entry to measure the row.
			Rect listRect = new Rect (rect.x, rect.y + listStyle.CalcHeight (listContent [0], 1.0f), rect.width,
                                      listStyle.CalcHeight (listContent [0], 1.0f) * listContent.Length);
            
			GUI.Box(listRect, string.Empty, boxStyle);
			
            int newSelectedItemIndex = GUI.SelectionGrid(listRect, SelectedItemIndex, listContent, 1, listStyle);
			
            if (newSelectedItemIndex != SelectedItemIndex) {
                SelectedItemIndex = newSelectedItemIndex;
            }
        }
 
        if (wasClicked) {
            isClickedComboButton = false;
        }
    }
	
	
}
