/*
 * Runs a tutorial as a chain of steps loaded by LoadTutorial, each with a trigger type and a
 * dismiss type. ProcessTrigger shows the step's dialog and highlights, and ProcessDismiss reports
 * progress, moves to the next step and at once offers that step its immediate trigger.
 * Highlighting clones the camera that renders an object, gives the clone its own layer, a higher
 * depth and a depth-only clear, then puts a collider-free copy of the object, or the object
 * itself, on that layer so it draws above the dimming. Update keeps the clones in line with their
 * sources every frame and fires delay-based triggers and dismisses measured in tutTime. Board, map
 * and gate code asks the CanUse methods, which allow everything while no step is active.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TutorialDialog : MonoBehaviour
{
	public MatchThreeGame gameBoard;
	/// <summary>
	/// Grid start z taken in Awake; ClearClonedObjects puts every tile back to this depth.
	/// </summary>
	float originalTileZ;
	private ScaleformUI scaleform;
	private Camera[] allCameras;
	/// <summary>
	/// Maps each source camera to its overlay copy; there is one copy per source camera, shared by
	/// every highlight that camera renders.
	/// </summary>
	private Dictionary<Camera, Camera> clonedCameras;
	
	/// <summary>
	/// Copy of a highlighted object. When hasZOverride is set, Update keeps the copy's x and y on
	/// the source but holds its z at zOverride.
	/// </summary>
	struct GameObjectClone
	{
		public GameObject gameObject;
		public float zOverride;
		public bool hasZOverride;
	}
	
	/// <summary>
	/// Keyed by the source object. Highlighting the same object twice before a clear makes Add
	/// throw, and highlightGameObject's catch logs it.
	/// </summary>
	private Dictionary<GameObject, GameObjectClone> clonedGameObjects;
	public GameObject blackQuad;
	public GameObject[] punctuationObjects;
	public GameObject heartParticles;
	/// <summary>
	/// tutTime values at which the current step was triggered and the last step was dismissed;
	/// Update measures the delay types from them.
	/// </summary>
	float triggerTime, dismissTime;
	public FloatingSprite floatingSprite;
	private ScaleformUI.TutorialAlignment previousAlign = ScaleformUI.TutorialAlignment.Bottom;
	/// <summary>
	/// Number of '|'-separated pages in the shown dialog. Each matching dismiss takes one off, and
	/// the clones are cleared only when it reaches zero.
	/// </summary>
	private int dialogSteps = 0;
	private float tutTime = 0;
	private bool triggered;
	public void Awake()
	{
		scaleform = GameData.Instance.GetComponent<ScaleformUI>();
		// The camera list is taken once here, so findCameraRendering only ever picks cameras that
		// existed at Awake and never an overlay clone.
		allCameras = (Camera[])Component.FindObjectsOfType(typeof(Camera));
		clonedCameras = new Dictionary<Camera, Camera>();
		clonedGameObjects = new Dictionary<GameObject, GameObjectClone>();
		if (gameBoard != null)
			originalTileZ = gameBoard.gridStartPoint.z;
		if (blackQuad != null)
			blackQuad.renderer.material.color = new Color(0, 0, 0, 0);
		foreach (GameObject punct in punctuationObjects)
		{
			foreach (Transform t in punct.transform)
			{
				// Hides every child of every punctuation object so a showPunctuation step can
				// later reveal exactly one.
				t.renderer.enabled = false;
			}
		}
		// The finger comes from resources and replaces any floatingSprite set in the inspector.
		var f = ((GameObject)Instantiate(Resources.Load("Prefabs/Finger")));
		floatingSprite = f.GetComponent<FloatingSprite>();
	}
	
	public void Show(string text, bool showButton, bool showVeil, ScaleformUI.TutorialAlignment align, string[] highlightElements, bool highlightDressIcon)
	{
		// True only when a dialog is already up with the same alignment; it is passed on so the UI
		// can treat the new text as a continuation.
		bool prevShowing = GameData.Instance.IsTutorialShowing && align == previousAlign;
		previousAlign = align;
		GameData.Instance.IsTutorialShowing = true;
		if (scaleform)
		{
			string[] textItems = text.Split('|');
			// For example "A|B|C" gives three pages and dialogSteps 3.
			dialogSteps = textItems.Length;
			scaleform.ShowUI(ScaleformUI.UIScreen.Tutorial);
			scaleform.SetTutorialDetails(textItems, align, showVeil, showButton, prevShowing);
			if (Application.loadedLevelName == "WorldMap")
			{
				// Map HUD input is enabled only when the dress icon is highlighted, so the player
				// can press it while the tutorial shows.
				if(highlightDressIcon)
				{
					scaleform.EnableUIInput(true, ScaleformUI.UIScreen.MapHUD);
				}
				scaleform.HighlightDressButton(highlightDressIcon);
			}
		}
	}
	
	public void Hide()
	{
		GameData.Instance.IsTutorialShowing = false;
		if (scaleform)
			scaleform.HideTutorial(true);
		if (Application.loadedLevelName == "WorldMap")
			scaleform.HighlightDressButton(false);
	}
	
	public void Advance()
	{
		if (scaleform)
			scaleform.AdvanceTutorial();
	}
	
	/// <summary>
	/// Tiles whose GetBlock or transform access throws are skipped silently, so empty grid cells
	/// are tolerated.
	/// </summary>
	public void ClearClonedObjects()
	{
		//put tiles back to before
		if (gameBoard != null)
		{
			for (int i = 0; i < gameBoard.gridX; i++)
			{
				for (int j = 0; j < gameBoard.gridY; j++)
				{
					try
					{
						MatchThreeBlock block = gameBoard.GetBlock(i, j);
						Vector3 pos = block.transform.position;
						pos.z = originalTileZ;
						block.transform.position = pos;
					}
					catch (Exception)
					{
					}
				}
			}
		}
		
		
		//destroy clones
		foreach (var key in clonedCameras.Keys)
		{
			Destroy(clonedCameras[key].gameObject);
		}
		clonedCameras.Clear();
		
		foreach (var key in clonedGameObjects.Keys)
		{
			Destroy(clonedGameObjects[key].gameObject);
		}
		clonedGameObjects.Clear();
	}
	
	
	public void Update()
	{
		// A null step while the tutorial is not marked complete means the sequence ended or failed
		// to load, so completion is saved and BACK is allowed again. This runs once, because
		// IsTutorialComplete is true afterwards.
		if (!GameData.Instance.IsTutorialComplete && tutorialData == null)
		{
			GameData.Instance.IsTutorialComplete = true;
			GameData.Instance.SaveTutorialProgress();
			Debug.LogError("TutorialDialog Update - clear ignoreBACK");
			GameData.Instance.ignoreBACK = false;
		}
		
		//clone all other cameras
		foreach (Camera camera in clonedCameras.Keys)
		{
			Camera clonedCamera = clonedCameras[camera];
			clonedCamera.transform.position = camera.transform.position;
			clonedCamera.transform.rotation = camera.transform.rotation;
			clonedCamera.transform.localScale = camera.transform.localScale;
			clonedCamera.orthographicSize = camera.orthographicSize;
		}
		
		//clone all the game objects
		GameObject[] goKeys = new GameObject[clonedGameObjects.Count];
		clonedGameObjects.Keys.CopyTo(goKeys, 0);
		for (int i = 0; i < goKeys.Length; i++)
		{
			GameObject key = goKeys[i];
			GameObjectClone value = clonedGameObjects[key];
			// Unity's overloaded == makes a destroyed object compare equal to null.
			if (key == null)
			{
				clonedGameObjects.Remove(key);
				continue;
			}
			
			if (value.hasZOverride)
			{
				value.gameObject.transform.position = new Vector3(key.transform.position.x, key.transform.position.y, value.zOverride);
			}
			else
			{
				value.gameObject.transform.position = key.transform.position;
			}
			value.gameObject.transform.rotation = key.transform.rotation;
			value.gameObject.transform.localScale = key.transform.localScale;
			
			// Because the position was just reset from the source, the 0.05 z offset below does
			// not build up from frame to frame.
			if (value.gameObject.renderer != null && value.gameObject.renderer.material.mainTexture == null) // horrible hack, only applies for green blockers
			{
				value.gameObject.renderer.material = key.renderer.material;
				if (value.gameObject.renderer.material.shader.name == "Mask/ZShaderFront")
				{
					value.gameObject.renderer.material.shader = Shader.Find("Custom/basic");
					value.gameObject.transform.position = new Vector3(value.gameObject.transform.position.x, value.gameObject.transform.position.y, value.gameObject.transform.position.z - 0.05f);
				}
			}
		}
		tutTime += Time.deltaTime;  
		if (GameData.Instance.IsTutorialShowing)
		{
			// After the block timer runs out, any click counts as a button dismiss. The timer then
			// re-arms for 0.2 s so one press cannot dismiss two steps; LoadTutorial starts it at
			// 1.5 s.
			if (buttonBlockTime < 0 && Input.GetMouseButtonDown(0))
			{
				ProcessDismiss(TutorialData.DismissType.button);
				buttonBlockTime = 0.2f;
			}
			else
				buttonBlockTime -= Time.deltaTime;
			
			// A gateTouched step is dismissed once the gate before the first locked one no longer
			// matches the step's touchableGate.
			if (tutorialData != null && tutorialData.dismiss == TutorialData.DismissType.gateTouched && !CanUseGate(GameData.Instance.GetFirstLockedGate()-1))
			{
				ProcessDismiss(TutorialData.DismissType.gateTouched);
			}
		}
		
		// The thresholds are nested, so after 3 s all four delay types are offered every frame,
		// and only the one matching the step fires. For example, after a dismiss at tutTime 2.0, a
		// halfSecondDelay trigger fires on the first frame past 2.5.
		if (triggered)
		{
			// automatic dismisses
			if (tutTime > triggerTime + 0.25f)
			{
				ProcessDismiss(TutorialData.DismissType.quarterSecondDelay);
				if (tutTime > triggerTime + 0.5f)
				{
					ProcessDismiss(TutorialData.DismissType.halfSecondDelay);
					if (tutTime > triggerTime + 1)
					{
						ProcessDismiss(TutorialData.DismissType.tinyDelay);
						if (tutTime > triggerTime + 3)
						{
							ProcessDismiss(TutorialData.DismissType.shortDelay);
						}
					}
				}
			}
		}
		else
		{
			// automatic triggers
			if (tutTime > dismissTime + 0.25f)
			{
				ProcessTrigger(TutorialData.TriggerType.quarterSecondDelay);
				if (tutTime > dismissTime + 0.5f)
				{
					ProcessTrigger(TutorialData.TriggerType.halfSecondDelay);
					if (tutTime > dismissTime + 1)
					{
						ProcessTrigger(TutorialData.TriggerType.tinyDelay);
						if (tutTime > dismissTime + 3)
						{
							ProcessTrigger(TutorialData.TriggerType.shortDelay);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Seconds left before a click may dismiss; a negative value means clicks are accepted.
	/// </summary>
	float buttonBlockTime = 1.5f;
	/// <summary>
	/// Resets the timers, loads the named tutorial in the system language and starts at step 0 with
	/// BACK blocked. If loading or fetching step 0 throws, the step is cleared and BACK is allowed
	/// again. It ends by offering the immediate trigger, so a step that starts at once is shown
	/// now.
	/// </summary>
	public void LoadTutorial(string name)
	{
		tutTime = 0;
		buttonBlockTime = 1.5f;
		try
		{
			Debug.LogError("Load Tutorial - No BACK allowed");
			GameData.Instance.ignoreBACK = true;
			TutorialData.load(name, GameData.Instance.GetTwoLetterISOSystemLanauge);
			tutorialStep = 0;
			tutorialData = TutorialData.getData(tutorialStep);
			GameData.Instance.IsTutorialComplete = false;
		}
		catch (Exception)
		{
			Debug.LogWarning("No tutorial data for " + name);
			tutorialStep = -1;
			tutorialData = null;

			// move the flag so the player can go back and get a proper tutorial
			GameData.Instance.ignoreBACK = false;
		}
		triggered = false;
		ProcessTrigger(TutorialData.TriggerType.immediate);
	}
	
	/// <summary>
	/// Current step; null means no tutorial or a finished one, and most queries then allow
	/// everything.
	/// </summary>
	protected TutorialData.Data tutorialData = null;
	/// <summary>
	/// Acts only when a step is waiting and type matches its trigger. It records triggerTime,
	/// restarts the finger from the step's data and lifts the finger itself (not a copy) onto an
	/// overlay, then shows content by dialog type. Last it marks the step triggered and offers the
	/// immediate dismiss, so a chain of immediate steps runs inside one call.
	/// </summary>
	public void ProcessTrigger(TutorialData.TriggerType type)
	{
		if (tutorialData == null || triggered)
			return;
		if (type == tutorialData.trigger)
		{
			triggerTime = tutTime;
			floatingSprite.Stop();
			floatingSprite.UpdateWithTutorialData(tutorialData);
			if (floatingSprite.finger != null)
				highlightGameObject(floatingSprite.finger, false);
			switch (tutorialData.dialogType)
			{
				case TutorialData.DialogType.nothing:
					break;
				case TutorialData.DialogType.showPunctuation:
					try {
						// The text is "objectIndex,childIndex". For example "1,3" shows only the
						// fourth child of punctuationObjects[1], while a child index of 2 shows
						// the particles and leaves the children as they are. Parse and index
						// errors are logged, and the step goes on.
						String[] pd = tutorialData.text.Split(',');
						int pid = int.Parse(pd[1]);
						GameObject punct = punctuationObjects[int.Parse(pd[0])];
						if (pid == 2) // Heart
						{
							heartParticles.SetActive(true);
						}
						else
						{
							heartParticles.SetActive(false);
							int ppid = 0;
							foreach (Transform t in punct.transform)
							{
								bool shouldShow = (ppid == pid);
								t.GetComponent<MeshRenderer>().enabled = shouldShow;
								if (shouldShow)
								{
									t.GetComponent<SpriteSheet>().Play(0.4f);
									GameData.Instance.AudioClips.PlaySound(EAudioClips.Audio_Button);
								}
								ppid++;
							}
						}
					}
					catch(Exception e)
					{
						Debug.LogError("Failed to show punctuation " + tutorialData.text + ": " + e.Message);
					}
					break;
				default:
					// Only button-dismissed steps show the button; instructionTop goes at the
					// top and the other types at the bottom.
					bool showButton = (tutorialData.dismiss == TutorialData.DismissType.button);
					ScaleformUI.TutorialAlignment align = (tutorialData.dialogType == TutorialData.DialogType.instructionTop) 
						? ScaleformUI.TutorialAlignment.Top 
						: ScaleformUI.TutorialAlignment.Bottom;
					Show (tutorialData.text, showButton, (tutorialData.isDimmed != 0), align, tutorialData.highlightUI, 
						(tutorialData.highlightDressIcon != 0));
					if (gameBoard != null)
					{
						// Coordinates are "x.y", so "3.5" becomes GetBlock(3, 5). Entries without
						// exactly one dot are skipped, and bad numbers or missing blocks are
						// logged.
						foreach (string blockName in tutorialData.highlightTiles)
						{
							string[] locParts = blockName.Split('.');
							if (locParts.Length == 2)
							{
								try {
									int blockX = int.Parse(locParts[0]);
									int blockY = int.Parse(locParts[1]);
									MatchThreeBlock block = gameBoard.GetBlock(blockX, blockY);
									highlightGameObject(block.gameObject);
								}
								catch(Exception e)
								{
									Debug.LogError("Failed to highlight tile (" + locParts[0] + "," + locParts[1] + "): " + e.Message);
								}
							}
						}
						foreach (string blockName in tutorialData.highlightBackTiles)
						{
							string[] locParts = blockName.Split('.');
							if (locParts.Length == 2)
							{
								try {
									int blockX = int.Parse(locParts[0]);
									int blockY = int.Parse(locParts[1]);
									BackBlock block = gameBoard.GetBackBlock(blockX, blockY);
									if (block != null)
										highlightGameObject(block.gameObject, true, true, gameBoard.GetBlock(blockX, blockY).gameObject.transform.position.z + 1);
								}
								catch(Exception e)
								{
									Debug.LogError("Failed to highlight tile (" + locParts[0] + "," + locParts[1] + "): " + e.Message);
								}
							}
						}
						foreach (string blockName in tutorialData.highlightForegroundTiles)
						{
							string[] locParts = blockName.Split('.');
							if (locParts.Length == 2)
							{
								try {
									int blockX = int.Parse(locParts[0]);
									int blockY = int.Parse(locParts[1]);
									var block = gameBoard.GetBlock(blockX, blockY);
									// The foreground copy is held at the front tile's z minus 1.
									highlightGameObject(block.foreground, true, true, gameBoard.GetBlock(blockX, blockY).gameObject.transform.position.z - 1);
								}
								catch(Exception e)
								{
									Debug.LogError("Failed to highlight tile (" + locParts[0] + "," + locParts[1] + "): " + e.Message);
								}
							}
						}
					}
					// Looked up by name with GameObject.Find; empty names are skipped.
					foreach (string gameObjectName in tutorialData.highlightGameObjects)
					{
						highlightGameObject(gameObjectName);
					}
					break;
					
			}
			// Set after the content is shown so that ProcessDismiss's triggered check passes for
			// the immediate dismiss.
			triggered = true;
			ProcessDismiss(TutorialData.DismissType.immediate);
		}
	}
	
	/// <summary>
	/// Returns the first camera in allCameras whose culling mask contains the object's layer, or
	/// null when none does.
	/// </summary>
	private Camera findCameraRendering(GameObject go)
	{
		foreach (Camera camera in allCameras)
		{
			if ((camera.cullingMask & (1 << go.layer)) != 0)
			{
				return camera;
			}
		};
		return null;
	}
	
	/// <summary>
	/// Gives the lowest layer in the mask: a mask of 1 &lt;&lt; 17 gives 17, and an empty mask
	/// gives 0.
	/// </summary>
	private int getCameraLayer(Camera camera)
	{
		for (int i = 0; i < 32; i++)
		{
			if ((camera.cullingMask & (1 << i)) != 0)
			{
				return i;
			}
		}
		return 0;
	}
	
	private void setLayer(GameObject go, int layer)
	{
		go.layer = layer;
		foreach (Transform t in go.transform)
		{
			setLayer(t.gameObject, layer);
		}
	}
	
	/// <summary>
	/// Strips box and mesh colliders so copies cannot take touches, and moves the whole hierarchy
	/// onto the overlay layer. The only caller passes keepChildren true.
	/// </summary>
	private void disableGameObjects(GameObject go, int layer, bool keepChildren)
	{
		BoxCollider boxCollider = go.GetComponent<BoxCollider>();
		if (boxCollider)
			boxCollider.enabled = false;
		MeshCollider meshCollider = go.GetComponent<MeshCollider>();
		if (meshCollider)
			meshCollider.enabled = false;
		go.layer = layer;
		
		foreach(Transform tran in go.transform)
		{
			if (keepChildren)
			{
				tran.gameObject.layer = layer;
				disableGameObjects(tran.gameObject, layer, keepChildren);
			}
			else
				Destroy (tran.gameObject);
		}
		
	}
	
	/// <summary>
	/// Swaps the masking shaders on a copy for plain ones, down the whole hierarchy. Any exception
	/// silently stops the work for that subtree.
	/// </summary>
	private void changeShader(GameObject go, bool keepChildren)
	{
		try {
			var renderer = go.renderer;
			if (renderer != null)
			{ 
				var material = renderer.material;
				if (material != null)
				{
					var shader = material.shader;
					if (shader != null)
					{
						if (shader.name == "Mask/ZShaderFront")
						{
							//convert to normal shader
							go.renderer.material.shader = Shader.Find("Custom/basic");
							go.transform.position = new Vector3(go.transform.position.x, go.transform.position.y, go.transform.position.z - 0.05f);
						}
						else if (shader.name == "Mask/ZShaderFrontVibrant")
						{
							//convert to normal shader
							go.renderer.material.shader = Shader.Find("Custom/HighlightOverlay");
						}
					}
				}
			}
			if (keepChildren)
			{
				foreach (Transform t in go.transform)
				{
					changeShader(t.gameObject, keepChildren);
				}
			}
		}
		catch (Exception) 
		{
		}
	}
	
	/// <summary>
	/// An empty name returns null without a lookup. A failed Find passes null to the overload,
	/// which throws, and the throw is logged here.
	/// </summary>
	private GameObject highlightGameObject(string name)
	{
		try {
		if (name.Length > 0)
			return highlightGameObject(GameObject.Find(name));
		} catch (Exception ex) {
			Debug.LogError ("Failed to highlight " + name + ": " + ex.Message);
		}
		return null;
	}
	
	/// <summary>
	/// Throws for a null object and returns null when no camera renders its layer. Otherwise it
	/// returns the new copy, or null when the source itself was moved.
	/// </summary>
	private GameObject highlightGameObject(GameObject go, bool cloneObj = true, bool hasZOverride = false, float zOverride = 0.0f)
	{
		if (go == null)
			throw(new Exception("Object doesn't exist"));
		try
		{
			Camera rendererCamera = findCameraRendering(go);
			if (rendererCamera == null)
				return null;
			
			Camera clonedCamera;
			if (!clonedCameras.TryGetValue(rendererCamera, out clonedCamera))
			{
				// create a camera if we don't already have one to display on top
				clonedCamera = Instantiate(rendererCamera) as Camera;
				// disable all the old components controlling the original camera
				// Not destroying the components because the originals were being processed back into the original game objects
				MonoBehaviour[] monos = clonedCamera.GetComponents<MonoBehaviour>();
				foreach (MonoBehaviour mono in monos)
				{
					mono.enabled = false;
				}
				
				// destory all the child game objects too, can be move to one camera
				foreach (Transform t in clonedCamera.transform)
				{
					Destroy(t.gameObject);
				}
				
				// remove the audio listener so we don't complain in the logs
				AudioListener listener = clonedCamera.GetComponent<AudioListener>();
				if (listener != null)
					listener.enabled = false;
				// overlap the camera exactly over the old one and zoom it exactly
				clonedCamera.transform.position = rendererCamera.transform.position;
				clonedCamera.transform.rotation = rendererCamera.transform.rotation;
				clonedCamera.transform.localScale = rendererCamera.transform.localScale;
				// Each new overlay camera gets its own layer taken from the count before it is
				// added: the first gets 16, the second 17.
				clonedCamera.cullingMask = 1 << (16 + clonedCameras.Count);
				// The finger's overlay draws at depth 100, above tile overlays at 90; the
				// depth-only clear keeps the scene beneath visible.
				clonedCamera.depth = (go == floatingSprite.finger)? 100 : 90;
				clonedCamera.tag = "Untagged";
				clonedCamera.clearFlags = CameraClearFlags.Depth;
				// we now have a copy of that object in another camera, which also has the right cullingmask
				clonedCameras.Add(rendererCamera, clonedCamera);
			}
			// With cloneObj false, which is used for the finger, the source object itself is moved
			// onto the overlay layer instead of being copied.
			if (cloneObj)
			{
				GameObjectClone gocClone = new GameObjectClone();
				gocClone.gameObject = Instantiate(go, go.transform.position, go.transform.rotation) as GameObject;
				disableGameObjects(gocClone.gameObject, getCameraLayer(clonedCamera), true);
				changeShader(gocClone.gameObject, true);
				
				// Both animators restart the current layer-0 state from time 0 so the copy and the
				// source play in step.
				Animator actualAnimator = go.GetComponentInChildren<Animator>();
				if (actualAnimator != null)
				{
					Animator animator = gocClone.gameObject.GetComponentInChildren<Animator>();
					AnimatorStateInfo info = actualAnimator.GetCurrentAnimatorStateInfo(0);
					animator.Play(info.nameHash, -1, 0);
					actualAnimator.Play(info.nameHash, -1, 0);
				}
				
				MatchThreeBlock block = go.GetComponent<MatchThreeBlock>();
				if (block != null)
				{
					MatchThreeBlock cloneBlock = gocClone.gameObject.GetComponent<MatchThreeBlock>();
					cloneBlock.matchGame = block.matchGame;
					cloneBlock.BlockType = block.BlockType;
					cloneBlock.ColorType = block.ColorType;
				}
				
				gocClone.hasZOverride = hasZOverride;
				if (hasZOverride)
				{
					gocClone.gameObject.transform.position = new Vector3(go.transform.position.x, go.transform.position.y, zOverride);
					gocClone.zOverride = zOverride;
				}
	
				clonedGameObjects.Add(go, gocClone);
				return gocClone.gameObject;
			}
			else
				setLayer(go, getCameraLayer(clonedCamera));
			
		}
		catch(Exception e)
		{
			Debug.LogError("Failed to highlight " + go.name + ": " + e.Message);
		}
		return null;
	}
	
	protected int tutorialStep = 0;
	/// <summary>
	/// Acts only on a triggered step whose dismiss type matches. Steps with a positive
	/// progressionId send a tutorial analytics event with the highest completed level plus 2. Then
	/// the dialog moves to its next page, or the overlays are cleared on the last page, and the
	/// next step is loaded and offered its immediate trigger. When no step follows or the next step
	/// does not fire at once, the dialog is hidden.
	/// </summary>
	public void ProcessDismiss(TutorialData.DismissType type)
	{
		if (tutorialData == null || !triggered)
			return;
		if (type == tutorialData.dismiss)
		{
			if (tutorialData.progressionId > 0)
			{
				bool isListed = true;
				if (isListed)
				{
					GameAnalytics analytics = GameAnalytics.GetInstance();
					if(analytics != null)
						analytics.TutorialEvent(tutorialData.progressionId, GameData.Instance.GetLevelInfo().GetHighestLevelComplete() + 2);
				}
			}
			dismissTime = tutTime;
			dialogSteps--;
			if (dialogSteps <= 0)
			{
				ClearClonedObjects();
			}
			else
				Advance();
			floatingSprite.Stop();
			tutorialStep++;
			tutorialData = TutorialData.getData(tutorialStep);
			triggered = false;
			ProcessTrigger(TutorialData.TriggerType.immediate);
			if (tutorialData == null || !triggered)
				Hide();
		}
	}

	/// <summary>
	/// Ends the tutorial at once: it hides the dialog, stops the finger and drops the step, so
	/// isFinished and isTutorialComplete then return true.
	/// </summary>
	public void ProcessDismissAll()
	{
		if (tutorialData == null)
			return;
		Hide();
		floatingSprite.Stop();
		tutorialData = null;
		Debug.LogError("Dismiss Tutorial - clear ignore BACK");
		// nothing more is coming, allow BACK again
		GameData.Instance.ignoreBACK = false;
	}
	
	public int getProgressionID()
	{
		if (tutorialData == null)
			return -1;
		return (tutorialData.progressionId);
	}
	
	public bool isTutorialComplete()
	{
		if (tutorialData == null)
			return true;
		return false;
	}
	
	/// <summary>
	/// While a step is triggered, only the "x.y" entries in movableTiles are usable. For example
	/// ["2.4"] allows just (2,4), and an empty list blocks every tile. Bad entries are ignored.
	/// </summary>
	public bool CanUseTile(int x, int y)
	{
		if (tutorialData == null || !triggered)
			return true;
		
		foreach (string loc in tutorialData.movableTiles)
		{
			string[] locParts = loc.Split('.');
			if (locParts.Length == 2)
			{
				try {
					int locX = int.Parse(locParts[0]);
					int locY = int.Parse(locParts[1]);
					if (x == locX && y == locY)
						return true;
				}
				catch(Exception)
				{
				}
			}
		}
		
		return false;
	}
	
	public bool CanUseMapButton(int i)
	{
		if (tutorialData == null || !triggered)
			return true;
		// Map buttons are compared one-based: a touchableMapButton of 3 allows index 2, and 0
		// matches no non-negative index.
		return ((i+1) == tutorialData.touchableMapButton);
	}
	
	public bool CanUseGate(int i)
	{
		if (tutorialData == null || !triggered)
			return true;
		// Gates are compared zero-based, without any offset.
		return (i == tutorialData.touchableGate);
	}

	public bool ObjectHighlighted(string objName)
	{
		// Exact, case-sensitive match against the current step's highlightGameObjects names.
		foreach (string name in tutorialData.highlightGameObjects)
		{
			if (name.Equals(objName))
			{
				return true;
			}
		}
		return false;
	}
	
	public bool isFinished()
	{
		return tutorialData == null;
	}
	
	public TutorialData.TriggerType getTriggerType()
	{
		// _Count serves as the marker for "no step"; the two getters below do the same.
		if (tutorialData == null)
			return TutorialData.TriggerType._Count;
		return tutorialData.trigger;
	}
	
	public TutorialData.DialogType getDialogType()
	{
		if (tutorialData == null)
			return TutorialData.DialogType._Count;
		return tutorialData.dialogType;
	}
	
	public TutorialData.DismissType getDismissType()
	{
		if (tutorialData == null)
			return TutorialData.DismissType._Count;
		return tutorialData.dismiss;
	}

	public bool hasBeenTriggered()
	{
		return triggered;
	}
}
