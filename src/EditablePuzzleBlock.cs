/*
 * Displays one cell of a level editor as three stacked pieces (back, middle and front), each a
 * sprite with an optional number, plus a selection marker, any number of grid overlays and an
 * optional 3D item model. Awake finds the child layers by name and must run before the piece
 * setters or Selected are used, since each writes to those children. Setting a piece picks its
 * sprite from BlockSprites by block type and color. Setting the middle piece also drops any loaded
 * item model, so LoadItemMesh has to come after it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class EditablePuzzleBlock : MonoBehaviour 
{
	GameObject backLayer;
	GameObject foreLayer;
	GameObject selectedLayer;
	
	TextMesh backText;
	TextMesh middleText;
	TextMesh foreText;
	
	PuzzlePiece _backPiece = new PuzzlePiece(EBlockType.None, 0);
	PuzzlePiece _middlePiece = new PuzzlePiece(EBlockType.None, 0);
	PuzzlePiece _forePiece = new PuzzlePiece(EBlockType.None, 0);
	
	/// <summary>
	/// Indexed by block type; each entry's sprites are indexed by color type.
	/// </summary>
	public SpriteArray[] BlockSprites = new SpriteArray[25];
	public Shader ItemShader;
	
	/// <summary>
	/// Indexed by grid type; AddGridType falls back to BlankSprite for a type past the end.
	/// </summary>
	public Sprite[] GridSprites = new Sprite[4];
	public Sprite BlankSprite = null;
	
	[System.NonSerialized]
	public bool _selected = false;
	
	/// <summary>
	/// One overlay object per grid type; AddGridType, RemoveGridType and ResetGridTypes keep this
	/// dictionary and the child objects in step.
	/// </summary>
	public Dictionary<EGridType, GameObject> gridTypes = new Dictionary<EGridType, GameObject>();
	
	public GameObject gridPrefab = null;
	
	public GameObject ItemCapsule = null;
	public GameObject[] PuzzleItems = new GameObject[8];
	/// <summary>
	/// The model created by LoadItemMesh; this block destroys it when it is replaced or when
	/// MiddlePiece is set.
	/// </summary>
	private GameObject ItemMesh;
	
	public bool Selected
	{
		get
		{
			return _selected;
		}
		set
		{
			// Needs Awake to have filled selectedLayer first.
			selectedLayer.SetActive(value);
			_selected = value;
		}
	}
	public PuzzlePiece BackPiece
	{
		get
		{
			return _backPiece;
		}
		set
		{
			_backPiece = value;
			// None shows BlankSprite. Otherwise the sprite at [blockType][colorType] is used if
			// present; failing that, a colorless type with exactly one sprite uses that sprite.
			// Anything else shows BlankSprite and logs a warning.
			if(value.blockType == EBlockType.None)
			{
				((SpriteRenderer)backLayer.renderer).sprite = BlankSprite;
			}
			else if(BlockSprites.Length > (int)value.blockType &&
				BlockSprites[(int)value.blockType] != null &&
				BlockSprites[(int)value.blockType].sprites.Length > (int)value.colorType &&
				BlockSprites[(int)value.blockType].sprites[(int)value.colorType] != null)
			{
				((SpriteRenderer)backLayer.renderer).sprite = BlockSprites[(int)value.blockType].sprites[(int)value.colorType];
			}
			else if(BlockSprites.Length > (int)value.blockType &&
				BlockSprites[(int)value.blockType] != null &&
				value.colorType == EColorType.None &&
				BlockSprites[(int)value.blockType].sprites.Length == 1 &&
				BlockSprites[(int)value.blockType].sprites[0] != null)
			{
				((SpriteRenderer)backLayer.renderer).sprite = BlockSprites[(int)value.blockType].sprites[0];
			}
			else
			{
				((SpriteRenderer)backLayer.renderer).sprite = BlankSprite;
				Debug.LogWarning("Material not found for " + value.blockType.ToString() + " " + value.colorType.ToString());
			}
			// A number of zero or below shows no text.
			if(value.number <= 0)
			{
				backText.text = string.Empty;
			}
			else
			{
				backText.text = value.number.ToString();
			}
		}
	}
	public PuzzlePiece MiddlePiece
	{
		get
		{
			return _middlePiece;
		}
		set
		{
			_middlePiece = value;
			// Same sprite rules as BackPiece, but drawn on this object's own SpriteRenderer rather
			// than on a child layer.
			if(value.blockType == EBlockType.None)
			{
				((SpriteRenderer)this.renderer).sprite = BlankSprite;
			}
			else if(BlockSprites.Length > (int)value.blockType &&
				BlockSprites[(int)value.blockType] != null &&
				BlockSprites[(int)value.blockType].sprites.Length > (int)value.colorType &&
				BlockSprites[(int)value.blockType].sprites[(int)value.colorType] != null)
			{
				((SpriteRenderer)this.renderer).sprite = BlockSprites[(int)value.blockType].sprites[(int)value.colorType];
			}
			else if(BlockSprites.Length > (int)value.blockType &&
				BlockSprites[(int)value.blockType] != null &&
				value.colorType == EColorType.None &&
				BlockSprites[(int)value.blockType].sprites.Length == 1 &&
				BlockSprites[(int)value.blockType].sprites[0] != null)
			{
				((SpriteRenderer)this.renderer).sprite = BlockSprites[(int)value.blockType].sprites[0];
			}
			else
			{
				((SpriteRenderer)this.renderer).sprite = BlankSprite;
				Debug.LogWarning("Material not found for " + value.blockType.ToString() + " " + value.colorType.ToString());
			}
			if(value.number <= 0)
			{
				middleText.text = string.Empty;
			}
			else
			{
				middleText.text = value.number.ToString();
			}
			
			// An item model loaded for the previous middle piece never stays on the new one.
			if(ItemMesh != null)
			{
				GameObject.Destroy(ItemMesh);
				ItemMesh = null;
			}
		}
	}
	public PuzzlePiece ForePiece
	{
		get
		{
			return _forePiece;
		}
		set
		{
			_forePiece = value;
			if(value.blockType == EBlockType.None)
			{
				((SpriteRenderer)foreLayer.renderer).sprite = BlankSprite;
			}
			else if(BlockSprites.Length > (int)value.blockType &&
				BlockSprites[(int)value.blockType] != null &&
				BlockSprites[(int)value.blockType].sprites.Length > (int)value.colorType &&
				BlockSprites[(int)value.blockType].sprites[(int)value.colorType] != null)
			{
				((SpriteRenderer)foreLayer.renderer).sprite = BlockSprites[(int)value.blockType].sprites[(int)value.colorType];
			}
			else if(BlockSprites.Length > (int)value.blockType &&
				BlockSprites[(int)value.blockType] != null &&
				value.colorType == EColorType.None &&
				BlockSprites[(int)value.blockType].sprites.Length == 1 &&
				BlockSprites[(int)value.blockType].sprites[0] != null)
			{
				((SpriteRenderer)foreLayer.renderer).sprite = BlockSprites[(int)value.blockType].sprites[0];
			}
			else
			{
				((SpriteRenderer)foreLayer.renderer).sprite = BlankSprite;
				Debug.LogWarning("Material not found for " + (int)value.blockType + " "+ value.blockType.ToString() + " " + value.colorType.ToString());
			}
			if(value.number <= 0)
			{
				foreText.text = string.Empty;
			}
			else
			{
				foreText.text = value.number.ToString();
			}
		}
	}
	
	public void AddGridType(EGridType gType)
	{
		// A type already present is ignored, so each grid type has at most one overlay.
		if(!gridTypes.ContainsKey(gType))
		{
			GameObject gridObject = (GameObject)GameObject.Instantiate(gridPrefab, this.transform.position, this.transform.rotation);
			gridObject.transform.parent = this.transform;
			gridObject.transform.localPosition = gridPrefab.transform.localPosition;
			gridTypes.Add(gType, gridObject);
			// A type past the end of GridSprites gets BlankSprite and logs an error instead.
			if(GridSprites.Length > (int)gType)
			{
				((SpriteRenderer)gridObject.renderer).sprite = GridSprites[(int)gType];
			}
			else
			{
				((SpriteRenderer)gridObject.renderer).sprite = BlankSprite;
				Debug.LogError("Material not found for " + gType.ToString());
			}
		}
	}
	
	public void RemoveGridType(EGridType gType)
	{
		if(gridTypes.ContainsKey(gType))
		{
			// The key is dropped at once even though Unity destroys the object later in the frame,
			// so the same type can be added again straight away.
			GameObject.Destroy(gridTypes[gType]);
			gridTypes.Remove(gType);
		}
	}
	
	public void Reset()
	{
		PuzzlePiece newBack = new PuzzlePiece(EBlockType.None, 0);
		// The middle layer returns to a plain tile, while the back and front become empty.
		PuzzlePiece newMiddle = new PuzzlePiece(EBlockType.RegularTile, 0);
		BackPiece = newBack;
		MiddlePiece = newMiddle;
		ForePiece = newBack;
		
		ResetGridTypes();
	}
	
	public void ResetGridTypes()
	{
		// Objects are destroyed during the loop and the dictionary is cleared only afterwards,
		// because removing entries inside a foreach would throw.
		foreach(KeyValuePair<EGridType, GameObject> pair in gridTypes)
		{
			GameObject.Destroy(pair.Value);
		}
		gridTypes.Clear();
	}
	
	// Use this for initialization
	void Awake () 
	{
		// Child names must match exactly; a missing child makes the .gameObject access throw here.
		backLayer = transform.FindChild("Back").gameObject;
		foreLayer = transform.FindChild("Front").gameObject;
		selectedLayer = transform.FindChild("Selected").gameObject;
		
		backText = transform.FindChild("BackText").gameObject.GetComponent<TextMesh>();
		middleText = transform.FindChild("MiddleText").gameObject.GetComponent<TextMesh>();
		foreText = transform.FindChild("FrontText").gameObject.GetComponent<TextMesh>();
		
		backText.renderer.sortingLayerName = "Foreground";
		middleText.renderer.sortingLayerName = "Foreground";
		foreText.renderer.sortingLayerName = "Foreground";
		
		((SpriteRenderer)backLayer.renderer).sprite = BlankSprite;
		((SpriteRenderer)foreLayer.renderer).sprite = BlankSprite;
		
		// Going through the MiddlePiece setter rather than the field also sets the sprite and the
		// label.
		PuzzlePiece defaultPiece = new PuzzlePiece();
		defaultPiece.blockType = EBlockType.RegularTile;
		defaultPiece.colorType = EColorType.None;
		
		MiddlePiece = defaultPiece;
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	
	public void LoadItemMesh(GameObject prefab)
	{
		// Any earlier model is destroyed first, so the block holds at most one.
		if(ItemMesh != null)
		{
			GameObject.Destroy(ItemMesh);
			ItemMesh = null;
		}
		if(prefab != null)
		{
			// Placed at the block's position, but keeps the prefab's own rotation.
			ItemMesh = (GameObject)GameObject.Instantiate(prefab, transform.position, prefab.transform.rotation);
		
			// Every descendant gets this block's layer and ItemShader, while the render queue is
			// set on the root only, since updateChildren is left false.
			RecursivelyChangeLayer(ItemMesh, this.gameObject.layer);
			RecursivelyChangeShader(ItemMesh, ItemShader);
			UpdateRenderQueueReverseZ(ItemMesh);
			
			ItemMesh.name = "ItemMesh";
			
			ItemMesh.transform.parent = transform;
			
			Bounds objectBounds;
			MeshFilter filter;
			filter = ItemMesh.GetComponent<MeshFilter>();
			// Without a MeshFilter on the model's root, the bounds of all MeshFilters under the
			// model are merged instead.
			if(filter != null)
			{
				objectBounds = ItemMesh.GetComponent<MeshFilter>().mesh.bounds;
			}
			else
			{
				objectBounds = new Bounds();
				MeshFilter[] filters = ItemMesh.GetComponentsInChildren<MeshFilter>();
				for(int i = 0; i < filters.Length; i++)
				{
					if(i == 0)
					{
						objectBounds = filters[i].mesh.bounds;
					}
					else
					{
						objectBounds.Encapsulate(filters[i].mesh.bounds);
					}
				}
			}
			
			// This block must have its own MeshFilter to size against.
			Mesh puzzlePieceMesh = GetComponent<MeshFilter>().mesh;
			// The uniform scale is the smallest of the three ratios of this block's mesh size to
			// the model's bounds. A 1×1 block and a 2×4 model give x and y ratios of 0.5 and 0.25,
			// so 0.25 is kept unless the third ratio is smaller.
			float xMod = puzzlePieceMesh.bounds.size.x / objectBounds.size.x;
			float yMod = puzzlePieceMesh.bounds.size.y / objectBounds.size.y;
			if(xMod > yMod)
			{
				xMod = yMod;
			}
			float zMod = puzzlePieceMesh.bounds.size.y / objectBounds.size.z;
			if(xMod > zMod)
			{
				xMod = zMod;
			}
			
			ItemMesh.transform.localScale = new Vector3(xMod, xMod, xMod);
		}
	}
	
	/// <summary>
	/// Sets the layer on the object and on all its descendants, depth first.
	/// </summary>
	private void RecursivelyChangeLayer (GameObject gameObj, int layer) 
	{
		gameObj.layer = layer;
	
		for (int i = 0; i < gameObj.transform.childCount; i++) 
		{
			RecursivelyChangeLayer (gameObj.transform.GetChild(i).gameObject, layer);
		}
	}
	
	private void RecursivelyChangeShader(GameObject gameObj, Shader shader)
	{
		MeshRenderer renderer = gameObj.GetComponent<MeshRenderer>();
		if(renderer != null)
		{
			// Reading renderer.material gives the renderer its own material instance, so the
			// shader change does not alter the shared material asset.
			if(renderer.material != null)
			{
				renderer.material.shader = shader;
			}
		}
		
		for (int i = 0; i < gameObj.transform.childCount; i++) 
		{
			RecursivelyChangeShader(gameObj.transform.GetChild(i).gameObject, shader);
		}
	}
	
	private void UpdateRenderQueueReverseZ(GameObject gameObj, bool updateChildren = false) 
	{	
		if(gameObj.renderer != null && gameObj.renderer.materials.Length > 0)
		{
			// The render queue is 2900 plus the world z truncated toward zero: z 5.6 gives 2905
			// and z -2.7 gives 2898.
			int laneNumber = 2900;
			laneNumber = laneNumber + ((int)(gameObj.transform.position.z));
			for (int i = 0; i < gameObj.renderer.materials.Length; i++)
			{
				gameObj.renderer.materials[i].renderQueue = laneNumber;
			}
		}
		if(updateChildren == true)
		{
			for (int i = 0; i < gameObj.transform.childCount; i++) 
			{
				UpdateRenderQueueReverseZ(gameObj.transform.GetChild(i).gameObject, updateChildren);
			}
		}
	}
}
