/*
 * Builds a framed panel at startup by creating one child sprite per frame piece, laying the
 * corners and edges out edge to edge from the bottom-left corner, and stretching the centre sprite
 * to fill the gap inside them. All layout happens once in Start: the pieces are created, the top
 * and bottom edges are optionally widened so the frame spans the camera's view, and then each
 * piece is moved so the lower-left corner of its bounds lands on a corner of a piece already
 * placed, so the order of placement matters. The panel is built at the world origin and then moved
 * back, or to the screen's left edge plus padding when stretching.
 */
using UnityEngine;

public class NineBox : MonoBehaviour 
{	
	/// <summary>
	/// The order sets each piece's index in pieces and the name of its child object; Count is only
	/// the array length and never gets a piece.
	/// </summary>
	public enum EBox
	{
		TopLeft,
		Top,
		TopRight,
		BottomLeft,
		Bottom,
		BottomRight,
		Left,
		Right,
		Center,
		Count
	}
    
    public Sprite TopLeft;
	public Sprite Top;
    public Sprite TopRight;
    public Sprite BottomLeft;
	public Sprite Bottom;
    public Sprite  BottomRight;
	public Sprite Left;
	public Sprite Right;
	public Sprite Center;
	
	/// <summary>
	/// Each scale is copied to its piece's localScale and each rotation is read as Euler angles in
	/// degrees; the centre takes neither, since its scale is computed in Start.
	/// </summary>
	public Vector3 TopLeft_Scale = new Vector3(1f, 1f, 1f);
	public Vector3 TopLeft_Rot = new Vector3(0f, 0f, 0f);
	public Vector3 Top_Scale = new Vector3(1f, 1f, 1f);
	public Vector3 Top_Rot = new Vector3(0f, 0f, 0f);
	public Vector3 TopRight_Scale = new Vector3(1f, 1f, 1f);
	public Vector3 TopRight_Rot = new Vector3(0f, 0f, 0f);
	
	public Vector3 BottomLeft_Scale = new Vector3(1f, 1f, 1f);
	public Vector3 BottomLeft_Rot = new Vector3(0f, 0f, 0f);
	public Vector3 Bottom_Scale = new Vector3(1f, 1f, 1f);
	public Vector3 Bottom_Rot = new Vector3(0f, 0f, 0f);
	public Vector3 BottomRight_Scale = new Vector3(1f, 1f, 1f);
	public Vector3 BottomRight_Rot = new Vector3(0f, 0f, 0f);
	
	public Vector3 Left_Scale = new Vector3(1f, 1f, 1f);
	public Vector3 Left_Rot = new Vector3(0f, 0f, 0f);
	public Vector3 Right_Scale = new Vector3(1f, 1f, 1f);
	public Vector3 Right_Rot = new Vector3(0f, 0f, 0f);
	
	/// <summary>
	/// Stretching happens only when MainCam is also set; Padding is in world units and is left on
	/// both sides of the frame.
	/// </summary>
	public bool ExtendToScreenWidth = false;
	public float Padding = 0f;
	public Camera MainCam;
	
	/// <summary>
	/// One renderer per enum value, filled by index in Start.
	/// </summary>
	SpriteRenderer[] pieces = new SpriteRenderer[(int)EBox.Count];

	// Use this for initialization
	void Start () 
	{
		// Working at the origin lets the world-space bounds read below stand for local offsets, as
		// long as this object is unrotated and unscaled; the saved position is put back at the
		// end.
		Vector3 before = transform.position;
		transform.position = Vector3.zero;
		
		for(int i = 0; i < pieces.Length; i++)
		{
			// Each child is named after its enum value and shares this object's layer.
			GameObject tempOBJ = new GameObject(((EBox)i).ToString());
			tempOBJ.transform.parent = this.transform;
			tempOBJ.layer = this.gameObject.layer;
			pieces[i] = (SpriteRenderer)tempOBJ.AddComponent<SpriteRenderer>();
			switch((EBox)i)
			{
			case EBox.TopLeft:	
				pieces[i].sprite = TopLeft;
				pieces[i].transform.localScale = TopLeft_Scale;
				pieces[i].transform.localRotation = Quaternion.Euler(TopLeft_Rot);
				break;
			case EBox.Top:		
				pieces[i].sprite = Top;
				pieces[i].transform.localScale = Top_Scale;		
				pieces[i].transform.localRotation = Quaternion.Euler(Top_Rot);
				break;
			case EBox.TopRight:	
				pieces[i].sprite = TopRight;
				pieces[i].transform.localScale = TopRight_Scale;
				pieces[i].transform.localRotation = Quaternion.Euler(TopRight_Rot);
				break;
			case EBox.BottomLeft:
				pieces[i].sprite = BottomLeft;
				pieces[i].transform.localScale = BottomLeft_Scale;
				pieces[i].transform.localRotation = Quaternion.Euler(BottomLeft_Rot);
				break;
			case EBox.Bottom: 	
				pieces[i].sprite = Bottom;
				pieces[i].transform.localScale = Bottom_Scale;
				pieces[i].transform.localRotation = Quaternion.Euler(Bottom_Rot);
				break;
			case EBox.BottomRight: 
				pieces[i].sprite = BottomRight;
				pieces[i].transform.localScale = BottomRight_Scale;
				pieces[i].transform.localRotation = Quaternion.Euler(BottomRight_Rot);
				break;
			case EBox.Left:	
				pieces[i].sprite = Left;
				pieces[i].transform.localScale = Left_Scale;
				pieces[i].transform.localRotation = Quaternion.Euler(Left_Rot);
				break;
			case EBox.Right:	
				pieces[i].sprite = Right;
				pieces[i].transform.localScale = Right_Scale;
				pieces[i].transform.localRotation = Quaternion.Euler(Right_Rot);
				break;
			
			// The centre keeps its default scale here so that its bounds give its natural size for
			// the fill ratio later.
			case EBox.Center:	
				pieces[i].sprite = Center;
				break;
			};
			
		}
		Vector3 min = new Vector3();
		Vector3 max = new Vector3();
		if(ExtendToScreenWidth && MainCam != null)
		{
			// Both screen corners are taken one unit in front of the camera, so the width depends
			// on that depth for a perspective camera.
			min = MainCam.ScreenToWorldPoint(new Vector3(0f, 0f, 1f));
			max = MainCam.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 1f));
			Vector2 difMax = new Vector2();
			difMax.x = max.x-min.x;
			difMax.y = max.y-min.y;
			
