/*
 * Builds a lookup of decorative item definitions from an array filled in the editor, then answers
 * prefab and mount queries by prefab name. Awake must run before either query, because both
 * consult only the dictionary it fills.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LorvalorItemData
{
    public string PrefabName;
    public EMountType Mount;
}

public class LorvalorItemsData : MonoBehaviour
{
    [SerializeField]
    LorvalorItemData[] LorvalorItemList;        //  This is a list that gets read in from the editor it gets cleared after awake

    /// <summary>
    /// Keyed by PrefabName. For a repeated name the first entry is kept, because Add throws on the
    /// duplicate and the catch logs it instead.
    /// </summary>
    Dictionary<string, LorvalorItemData> Data = new Dictionary<string, LorvalorItemData>();

    void Awake()
    {
        for (int i = 0; i < LorvalorItemList.Length; i++)
        {
            if (string.IsNullOrEmpty(LorvalorItemList[i].PrefabName) == false)
            {
                try
                {
                    Data.Add(LorvalorItemList[i].PrefabName, LorvalorItemList[i]);
                }
                catch
                {
                    Debug.LogError("LorvalorItemsData::Awake Duplicate Found Failed At " + i + " " + LorvalorItemList[i].PrefabName);
                }
            }
        }

        LorvalorItemList = null;
    }

    //  ---------------------------------------------------------------

    public GameObject GetItemPrefab(string name)
    {
        if (Data.ContainsKey(name) == true)
        {
            // The name must be registered, but the prefab is loaded from Resources on every call,
            // so null also comes back if no asset exists at that path.
            return Resources.Load("Prefabs/Lorvalor Items/" + name) as GameObject;
        }

        return null;
    }

    //  ---------------------------------------------------------------

    public EMountType GetItemMount(string name)
    {
        if (Data.ContainsKey(name) == true)
        {
            return Data[name].Mount;
        }

        // Unknown names fall back to Ground instead of failing.
        return EMountType.Ground;
    }
}
