/*
 * Runs an in-scene level editor: a 9 by 9 grid of EditablePuzzleBlock objects that the designer
 * clicks to select, plus an IMGUI window whose contents change with the design mode (goal
 * settings, tile layers, spawn rates, victory conditions). OnGUI only edits menu state and raises
 * request flags such as layoutRequired or loadJSONRequired, and Update serves those flags on a
 * later frame by building the grid on first use and then resetting or loading it. Awake reads the
 * type lists and the per-type UI flags before it builds the drop-down boxes, because every
 * drop-down index is an index into one of those lists. Saving copies the grid into currentLevel
 * through PrepareSaveGrid and then writes both the JSON and the other level format, or uploads the
 * bytes to Swrve as base64 parts.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Tool for designing levels in Unity engine rather than
/// editing a JSON file
/// </summary>
public class LevelDesigner : MonoBehaviour
{
	/// <summary>
	/// Prefab instantiated once per grid cell by GenerateGrid. It must carry an EditablePuzzleBlock
	/// component, because the grid stores that component and the click handler ignores hits on
	/// objects without it.
	/// </summary>
	public GameObject PuzzleBlockPrefab;
	/// <summary>
	/// Shader assigned to Background's material in Awake when both the object and its material
	/// exist.
	/// </summary>
	public Shader BackgroundShader;
	public GameObject Background;

	/// <summary>
	/// Space between blocks
	/// </summary>
	private float cubeHorizSpacing = 0.1f;
	
	/// <summary>
	/// Space between blocks
	/// </summary>
	private float cubeVertSpacing = 0.1f;

	/// <summary>
	/// Size x of the ui elements
	/// </summary>
	private float elementWidth = 85.0f;

	/// <summary>
	/// Size x of the small ui elements
	/// </summary>
	private float elementWidthSmall = 30.0f;

	/// <summary>
	/// Flags representing which UIs to show and hide
	/// </summary>
	private TileUIFlags[] TileUISettings = new TileUIFlags[25];

	/// <summary>
	/// Flags representing which UIs to show and hide
	/// </summary>
	[Flags]
	private enum TileUIFlags
	{
		/// <summary>
		/// Set when the levelDesignerData row for a block type has a positive number in its back
		/// column. LoadSettings builds one combination of these bits per type, and OnGUI ANDs the
		/// combinations together.
		/// </summary>
		BackType = 0x1,
		MiddleType = 0x2,
		ForeType = 0x4,
	}

	/// <summary>
	/// Name of the level
	/// </summary>
	private string levelName = "Level000";

	/// <summary>
	/// Data structure to save and load levels
	/// </summary>
	private LevelData currentLevel = new LevelData();

	/// <summary>
	/// The bounds of the level designer grid
	/// </summary>
	private int boardWidthMax = 9;

	/// <summary>
	/// The bounds of the level designer grid
	/// </summary>
	private int boardHeightMax = 9;

	/// <summary>
	/// The grid of editable blocks
	/// </summary>
	private EditablePuzzleBlock[,] blockGrid;

	/// <summary>
	/// Position of the user input
	/// </summary>
	private Vector2 inputPos = Vector2.zero;

	/// <summary>
	/// List of blocks the user has selected
	/// </summary>
	private List<GameObject> selectedBlocks = new List<GameObject>();

	/// <summary>
	/// Which menu should be shown
	/// </summary>
	private EDesignerMenuType _designType;

	/// <summary>
	/// Change the window size upon layout change
	/// </summary>
	private EDesignerMenuType designType
	{
		get
		{
			return _designType;
		}
		set
		{
			// Only a real mode change resets the menus. ShowDesignMode assigns this property on
			// every Repaint, so without the check the selection and drop-downs would be wiped
			// every frame.
			if (_designType != value)
			{
				// A height of zero lets GUILayout.Window shrink the window to fit the new mode's
				// rows instead of keeping the taller size of the previous mode.
				windowRect.height = 0.0f;
				windowRect.width = 250.0f;

				// Every drop-down is hidden here, and OnGUI reveals only the ones the new mode
				// uses on its next pass.
				levelTypeDrop.Hide = true;
				limitTypeDrop.Hide = true;
				victoryConDrop.Hide = true;

				backTypeDrop.Hide = true;
				middleTypeDrop.Hide = true;
				colorTypeDrop.Hide = true;
				foreTypeDrop.Hide = true;
				victoryTileDrop.Hide = true;
				gridTypeDrop.Hide = true;
				
				ClearSelected();
				// IndexOf returns -1 when a type is absent from its list. The loaded type data
				// must therefore include None in each layer list, None among the colours and
				// Rubble among the victory types, or these resets point at no entry.
				backTypeDrop.SelectedItemIndex = backTypes.IndexOf(EBlockType.None);
				middleTypeDrop.SelectedItemIndex = middleTypes.IndexOf(EBlockType.None);
				foreTypeDrop.SelectedItemIndex = foreTypes.IndexOf(EBlockType.None);
				colorTypeDrop.SelectedItemIndex = colorTypes.IndexOf(EColorType.None);
				victoryTileDrop.SelectedItemIndex = victoryTypes.IndexOf(EBlockType.Rubble);
				gridTypeDrop.SelectedItemIndex = 0;
				// Clearing the middle number stops a count typed in one mode from carrying over
				// into rate or victory entries added in the next mode.
				menuMiddlePiece.number = 0;
			}
			_designType = value;
		}
	}
	
	/// <summary>
	/// Flags for the different ui states
	/// </summary>
	private enum EDesignerMenuType
	{
		Hide,
		Goal,
		Tile,
		Rates,
		VictoryCon,
	}

	/// <summary>
	/// Size of the gui settings
	/// </summary>
	private Rect windowRect = new Rect(0, 0, 250, 0);

	/// <summary>
	/// Loads the designer settings and creates the drop down boxes
	/// </summary>
	public void Awake()
	{
		// Order matters here. LoadSettings fills TileUISettings, LoadAllTypeSettings fills the
		// type lists, and CreateDropDownBoxes builds each drop-down from those lists, so the lists
		// must be complete first.
		LoadSettings();
		LoadAllTypeSettings();
		CreateDropDownBoxes();
		if (Background != null && Background.renderer.material != null)
		{
			Background.renderer.material.shader = BackgroundShader;
		}
		// The Swrve personal key always starts empty, so it has to be typed in each session before
		// an upload.
		swrveKey = string.Empty;
	}
	
	/// <summary>
	/// Check for updates and process input
	/// </summary>
	public void Update()
	{
		// Buttons in OnGUI raise these request flags and Update serves them once per frame, so
		// grid creation and loading run outside the GUI event passes.
		if (layoutRequired)
		{
			layoutRequired = false;
			// The grid is built lazily on the first New, Load or Import request and then reused.
			// Later requests only reset or overwrite the existing blocks.
			if (blockGrid == null)
			{
				GenerateGrid();
			}
			// A reset clears every block, the level settings, the rate list (back to six default
			// colours) and the victory list, then marks the top row as spawners.
			ResetGrid();
			ResetSetting();
			ResetRates();
			ResetVictory();
			ResetGridTypes();
			// A block that is still the only selection has its reset values copied back into the
			// tile menu, so the menu matches the block.
			if (selectedBlocks.Count == 1)
			{
				LoadEditablePuzzleBlock(selectedBlocks[0].GetComponent<EditablePuzzleBlock>());
			}
		}

		if (loadLevelRequired)
		{
			loadLevelRequired = false;
			if (blockGrid == null)
			{
				GenerateGrid();
			}
			// DeserializeLevel reads the level named in levelName in the non-JSON format. The
			// branch below reads the JSON file of the same name.
			DeserializeLevel();
		}

		if (loadJSONRequired)
		{
			loadJSONRequired = false;
			if (blockGrid == null)
			{
				GenerateGrid();
			}
			DeserializeLevelJSON();
		}

		// A non-zero inputPos is a pending click position in GUI coordinates. It is cleared once
		// the ray has been cast, so each click is handled only once.
		if (inputPos != Vector2.zero)
		{
			GameObject hitObject = null;
			//get the mouse position to check against the object box
			Ray PickRay;
			// GUI coordinates count y from the top of the screen and screen coordinates count it
			// from the bottom, so y is flipped before the ray is cast. For example, on a screen
			// 768 pixels high a GUI y of 100 becomes 668.
			PickRay = Camera.main.ScreenPointToRay(new Vector3(inputPos.x, Screen.height - inputPos.y, Camera.main.nearClipPlane));
			Debug.DrawRay(PickRay.origin, PickRay.direction);
			
			//Grab the raycast hit if we have one
			RaycastHit hit;
			if (Physics.Raycast(PickRay, out hit))
			{
				Debug.Log(hit.collider.gameObject.name);
				hitObject = hit.collider.gameObject;
			}
			//Clear the input
			inputPos = Vector2.zero;
			
			//Check if we actually hit an object
			if (hitObject != null)
			{
				// Hits on colliders without an EditablePuzzleBlock leave the selection untouched.
				if (hitObject.GetComponent<EditablePuzzleBlock>() == null)
				{
					//Do nothing
				}
				else if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
				{
					// Shift-click toggles one block in or out of a multi-selection. The tile menu
					// is loaded only when the first block enters, so blocks added later take on
					// the menu values when Apply is pressed.
					if (selectedBlocks.Contains(hitObject))
					{
						hitObject.GetComponent<EditablePuzzleBlock>().Selected = false;
						selectedBlocks.Remove(hitObject);
					}
					else
					{
						hitObject.GetComponent<EditablePuzzleBlock>().Selected = true;
						selectedBlocks.Add(hitObject);
						if (selectedBlocks.Count == 1)
						{
							LoadEditablePuzzleBlock(selectedBlocks[0].GetComponent<EditablePuzzleBlock>());
						}
					}
				}
				else
				{
					// A plain click replaces the whole selection with the hit block and loads its
					// pieces into the tile menu.
					ClearSelected();
					hitObject.GetComponent<EditablePuzzleBlock>().Selected = true;
					selectedBlocks.Add(hitObject);
					LoadEditablePuzzleBlock(selectedBlocks[0].GetComponent<EditablePuzzleBlock>());
				}
			}
		}
	}
	
	/// <summary>
	/// Where we can draw the gui for the level designer
	/// </summary>
	public void OnGUI()
	{
		// clickHandled is cleared at the start of each GUI event and set by the buttons that raise
		// requests.
		clickHandled = false;
		switch (designType)
		{
		case EDesignerMenuType.Hide:
			// Every mode uses window id 0 and writes the returned rect back to windowRect, so the
			// dragged position and the auto-sized height persist between frames and across modes.
			windowRect = GUILayout.Window(0, windowRect, CreateHideWindowContents, "Hide Settings");
			break;
		case EDesignerMenuType.Goal:
			// The designType setter hid these drop-downs, and this shows them again on each pass
			// while Goal mode is active.
			levelTypeDrop.Hide = false;
			limitTypeDrop.Hide = false;
			victoryConDrop.Hide = false;
			windowRect = GUILayout.Window(0, windowRect, CreateGoalContents, "Goal Settings");
			break;
		case EDesignerMenuType.Tile:
			TileUIFlags flags;
			if (selectedBlocks.Count > 0)
			{
				// A layer drop-down stays visible only if all three chosen types (back, middle and
				// fore) allow that layer. For example, if the back type's flags are
				// BackType|MiddleType and the middle and fore types allow all three layers, the
				// AND is BackType|MiddleType and the fore drop-down is hidden. The casts index
				// TileUISettings, which holds 25 entries, so every EBlockType value used must be
				// below 25.
				flags = TileUISettings[(int)backTypes[backTypeDrop.SelectedItemIndex]] & TileUISettings[(int)middleTypes[middleTypeDrop.SelectedItemIndex]] & TileUISettings[(int)foreTypes[foreTypeDrop.SelectedItemIndex]];
				backTypeDrop.Hide = (flags & TileUIFlags.BackType) != TileUIFlags.BackType;
				// Number fields appear only for types listed in numberedTypes, and the colour
				// drop-down appears only for middle types listed in coloredTypes.
				hideBackNumber = !numberedTypes.Contains(backTypes[backTypeDrop.SelectedItemIndex]);
				middleTypeDrop.Hide = (flags & TileUIFlags.MiddleType) != TileUIFlags.MiddleType;
				hideMiddleNumber = !numberedTypes.Contains(middleTypes[middleTypeDrop.SelectedItemIndex]);
				foreTypeDrop.Hide = (flags & TileUIFlags.ForeType) != TileUIFlags.ForeType;
				hideForeNumber = !numberedTypes.Contains(foreTypes[foreTypeDrop.SelectedItemIndex]);
				colorTypeDrop.Hide = !coloredTypes.Contains(middleTypes[middleTypeDrop.SelectedItemIndex]);
				gridTypeDrop.Hide = false;
			}
			else
			{
				// With nothing selected, the tile window shows only the mode and save controls.
				backTypeDrop.Hide = true;
				middleTypeDrop.Hide = true;
				foreTypeDrop.Hide = true;
				colorTypeDrop.Hide = true;
				gridTypeDrop.Hide = true;
			}
			windowRect = GUILayout.Window(0, windowRect, CreateTileContents, "Tile Settings");
			break;
		case EDesignerMenuType.Rates:
			// Rates only edit middle-layer pieces, so only the middle type's own flags decide
			// whether its drop-down is shown.
			flags = TileUISettings[(int)middleTypes[middleTypeDrop.SelectedItemIndex]];
			middleTypeDrop.Hide = (flags & TileUIFlags.MiddleType) != TileUIFlags.MiddleType;
			hideMiddleNumber = !numberedTypes.Contains(middleTypes[middleTypeDrop.SelectedItemIndex]);
			colorTypeDrop.Hide = !coloredTypes.Contains(middleTypes[middleTypeDrop.SelectedItemIndex]);
			windowRect = GUILayout.Window(0, windowRect, CreateRateContents, "Rate Settings");
			break;
		case EDesignerMenuType.VictoryCon:
			victoryTileDrop.Hide = false;
			// Victory entries reuse menuMiddlePiece and the middle number flag, but they take
			// their type from victoryTypes.
			hideMiddleNumber = !numberedTypes.Contains(victoryTypes[victoryTileDrop.SelectedItemIndex]);
			colorTypeDrop.Hide = !coloredTypes.Contains(victoryTypes[victoryTileDrop.SelectedItemIndex]);
			windowRect = GUILayout.Window(0, windowRect, CreateVictoryContents, "Victory Condition Settings");
			break;
		default:
			break;
		}
		// Logs the current event type on every GUI pass, which includes both the Layout and the
		// Repaint event of each frame, and takes a click that no button set clickHandled for.
		DetectPlayerInput();
	}

	/// <summary>
	/// GUI settings for level settings
	/// </summary>
	/// <param name="windowID"></param>
	private void CreateGoalContents(int windowID)
	{
		// Each row reads its current value from currentLevel.setting and writes the edited value
		// straight back, so the level settings change as the designer types.
		ShowSaveButtons();
		ShowDesignMode();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Level Name", GUILayout.Width(elementWidth));
		levelName = GUILayout.TextField(levelName, GUILayout.Width(elementWidth));
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Level Type", GUILayout.Width(elementWidth));
		// The empty label reserves space in the layout for the drop-down, and its rect is read
		// back below to place the DropDownBox over it.
		GUILayout.Label(string.Empty, GUILayout.Width(elementWidth));
		// GUILayoutUtility.GetLastRect reports a real rect only during Repaint, so the box is
		// moved only then. The window origin is added because the rect is relative to the window.
		if (Event.current.type == EventType.Repaint)
		{
			levelTypeDrop.RectPosition.x = windowRect.x + GUILayoutUtility.GetLastRect().x;
			levelTypeDrop.RectPosition.y = windowRect.y + GUILayoutUtility.GetLastRect().y;

			levelTypeDrop.RectSize.x = GUILayoutUtility.GetLastRect().width;
			levelTypeDrop.RectSize.y = GUILayoutUtility.GetLastRect().height;
		}
		// The selected index is cast straight to the enum. This matches because the list was built
		// from Enum.GetNames in declaration order, provided the enum values run 0, 1, 2 and so on.
		currentLevel.setting.levelType = (ELevelType)levelTypeDrop.SelectedItemIndex;
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Limit Type", GUILayout.Width(elementWidth));
		GUILayout.Label(string.Empty, GUILayout.Width(elementWidth));
		if (Event.current.type == EventType.Repaint)
		{
			limitTypeDrop.RectPosition.x = windowRect.x + GUILayoutUtility.GetLastRect().x;
			limitTypeDrop.RectPosition.y = windowRect.y + GUILayoutUtility.GetLastRect().y;

			limitTypeDrop.RectSize.x = GUILayoutUtility.GetLastRect().width;
			limitTypeDrop.RectSize.y = GUILayoutUtility.GetLastRect().height;
		}
		currentLevel.setting.limitType = (ELimitType)limitTypeDrop.SelectedItemIndex;
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Background", GUILayout.Width(elementWidth));
		// Clamped fields accept 0 to 255. For example, "300" becomes 255, "-4" becomes 0, and
		// empty or non-numeric text becomes 0.
		currentLevel.setting.background = StringToInt(GUILayout.TextField(currentLevel.setting.background.ToString(), GUILayout.Width(elementWidth)), 0, 255);
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Tutorial", GUILayout.Width(elementWidth));
		currentLevel.setting.tutorial = StringToInt(GUILayout.TextField(currentLevel.setting.tutorial.ToString(), GUILayout.Width(elementWidth)), 0, 255);
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Item PerMove", GUILayout.Width(elementWidth));
		currentLevel.setting.perMove = StringToInt(GUILayout.TextField(currentLevel.setting.perMove.ToString(), GUILayout.Width(elementWidth)), 0, 255);
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Item Min", GUILayout.Width(elementWidth));
		currentLevel.setting.itemMin = StringToInt(GUILayout.TextField(currentLevel.setting.itemMin.ToString(), GUILayout.Width(elementWidth)), 0, 255);
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Item Max", GUILayout.Width(elementWidth));
		currentLevel.setting.itemMax = StringToInt(GUILayout.TextField(currentLevel.setting.itemMax.ToString(), GUILayout.Width(elementWidth)), 0, 255);
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Limit Number", GUILayout.Width(elementWidth));
		// The limit and the star scores use the unclamped overload, so any int is kept, but text
		// that is not a number still becomes 0.
		currentLevel.setting.limit = StringToInt(GUILayout.TextField(currentLevel.setting.limit.ToString(), GUILayout.Width(elementWidth)));
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Victory Condition", GUILayout.Width(elementWidth));
		GUILayout.Label(string.Empty, GUILayout.Width(elementWidth));
		if (Event.current.type == EventType.Repaint)
		{
			victoryConDrop.RectPosition.x = windowRect.x + GUILayoutUtility.GetLastRect().x;
			victoryConDrop.RectPosition.y = windowRect.y + GUILayoutUtility.GetLastRect().y;
			
			victoryConDrop.RectSize.x = GUILayoutUtility.GetLastRect().width;
			victoryConDrop.RectSize.y = GUILayoutUtility.GetLastRect().height;
		}
		currentLevel.setting.victoryType = (EVictoryType)victoryConDrop.SelectedItemIndex;
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("1 Star Score", GUILayout.Width(elementWidth));
		currentLevel.setting.score1Star = StringToInt(GUILayout.TextField(currentLevel.setting.score1Star.ToString(), GUILayout.Width(elementWidth)));
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("2 Star Score", GUILayout.Width(elementWidth));
		currentLevel.setting.score2Star = StringToInt(GUILayout.TextField(currentLevel.setting.score2Star.ToString(), GUILayout.Width(elementWidth)));
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("3 Star Score", GUILayout.Width(elementWidth));
		currentLevel.setting.score3Star = StringToInt(GUILayout.TextField(currentLevel.setting.score3Star.ToString(), GUILayout.Width(elementWidth)));
		GUILayout.EndHorizontal();

		// The Swrve upload row is offered only once a grid exists, because the upload reads the
		// blocks through PrepareSaveGrid.
		if (blockGrid != null)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("Swrve Key", GUILayout.Width(elementWidth));
			swrveKey = GUILayout.TextField(swrveKey, GUILayout.Width(elementWidth));
			if (GUILayout.Button("Save to Swrve", GUILayout.Width(elementWidth * 1.2f)))
			{
				if (swrveKey == null || swrveKey.Length <= 0)
				{
					Debug.LogWarning("Swrve Key not defined. This value can be retrieved through the dashboard.");
				}
				// The upload runs as a coroutine, so the web request is awaited across frames
				// without blocking the GUI.
				StartCoroutine(SaveAbTest(swrveKey));
				clickHandled = true;
			}
			GUILayout.EndHorizontal();
		}

		// DragWindow with no rect makes the whole window draggable. It is called last so the
		// controls above keep their clicks.
		GUI.DragWindow();
	}
	
	/// <summary>
	/// GUI settings for the hidden state
	/// </summary>
	/// <param name="windowID"></param>
	private void CreateHideWindowContents(int windowID)
	{
		// The hidden state keeps only the mode drop-down, so the designer can switch back to a
		// full window.
		ShowDesignMode();
		GUI.DragWindow();
	}
	
	/// <summary>
	/// GUI settings for the puzzle pieces
	/// </summary>
	/// <param name="windowID"></param>
	private void CreateTileContents (int windowID)
	{
		ShowSaveButtons();
		ShowDesignMode();
		GUILayout.BeginHorizontal();
		GUILayout.Label("Back Type", GUILayout.Width(elementWidth));
		GUILayout.Label(string.Empty, GUILayout.Width(elementWidth));
		if (Event.current.type == EventType.Repaint)
		{
			backTypeDrop.RectPosition.x = windowRect.x + GUILayoutUtility.GetLastRect().x;
			backTypeDrop.RectPosition.y = windowRect.y + GUILayoutUtility.GetLastRect().y;

			backTypeDrop.RectSize.x = GUILayoutUtility.GetLastRect().width;
			backTypeDrop.RectSize.y = GUILayoutUtility.GetLastRect().height;
		}
		// The number field is drawn only when both the layer drop-down and its number are enabled.
		// Otherwise menuBackPiece.number keeps its value until ApplyPuzzlePieces resets it to 0.
		if (!backTypeDrop.Hide && !hideBackNumber)
		{
			menuBackPiece.number = StringToInt(GUILayout.TextField(menuBackPiece.number.ToString(), GUILayout.Width(elementWidthSmall)), 0, 255);
		}
		// The layer's block type is always taken from the drop-down, whether the drop-down is
		// hidden or not.
		menuBackPiece.blockType = backTypes[backTypeDrop.SelectedItemIndex];
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Middle Type", GUILayout.Width(elementWidth));
		GUILayout.Label(string.Empty, GUILayout.Width(elementWidth));
		if (Event.current.type == EventType.Repaint)
		{
			middleTypeDrop.RectPosition.x = windowRect.x + GUILayoutUtility.GetLastRect().x;
			middleTypeDrop.RectPosition.y = windowRect.y + GUILayoutUtility.GetLastRect().y;
			
			middleTypeDrop.RectSize.x = GUILayoutUtility.GetLastRect().width;
			middleTypeDrop.RectSize.y = GUILayoutUtility.GetLastRect().height;
		}
		if (!middleTypeDrop.Hide && !hideMiddleNumber)
		{
			menuMiddlePiece.number = StringToInt(GUILayout.TextField(menuMiddlePiece.number.ToString(), GUILayout.Width(elementWidthSmall)), 0, 255);
		}
		menuMiddlePiece.blockType = middleTypes[middleTypeDrop.SelectedItemIndex];
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Color Type", GUILayout.Width(elementWidth));
		GUILayout.Label(string.Empty, GUILayout.Width(elementWidth));
		if (Event.current.type == EventType.Repaint)
		{
			colorTypeDrop.RectPosition.x = windowRect.x + GUILayoutUtility.GetLastRect().x;
			colorTypeDrop.RectPosition.y = windowRect.y + GUILayoutUtility.GetLastRect().y;
			
			colorTypeDrop.RectSize.x = GUILayoutUtility.GetLastRect().width;
			colorTypeDrop.RectSize.y = GUILayoutUtility.GetLastRect().height;
		}
		// The colour is read from the colour drop-down even while it is hidden. ApplyPuzzlePieces
		// clears it for middle types that are not coloured.
		menuMiddlePiece.colorType = colorTypes[colorTypeDrop.SelectedItemIndex];
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Fore Type", GUILayout.Width(elementWidth));
		GUILayout.Label(string.Empty, GUILayout.Width(elementWidth));
		if (Event.current.type == EventType.Repaint)
		{
			foreTypeDrop.RectPosition.x = windowRect.x + GUILayoutUtility.GetLastRect().x;
			foreTypeDrop.RectPosition.y = windowRect.y + GUILayoutUtility.GetLastRect().y;
			
			foreTypeDrop.RectSize.x = GUILayoutUtility.GetLastRect().width;
			foreTypeDrop.RectSize.y = GUILayoutUtility.GetLastRect().height;
		}
		if (!foreTypeDrop.Hide && !hideForeNumber)
		{
			menuForePiece.number = StringToInt(GUILayout.TextField(menuForePiece.number.ToString(), GUILayout.Width(elementWidthSmall)), 0, 255);
		}
		menuForePiece.blockType = foreTypes[foreTypeDrop.SelectedItemIndex];
		GUILayout.EndHorizontal();
		
		if (selectedBlocks.Count > 0)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label(string.Empty, GUILayout.Width(elementWidth));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Sel Grid Type", GUILayout.Width(elementWidth));
			GUILayout.Label(string.Empty, GUILayout.Width(elementWidth));
			if (Event.current.type == EventType.Repaint)
			{
				gridTypeDrop.RectPosition.x = windowRect.x + GUILayoutUtility.GetLastRect().x;
				gridTypeDrop.RectPosition.y = windowRect.y + GUILayoutUtility.GetLastRect().y;
				
				gridTypeDrop.RectSize.x = GUILayoutUtility.GetLastRect().width;
				gridTypeDrop.RectSize.y = GUILayoutUtility.GetLastRect().height;
			}
			// The Add button appears only while the chosen grid type is missing from
			// menuGridTypes, so the list never holds a duplicate. The drop-down index is cast
			// straight to EGridType, matching how CreateDropDownBoxes filled it with the values 0
			// to 3.
			if (!menuGridTypes.Contains((EGridType)gridTypeDrop.SelectedItemIndex) && GUILayout.Button("Add", GUILayout.Width(elementWidth)))
			{
				menuGridTypes.Add((EGridType)gridTypeDrop.SelectedItemIndex);
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("Grid Types", GUILayout.Width(elementWidth));
			for (int i = 0; i < menuGridTypes.Count; ++i)
			{
				// Each listed grid type is shown as a narrow button labelled with the first letter
				// of its name. Clicking it removes the type from the menu list, and with one block
				// selected also from that block at once.
				if (GUILayout.Button(menuGridTypes[i].ToString().Substring(0, 1), GUILayout.Width(elementWidth / 4.0f)))
				{
					if (selectedBlocks.Count == 1)
					{
						selectedBlocks[0].GetComponent<EditablePuzzleBlock>().RemoveGridType(menuGridTypes[i]);
					}
					menuGridTypes.Remove(menuGridTypes[i]);
				}
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			// Reset restores the default tile (empty back and fore, a RegularTile middle, no grid
			// types) and writes it to every selected block straight away.
			if (GUILayout.Button("Reset", GUILayout.Width(elementWidth)))
			{
				menuBackPiece.Clear();
				menuMiddlePiece.blockType = EBlockType.RegularTile;
				menuMiddlePiece.colorType = EColorType.None;
				menuMiddlePiece.number = 0;
				menuForePiece.Clear();
				backTypeDrop.SelectedItemIndex = backTypes.IndexOf(EBlockType.None);
				middleTypeDrop.SelectedItemIndex = middleTypes.IndexOf(EBlockType.RegularTile);
				colorTypeDrop.SelectedItemIndex = colorTypes.IndexOf(EColorType.None);
				foreTypeDrop.SelectedItemIndex = foreTypes.IndexOf(EBlockType.None);
				menuGridTypes.Clear();
				ApplyPuzzlePieces(menuBackPiece, menuMiddlePiece, menuForePiece);
			}
			// With several blocks selected, changes stay in the menu until Apply is pressed, so
			// selecting more blocks does not overwrite them one by one.
			if (selectedBlocks.Count > 1 && GUILayout.Button("Apply", GUILayout.Width(elementWidth)))
			{
				ApplyPuzzlePieces(menuBackPiece, menuMiddlePiece, menuForePiece);
			}
			GUILayout.EndHorizontal();
			// With exactly one block selected, the menu is written to it on every GUI pass, so
			// edits show on the tile at once. This is why loading and mode changes clear the
			// selection first.
			if (selectedBlocks.Count == 1)
			{
				ApplyPuzzlePieces(menuBackPiece, menuMiddlePiece, menuForePiece);
			}
		}
		else
		{
			// The blank label keeps the window from collapsing to the drop-down rows when nothing
			// is selected.
			GUILayout.Label(string.Empty, GUILayout.Width(elementWidth));
		}
		GUI.DragWindow();
	}
	
	/// <summary>
	/// GUI settings for the Top State
	/// </summary>
	/// <param name="windowID"></param>
	private void CreateTopContents (int windowID)
	{
		// Window body with only the save buttons and the mode drop-down.
		ShowSaveButtons();
		ShowDesignMode();
		GUI.DragWindow();
	}
	
	/// <summary>
	/// GUI settings for the puzzle Rate parts
	/// </summary>
	/// <param name="windowID"></param>
	private void CreateRateContents (int windowID)
	{
		ShowSaveButtons();
		ShowDesignMode();
		GUILayout.BeginHorizontal();
		GUILayout.Label("Pick", GUILayout.Width(elementWidthSmall));
		GUILayout.Label("Type", GUILayout.Width(elementWidth));
		GUILayout.Label("Color", GUILayout.Width(elementWidth));
		GUILayout.Label("Num", GUILayout.Width(elementWidthSmall));
		GUILayout.Label("Min", GUILayout.Width(elementWidthSmall));
		GUILayout.Label("Max", GUILayout.Width(elementWidthSmall));
		GUILayout.Label("Rate", GUILayout.Width(elementWidthSmall));
		// Default replaces the whole rate list with the six RegularTile colours, each at rate 1.
		if (GUILayout.Button("Default", GUILayout.Width(elementWidth)))
		{
			ResetRates();
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label(string.Empty, GUILayout.Width(elementWidthSmall));
		GUILayout.Label(string.Empty, GUILayout.Width(elementWidth));
		if (Event.current.type == EventType.Repaint)
		{
			middleTypeDrop.RectPosition.x = windowRect.x + GUILayoutUtility.GetLastRect().x;
			middleTypeDrop.RectPosition.y = windowRect.y + GUILayoutUtility.GetLastRect().y;
			
			middleTypeDrop.RectSize.x = GUILayoutUtility.GetLastRect().width;
			middleTypeDrop.RectSize.y = GUILayoutUtility.GetLastRect().height;
		}
		// The editor row fills menuMiddlePiece from the drop-downs on every pass. The row is
		// stored only when Add or Apply is pressed.
		menuMiddlePiece.blockType = middleTypes[middleTypeDrop.SelectedItemIndex];

		GUILayout.Label(string.Empty, GUILayout.Width(elementWidth));
		if (Event.current.type == EventType.Repaint)
		{
			colorTypeDrop.RectPosition.x = windowRect.x + GUILayoutUtility.GetLastRect().x;
			colorTypeDrop.RectPosition.y = windowRect.y + GUILayoutUtility.GetLastRect().y;
			
			colorTypeDrop.RectSize.x = GUILayoutUtility.GetLastRect().width;
			colorTypeDrop.RectSize.y = GUILayoutUtility.GetLastRect().height;
		}
		menuMiddlePiece.colorType = colorTypes[colorTypeDrop.SelectedItemIndex];

		if (!middleTypeDrop.Hide && !hideMiddleNumber)
		{
			menuMiddlePiece.number = StringToInt(GUILayout.TextField(menuMiddlePiece.number.ToString(), GUILayout.Width(elementWidthSmall)), 0, 255);
		}
		else
		{
			GUILayout.Label(string.Empty, GUILayout.Width(elementWidthSmall));
		}
		// Min, max and rate are each clamped to 0 to 255.
		menuRate.min = StringToInt(GUILayout.TextField(menuRate.min.ToString(), GUILayout.Width(elementWidthSmall)), 0, 255);
		menuRate.max = StringToInt(GUILayout.TextField(menuRate.max.ToString(), GUILayout.Width(elementWidthSmall)), 0, 255);
		menuRate.rate = StringToInt(GUILayout.TextField(menuRate.rate.ToString(), GUILayout.Width(elementWidthSmall)), 0, 255);
		// A selectedIndex below zero means no row is picked, so the button adds a new rate.
		// Otherwise it overwrites the picked row.
		if (selectedIndex < 0)
		{
			if (GUILayout.Button("Add", GUILayout.Width(elementWidth)))
			{
				// Before the rate is stored, fields that do not apply are cleared. A type not
				// allowed in the middle layer becomes None with no number or colour, a type
				// without a number gets 0, and a type without colour gets none. The drop-downs are
				// moved to match, so the editor shows what was stored.
				TileUIFlags flags = TileUISettings[(int)middleTypes[middleTypeDrop.SelectedItemIndex]];
				if ((flags & TileUIFlags.MiddleType) != TileUIFlags.MiddleType)
				{
					menuMiddlePiece.blockType = EBlockType.None;
					menuMiddlePiece.number = 0;
					menuMiddlePiece.colorType = EColorType.None;
					middleTypeDrop.SelectedItemIndex = middleTypes.IndexOf(menuMiddlePiece.blockType);
				}
				else if (!numberedTypes.Contains(middleTypes[middleTypeDrop.SelectedItemIndex]))
				{
					menuMiddlePiece.number = 0;
				}
				if (!coloredTypes.Contains(middleTypes[middleTypeDrop.SelectedItemIndex]))
				{
					menuMiddlePiece.colorType = EColorType.None;
					colorTypeDrop.SelectedItemIndex = colorTypes.IndexOf(menuMiddlePiece.colorType);
				}
				menuRate.piece = menuMiddlePiece;
				currentLevel.rates.Add(menuRate);
			}
		}
		else
		{
			if (GUILayout.Button("Apply", GUILayout.Width(elementWidth)))
			{
				TileUIFlags flags = TileUISettings[(int)middleTypes[middleTypeDrop.SelectedItemIndex]];
				if ((flags & TileUIFlags.MiddleType) != TileUIFlags.MiddleType)
				{
					menuMiddlePiece.blockType = EBlockType.None;
					menuMiddlePiece.number = 0;
					menuMiddlePiece.colorType = EColorType.None;
					middleTypeDrop.SelectedItemIndex = middleTypes.IndexOf(menuMiddlePiece.blockType);
				}
				else if (!numberedTypes.Contains(middleTypes[middleTypeDrop.SelectedItemIndex]))
				{
					menuMiddlePiece.number = 0;
				}
				if (!coloredTypes.Contains(middleTypes[middleTypeDrop.SelectedItemIndex]))
				{
					menuMiddlePiece.colorType = EColorType.None;
					colorTypeDrop.SelectedItemIndex = colorTypes.IndexOf(menuMiddlePiece.colorType);
				}
				menuRate.piece = menuMiddlePiece;
				currentLevel.rates[selectedIndex] = menuRate;
			}
		}

		GUILayout.EndHorizontal();
		for (int i = 0; i < currentLevel.rates.Count; ++i)
		{
			GUILayout.BeginHorizontal();
			// The pick column shows "->" on the row being edited. Pressing it returns the editor
			// to adding mode.
			if (selectedIndex == i)
			{
				if (GUILayout.Button("->", GUILayout.Width(elementWidthSmall)))
				{
					selectedIndex = -1;
				}
			}
			else if (GUILayout.Button(string.Empty, GUILayout.Width(elementWidthSmall)))
			{
				// Picking a row copies its piece and values into the editor and points both
				// drop-downs at its type and colour.
				selectedIndex = i;
				menuRate.piece = currentLevel.rates[i].piece;
				menuRate.min = currentLevel.rates[i].min;
				menuRate.max = currentLevel.rates[i].max;
				menuRate.rate = currentLevel.rates[i].rate;
				menuMiddlePiece = menuRate.piece;
				middleTypeDrop.SelectedItemIndex = middleTypes.IndexOf(menuMiddlePiece.blockType);
				colorTypeDrop.SelectedItemIndex = colorTypes.IndexOf(menuMiddlePiece.colorType);
			}
			GUILayout.Label(Enum.GetName(typeof(EBlockType), currentLevel.rates[i].piece.blockType), GUILayout.Width(elementWidth));
			GUILayout.Label(Enum.GetName(typeof(EColorType), currentLevel.rates[i].piece.colorType), GUILayout.Width(elementWidth));
			GUILayout.Label(currentLevel.rates[i].piece.number.ToString(), GUILayout.Width(elementWidthSmall));
			GUILayout.Label(currentLevel.rates[i].min.ToString(), GUILayout.Width(elementWidthSmall));
			GUILayout.Label(currentLevel.rates[i].max.ToString(), GUILayout.Width(elementWidthSmall));
			GUILayout.Label(currentLevel.rates[i].rate.ToString(), GUILayout.Width(elementWidthSmall));
			if (GUILayout.Button("Remove", GUILayout.Width(elementWidth)))
			{
				if (selectedIndex == i)
				{
					selectedIndex = -1;
				}
				else if (selectedIndex > i)
				{
					selectedIndex--;
				}
				// After RemoveAt the loop index steps back by one, so the row that slid into this
				// position is not skipped.
				currentLevel.rates.RemoveAt(i);
				i--;
			}
			GUILayout.EndHorizontal();
		}
		GUI.DragWindow();
	}

	/// <summary>
	/// GUI settings for the victory condition parts
	/// </summary>
	/// <param name="windowID"></param>
	private void CreateVictoryContents (int windowID)
	{
		ShowSaveButtons();
		ShowDesignMode();
		GUILayout.BeginHorizontal();
		GUILayout.Label("Pick", GUILayout.Width(elementWidthSmall));
		GUILayout.Label("Type", GUILayout.Width(elementWidth));
		GUILayout.Label("Color", GUILayout.Width(elementWidth));
		GUILayout.Label("Num", GUILayout.Width(elementWidthSmall));
		GUILayout.Label("Valu", GUILayout.Width(elementWidthSmall));
		// Clear empties the victory list rather than restoring defaults, unlike Default in the
		// rate window.
		if (GUILayout.Button("Clear", GUILayout.Width(elementWidth)))
		{
			ResetVictory();
		}
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label(string.Empty, GUILayout.Width(elementWidthSmall));
		GUILayout.Label(string.Empty, GUILayout.Width(elementWidth));
		if (Event.current.type == EventType.Repaint)
		{
			victoryTileDrop.RectPosition.x = windowRect.x + GUILayoutUtility.GetLastRect().x;
			victoryTileDrop.RectPosition.y = windowRect.y + GUILayoutUtility.GetLastRect().y;
			
			victoryTileDrop.RectSize.x = GUILayoutUtility.GetLastRect().width;
			victoryTileDrop.RectSize.y = GUILayoutUtility.GetLastRect().height;
		}
		menuMiddlePiece.blockType = victoryTypes[victoryTileDrop.SelectedItemIndex];
		
		GUILayout.Label(string.Empty, GUILayout.Width(elementWidth));
		if (Event.current.type == EventType.Repaint)
		{
			colorTypeDrop.RectPosition.x = windowRect.x + GUILayoutUtility.GetLastRect().x;
			colorTypeDrop.RectPosition.y = windowRect.y + GUILayoutUtility.GetLastRect().y;
			
			colorTypeDrop.RectSize.x = GUILayoutUtility.GetLastRect().width;
			colorTypeDrop.RectSize.y = GUILayoutUtility.GetLastRect().height;
		}
		menuMiddlePiece.colorType = colorTypes[colorTypeDrop.SelectedItemIndex];
		
		// The number field follows hideMiddleNumber, which OnGUI sets from the type chosen in
		// victoryTileDrop.
		if (!hideMiddleNumber)
		{
			menuMiddlePiece.number = StringToInt(GUILayout.TextField(menuMiddlePiece.number.ToString(), GUILayout.Width(elementWidthSmall)), 0, 255);
		}
		else
		{
			GUILayout.Label(string.Empty, GUILayout.Width(elementWidthSmall));
		}
		// numValue is clamped to 0 to 255.
		menuVictory.numValue = StringToInt(GUILayout.TextField(menuVictory.numValue.ToString(), GUILayout.Width(elementWidthSmall)), 0, 255);
		if (selectedIndex < 0)
		{
			if (GUILayout.Button("Add", GUILayout.Width(elementWidth)))
			{
				// Types without a number are stored with number 0, so a count left over from an
				// earlier entry is not saved.
				if (hideMiddleNumber)
				{
					menuMiddlePiece.number = 0;
				}
				menuVictory.piece = menuMiddlePiece;
				currentLevel.victoryConditions.Add(menuVictory);
			}
		}
		else
		{
			if (GUILayout.Button("Apply", GUILayout.Width(elementWidth)))
			{
				if (hideMiddleNumber)
				{
					menuMiddlePiece.number = 0;
				}
				menuVictory.piece = menuMiddlePiece;
				currentLevel.victoryConditions[selectedIndex] = menuVictory;
			}
		}
		
		GUILayout.EndHorizontal();
		// The list below uses the same pick, deselect and remove pattern as the rate list and
		// shares the same selectedIndex.
		for (int i = 0; i < currentLevel.victoryConditions.Count; ++i)
		{
			GUILayout.BeginHorizontal();
			if (selectedIndex == i)
			{
				if (GUILayout.Button("->", GUILayout.Width(elementWidthSmall)))
				{
					selectedIndex = -1;
				}
			}
			else if (GUILayout.Button(string.Empty, GUILayout.Width(elementWidthSmall)))
			{
				selectedIndex = i;
				menuVictory.piece = currentLevel.victoryConditions[i].piece;
				menuVictory.numValue = currentLevel.victoryConditions[i].numValue;
				menuMiddlePiece = menuVictory.piece;
				victoryTileDrop.SelectedItemIndex = victoryTypes.IndexOf(menuMiddlePiece.blockType);
				colorTypeDrop.SelectedItemIndex = colorTypes.IndexOf(menuMiddlePiece.colorType);
			}
			GUILayout.Label(Enum.GetName(typeof(EBlockType), currentLevel.victoryConditions[i].piece.blockType), GUILayout.Width(elementWidth));
			GUILayout.Label(Enum.GetName(typeof(EColorType), currentLevel.victoryConditions[i].piece.colorType), GUILayout.Width(elementWidth));
			GUILayout.Label(currentLevel.victoryConditions[i].piece.number.ToString(), GUILayout.Width(elementWidthSmall));
			GUILayout.Label(currentLevel.victoryConditions[i].numValue.ToString(), GUILayout.Width(elementWidthSmall));
			if (GUILayout.Button("Remove", GUILayout.Width(elementWidth)))
			{
				if (selectedIndex == i)
				{
					selectedIndex = -1;
				}
				else if (selectedIndex > i)
				{
					selectedIndex--;
				}
				currentLevel.victoryConditions.RemoveAt(i);
				i--;
			}
			GUILayout.EndHorizontal();
		}
		GUI.DragWindow();
	}
	
	/// <summary>
	/// Serialize the current level
	/// </summary>
	private void SerializeLevelJSON()
	{
		// An empty name stops the save before PrepareSaveGrid runs, so currentLevel's grid arrays
		// stay as they were.
		if (string.IsNullOrEmpty(levelName))
		{
			Debug.LogError("Invalid Level Name");
			return;
		}
		
		// The block grid is copied into currentLevel first, because the save writes only what
		// currentLevel holds.
		PrepareSaveGrid();
		currentLevel.SaveLevelJSON(levelName);
	}

	/// <summary>
	/// Serialize the current level
	/// </summary>
	private void SerializeLevel()
	{
		if (string.IsNullOrEmpty(levelName))
		{
			Debug.LogError("Invalid Level Name: Empty");
			return;
		}
		
		// The same grid snapshot is taken again, so this format also reflects the blocks as they
		// are now.
		PrepareSaveGrid();
		currentLevel.SaveLevel(levelName);
	}
	
	/// <summary>
	/// Deserialize the current level
	/// </summary>
	private void DeserializeLevelJSON()
	{
		// Clearing the selection first matters. Otherwise a single selected block would have the
		// old tile menu written back onto it on the next GUI pass, overwriting the loaded tile.
		ClearSelected();
		// The grid and drop-downs are updated only when the load reports success. On failure the
		// grid keeps its current contents.
		if (currentLevel.LoadLevelJSON(levelName))
		{
			ApplyLoadedLevel();
		}
	}

	/// <summary>
	/// Deserialize the current level
	/// </summary>
	private void DeserializeLevel()
	{
		ClearSelected();
		if (currentLevel.LoadLevel(levelName, false))
		{
			ApplyLoadedLevel();
		}
	}

	/// <summary>
	/// Export all levels
	/// </summary>
	private IEnumerator ExportAll()
	{
		// Walks every .json file in the JSON save folder, loads each one through the normal Update
		// path, then writes it in both formats.
		DirectoryInfo dir = new DirectoryInfo(LevelData.GetJsonSavePath());
		FileInfo[] info = dir.GetFiles("*.json");
		foreach (FileInfo f in info)
		{
			// Setting levelName and the flag hands the load to Update. The loop yields one frame
			// at a time until Update has cleared the flag and loaded the file, so the saves below
			// always work on that file's data.
			loadJSONRequired = true;
			levelName = Path.GetFileNameWithoutExtension(f.FullName);
			while (loadJSONRequired)
			{
				yield return null;
			}
			SerializeLevelJSON();
			SerializeLevel();
		}
	}

	/// <summary>
	/// Logs the type of the current gui event and keeps a mouse release no button took as the click
	/// Update handles
	/// </summary>
	private void DetectPlayerInput()
	{
		Debug.Log(Event.current.type);
		if (Event.current.type == EventType.MouseUp && !clickHandled)
		{
			inputPos = Event.current.mousePosition;
		}
	}
	
	/// <summary>
	/// Personal key typed into the goal window. Awake clears it, and the upload button passes it to
	/// SaveAbTest.
	/// </summary>
	private string swrveKey = string.Empty;
	
	/// <summary>
	/// Uploads the current level to Swrve as an item, then logs its base64 data in parts of 255
	/// characters. The bytes come from PrepareSaveGrid and GetLevelBytes, so the grid must exist.
	/// </summary>
	private IEnumerator SaveAbTest(string key)
	{
		if (string.IsNullOrEmpty(levelName))
		{
			Debug.LogError("Invalid Level Name: Empty");
			yield break;
		}
		
		PrepareSaveGrid();
		byte[] bytes = currentLevel.GetLevelBytes();
		string base64 = Convert.ToBase64String(bytes);
		// Without a key the request is skipped and only the parts are logged.
		if (key != null && key.Length > 0)
		{
			Debug.Log("Creating Swrve resource...");
			// create JSON data
			string itemData = "{\"item_class\":\"Level\"";
			string separator = ",";
			// One "part" field is written for every 255-character slice of the base64 text. For
			// 600 characters, i takes 0, 1 and 2 because 0, 255 and 510 are below 600, which gives
			// three fields.
			for (int i = 0; i * 255 < base64.Length; ++i)
			{
				itemData += separator + "\"part" + i + "\":\"" + "." + "\"";
			}
			itemData += "}";
			WWWForm postData = new WWWForm();
			// The form carries the game's Swrve API key from GameData, the designer's personal
			// key, and the level name as the item name.
			postData.AddField("api_key", GameData.Instance.Swrve.ApiKey);
			postData.AddField("personal_key", key);
			postData.AddField("item", levelName);
			postData.AddField("data", itemData);
			// submit to API
			WWW www = new WWW("https://dashboard.swrve.com/api/1/items", postData);
			// Yielding the WWW object suspends the coroutine until the request finishes.
			yield return www;
			
			// check for errors
			if (!string.IsNullOrEmpty(www.error))
			{
				// On a request error the coroutine ends here, so the parts are not logged.
				Debug.LogError("Error creating Swrve resource: " + www.error);
				yield break;
			}
			Debug.Log("Swrve resource created: " + www.text);
		}
		for (int i = 0; i * 255 < base64.Length; ++i)
		{
			// Each slice starts at i*255 and takes up to 255 characters. For 600 characters the
			// slices are 255, 255 and 90 long.
			Debug.LogWarning("Level Part " + i + ": " + base64.Substring(i * 255, Math.Min(255, base64.Length - (i * 255))));
		}
	}

	/// <summary>
	/// Generate a grid of blocks that represents level data
	/// </summary>
	private void GenerateGrid()
	{
		// The first index is the column (x) and the second is the row (y), both running from 0 to
		// 8.
		blockGrid = new EditablePuzzleBlock[boardWidthMax, boardHeightMax];
		if (parentObject == null)
		{
			// The root object is created once and reused as the parent of every block.
			parentObject = new GameObject("Root");
		}
		for (int i=0; i < boardWidthMax; i++)
		{
			for (int j=0; j < boardHeightMax; j++)
			{
				GameObject newBlock = (GameObject)Instantiate(PuzzleBlockPrefab);
				blockGrid[i,j] = newBlock.GetComponent<EditablePuzzleBlock>();
				// Each block takes one unit plus the spacing, so column i sits at i*1.1 from this
				// object's x. For example, column 3 lands at 3.3.
				float xPos = (float)i + ((float)i * cubeHorizSpacing) + transform.position.x;
				float yPos = (float)j + ((float)j * cubeVertSpacing) + transform.position.y;
				
				// All blocks share z = 10.
				newBlock.transform.position = new Vector3(xPos, yPos, 10.0f);
				newBlock.name = "Block_" + i + "_" + j;
				
				newBlock.transform.parent = parentObject.transform;
			}
		}
	}

	/// <summary>
	/// Reset the data for grid
	/// </summary>
	private void ResetGrid()
	{
		for (int i=0; i < boardWidthMax; i++)
		{
			for (int j=0; j < boardHeightMax; j++)
			{
				// Requires GenerateGrid to have run, which Update ensures before calling this.
				blockGrid[i,j].Reset();
			}
		}
	}
	
	/// <summary>
	/// clears the selected state
	/// </summary>
	private void ClearSelected()
	{
		// Also drops any picked rate or victory row, because selectedIndex is shared by those
		// lists.
		selectedIndex = -1;
		for (int i = 0; i < selectedBlocks.Count; ++i)
		{
			selectedBlocks[i].GetComponent<EditablePuzzleBlock>().Selected = false;
		}
		selectedBlocks.Clear();
	}

	/// <summary>
	/// Initialize flag data from external text file
	/// </summary>
	private void LoadSettings()
	{
		// Reads a comma-separated table whose first line is skipped as a header. Each later row
		// names an EBlockType, followed by back, middle and fore columns, and a positive integer
		// in a column enables that layer for the type.
		TextAsset file = Resources.Load("InternalTools/levelDesignerData") as TextAsset;
		string[] lines = file.text.Split (new char[] {'\n'});
		for (int i = 1; i < lines.Length; ++i)
		{
			string[] words = lines[i].Split (new char[] {','});
			// Blank lines are skipped, including the empty string left after a trailing newline.
			if (string.IsNullOrEmpty(words[0]))
			{
				continue;
			}
			TileUIFlags newFlags = 0;
            // Enum.Parse throws if the name does not match an EBlockType, which stops the load.
            EBlockType newType = (EBlockType)System.Enum.Parse(typeof(EBlockType), words[0].ToString());
			int number = 0;
			if (int.TryParse(words[1].ToString(), out number) && number > 0)
			{
				newFlags |= TileUIFlags.BackType;
			}
			if (int.TryParse(words[2].ToString(), out number) && number > 0)
			{
				newFlags |= TileUIFlags.MiddleType;
			}
			if (int.TryParse(words[3].ToString(), out number) && number > 0)
			{
				newFlags |= TileUIFlags.ForeType;
			}
			// A later row for the same type replaces an earlier one. Types with no row keep flags
			// 0 and so hide every layer drop-down.
			TileUISettings[(int)newType] = newFlags;
		}
	}

	/// <summary>
	/// Initialize the type lists and the victory types from external text file
	/// </summary>
	private void LoadAllTypeSettings()
	{
		LoadTypeSettings();
		// Same table layout as levelDesignerData, but only the second column counts. A positive
		// value adds the type to victoryTypes in file order, which is also the order of the
		// victory drop-down.
		TextAsset file = Resources.Load("InternalTools/levelDesignerVictoryTypes") as TextAsset;
		string[] lines = file.text.Split (new char[] {'\n'});
		for (int i = 1; i < lines.Length; ++i)
		{
			string[] words = lines[i].Split (new char[] {','});
			if (string.IsNullOrEmpty(words[0]))
			{
				continue;
			}
			EBlockType newType = (EBlockType)System.Enum.Parse(typeof(EBlockType), words[0].ToString());
			int number = 0;
			if (int.TryParse(words[1].ToString(), out number) && number > 0)
			{
				victoryTypes.Add(newType);
			}
		}
		//colors line this up with the editable tile color number
		colorTypes.Add(EColorType.None);
		colorTypes.Add(EColorType.Blue);
		colorTypes.Add(EColorType.Green);
		colorTypes.Add(EColorType.Orange);
		colorTypes.Add(EColorType.Pink);
		colorTypes.Add(EColorType.White);
		colorTypes.Add(EColorType.Yellow);
	}

	/// <summary>
	/// Initialize flag data from external data
	/// </summary>
	private void LoadTypeSettings()
	{
		// Each TileData entry is sorted by its Type. Type 0 puts the block type in all three layer
		// lists, 1 puts it only in back, 2 only in middle and 3 only in fore. Positive Colored and
		// Numbered values add it to coloredTypes and numberedTypes.
		TileData data = GameData.Instance.GetTileData();
		for (int i = 0; i < TileData.getDataCount(); ++i)
		{
			TileData.Data newData = TileData.getData(i);
            // The TileData enum value is converted to EBlockType by name, so both enums must use
            // the same names or Enum.Parse throws.
            EBlockType newType = (EBlockType)System.Enum.Parse(typeof(EBlockType), System.Enum.GetName(typeof(TileData.EBlockType), newData.BlockType));
			if (newData.Type == 0 || newData.Type == 1)
			{
				backTypes.Add(newType);
			}
			if (newData.Type == 0 || newData.Type == 2)
			{
				middleTypes.Add(newType);
			}
			if (newData.Type == 0 || newData.Type == 3)
			{
				foreTypes.Add(newType);
			}
			if (newData.Colored > 0)
			{
				coloredTypes.Add(newType);
			}
			if (newData.Numbered > 0)
			{
				numberedTypes.Add(newType);
			}
		}
	}

	/// <summary>
	/// Reset the level setting UI
	/// </summary>
	private void ResetSetting()
	{
		// The drop-downs are set from the cleared settings, so the goal window shows the defaults
		// straight away.
		currentLevel.setting.Clear();
		levelTypeDrop.SelectedItemIndex = (int)currentLevel.setting.levelType;
		limitTypeDrop.SelectedItemIndex = (int)currentLevel.setting.limitType;
		victoryConDrop.SelectedItemIndex = (int)currentLevel.setting.victoryType;
	}

	/// <summary>
	/// Reset the rate menus
	/// </summary>
	private void ResetRates()
	{
		// The editor row is reset as well, with rate 1 so that a new entry starts with a non-zero
		// rate.
		selectedIndex = -1;
		menuRate.min = 0;
		menuRate.max = 0;
		menuRate.rate = 1;
		currentLevel.rates.Clear();
		// One template is reused for six entries, with only the colour changed before each Add.
		// The result is RegularTile in blue, green, orange, pink, white and yellow, each at rate
		// 1.
		PuzzleRate newRate = new PuzzleRate();
		newRate.piece.blockType = EBlockType.RegularTile;
		newRate.rate = 1;
		newRate.piece.colorType = EColorType.Blue;
		currentLevel.rates.Add(newRate);
		newRate.piece.colorType = EColorType.Green;
		currentLevel.rates.Add(newRate);
		newRate.piece.colorType = EColorType.Orange;
		currentLevel.rates.Add(newRate);
		newRate.piece.colorType = EColorType.Pink;
		currentLevel.rates.Add(newRate);
		newRate.piece.colorType = EColorType.White;
		currentLevel.rates.Add(newRate);
		newRate.piece.colorType = EColorType.Yellow;
		currentLevel.rates.Add(newRate);
	}

	/// <summary>
	/// Reset the victory condition parts
	/// </summary>
	private void ResetVictory()
	{
		selectedIndex = -1;
		// The editor's value goes back to 0 along with the list, so the next Add starts from a
		// clean row.
		menuVictory.numValue = 0;
		currentLevel.victoryConditions.Clear();
	}

	private void ResetGridTypes()
	{
		// Marks every cell in the row with the largest j (the highest y) as a spawner. With the 9
		// by 9 grid that is row 8.
		for (int i = 0; i < blockGrid.GetLength(0); ++i)
		{
			blockGrid[i, blockGrid.GetLength(1) - 1].AddGridType(EGridType.Spawner);
		}
	}
	
	/// <summary>
	/// Create the drop down boxed for the types
	/// </summary>
	public void CreateDropDownBoxes()
	{
		// Each drop-down is added as a component on this object. Its items follow the order of the
		// list it was built from, so an index into a drop-down is also an index into that list.
		designerTypeDrop = gameObject.AddComponent<DropDownBox>();
		designerTypeDrop.SetList(Enum.GetNames(typeof(EDesignerMenuType)));
		// Index 1 is Goal in EDesignerMenuType, so the editor opens in goal mode.
		designerTypeDrop.SelectedItemIndex = 1;

		levelTypeDrop = gameObject.AddComponent<DropDownBox>();
		levelTypeDrop.SetList(Enum.GetNames(typeof(ELevelType)));

		limitTypeDrop = gameObject.AddComponent<DropDownBox>();
		limitTypeDrop.SetList(Enum.GetNames(typeof(ELimitType)));

		victoryConDrop = gameObject.AddComponent<DropDownBox>();
		victoryConDrop.SetList(Enum.GetNames(typeof(EVictoryType)));

		backTypeDrop = gameObject.AddComponent<DropDownBox>();
		string[] tempArray = new string[backTypes.Count];

		for (int i = 0; i < backTypes.Count; ++i)
		{
			tempArray[i] = Enum.GetName(typeof(EBlockType), (EBlockType)backTypes[i]);
		}
		backTypeDrop.SetList(tempArray);
		middleTypeDrop = gameObject.AddComponent<DropDownBox>();
		tempArray = new string[middleTypes.Count];
		
		for (int i = 0; i < middleTypes.Count; ++i)
		{
			tempArray[i] = Enum.GetName(typeof(EBlockType), (EBlockType)middleTypes[i]);
		}
		middleTypeDrop.SetList(tempArray);
		
		colorTypeDrop = gameObject.AddComponent<DropDownBox>();
		tempArray = new string[colorTypes.Count];
		
		for (int i = 0; i < colorTypes.Count; ++i)
		{
			tempArray[i] = Enum.GetName(typeof(EColorType), (EColorType)colorTypes[i]);
		}
		colorTypeDrop.SetList(tempArray);
		
		foreTypeDrop = gameObject.AddComponent<DropDownBox>();
		tempArray = new string[foreTypes.Count];
		
		for (int i = 0; i < foreTypes.Count; ++i)
		{
			tempArray[i] = Enum.GetName(typeof(EBlockType), (EBlockType)foreTypes[i]);
		}
		foreTypeDrop.SetList(tempArray);
		
		victoryTileDrop = gameObject.AddComponent<DropDownBox>();
		tempArray = new string[victoryTypes.Count];
		
		for (int i = 0; i < victoryTypes.Count; ++i)
		{
			tempArray[i] = Enum.GetName(typeof(EBlockType), (EBlockType)victoryTypes[i]);
		}
		victoryTileDrop.SetList(tempArray);
		
		gridTypeDrop = gameObject.AddComponent<DropDownBox>();
		// Only the first four EGridType values are offered, named by casting 0 to 3.
		tempArray = new string[4];
		
		for (int i = 0; i < 4; ++i)
		{
			tempArray[i] = Enum.GetName(typeof(EGridType), (EGridType)i);
		}
		gridTypeDrop.SetList(tempArray);
	}
	
	
	/// <summary>
	/// Set the drop down menus for the tile selection
	/// </summary>
	private void LoadEditablePuzzleBlock(EditablePuzzleBlock newBlock)
	{
		// Copies the block's three pieces and its grid types into the tile menu and points each
		// drop-down at the matching list entry.
		menuBackPiece = newBlock.BackPiece;
		backTypeDrop.SelectedItemIndex = backTypes.IndexOf(newBlock.BackPiece.blockType);
		menuMiddlePiece = newBlock.MiddlePiece;
		middleTypeDrop.SelectedItemIndex = middleTypes.IndexOf(newBlock.MiddlePiece.blockType);
		menuForePiece = newBlock.ForePiece;
		foreTypeDrop.SelectedItemIndex = foreTypes.IndexOf(newBlock.ForePiece.blockType);
		colorTypeDrop.SelectedItemIndex = colorTypes.IndexOf(newBlock.MiddlePiece.colorType);
		menuGridTypes.Clear();
		// The menu's grid-type list is rebuilt from the keys of the block's gridTypes.
		menuGridTypes.AddRange(newBlock.gridTypes.Keys);
	}
	
	/// <summary>
	/// Set the selected pieces with the GUI dropdown selection
	/// </summary>
	private void ApplyPuzzlePieces(PuzzlePiece backP, PuzzlePiece midP, PuzzlePiece foreP)
	{
		// The values written come from the menu fields, which the tile window fills from the
		// drop-downs on each pass.
		for (int i = 0; i < selectedBlocks.Count; i++)
		{
			EditablePuzzleBlock piece = selectedBlocks[i].GetComponent<EditablePuzzleBlock>();
			// The back piece is written before the menu pieces are normalised below, while the
			// middle and fore pieces are written after.
			if (!piece.BackPiece.Equals(menuBackPiece))
			{
				piece.BackPiece = menuBackPiece;
			}
			
			// These are the same layer rules OnGUI uses to hide drop-downs. A layer disallowed by
			// any chosen type is set to None with no number, and a type without a number gets 0.
			// Moving the drop-down index keeps the menu in step with the stored piece.
			TileUIFlags flags = TileUISettings[(int)backTypes[backTypeDrop.SelectedItemIndex]] & TileUISettings[(int)middleTypes[middleTypeDrop.SelectedItemIndex]] & TileUISettings[(int)foreTypes[foreTypeDrop.SelectedItemIndex]];
			if ((flags & TileUIFlags.BackType) != TileUIFlags.BackType)
			{
				menuBackPiece.blockType = EBlockType.None;
				menuBackPiece.number = 0;
				menuBackPiece.colorType = EColorType.None;
				backTypeDrop.SelectedItemIndex = backTypes.IndexOf(menuBackPiece.blockType);
			}
			else if (!numberedTypes.Contains(backTypes[backTypeDrop.SelectedItemIndex]))
			{
				menuBackPiece.number = 0;
			}
			if ((flags & TileUIFlags.MiddleType) != TileUIFlags.MiddleType)
			{
				menuMiddlePiece.blockType = EBlockType.None;
				menuMiddlePiece.number = 0;
				menuMiddlePiece.colorType = EColorType.None;
				middleTypeDrop.SelectedItemIndex = middleTypes.IndexOf(menuMiddlePiece.blockType);
			}
			else if(!numberedTypes.Contains(middleTypes[middleTypeDrop.SelectedItemIndex]))
			{
				menuMiddlePiece.number = 0;
			}
			if (!coloredTypes.Contains(middleTypes[middleTypeDrop.SelectedItemIndex]))
			{
				menuMiddlePiece.colorType = EColorType.None;
				colorTypeDrop.SelectedItemIndex = colorTypes.IndexOf(menuMiddlePiece.colorType);
			}
			if ((flags & TileUIFlags.ForeType) != TileUIFlags.ForeType)
			{
				menuForePiece.blockType = EBlockType.None;
				menuForePiece.number = 0;
				foreTypeDrop.SelectedItemIndex = foreTypes.IndexOf(menuForePiece.blockType);
			}
			else if(!numberedTypes.Contains(foreTypes[foreTypeDrop.SelectedItemIndex]))
			{
				menuForePiece.number = 0;
			}
			
			// Pieces are assigned only when they differ, so an unchanged block is not rewritten on
			// every GUI pass.
			if (!piece.MiddlePiece.Equals(menuMiddlePiece))
			{
				piece.MiddlePiece = menuMiddlePiece;
			}
			if (!piece.ForePiece.Equals(menuForePiece))
			{
				piece.ForePiece = menuForePiece;
			}
			
			// Grid types are compared as sets: the counts must be equal and every menu type must
			// be among the block's keys.
			bool same = piece.gridTypes.Count == menuGridTypes.Count;
			if (same)
			{
				for (int j = 0; j < menuGridTypes.Count; ++j)
				{
					if (!piece.gridTypes.ContainsKey(menuGridTypes[j]))
					{
						same = false;
						break;
					}
				}
			}
			if (!same)
			{
				piece.ResetGridTypes();
				// Sorting orders the types by enum value, so they are added to the block in a
				// fixed order whatever order they were picked in.
				menuGridTypes.Sort();
				for (int j = 0; j < menuGridTypes.Count; ++j)
				{
					piece.AddGridType(menuGridTypes[j]);
				}
			}
		}
	}

	/// <summary>
	/// Applies the grid data into the save level structure
	/// </summary>
	private void PrepareSaveGrid()
	{
		// Fresh arrays sized to the editor grid are allocated on every save.
		currentLevel.gridData.background = new PuzzlePiece[boardWidthMax, boardHeightMax];
		currentLevel.gridData.middle = new PuzzlePiece[boardWidthMax, boardHeightMax];
		currentLevel.gridData.foreground = new PuzzlePiece[boardWidthMax, boardHeightMax];
		currentLevel.gridInfo.properties = new GridProperties[boardWidthMax, boardHeightMax];
		for (int j=0; j < boardHeightMax; j++)
		{
			for (int i=0; i < boardWidthMax; i++)
			{
				// Types listed in IsMinNumberOneType are saved with number 1 when the block holds
				// 0, keeping their type and colour. For example, Ice with number 0 is saved as Ice
				// 1. Other pieces are copied as they are.
				if (blockGrid[i,j].BackPiece.number == 0 && IsMinNumberOneType(blockGrid[i,j].BackPiece.blockType))
				{
					currentLevel.gridData.background[i,j] = new PuzzlePiece(blockGrid[i,j].BackPiece.blockType, 1, blockGrid[i,j].BackPiece.colorType);
				}
				else
				{
					currentLevel.gridData.background[i,j] = blockGrid[i,j].BackPiece;
				}
				if (blockGrid[i,j].MiddlePiece.number == 0 && IsMinNumberOneType(blockGrid[i,j].MiddlePiece.blockType))
				{
					currentLevel.gridData.middle[i,j] = new PuzzlePiece(blockGrid[i,j].MiddlePiece.blockType, 1, blockGrid[i,j].MiddlePiece.colorType);
				}
				else
				{
					currentLevel.gridData.middle[i,j] = blockGrid[i,j].MiddlePiece;
				}
				if (blockGrid[i,j].ForePiece.number == 0 && IsMinNumberOneType(blockGrid[i,j].ForePiece.blockType))
				{
					currentLevel.gridData.foreground[i,j] = new PuzzlePiece(blockGrid[i,j].ForePiece.blockType, 1, blockGrid[i,j].ForePiece.colorType);
				}
				else
				{
					currentLevel.gridData.foreground[i,j] = blockGrid[i,j].ForePiece;
				}

				// Each cell gets a new CList filled from the block's gridTypes keys.
				currentLevel.gridInfo.properties[i, j].gTypes = new CList<EGridType>();
				currentLevel.gridInfo.properties[i, j].gTypes.AddRange(blockGrid[i,j].gridTypes.Keys);
			}
		}
	}

	/// <summary>
	/// Assign the loaded level data to the grid and ui elements
	/// </summary>
	private void ApplyLoadedLevel()
	{
		// The settings drop-downs are synced first, using the loaded enum values directly as
		// indices.
		levelTypeDrop.SelectedItemIndex = (int)currentLevel.setting.levelType;
		limitTypeDrop.SelectedItemIndex = (int)currentLevel.setting.limitType;
		victoryConDrop.SelectedItemIndex = (int)currentLevel.setting.victoryType;
		for (int j=0; j < boardHeightMax; j++)
		{
			for (int i=0; i < boardWidthMax; i++)
			{
				// Loading applies the same minimum of 1 as saving. Back and fore pieces rebuilt
				// this way get no colour, while the middle keeps its loaded colour.
				if (currentLevel.gridData.background[i,j].number == 0 && IsMinNumberOneType(currentLevel.gridData.background[i,j].blockType))
				{
					blockGrid[i,j].BackPiece = new PuzzlePiece(currentLevel.gridData.background[i,j].blockType, 1, EColorType.None);
				}
				else
				{
					blockGrid[i,j].BackPiece = currentLevel.gridData.background[i,j];
				}
				if (currentLevel.gridData.middle[i,j].number == 0 && IsMinNumberOneType(currentLevel.gridData.middle[i,j].blockType))
				{
					blockGrid[i,j].MiddlePiece = new PuzzlePiece(currentLevel.gridData.middle[i,j].blockType, 1, currentLevel.gridData.middle[i,j].colorType);
				}
				else
				{
					blockGrid[i,j].MiddlePiece = currentLevel.gridData.middle[i,j];
				}
				if (currentLevel.gridData.foreground[i,j].number == 0 && IsMinNumberOneType(currentLevel.gridData.foreground[i,j].blockType))
				{
					blockGrid[i,j].ForePiece = new PuzzlePiece(currentLevel.gridData.foreground[i,j].blockType, 1, EColorType.None);
				}
				else
				{
					blockGrid[i,j].ForePiece = currentLevel.gridData.foreground[i,j];
				}
				// Grid types are cleared before the loaded ones are added, so types from the
				// previous level do not remain.
				blockGrid[i,j].ResetGridTypes();
				// Cells outside the loaded properties array are left with no grid types.
				if (i < currentLevel.gridInfo.properties.GetLength(0) && j < currentLevel.gridInfo.properties.GetLength(1))
				{
					for (int k = 0; k < currentLevel.gridInfo.properties[i,j].gTypes.Count; ++k)
					{
						blockGrid[i,j].AddGridType(currentLevel.gridInfo.properties[i,j].gTypes[k]);
					}
				}
			}
		}
	}

	/// <summary>
	/// Displays the button for designerTypeDrop
	/// </summary>
	private void ShowDesignMode()
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label("Design Mode", GUILayout.Width(elementWidth));
		GUILayout.Label(string.Empty, GUILayout.Width(elementWidth));
		// designType is read from the drop-down only on Repaint, after the box has been placed.
		// The property setter resets the menus only when the value changes.
		if (Event.current.type == EventType.Repaint)
		{
			designerTypeDrop.RectPosition.x = windowRect.x + GUILayoutUtility.GetLastRect().x;
			designerTypeDrop.RectPosition.y = windowRect.y + GUILayoutUtility.GetLastRect().y;
			
			designerTypeDrop.RectSize.x = GUILayoutUtility.GetLastRect().width;
			designerTypeDrop.RectSize.y = GUILayoutUtility.GetLastRect().height;

			designType = (EDesignerMenuType)designerTypeDrop.SelectedItemIndex;
		}
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Displays the save button to the gui
	/// </summary>
	private void ShowSaveButtons()
	{
		GUILayout.BeginHorizontal();
		// Load Level only raises loadJSONRequired. Update reads the level named in the name field
		// on the next frame.
		if (GUILayout.Button("Load Level", GUILayout.Width(elementWidth)))
		{
			loadJSONRequired = true;
			clickHandled = true;
			designerTypeDrop.Hide = false;
		}
		// Save writes both the JSON and the other format. Without a grid, an empty label takes the
		// button's place so the row keeps its width.
		if (blockGrid != null && GUILayout.Button("Save Level", GUILayout.Width(elementWidth)))
		{
			SerializeLevelJSON();
			SerializeLevel();
			clickHandled = true;
		}
		else if (blockGrid == null)
		{
			GUILayout.Label(string.Empty, GUILayout.Width(elementWidth));
		}
		// The && short-circuit draws exactly one of the two buttons: New Level before a grid
		// exists and Reset Level after. Both raise layoutRequired, which Update serves by building
		// the grid if needed and then resetting everything.
		if ((blockGrid == null && GUILayout.Button("New Level", GUILayout.Width(elementWidth))) || (blockGrid != null && GUILayout.Button("Reset Level", GUILayout.Width(elementWidth))))
		{
			layoutRequired = true;
			clickHandled = true;
			designerTypeDrop.Hide = false;
		}
		GUILayout.EndHorizontal();
		
		// Import and Export All appear only in goal mode, and Export All appears only before a
		// grid exists.
		if (designType == EDesignerMenuType.Goal)
		{
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("Import Level", GUILayout.Width(elementWidth)))
			{
				loadLevelRequired = true;
				clickHandled = true;
				designerTypeDrop.Hide = false;
			}
			
			if (blockGrid == null && GUILayout.Button("Export All", GUILayout.Width(elementWidth)))
			{
				StartCoroutine("ExportAll");
				clickHandled = true;
			}
			GUILayout.EndHorizontal();
		}
	}

	/// <summary>
	/// Convert the string guilayout text fields
	/// </summary>
	private int StringToInt(string newString)
	{
		// Empty or non-numeric text becomes 0. Any int that parses, negative or large, is returned
		// unchanged.
		if (string.IsNullOrEmpty(newString))
		{
			return 0;
		}
		int newInt = 0;
		if(int.TryParse(newString, out newInt))
		{
			return newInt;
		}
		return 0;
	}

	/// <summary>
	/// Convert the string guilayout text fields within a range
	/// </summary>
	private int StringToInt(string newString, int min, int max)
	{		
		// Parsed values are clamped into the range min to max. Empty or unparseable text returns 0
		// even when 0 lies below min.
		if (string.IsNullOrEmpty(newString))
		{
			return 0;
		}
		int newInt = 0;
		if(int.TryParse(newString, out newInt))
		{
			return Mathf.Clamp(newInt, min, max);
		}
		return 0;
	}

	/// <summary>
	/// Flag types whose number can't be 0
	/// </summary>
	private bool IsMinNumberOneType(EBlockType blockType)
	{
		// These types are never stored with number 0, because PrepareSaveGrid and ApplyLoadedLevel
		// turn 0 into 1 for them.
		return blockType == EBlockType.Rubble || blockType == EBlockType.Ice || blockType == EBlockType.CropBlueberry || blockType == EBlockType.CropStrawberry || blockType == EBlockType.CropCarrot || blockType == EBlockType.CropPotato || blockType == EBlockType.Flytrap;
	}

	//assorted keys for checking behavior
	private bool loadJSONRequired = false;
	/// <summary>
	/// Request flags raised by GUI buttons and cleared by Update once served.
	/// </summary>
	private bool loadLevelRequired = false;
	private bool layoutRequired = false;
	private bool clickHandled = false;
	/// <summary>
	/// Root object that parents every grid block.
	/// </summary>
	private GameObject parentObject;
	//hide flags to update the ui
	private bool hideBackNumber = true;
	/// <summary>
	/// OnGUI sets these from numberedTypes. A value of true hides that layer's number field.
	/// </summary>
	private bool hideMiddleNumber = true;
	private bool hideForeNumber = true;
	//drop down boxes for puzzle menus and victory menus
	private DropDownBox designerTypeDrop;
	/// <summary>
	/// Drop-downs created in CreateDropDownBoxes. The mode, level, limit, victory-condition and
	/// grid drop-downs use their index directly as an enum value, while the others index the
	/// matching type list below.
	/// </summary>
	private DropDownBox levelTypeDrop;
	private DropDownBox limitTypeDrop;
	private DropDownBox victoryConDrop;
	private DropDownBox backTypeDrop;
	private DropDownBox middleTypeDrop;
	private DropDownBox foreTypeDrop;
	private DropDownBox colorTypeDrop;
	private DropDownBox victoryTileDrop;
	private DropDownBox gridTypeDrop;
	//block type lists to translate from the enum and the drop down
	private List<EBlockType> backTypes = new List<EBlockType>();
	/// <summary>
	/// These lists are filled in Awake, and their order fixes the order of the drop-down items.
	/// </summary>
	private List<EBlockType> middleTypes = new List<EBlockType>();
	private List<EBlockType> foreTypes = new List<EBlockType>();
	private List<EColorType> colorTypes = new List<EColorType>();
	private List<EBlockType> coloredTypes = new List<EBlockType>();
	private List<EBlockType> numberedTypes = new List<EBlockType>();
	private List<EBlockType> victoryTypes = new List<EBlockType>();
	//puzzle piece to set in the ui
	private PuzzlePiece menuBackPiece = new PuzzlePiece(EBlockType.None, 0, EColorType.None);
	/// <summary>
	/// Menu pieces edited by the tile, rate and victory windows. The rate and victory windows share
	/// menuMiddlePiece.
	/// </summary>
	private PuzzlePiece menuMiddlePiece = new PuzzlePiece(EBlockType.None, 0, EColorType.None);
	private PuzzlePiece menuForePiece = new PuzzlePiece(EBlockType.None, 0, EColorType.None);
	//puzzle rates
	private PuzzleRate menuRate = new PuzzleRate();
	//victory condition
	private VictoryCondition menuVictory = new VictoryCondition();
	/// <summary>
	/// Grid types shown in the tile window for the current selection.
	/// </summary>
	private List<EGridType> menuGridTypes = new List<EGridType>();
	/// <summary>
	/// Row picked in the rate or victory list, or -1 when the editor row adds a new entry.
	/// </summary>
	private int selectedIndex = -1;
}
