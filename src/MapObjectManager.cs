/*
 * Keeps a short, ordered window of map tiles around the camera, plus two tinted overlay tiles that
 * follow a rising tint line. Start measures the tile depth and fills Pool. Each Update first
 * raises SepiaHeight toward SepiaHeightTarget; when the line crosses a tile boundary it swaps the
 * overlays and switches tinted tiles to plain ones. It then compares the camera's tile index with
 * the last one and moves renderers between Pool and ActivePool, which stays sorted by tile index,
 * lowest first.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapObjectManager : MonoBehaviour
{
	// configuration
	public Vector3 MapPieceSize = Vector3.zero;
	public string[] MapSpriteNames;
	public string[] SepiaMapSpriteNames;

	// resources
	public MeshRenderer[] MapObjects;
	public MeshRenderer[] SepiaObjects;
	/// <summary>
	/// Tint line, in the same z units as MapPieceSize.z; Update raises it at one unit per second
	/// and never lowers it.
	/// </summary>
	public float SepiaHeight;
	public float SepiaHeightTarget;
	private int PrevSepiaInterval;
	private int SepiaInterval
	{
		get
		{
			// Index of the tile holding the tint line, e.g. SepiaHeight 12 with a depth of 5.12
			// gives (int)2.34 = 2.
			return (int)(SepiaHeight/ MapPieceSize.z);
		}
	}
	public Camera MapCamera;

	private List<MeshRenderer> Pool = new List<MeshRenderer>();
	private List<MeshRenderer> ActivePool = new List<MeshRenderer>();
	/// <summary>
	/// Starts far below any tile index, so the first Update takes the far-step branch and builds
	/// the whole window.
	/// </summary>
	private int interval = -10;

	void Start ()
	{
		// Every tile is sized from the first tile's collider, so MapObjects must not be empty, and
		// Start must run before Update divides by this depth.
		MapPieceSize = MapObjects[0].gameObject.GetComponent<BoxCollider>().bounds.size;
		MapPieceSize.z = Mathf.Round(MapPieceSize.z * 1000)/1000;
		foreach (MeshRenderer mesh in MapObjects)
		{
			Pool.Add(mesh);
		}
	}

	void Update ()
	{
		if (SepiaHeight < SepiaHeightTarget)
		{
			SepiaHeight += Time.deltaTime* 1f;
			if (SepiaHeight > SepiaHeightTarget)
			{
				SepiaHeight = SepiaHeightTarget;
			}
			float height = SepiaHeight / MapPieceSize.z - SepiaInterval;
			// sepia interval moved
			if (SepiaInterval > PrevSepiaInterval)
			{
				// On a boundary crossing the upper overlay becomes the lower one, and the old
				// lower overlay is reloaded for the tile above or cleared past the last name.
				MeshRenderer temp = SepiaObjects[0];
				SepiaObjects[0] = SepiaObjects[1];
				SepiaObjects[1] = temp;
				if (SepiaObjects[1] != null)
				{
					if (SepiaInterval+1 >= SepiaMapSpriteNames.Length)
					{
						SepiaObjects[1].material = null;
					}
					else
					{
						SepiaObjects[1].material = Resources.Load<Material>("Materials/WorldMap/" +SepiaMapSpriteNames[SepiaInterval+1]);
					}
				}
				// swap with pooled
				foreach (MeshRenderer mesh in ActivePool)
				{
					// Visible tiles still showing the tinted material of the covered tile, or of
					// the tile above, switch to the plain material.
					if (SepiaInterval < SepiaMapSpriteNames.Length && mesh.material.name == SepiaMapSpriteNames[SepiaInterval])
					{
						mesh.material = Resources.Load<Material>("Materials/WorldMap/" +MapSpriteNames[SepiaInterval]);
						mesh.gameObject.transform.localPosition = new Vector3(2.56f, 0, mesh.gameObject.transform.localPosition.z);
					}
					else if (SepiaInterval+1 < SepiaMapSpriteNames.Length && mesh.material.name == SepiaMapSpriteNames[SepiaInterval+1])
					{
						mesh.material = Resources.Load<Material>("Materials/WorldMap/" +MapSpriteNames[SepiaInterval+1]);
						mesh.gameObject.transform.localPosition = new Vector3(2.56f, 0, mesh.gameObject.transform.localPosition.z);
					}
				}

			}
			PrevSepiaInterval = SepiaInterval;
			// Past the last tile the lower overlay is destroyed, and the upper one a tile later.
			if (SepiaInterval >= SepiaMapSpriteNames.Length)
			{
				DestroyImmediate(SepiaObjects[0]);
				SepiaObjects[0] = null;
			}
			else
			{
				SepiaObjects[0].transform.localPosition = new Vector3(2.56f, SepiaObjects[0].transform.localPosition.y, SepiaInterval * MapPieceSize.z + 5.12f);
				// _Position is 0.4 minus the covered fraction here and one more on the upper
				// overlay, e.g. a fraction of 0.34 gives 0.06 and 1.06.
				SepiaObjects[0].material.SetFloat("_Position", -height + 0.4f);
			}
			if (SepiaInterval > SepiaMapSpriteNames.Length)
			{
				DestroyImmediate(SepiaObjects[1]);
				SepiaObjects[1] = null;
			}
			else
			{
				SepiaObjects[1].transform.localPosition = new Vector3(2.56f, SepiaObjects[1].transform.localPosition.y, (SepiaInterval +1) * MapPieceSize.z + 5.12f);
				SepiaObjects[1].material.SetFloat("_Position", -height + 1.4f);
			}
		}

		int currentInterval = (int)(MapCamera.transform.position.z/MapPieceSize.z);
		if (currentInterval != interval)
		{
			if (Mathf.Abs(currentInterval - interval) > 1) // stepped far ahead or back
			{
				// A jump of more than one tile either way, or the first frame, rebuilds the window by
				// appending tiles from lowest to highest.
				while (ActivePool.Count > 0)
				{
					ReleasePool(0);
				}
				// Reached the bridge, create the end picture
				if (currentInterval+1 >= MapSpriteNames.Length)
				{
					// With 10 names and the camera on tile 9, this loads tiles 7, 8 and 9.
					ActivatePool(ActivePool.Count, currentInterval-2);
				}
				if (currentInterval >= 1)
				{
					ActivatePool(ActivePool.Count, currentInterval-1);
				}
				ActivatePool(ActivePool.Count, currentInterval);
				if (currentInterval+1 < MapSpriteNames.Length)
				{
					ActivatePool(ActivePool.Count, currentInterval+1);
				}
			}
			else if (interval < currentInterval && currentInterval < MapSpriteNames.Length -1) // stepped one forward
			{
				// From tile 2 on, the lowest tile is recycled before the new top tile is appended;
				// on tiles 0 and 1 the window only grows.
				if (currentInterval > 1)
				{
					ReleasePool(0);
					ReleaseSepia(currentInterval);
				}

				ActivatePool(ActivePool.Count, currentInterval+1);
			}
			else if (interval > currentInterval && currentInterval < MapSpriteNames.Length -2) // stepped one back
			{
				// Drops the top tile and inserts the lower one at index 0, keeping the order.
				ReleasePool(ActivePool.Count-1);
				ReleaseSepia(currentInterval);
				if (currentInterval > 0)
				{
					ActivatePool(0, currentInterval-1);
				}
			}
			interval = currentInterval;
			Resources.UnloadUnusedAssets();
		}
	}

	/// <summary>
	/// Moves Pool's front renderer into ActivePool at index, loaded for tile dataIndex; returns
	/// null when Pool is empty, though ActivateSepia has already run.
	/// </summary>
	private MeshRenderer ActivatePool(int index, int dataIndex)
	{
		ActivateSepia(dataIndex);
		if (Pool.Count > 0)
		{
			// Tiles more than one above the tint line get tinted material at the lower overlay's
			// y; the others get plain material at y 0.
			if (dataIndex > SepiaInterval+1)
			{
				Pool[0].material = Resources.Load<Material>("Materials/WorldMap/" +SepiaMapSpriteNames[dataIndex]);
				Pool[0].gameObject.transform.localPosition = new Vector3(2.56f, SepiaObjects[0].transform.localPosition.y, dataIndex * MapPieceSize.z + 5.12f);
			}
			else
			{
				Pool[0].material = Resources.Load<Material>("Materials/WorldMap/" +MapSpriteNames[dataIndex]);
				Pool[0].gameObject.transform.localPosition = new Vector3(2.56f, 0, dataIndex * MapPieceSize.z + 5.12f);
			}

			Pool[0].gameObject.SetActive(true);

			ActivePool.Insert(index, Pool[0]);
			Pool.RemoveAt(0);
			return ActivePool[index];
		}
		return null;
	}

	private void ReleasePool(int index)
	{
		if (ActivePool.Count > 0)
		{
			ActivePool[index].gameObject.SetActive(false);
			Material previous = ActivePool[index].material;
			ActivePool[index].material = null;

			Pool.Add(ActivePool[index]);
			ActivePool.RemoveAt(index);
		}
	}

	// check if sepia should be shown
	private void ActivateSepia(int dataIndex)
	{
		// Resetting PrevSepiaInterval means the next Update sees no crossing for the current
		// interval; the overlay whose tile is dataIndex is then shown with fresh material and
		// _Position.
		PrevSepiaInterval = SepiaInterval;
		// active sepia
		if (SepiaInterval == dataIndex && SepiaObjects[0] != null)
		{
			SepiaObjects[0].gameObject.SetActive(true);
			SepiaObjects[0].material = Resources.Load<Material>("Materials/WorldMap/" +SepiaMapSpriteNames[dataIndex]);
			SepiaObjects[0].transform.localPosition = new Vector3(2.56f, SepiaObjects[0].transform.localPosition.y, dataIndex * MapPieceSize.z + 5.12f);
			float height = SepiaHeight / MapPieceSize.z - SepiaInterval;
			SepiaObjects[0].material.SetFloat("_Position", -height + 0.4f);
		}
		else if (SepiaInterval+1 == dataIndex && SepiaObjects[1] != null)
		{
			SepiaObjects[1].gameObject.SetActive(true);
			SepiaObjects[1].material = Resources.Load<Material>("Materials/WorldMap/" +SepiaMapSpriteNames[dataIndex]);
			SepiaObjects[1].transform.localPosition = new Vector3(2.56f, SepiaObjects[1].transform.localPosition.y, dataIndex * MapPieceSize.z + 5.12f);
			float height = SepiaHeight / MapPieceSize.z - SepiaInterval;
			SepiaObjects[1].material.SetFloat("_Position", -height + 1.4f);			
		}
	}

	/// <summary>
	/// Given the new camera tile, hides the upper overlay when that tile is one below
	/// SepiaInterval, or the lower overlay when it is two below.
	/// </summary>
	private void ReleaseSepia(int dataIndex)
	{
		if (SepiaInterval - 1 == dataIndex && SepiaObjects[1] != null)
		{
			SepiaObjects[1].gameObject.SetActive(false);
			SepiaObjects[1].material = null;
		}
		else if (SepiaInterval - 2 == dataIndex && SepiaObjects[0] != null)
		{
			SepiaObjects[0].gameObject.SetActive(false);
			SepiaObjects[0].material = null;
		}
	}
}
