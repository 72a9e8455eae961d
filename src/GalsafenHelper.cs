/*
 * Dresses the heroine from wardrobe entries and drives her Animator. Awake loads the wardrobe
 * table if it is empty, equips the saved clothes one at a time through Equip, and copies the
 * unlock and purchase lists from the saved game data. Equip maps each entry's clothing type to
 * material swaps on fixed slots of BodyPartMeshes and keeps CurrentOutfit in step, sometimes
 * putting on a default top or bottom to fill what a dress change leaves behind. Accessories are
 * spawned from prefabs onto bones. Trigger turns game events into Animator parameters, and Update
 * sends her back to idle whenever a state tagged Finished is reached.
 */
using UnityEngine;
using System.Collections.Generic;

public class GalsafenHelper : MonoBehaviour
{
	/// <summary>
	/// Wardrobe indices used as fallback pieces; Equip reads entries 0 to 2. Being NonSerialized,
	/// it is not saved with the scene or prefab, so the initializer values always apply.
	/// </summary>
	[System.NonSerialized]
	public int[] DefaultOutfit = new int[] {0, 2, 3, 4, 5};
	
	/// <summary>
	/// Equip writes indices 0 to 13, so at least 14 renderers are needed: 0 hat, 1 dress or skirt
	/// mesh, 2 to 5 take the top material, 6 top mesh, 7 bottom mesh, 8 to 11 leg parts, 12 and 13
	/// shoes.
	/// </summary>
	public Renderer[] BodyPartMeshes;
	/// <summary>
	/// Slots match the comment in Awake; slot 2 holds -1 while a dress is worn, and the top, skirt,
	/// bottom and pants cases test for that.
	/// </summary>
	public int[] CurrentOutfit;
	public List<bool> Unlocked;
	public List<bool> Purchased;
	
	private Animator animator;
	
	public Transform[] AccessoryBones;
	public GameObject[] AccessoryPrefabs;
	[System.NonSerialized]
	public GameObject CurrentAccessory;
	[System.NonSerialized]
	public GameObject FakeAccessory;
	
	public bool matchThreeScene = false;
	
	/// <summary>
	/// Trigger ignores a request equal to this value, so firing the same trigger twice in a row
	/// only sets the Animator once.
	/// </summary>
	private EGalsafenAnimTriggers currentAnimTrigger = EGalsafenAnimTriggers.Idle;
	
	void Awake ()
	{
        // The wardrobe table is loaded only when empty, so later instances reuse the data already
        // in memory.
        if (WardrobeData.getDataCount() <= 0)
        {
            ResourceManager.AddSearchPath("data");
            WardrobeData.load();
        }
		// Allocated before the equip loop below, because every Equip case writes into these slots.
		CurrentOutfit = new int[5]; // 0: hat, 1: dress-> top, 2: skirt-> bottom, 3: shoes, 4:accessory
		int[] outfit = GameData.Instance.GetGalsafenData().Clothes;
		// Fallback when the save has fewer than five entries; its -1 entry is skipped, since Equip
		// returns at once on a negative index.
		if (outfit == null || outfit.Length < 5)
			outfit = new int[] {0,1,-1,4,5};
		
		// Items apply in array order, so a later top or bottom can override the default pieces an
		// earlier dress or skirt put on.
		foreach (int item in outfit)
			Equip(item);

		Unlocked = GameData.Instance.GetGalsafenData().Unlocked;
		Purchased = GameData.Instance.GetGalsafenData().Purchased;
		
		// Fetched after equipping; Update and Trigger both tolerate a missing Animator.
		animator = gameObject.GetComponent<Animator>();
	}
	
	void Start ()
	{
		
	}
	
