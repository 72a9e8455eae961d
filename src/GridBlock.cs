/*
 * Shows grid overlays on a block. SetGridTypes creates one child from the matching prefab for each
 * listed type, and SetEnabled later switches those children on or off by type.
 */
using UnityEngine;

public class GridBlock : MonoBehaviour
{
	CList<EGridType> gTypes;
	public GameObject[] GridTypePrefabs = new GameObject[4];
	
	GameObject[] GridTypeObjects = new GameObject[4];
	
	public void SetGridTypes(CList<EGridType> newGTypes)
	{
		gTypes = newGTypes;
		for(int i = 0; i < gTypes.Count; i++)
		{
			// Types at or beyond the object array's length, or with no prefab, get no object, so
			// SetEnabled later finds nothing for them.
			if((int)gTypes[i] < GridTypeObjects.Length && GridTypePrefabs[(int)gTypes[i]] != null)
			{
				GridTypeObjects[(int)gTypes[i]] = (GameObject)GameObject.Instantiate(GridTypePrefabs[(int)gTypes[i]], transform.position, transform.rotation);
				GridTypeObjects[(int)gTypes[i]].transform.parent = transform;
				GridTypeObjects[(int)gTypes[i]].transform.localPosition = GridTypePrefabs[(int)gTypes[i]].transform.localPosition;
			}
		}
	}
	public void SetEnabled(EGridType gType, bool setting)
	{
		// Enabling any type also activates the whole block if it was inactive; disabling a type
		// never deactivates the block.
		if(!gameObject.activeSelf && setting == true)
		{
			gameObject.SetActive(true);
		}
		if((int)gType < GridTypeObjects.Length && GridTypeObjects[(int)gType] != null)
		{
			GridTypeObjects[(int)gType].SetActive(setting);
		}
	}
}
