/*
 * Keeps inactive copies of one prefab under a parent object so that short-lived effects (score
 * popups, sprite effects, beams, sprite sheets, timed audio clips) are reused instead of being
 * created and destroyed. New hands out an active copy and makes a fresh one when none is left;
 * Store deactivates a finished copy, restores the prefab's scale and keeps it for the next New.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPool {
	GameObject prefab;
	GameObject parent;
	Stack<GameObject> stored = new Stack<GameObject>();

	public ObjectPool(GameObject prefab, int count, GameObject parent)
	{
		this.prefab = prefab;
		this.parent = parent;
		for (int i = 0; i < count; i++)
		{
			Store(Create());
		}
	}

	GameObject Create()
	{
		GameObject obj = (GameObject)Object.Instantiate(prefab);
		obj.transform.parent = parent.transform;
		return obj;
	}

	/// <summary>
	/// Callers set the position and multiply the scale of what they get, so every copy starts
	/// from the prefab's scale.
	/// </summary>
	public GameObject New()
	{
		GameObject obj = null;
		while (obj == null && stored.Count > 0)
		{
			obj = stored.Pop();
		}
		if (obj == null)
		{
			obj = Create();
		}
		obj.SetActive(true);
		return obj;
	}

	public void Store(GameObject obj)
	{
		obj.SetActive(false);
		obj.transform.localScale = prefab.transform.localScale;
		stored.Push(obj);
	}
}
