/*
 * Runs one gem on the bubble game board. It picks a random material, records the matching
 * BlockColor and tints the child super object to match. Mouse callbacks, which need a collider,
 * set the selected and mouseOver flags that other code polls. Setting the cleared flag makes
 * Update light the hilight object each frame, and Fade halves both tints.
 */
using UnityEngine;

public class Block : MonoBehaviour
{
    /*
     * This scrips manages gems on the bubble game board
     * bubble manager calls randomize and color stores things
     * then clear seems to get called by it
     */


    #region public members
    public GameObject hilight;
    public GameObject super;
    public Material[] materials;
    public bool selected;
    public bool mouseOver;
    public bool cleared;
    public bool falling;
    public bool superBlock;
    #endregion
    #region block logic
    private BlockColor col;

    public void RandomizeColor ()
	{
		Color superColor = super.renderer.material.color;
		// Integer Random.Range excludes its max, so any material index can be picked.
		int mat = UnityEngine.Random.Range (0, materials.GetLength(0));// zero based always
		renderer.material = materials [mat];
		// Indexes 0 to 5 map to a BlockColor and a super tint. A higher index changes the material
		// but keeps the previous color and tint values.
		if (mat == 0) 
		{
			superColor.r = 0.8f;
			superColor.b = 0.2f;
			superColor.g = 0.2f;
			col = BlockColor.Red;
		} 
		else if (mat == 1) 
		{	
			superColor.r = 0.2f;
			superColor.b = 0.8f;
			superColor.g = 0.2f;
			col = BlockColor.Blue;
		} 
		else if (mat == 2) 
		{	
			superColor.r = 0.3f;
			superColor.b = 0.3f;
			superColor.g = 0.8f;
			col = BlockColor.Green;
		} 
		else if (mat == 3) 
		{	
			superColor.r = 0.8f;
			superColor.b = 0.8f;
			superColor.g = 0.3f;
			col = BlockColor.Purple;
		} 
		else if (mat == 4) 
		{	
			superColor.r = 0.3f;
			superColor.b = 0.8f;
			superColor.g = 0.8f;
			col = BlockColor.LightBlue;
		} 
		else if (mat == 5) 
		{	
			superColor.r = 0.8f;
			superColor.b = 0.3f;
			superColor.g = 0.8f;
			col = BlockColor.Yellow;
		}
		super.renderer.material.color = superColor;
		superBlock = false;

		// A little bit to prevent the super block from showing behind other pieces
		Vector3 superBlockShift = super.transform.position;
		// Places the super object 2 units further along z than the gem.
		superBlockShift.z = transform.position.z + 2.0f;
		super.transform.position = superBlockShift;
	}// end RandomizeColor

    // Use this for initialization
    //------------------------------------------------------------------
    void Start()
    {
        Color HilightColor = hilight.renderer.material.color;
        HilightColor.r = 0.0f;
        HilightColor.b = 0.0f;
        HilightColor.g = 0.0f;
        hilight.renderer.material.color = HilightColor;
        RandomizeColor();
    }// end start

    // Update is called once per frame
    //------------------------------------------------------------------
    void Update()
    {
        // The hilight tint is rewritten every frame from cleared, so setting the tint elsewhere
        // lasts only until the next Update.
        if (cleared)
        {
            Color HilightColor = hilight.renderer.material.color;
            HilightColor.r = 255.0f;
            HilightColor.b = 255.0f;
            HilightColor.g = 255.0f;
            hilight.renderer.material.color = HilightColor;
        }
        else
        {
            Color HilightColor = hilight.renderer.material.color;
            HilightColor.r = 0.0f;
            HilightColor.b = 0.0f;
            HilightColor.g = 0.0f;
            hilight.renderer.material.color = HilightColor;
        }
    }// end Update

    //------------------------------------------------------------------
    void OnMouseDown()
    {
        selected = true;
    }// end OnMouseDown
    //------------------------------------------------------------------
    void OnMouseUp()
    {
        selected = false;
    }// end OnMouseUp
    //------------------------------------------------------------------
    void OnMouseEnter()
    {
        mouseOver = true;
    }// end OnMouseEnter
    //------------------------------------------------------------------
    void OnMouseExit()
    {
        mouseOver = false;
    }// end OnMouseExit
    //------------------------------------------------------------------
    public bool IsSelected()
    {
        return selected;
    }// end IsSelected
    //------------------------------------------------------------------
    public bool IsMouseOver()
    {
        return mouseOver;
    }// end IsMouseOver
    //------------------------------------------------------------------
    public BlockColor GetColor()
    {
        Debug.Log(col, this);
        return col;
    }// end GetColor
    //------------------------------------------------------------------
    public void SetCleared()
    {
        cleared = true;
        Debug.Log("CLEAR!!");
    }// end SetCleared
    //------------------------------------------------------------------
    public void Fade()
    {
        Color HilightColor = hilight.renderer.material.color;
        // Each call halves the RGB channels again, so 0.8 becomes 0.4 and then 0.2. Alpha is left
        // unchanged.
        HilightColor.r /= 2.0f;
        HilightColor.b /= 2.0f;
        HilightColor.g /= 2.0f;
        Color SuperColor = super.renderer.material.color;
        SuperColor.r /= 2.0f;
        SuperColor.b /= 2.0f;
        SuperColor.g /= 2.0f;
        hilight.renderer.material.color = HilightColor;
        super.renderer.material.color = SuperColor;
    }// end fade
    #endregion
}