	void Update ()
	{
		if (animator != null)
		{
			// Because Trigger skips repeats, this only restarts idle when the last trigger was
			// something other than the idle chosen here.
			if (animator.GetCurrentAnimatorStateInfo(0).IsTag("Finished"))
			{
				if (matchThreeScene)
					Trigger (EGalsafenAnimTriggers.Idle);
				else
				Trigger(EGalsafenAnimTriggers.Idle01);
			}
		}
	}
	
	/// <summary>
	/// Convenience overload that discards the list of pieces put on as a side effect.
	/// </summary>
	public void Equip (int index)
	{
		int[] forceEquipped;
		Equip(index,out forceEquipped);
	}
	
	/// <summary>
	/// forceEquipped ends as null, or as a one-element array with the default piece this call put
	/// on implicitly. Example: equipping a top while slot 2 is -1 also puts on DefaultOutfit[2] and
	/// returns it here.
	/// </summary>
	public void Equip (int index, out int[] forceEquipped)
	{
		forceEquipped = null;
		if (index < 0)
			return;
		
		WardrobeData.Data data = WardrobeData.getData (index);
        // Converts the wardrobe's own enum to EClothingType by name, so both enums need matching
        // member names; Enum.Parse throws on a name that is missing.
        EClothingType type = (EClothingType)(int)System.Enum.Parse(typeof(EClothingType), data.type.ToString());
		// Material is looked up by name under Resources/Materials/Galsafen.
		Material mat = (Material)Resources.Load ("Materials/Galsafen/" + data.materialName);
		
		switch (type)
		{
		case EClothingType.Hat:
			CurrentOutfit[0] = index;
			BodyPartMeshes[0].material = mat;
            // A hat can carry an attached hat sprite, kept in FakeAccessory so the accessory slot
            // in CurrentAccessory is left alone; a hat with no attachment removes any earlier fake
            // one.
            if (data.attachType != WardrobeData.EClothingType.Null)
            {
                EClothingType attachType = (EClothingType)(int)System.Enum.Parse(typeof(EClothingType), data.attachType.ToString());
                if (attachType == EClothingType.AccHat)
                {
                    EquipFakeAccessory(EAccessoryType.Hat, data.attachMaterial);
                }
            }
            else if (FakeAccessory != null)
            {
                DestroyImmediate(FakeAccessory);
                FakeAccessory = null;
            }
			break;
		// A dress hides the top mesh 6 and bottom mesh 7 and draws itself on mesh 1 and parts 2 to
		// 5.
		case EClothingType.Dress:
			CurrentOutfit[1] = index;
			BodyPartMeshes[6].gameObject.SetActive (false);
			BodyPartMeshes[6].material = null;
			
			BodyPartMeshes[7].gameObject.SetActive (false);
			BodyPartMeshes[7].material = null;
			BodyPartMeshes[1].gameObject.SetActive (true);
			BodyPartMeshes[1].material = mat;
			BodyPartMeshes[2].material = mat;
			BodyPartMeshes[3].material = mat;
			BodyPartMeshes[4].material = mat;
			BodyPartMeshes[5].material = mat;
			// Slot 2 is then marked -1, which the other cases read as a dress being worn; the leg
			// parts get a default material so no pant material remains.
			if (CurrentOutfit[2] != -1)
			{
                WardrobeData.Data defaultPantData = WardrobeData.getData(DefaultOutfit[0]);
				Material defaultMat = (Material)Resources.Load ("Materials/Galsafen/" + defaultPantData.materialName);
				BodyPartMeshes[8].material = defaultMat;
				BodyPartMeshes[9].material = defaultMat;
				BodyPartMeshes[10].material = defaultMat;
				BodyPartMeshes[11].material = defaultMat;
				CurrentOutfit[2] = -1;
			}
			break;
		// A skirt draws on mesh 1 over the visible top mesh 6, with mesh 7 hidden.
		case EClothingType.Skirt:
			BodyPartMeshes[7].gameObject.SetActive (false);
			BodyPartMeshes[7].material = null;
			
			BodyPartMeshes[6].gameObject.SetActive (true);
			BodyPartMeshes[1].gameObject.SetActive (true);
			// Example: with a dress on, slot 2 is -1, so slot 1 becomes DefaultOutfit[1], its
			// material covers the top parts, and it is reported through forceEquipped.
			if (CurrentOutfit[2] < 0) // replace the dress with the default top
			{
				CurrentOutfit[1] = DefaultOutfit[1];
				WardrobeData.Data defaultTopData = WardrobeData.getData(DefaultOutfit[1]);
				Material defaultTopMats = (Material)Resources.Load ("Materials/Galsafen/" + defaultTopData.materialName);
				BodyPartMeshes[6].material = defaultTopMats;
				BodyPartMeshes[2].material = defaultTopMats;
				BodyPartMeshes[3].material = defaultTopMats;
				BodyPartMeshes[4].material = defaultTopMats;
				BodyPartMeshes[5].material = defaultTopMats;
				forceEquipped = new int[]{DefaultOutfit[1]};
			}
			
			CurrentOutfit[2] = index;
			BodyPartMeshes[1].material = mat; // Equips the skirt to the body
			break;
		// A top paints mesh 6 and parts 2 to 5, then settles what is shown below it.
		case EClothingType.Top:
			CurrentOutfit[1] = index;
			BodyPartMeshes[6].gameObject.SetActive (true);
			BodyPartMeshes[6].material = mat;
			BodyPartMeshes[2].material = mat;
			BodyPartMeshes[3].material = mat;
			BodyPartMeshes[4].material = mat;
			BodyPartMeshes[5].material = mat;
			
			// With no bottom recorded the default bottom goes on mesh 7, the leg parts also take
			// it only when its entry is of type Pants, and the dress mesh 1 is hidden.
			if (CurrentOutfit[2] < 0) // equip the default pants when no bottom is worn
			{
				CurrentOutfit[2] = DefaultOutfit[2];
				WardrobeData.Data defaultPantData = WardrobeData.getData(DefaultOutfit[2]);
				Material defaultMat = (Material)Resources.Load ("Materials/Galsafen/" + defaultPantData.materialName);
				BodyPartMeshes[7].material = defaultMat;
				EClothingType type2 = (EClothingType)(int)System.Enum.Parse(typeof(EClothingType), defaultPantData.type.ToString());
				if (type2 == EClothingType.Pants)
				{
					BodyPartMeshes[8].material = defaultMat;
					BodyPartMeshes[9].material = defaultMat;
					BodyPartMeshes[10].material = defaultMat;
					BodyPartMeshes[11].material = defaultMat;
				}
				BodyPartMeshes[1].gameObject.SetActive (false);
				BodyPartMeshes[1].material = null;
				BodyPartMeshes[7].gameObject.SetActive (true);
				forceEquipped = new int[]{DefaultOutfit[2]};
			}
			else
			{
                WardrobeData.Data prevData = WardrobeData.getData(CurrentOutfit[2]);
                EClothingType prevType = (EClothingType)(int)System.Enum.Parse(typeof(EClothingType), prevData.type.ToString());
				// Skirts are drawn on mesh 1, so it stays visible only when the current bottom is
				// a skirt; any other bottom uses mesh 7.
				if (prevType != EClothingType.Skirt)
				{
					BodyPartMeshes[1].gameObject.SetActive (false);
					BodyPartMeshes[1].material = null;
					BodyPartMeshes[7].gameObject.SetActive (true);
				}
			}
			break;
		case EClothingType.Bottom: // Pants is renamed bottom because it can also be skirt in order to cover the top pants
			// Same flow as Pants, except the leg parts 8 to 11 keep their current material.
			BodyPartMeshes[1].gameObject.SetActive (false);
			BodyPartMeshes[1].material = null;
			BodyPartMeshes[6].gameObject.SetActive (true);
			BodyPartMeshes[7].gameObject.SetActive (true);
			
			if (CurrentOutfit[2] < 0) // replace the dress with the default top
			{
				CurrentOutfit[1] = DefaultOutfit[1];
				WardrobeData.Data defaultTopData = WardrobeData.getData(DefaultOutfit[1]);
				Material defaultTopMats = (Material)Resources.Load ("Materials/Galsafen/" + defaultTopData.materialName);
				BodyPartMeshes[6].material = defaultTopMats;
				BodyPartMeshes[2].material = defaultTopMats;
				BodyPartMeshes[3].material = defaultTopMats;
				BodyPartMeshes[4].material = defaultTopMats;
				BodyPartMeshes[5].material = defaultTopMats;
				forceEquipped = new int[]{DefaultOutfit[1]};
			}
			CurrentOutfit[2] = index;
			BodyPartMeshes[7].material = mat;
			break;
		// Pants replace a dress the same way as a skirt, then paint mesh 7 and the leg parts 8 to
		// 11.
		case EClothingType.Pants:
			BodyPartMeshes[1].gameObject.SetActive (false);
			BodyPartMeshes[1].material = null;
			BodyPartMeshes[6].gameObject.SetActive (true);
			BodyPartMeshes[7].gameObject.SetActive (true);
			
			if (CurrentOutfit[2] < 0) // replace the dress with the default top
			{
				CurrentOutfit[1] = DefaultOutfit[1];
				WardrobeData.Data defaultTopData = WardrobeData.getData(DefaultOutfit[1]);
				Material defaultTopMats = (Material)Resources.Load ("Materials/Galsafen/" + defaultTopData.materialName);
				BodyPartMeshes[6].material = defaultTopMats;
				BodyPartMeshes[2].material = defaultTopMats;
				BodyPartMeshes[3].material = defaultTopMats;
				BodyPartMeshes[4].material = defaultTopMats;
				BodyPartMeshes[5].material = defaultTopMats;
				forceEquipped = new int[]{DefaultOutfit[1]};
			}
			CurrentOutfit[2] = index;
			BodyPartMeshes[7].material = mat;
			BodyPartMeshes[8].material = mat;
			BodyPartMeshes[9].material = mat;
			BodyPartMeshes[10].material = mat;
			BodyPartMeshes[11].material = mat;
			break;
		// Shoes change only the two foot renderers.
		case EClothingType.Shoes:
			CurrentOutfit[3] = index;
			BodyPartMeshes[12].material = mat;
			BodyPartMeshes[13].material = mat;
			break;
		case EClothingType.ShoesWithSocks:
			CurrentOutfit[3] = index;
			WardrobeData.Data prevData2 = WardrobeData.getData(CurrentOutfit[2]);
			EClothingType prevType2 = (EClothingType)(int)System.Enum.Parse(typeof(EClothingType), prevData2.type.ToString());
			// The leg parts take the sock material only when slot 2 is negative and the looked-up
			// entry is not Pants; the feet always take it.
			if (CurrentOutfit[2] < 0 && prevType2 != EClothingType.Pants) // default pants
			{
				BodyPartMeshes[8].material = mat;
				BodyPartMeshes[9].material = mat;
				BodyPartMeshes[10].material = mat;
				BodyPartMeshes[11].material = mat;
			}
			BodyPartMeshes[12].material = mat;
			BodyPartMeshes[13].material = mat;
			break;
		// All accessory kinds share slot 4, and EquipAccessory destroys the previous object, so
		// only one accessory is worn at a time.
		case EClothingType.AccHat:
			CurrentOutfit[4] = index;
			EquipAccessory (EAccessoryType.Hat, data.materialName);
			break;
		case EClothingType.AccHead:
			CurrentOutfit[4] = index;
			EquipAccessory (EAccessoryType.Glasses, data.materialName);
			break;
		case EClothingType.AccNeck:
			CurrentOutfit[4] = index;
			EquipAccessory (EAccessoryType.Neck, data.materialName);
			break;
		case EClothingType.AccWings:
			CurrentOutfit[4] = index;
			EquipAccessory (EAccessoryType.Wings, data.materialName);
			break;
		case EClothingType.AccHand:
			CurrentOutfit[4] = index;
			EquipAccessory (EAccessoryType.Bracelet, data.materialName);
			break;
		}
	}
	