			// Example: a view 10 units wide, Padding 0.5 and corners 1 unit wide each give 7; a
			// Bottom 2 units wide is then scaled by 3.5.
			float desiredWidth = difMax.x-(2*Padding)-pieces[(int)EBox.BottomLeft].bounds.size.x-pieces[(int)EBox.BottomRight].bounds.size.x;
			float scale = desiredWidth/pieces[(int)EBox.Bottom].bounds.size.x;
			float scale2 = desiredWidth/pieces[(int)EBox.Top].bounds.size.x;
			pieces[(int)EBox.Bottom].transform.localScale = new Vector3(pieces[(int)EBox.Bottom].transform.localScale.x * scale, 
				pieces[(int)EBox.Bottom].transform.localScale.y, 
				pieces[(int)EBox.Bottom].transform.localScale.z);
			pieces[(int)EBox.Top].transform.localScale = new Vector3(pieces[(int)EBox.Top].transform.localScale.x * scale2, 
				pieces[(int)EBox.Top].transform.localScale.y, 
				pieces[(int)EBox.Top].transform.localScale.z);
		}
		//Bottom Left
		pieces[(int)EBox.BottomLeft].transform.localPosition = -pieces[(int)EBox.BottomLeft].bounds.min;
		//Left
		pieces[(int)EBox.Left].transform.localPosition = new Vector3(0f, 
			pieces[(int)EBox.BottomLeft].bounds.max.y, 
			0f) - pieces[(int)EBox.Left].bounds.min;
		//Top Left
		pieces[(int)EBox.TopLeft].transform.localPosition = new Vector3(0f, 
			pieces[(int)EBox.Left].bounds.max.y, 
			0f) - pieces[(int)EBox.TopLeft].bounds.min;
		//Bottom
		pieces[(int)EBox.Bottom].transform.localPosition = new Vector3(pieces[(int)EBox.BottomLeft].bounds.max.x, 
			0f, 
			0f) - pieces[(int)EBox.Bottom].bounds.min;
		//Bottom Right
		pieces[(int)EBox.BottomRight].transform.localPosition = new Vector3(pieces[(int)EBox.Bottom].bounds.max.x, 
			0f, 
			0f) - pieces[(int)EBox.BottomRight].bounds.min;
		//Right
		pieces[(int)EBox.Right].transform.localPosition = new Vector3(pieces[(int)EBox.Bottom].bounds.max.x, 
			pieces[(int)EBox.BottomRight].bounds.max.y, 
			0f) - pieces[(int)EBox.Right].bounds.min;
		//Top Right
		pieces[(int)EBox.TopRight].transform.localPosition = new Vector3(pieces[(int)EBox.Bottom].bounds.max.x,
			pieces[(int)EBox.Right].bounds.max.y,
			0f) - pieces[(int)EBox.TopRight].bounds.min;
		//Top
		pieces[(int)EBox.Top].transform.localPosition = new Vector3(pieces[(int)EBox.TopLeft].bounds.max.x,
			pieces[(int)EBox.Left].bounds.max.y,
			0f) - pieces[(int)EBox.Top].bounds.min;
		
		//Center
		float scaleX = (pieces[(int)EBox.TopRight].bounds.min.x - pieces[(int)EBox.BottomLeft].bounds.max.x)/ pieces[(int)EBox.Center].bounds.size.x;
		// Each ratio is the gap between BottomLeft's top-right corner and TopRight's bottom-left
		// corner over the centre's natural size; a 4 by 2 gap with a 1 by 1 sprite gives a scale
		// of 4 by 2.
		float scaleY = (pieces[(int)EBox.TopRight].bounds.min.y - pieces[(int)EBox.BottomLeft].bounds.max.y)/ pieces[(int)EBox.Center].bounds.size.y;
		
		Vector3 newScale = new Vector3(scaleX,scaleY,1);
		pieces[(int)EBox.Center].transform.localScale = newScale;
		// Subtracting bounds.min after scaling puts the centre's lower-left corner on BottomLeft's
		// top-right corner.
		pieces[(int)EBox.Center].transform.localPosition = new Vector3(pieces[(int)EBox.BottomLeft].bounds.max.x, 
			pieces[(int)EBox.BottomLeft].bounds.max.y,
			0f) - pieces[(int)EBox.Center].bounds.min;
		transform.position = before;
		if(ExtendToScreenWidth && MainCam != null )
		{
			// BottomLeft's lower-left corner sits at the local origin, so this puts the frame's
			// left edge at the screen's left edge plus Padding, keeping the restored y and z.
			Vector3 pos = new Vector3(min.x + (Padding), transform.position.y, transform.position.z);
			transform.position = pos;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
