/*
 * Keeps the heroine's saved wardrobe: the outfit she wears (five slots: hat, top, bottom, shoes,
 * accessory) and, per wardrobe item, whether it is unlocked and whether it was bought. Save and
 * Load round-trip it through JSON under single-letter keys, as the other saved classes do. Load
 * refills the two lists in place, because the shop and the heroine hold them by reference.
 */
using System.Collections.Generic;
using UnityEngine;
public class GalsafenData {

	//	Dictionary Keys
	private const string ClothesKey = "c";
	private const string UnlockedKey = "u";
	private const string PurchasedKey = "p";

	//	Null until an outfit is saved; the heroine then wears her default pieces.
	public int[] Clothes;
	public List<bool> Unlocked = new List<bool>();
	//	The six default pieces (wardrobe 0 to 5) are owned from the start; the shop unlocks from 6 on.
	public List<bool> Purchased = new List<bool>(new bool[] { true, true, true, true, true, true });

	//	Save
	public JSONObject Save()
	{
		var node = new JSONObject(JSONObject.Type.OBJECT);

		if (Clothes != null)
		{
			JSONObject clothes = new JSONObject(JSONObject.Type.ARRAY);
			foreach (int item in Clothes)
			{	clothes.Add(item);	}
			node.AddField(ClothesKey, clothes);
		}
		node.AddField(UnlockedKey, SaveList(Unlocked));
		node.AddField(PurchasedKey, SaveList(Purchased));

		return node;
	}

	private static JSONObject SaveList(List<bool> values)
	{
		JSONObject array = new JSONObject(JSONObject.Type.ARRAY);
		foreach (bool value in values)
		{	array.Add(value);	}
		return array;
	}

	//	Load
	public void Load(JSONObject node)
	{
		if (node != null)
		{
			JSONObject clothes = node.GetField(ClothesKey);
			if (clothes != null)
			{
				Clothes = new int[clothes.list.Count];
				for (int i = 0; i < Clothes.Length; i++)
				{	Clothes[i] = (int)clothes.list[i].n;	}
			}
			LoadList(node.GetField(UnlockedKey), Unlocked);
			LoadList(node.GetField(PurchasedKey), Purchased);
		}
	}

	private static void LoadList(JSONObject array, List<bool> values)
	{
		values.Clear();
		if (array != null)
		{
			for (int i = 0; i < array.list.Count; i++)
			{	values.Add(array.list[i].b);	}
		}
	}
}