	/// <summary>
	/// The accessory type's value indexes both AccessoryPrefabs and AccessoryBones, so both arrays
	/// must follow the order of EAccessoryType. A sprite name of "None" only removes the current
	/// accessory.
	/// </summary>
	private void EquipAccessory (EAccessoryType type, string spriteName)
	{
		// DestroyImmediate removes the old object at once, so it is gone before the replacement is
		// created.
		if (CurrentAccessory != null)
			DestroyImmediate (CurrentAccessory);
			
		if (!spriteName.Equals ("None"))
		{
			CurrentAccessory = Instantiate (AccessoryPrefabs[(int)type]) as GameObject;
			CurrentAccessory.transform.parent = AccessoryBones[(int)type].gameObject.transform;
			// The prefab's local transform is reapplied after parenting, so the accessory sits on
			// the bone exactly as authored in the prefab.
			CurrentAccessory.transform.localPosition = AccessoryPrefabs[(int)type].transform.localPosition;
			CurrentAccessory.transform.localRotation = AccessoryPrefabs[(int)type].transform.localRotation;
			CurrentAccessory.transform.localScale = AccessoryPrefabs[(int)type].transform.localScale;
			// Sharing the heroine's layer keeps the accessory drawn by whatever camera renders
			// her.
			CurrentAccessory.layer = this.gameObject.layer;
			if (type == EAccessoryType.Wings)
			{
				CurrentAccessory.GetComponent <MultiSpriteRenderer> ().sprite = Resources.Load<Sprite> ("Sprites/Accessories/" + spriteName);
				CurrentAccessory.GetComponent <MultiSpriteRenderer> ().layer = this.gameObject.layer;
			}
			else
				CurrentAccessory.GetComponent <SpriteRenderer> ().sprite = Resources.Load<Sprite> ("Sprites/Accessories/" + spriteName);
		}
	}
	
