/*
 * Keeps a fixed pool of MapButton objects and attaches them only to level markers inside the
 * camera view, moving markers between Locations and VisibleLocations as the camera moves.
 * VisiblePool and VisibleLocations are parallel lists: the button at index i shows the marker at
 * index i, so both are always added to and removed from together. Update recomputes visibility
 * only when the camera's orthographic size, position or field of view changes; otherwise it just
 * refreshes markers flagged Modified. Friend photos load from persistent storage into
 * FriendTextures. Blockers are tapped to try to unlock gates, and are then kept or removed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;

public class MapButtonManager : SpriteButtonManager {
	public GameObject MapButtonPrefab;
	public int PoolSize;
	public Camera MapCamera;
	private float buttonExtent;
	private List<MapButton> Pool = new List<MapButton>();
	private List<MapButton> VisiblePool = new List<MapButton>();
	private float CamFOV;
	private float CamZoom;
	private Vector3 CamPosition = Vector3.zero;
	public GameObject ButtonLocationParent;
	private List<LevelMarker> Locations = new List<LevelMarker>();
	private List<LevelMarker> VisibleLocations = new List<LevelMarker>();
	private float LocationDistanceFromCameraPlane;
	private GameObject poolParent;
	
	private GameData pGameData;
	private ScaleformUI sfUI;
	private LevelInfo levelInfo;
	
	public Dictionary<string, Texture2D> FriendTextures = new Dictionary<string, Texture2D>();
	
	void Awake(){
		// Every gate animator starts in its Blank state.
		if (Animators.Length > 0) {
			foreach (Animator animator in Animators) {
				if (animator != null) {
					animator.SetTrigger("Blank");
					}
			}
		}
		
		pGameData = GameData.Instance;
		if (pGameData != null){
			sfUI = pGameData.GetComponent<ScaleformUI>();
			levelInfo = pGameData.GetLevelInfo();
		}
		
		// Each blocker stores its array index so that TouchUp can pass it to the map manager and
		// DestroyBlocker can find the matching animator.
		for (int i=0; i < Blockers.Length; i++) {
			Blockers[i].index = i;
		}
		
		poolParent = new GameObject("MapButtonPool");
		// All buttons are created up front under one parent, and the first one's extent becomes
		// the margin for every visibility test.
		if (PoolSize > 0 && MapButtonPrefab != null && MapButtonPrefab.GetComponent<MapButton>() != null) {
			for (int i=0; i < PoolSize; i++) {
				MapButton t = ((GameObject)Instantiate(MapButtonPrefab)).GetComponent<MapButton>();
				t.transform.parent = poolParent.transform;
				if (t != null) {
					Pool.Add(t);
				}
			}
			buttonExtent = Pool[0].GetExtent();
		}
		if (ButtonLocationParent != null) {
			Locations.AddRange(ButtonLocationParent.GetComponentsInChildren<LevelMarker>());
			if (Locations[0] != null) {
				// The vertical distance from the camera to the first marker is used as the depth
				// for ScreenToWorldPoint, so screen corners map onto the marker plane.
				LocationDistanceFromCameraPlane = MapCamera.transform.position.y - Locations [ 0 ].transform.position.y;
			}
		}
	}//End Awake
	
	
	/// <summary>
	/// On success the loaded texture replaces the null placeholder, and if the marker is on screen
	/// it goes to the button at the same index.
	/// </summary>
	private IEnumerator LoadFriendImage(WWW www, LevelMarker currMark) {
		// Wait for download to complete
		yield return www;
		if (www.error == null){
			Texture2D newTexture= www.texture;
			FriendTextures.Remove(currMark.FriendID);
			FriendTextures.Add(currMark.FriendID,newTexture);
			if (VisibleLocations.Contains(currMark)){
				int index = VisibleLocations.IndexOf(currMark);
				VisiblePool[index].FriendTexture = newTexture;
			}
		}
	}
	
	public void CheckFriends(){
		foreach (LevelMarker currMark in Locations) {
			if (!string.IsNullOrEmpty(currMark.FriendID)){
				if (!FriendTextures.ContainsKey(currMark.FriendID)){
					// The photo is read through a file URL from the persistent data path, named
					// FriendID plus ".jpg".
					string url = "file://" + Path.Combine(Application.persistentDataPath, currMark.FriendID + ".jpg");
					WWW www = new WWW(url);
					// A null entry is added before loading so no second load starts for the same
					// friend; until it finishes, ApplyMarkerToMapButton gets null and hides the
					// photo.
					FriendTextures.Add(currMark.FriendID,null);
					StartCoroutine(LoadFriendImage(www,currMark));
				}
			} 
		}
		// On-screen markers live in VisibleLocations, not Locations, so they need their own pass.
		foreach (LevelMarker currMark in VisibleLocations) {
			if (!string.IsNullOrEmpty(currMark.FriendID)){
				if (!FriendTextures.ContainsKey(currMark.FriendID)){
					string url = "file://" + Path.Combine(Application.persistentDataPath, currMark.FriendID + ".jpg");
					WWW www = new WWW(url);
					FriendTextures.Add(currMark.FriendID,null);
					StartCoroutine(LoadFriendImage(www,currMark));
				}
			} 
		}
	}
	
	void Start () {
	}//End Start
	
	public void Reset() {
		// CamZoom -1 forces the camera-changed branch, and calling Update right away rebuilds
		// visibility now.
		CamZoom = -1;
		// Every visible marker and button is returned; i-- keeps i at 0, so index 0 is removed on
		// each pass until the lists are empty.
		for (int i = 0; i < VisibleLocations.Count; i++) {
			Locations.Add(VisibleLocations[i]);
			VisibleLocations.RemoveAt(i);
			if (VisiblePool[i] != null) {
				VisiblePool[i].gameObject.SetActive(false);
                Pool.Add(VisiblePool[i]);
            }
			VisiblePool.RemoveAt(i);
			i--;
		}
		
		Update();
	}
	
	
	protected override void Update () {
		base.Update ();
		// Any exact change in size, position or field of view triggers a full visibility pass.
		if (CamZoom != MapCamera.orthographicSize || CamPosition != MapCamera.transform.position || CamFOV != MapCamera.fieldOfView) {
			CamFOV = MapCamera.fieldOfView;
			CamZoom = MapCamera.orthographicSize;
			CamPosition = MapCamera.transform.position;
			if (Locations.Count>0){
				LocationDistanceFromCameraPlane = MapCamera.transform.position.y - Locations[0].transform.position.y;
			} else if (VisibleLocations.Count>0){
				LocationDistanceFromCameraPlane = MapCamera.transform.position.y - VisibleLocations[0].transform.position.y;
			}
			// These screen corners on the marker plane bound the view in x and z, widened by
			// buttonExtent as a margin.
			Vector3 botleft = MapCamera.ScreenToWorldPoint(new Vector3(0,0,LocationDistanceFromCameraPlane));
			Vector3 topright = MapCamera.ScreenToWorldPoint(new Vector3(Screen.width,Screen.height,LocationDistanceFromCameraPlane));
			int removeCount = 0;
			// Markers wholly outside the view go back to Locations and their buttons back to Pool,
			// hidden; i-- re-examines the item that shifted into slot i.
			for (int i = 0; i < VisibleLocations.Count; i++) {
				if (VisibleLocations[i].transform.position.z + buttonExtent < botleft.z ||
					VisibleLocations[i].transform.position.z - buttonExtent > topright.z ||
					VisibleLocations[i].transform.position.x + buttonExtent < botleft.x ||
					VisibleLocations[i].transform.position.x - buttonExtent > topright.x) {
					Locations.Add(VisibleLocations[i]);
					VisibleLocations.RemoveAt(i);
					if (VisiblePool[i] != null) {
						VisiblePool[i].gameObject.SetActive(false);
						Pool.Add(VisiblePool[i]);
					}
					VisiblePool.RemoveAt(i);
					i--;
					removeCount++;
				} else if (VisibleLocations[i].Modified) {
					ApplyMarkerToMapButton(VisiblePool[i],VisibleLocations[i]);
				}
			}
			
			// Markers just returned were appended to Locations, so the last removeCount entries
			// are skipped. E.g. 10 entries with 2 just returned: only the first 8 are checked, and
			// the bound shrinks as entries move out.
			for (int i = 0; i < (Locations.Count-removeCount); i++) {
				if (Locations[i].transform.position.z + buttonExtent >= botleft.z &&
					Locations[i].transform.position.z - buttonExtent <= topright.z &&
					Locations[i].transform.position.x + buttonExtent >= botleft.x &&
					Locations[i].transform.position.x - buttonExtent <= topright.x) {
					// Takes the first free button. Once the pool is empty the scan stops, and
					// later markers wait for a button to free up.
					if (Pool.Count > 0) {
						ApplyMarkerToMapButton(Pool[0],Locations[i]);
						VisiblePool.Add(Pool[0]);
						Pool.RemoveAt(0);
						VisibleLocations.Add(Locations[i]);
						Locations.RemoveAt(i);
						i--;
					} else {
						break;
					}
				}
			}
		} else {
			// With the camera unchanged, only markers flagged Modified are reapplied.
			for (int i = 0; i < VisibleLocations.Count; i++) {
				if (VisibleLocations[i].Modified){
					ApplyMarkerToMapButton(VisiblePool[i],VisibleLocations[i]);
				}
			}
		}
	}
	
	private void ApplyMarkerToMapButton(MapButton mapBtn, LevelMarker marker){
		// None and any unlisted state hide the button. Inactive shows it disabled with its stars
		// hidden.
		if (marker.MState == EMarkerState.Blank) {
				mapBtn.gameObject.SetActive (false);
		} else if (marker.MState == EMarkerState.Active) {
			mapBtn.gameObject.SetActive(true);
			mapBtn.State = SpriteButton.EButtonState.Up;
		} else if (marker.MState == EMarkerState.Inactive) {
			mapBtn.gameObject.SetActive(true);
			mapBtn.State = SpriteButton.EButtonState.Disabled;
			mapBtn.StarNumber = -1;
		} else {
			mapBtn.gameObject.SetActive (false);
		}
		// The button sits at the marker plus the prefab's own local offset.
		mapBtn.gameObject.transform.position = marker.transform.position+MapButtonPrefab.transform.localPosition;
		mapBtn.LevelNumber = marker.LevelNumber;
		
		// An Activating marker plays the bloom once and then becomes Active; completed levels show
		// their stars at once, and others hide them.
		if (marker.LState == LevelMarker.LevelState.Activating){
			mapBtn.Bloom (marker.StarNumber);
			marker.LState = LevelMarker.LevelState.Active;
		}else if ( GameData.Instance.GetLevelInfo().IsLevelComplete(marker.LevelNumber)){
			
			mapBtn.StarNumber = marker.StarNumber;
		}else{
			mapBtn.StarNumber = -1;
			
		}
		mapBtn.Type = marker.LType;
		mapBtn.Challenge = marker.Challenge;
		if (string.IsNullOrEmpty(marker.FriendID)) {
				mapBtn.FriendTexture = null;
		} else {
			Texture2D texture;
			FriendTextures.TryGetValue(marker.FriendID,out texture);
			mapBtn.FriendTexture = texture;
		}
		
		// Clearing Modified stops Update from reapplying this marker every frame.
		marker.Modified = false;
		mapBtn.name = "LevelButton" + (marker.LevelNumber + 1);
	}//End ApplyMarkerToMapButton
	
	
	protected override void 	TouchUp (Vector2 inputPos){ 
		// Acts only when the release lands on the pressed button in this manager's layer. A
		// Blocker not yet Selected first asks for a gate unlock. TouchCancel always runs
		// afterwards.
		if (currentButton == HitObject (inputPos) && currentButton.ButtonLayer == ButtonLayer) {
            if (currentButton is Blocker && currentButton.State != SpriteButton.EButtonState.Selected) {
                mapManager.AttemptToUnlockLevelGate(((Blocker)currentButton).index);
            }
            currentButton.ButtonUp ();
        }
		TouchCancel ();
	}
	public Blocker[] Blockers;
	
	public void DestroyBlocker(int blockerId){
		// Out-of-range ids and removed blockers are ignored. The matching animator goes to Idle
		// with Index 0. A StayOnClear blocker stays as Selected, which TouchUp excludes from
		// unlock attempts; any other blocker is destroyed and its slot set to null.
		if (blockerId>=0 && blockerId<Blockers.Length) {
			if (Blockers [blockerId] != null) {
				if (Animators != null && Animators.Length>blockerId && Animators[blockerId]!=null) {
					Animators[blockerId].ResetTrigger("Blank");
					Animators[blockerId].SetInteger("Index",0);
					Animators[blockerId].SetTrigger("Idle");
				}
				if (Blockers [blockerId].StayOnClear){
					Blockers[blockerId].State = SpriteButton.EButtonState.Selected;
				}else{
					Blockers [blockerId].gameObject.SetActive (false);
					DestroyImmediate (Blockers [blockerId].gameObject);
					Blockers [blockerId] = null;
				}
				
			}
		}
	}
	public Animator[] Animators;
	public WorldMapManager mapManager;
}
