/*
 * Draws one digit by treating its material's texture as a grid of _uvTieX by _uvTieY cells. It
 * scales the texture to one cell and offsets it to the cell chosen by number. Start sets the scale
 * and hides the renderer. Update shows the renderer and moves the offset only when the cell index
 * changes.
 */
using UnityEngine;

public class ScoreNumber : MonoBehaviour {
	public int number;

	// Tile size
	public int _uvTieX = 4;
	public int _uvTieY = 4;
	// total frame count
	public int _totalFrame = 16;
	
	private Vector2 _size;
	private int _lastIndex = -1;
	
	private Renderer _myRenderer;

	// Use this for initialization
	void Start () {
		// calculate the size of the tile
		_size = new Vector2(1.0f/_uvTieX, 1.0f/_uvTieY);
		
		// get renderer reference
		_myRenderer = renderer;
		// Disabling the component stops Update, which would otherwise use a null renderer.
		if(_myRenderer == null) // No renderer, no dice!
		{
			enabled = false;
			return;
		}
		
		_myRenderer.sortingLayerName = "ForeEffect";
		
		// set material and adjust the tile size
		_myRenderer.material.SetTextureScale("_MainTex", _size);
		// Stays hidden until Update picks a frame; _lastIndex starting at -1 makes the first
		// Update for a non-negative number always do so.
		_myRenderer.enabled = false;
	}
	
	// Update is called once per frame
	void Update () {
		// Calculate index
		int index = number % (_uvTieX * _uvTieY);
		
		// Only update if the index is different
		if(index != _lastIndex)
		{
			_myRenderer.enabled = true;

      // split into horizontal and vertical index
      int uIndex = index % _uvTieX;
      // With a 4x4 grid, number 6 gives uIndex 2 and vIndex 1. The offset is then (0.5, 0.5),
      // because rows are counted down from the top of the texture.
      int vIndex = index / _uvTieY;

      // build offset
      // v coordinate is the bottom of the image in opengl so we need to invert.
      Vector2 offset = new Vector2 (uIndex * _size.x, (1.0f - _size.y) - vIndex * _size.y);

      // change UV tiling and offseting using texture tiling and offset functions
      _myRenderer.material.SetTextureOffset ("_MainTex", offset);
      _myRenderer.material.SetTextureScale ("_MainTex", _size);
      
      _lastIndex = index;
		}
	}

	/// <summary>
	/// Alpha in this color is how Score fades the digit out.
	/// </summary>
	public void SetColor(Color color) {
		renderer.material.color = color;
	}
}