	/// <summary>
	/// Same placement as EquipAccessory but tracked in FakeAccessory, always using a
	/// SpriteRenderer, so a hat's attached sprite and a worn accessory can coexist.
	/// </summary>
	private void EquipFakeAccessory (EAccessoryType type, string spriteName)
	{
		if (FakeAccessory != null)
			DestroyImmediate (FakeAccessory);
			
		if (!spriteName.Equals ("None"))
		{
			FakeAccessory = Instantiate (AccessoryPrefabs[(int)type]) as GameObject;
			FakeAccessory.transform.parent = AccessoryBones[(int)type].gameObject.transform;
			FakeAccessory.transform.localPosition = AccessoryPrefabs[(int)type].transform.localPosition;
			FakeAccessory.transform.localRotation = AccessoryPrefabs[(int)type].transform.localRotation;
			FakeAccessory.transform.localScale = AccessoryPrefabs[(int)type].transform.localScale;
			FakeAccessory.layer = this.gameObject.layer;
			FakeAccessory.GetComponent <SpriteRenderer> ().sprite = Resources.Load<Sprite> ("Sprites/Accessories/" + spriteName);
		}
	}
	
	/// <summary>
	/// Several events share one Animator trigger and differ only by the Index integer. Example:
	/// SixChain sets Index 1, then fires Happy.
	/// </summary>
	public void Trigger (EGalsafenAnimTriggers trigger)
	{
		if (animator == null || currentAnimTrigger == trigger)
			return;

		currentAnimTrigger = trigger;
		int rand = 0;
		switch (trigger)
		{
		// Records the trigger without setting any Animator parameter.
		case EGalsafenAnimTriggers.EarningPowerTile:
			break;
		case EGalsafenAnimTriggers.Inactivity:
			// The integer overload excludes the upper bound, so rand is 0 or 1 with equal chance.
			rand = Random.Range (0,2);
			if (rand == 0)
				animator.SetTrigger ("Yawn");
			else
				animator.SetTrigger ("Impatient");
			break;
		case EGalsafenAnimTriggers.ThreeChain:
		case  EGalsafenAnimTriggers.CollectingItem:
			animator.SetInteger ("Index", 0);
			animator.SetTrigger ("Happy");
			break;
		case EGalsafenAnimTriggers.SixChain:
		case EGalsafenAnimTriggers.LevelComplete:
			animator.SetInteger ("Index", 1);
			animator.SetTrigger ("Happy");
			break;
		case EGalsafenAnimTriggers.LevelFail:
			animator.SetTrigger ("Cry");
			break;
		case EGalsafenAnimTriggers.Celebrate:
			animator.SetTrigger ("Dance");
			break;
		case EGalsafenAnimTriggers.Anxious:
			animator.SetTrigger ("Anxious");
			break;
		case EGalsafenAnimTriggers.Idle:
			// Index is 0, 1 or 2, picking one of three idle variants at random.
			animator.SetInteger ("Index", Random.Range(0, 3));
			animator.SetTrigger ("Idle");
			break;
		case EGalsafenAnimTriggers.Idle01:
			animator.SetInteger ("Index", 0);
			animator.SetTrigger ("Idle");
			break;
		case EGalsafenAnimTriggers.Idle02:
			animator.SetInteger ("Index", 1);
			animator.SetTrigger ("Idle");
			break;
		case EGalsafenAnimTriggers.Idle03:
			animator.SetInteger ("Index", 2);
			animator.SetTrigger ("Idle");
			break;
		case EGalsafenAnimTriggers.Walk:
			animator.SetTrigger ("Walk");
			break;
		case EGalsafenAnimTriggers.Yawn:
			animator.SetTrigger ("Yawn");
			break;
		case EGalsafenAnimTriggers.Sad:
			animator.SetTrigger ("Sad");
			break;
		case EGalsafenAnimTriggers.Happy01:
			animator.SetInteger ("Index", 0);
			animator.SetTrigger ("Happy");
			break;
		case EGalsafenAnimTriggers.Happy02:
			animator.SetInteger ("Index", 1);
			animator.SetTrigger ("Happy");
			break;
		case EGalsafenAnimTriggers.Dance:
			animator.SetTrigger ("Dance");
			break;
		case EGalsafenAnimTriggers.Talk01:
			animator.SetInteger ("Index", 0);
			animator.SetTrigger ("Talk");
			break;
		case EGalsafenAnimTriggers.Talk02:
			animator.SetInteger ("Index", 1);
			animator.SetTrigger ("Talk");
			break;
		case EGalsafenAnimTriggers.Cry:
			animator.SetTrigger ("Cry");
			break;
		case EGalsafenAnimTriggers.Sweep:
			animator.SetTrigger ("Sweep");
			break;
		case EGalsafenAnimTriggers.Potion:
			animator.SetTrigger ("Potion");
			break;
		case EGalsafenAnimTriggers.Stopwatch:
			animator.SetTrigger ("Stopwatch");
			break;
		case EGalsafenAnimTriggers.Pose:
			animator.SetTrigger ("Pose");
			break;
		case EGalsafenAnimTriggers.SadStop:
			animator.SetTrigger ("SadStop");
			break;
		case EGalsafenAnimTriggers.Impatient:
			animator.SetTrigger ("Impatient");
			break;
		case EGalsafenAnimTriggers.HoldBroomTalk:
			animator.SetTrigger ("HoldBroomTalk");
			break;
		case EGalsafenAnimTriggers.HoldBroomIdle:
			animator.SetTrigger ("HoldBroomIdle");
			break;
		}
	}
}
