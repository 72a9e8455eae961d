/*
 * Combines two things: a static table of booster definitions read from a per-language binary file,
 * and a per-instance array of the player's booster state indexed by BoosterType. The instance
 * state starts fully locked. Save and Load write and read it as four parallel JSON arrays, and
 * Sync merges lock and popup flags from another copy while leaving counts as they are. Static and
 * instance members never touch each other; callers bridge them through GetDataForType.
 */
using System.IO;
using System.Text;

public class BoosterInfo
{
	static short dataCount;
	static Data[] data;
	
	public class Data
	{
		public short unlockLevel;
		public short initialAmt;
		public BoosterType type;
		public string boosterName;
		public string description;
		
		/// <summary>
		/// Linear scan by reference over the current table; returns -1 when the object is not in
		/// it, such as after a reload or a delete.
		/// </summary>
		public int getIndex()
		{
			for (int i = 0 ; i < dataCount ; i++)
			{
				if (getData(i) == this)
				{
					return i;
				}
			}
			return -1;
		}
	}
	
	public enum BoosterType
	{
		Papa = 0,

		Miner,

		Jokey,

		Farmer,

		Handy,

		Hefty,

		Timber,

		Greedy,

		_Count
	}
	
	public struct Booster
	{
		public BoosterType boosterType;
		public int boosterCount;
		public int boosterTotalCount;
		public bool isLocked;
		public bool hasShownPopup;
	}
	
	/// <summary>
	/// One entry per BoosterType, so boosters[(int)type] holds the state for that type.
	/// </summary>
	private Booster[] boosters;
	/// <summary>
	/// Starts at -1 and is read and written only through PendingPurchaseID.
	/// </summary>
	private int pendingBoosterID = -1;
	
	public BoosterInfo()
	{
		int boostArraySize = (int)BoosterType._Count;
		boosters = new Booster[boostArraySize];
		
		for (int i = 0 ; i < boostArraySize ; i++)
		{
			boosters[i].boosterType = (BoosterType)i;
			boosters[i].boosterCount = 0;
			boosters[i].boosterTotalCount = 0;
			boosters[i].isLocked = true;
			boosters[i].hasShownPopup = false;
		}
	}
	
	public static int getDataCount()
	{
		return dataCount;
	}
	
	public static Data getData(int index)
	{
		if(index < 0 || index >= dataCount) 
		{
			return null;
		}
		return data[index];
	}
	
	/// <summary>
	/// Copies every record except the one at index into an array one shorter; with four records and
	/// index 1 the result is old 0, old 2, old 3.
	/// </summary>
	public static void deleteData(int index)
	{
		int size = data.Length;
		Data[] destinationArray = new Data[size - 1];
		for (int i = 0; i < index; i++)
		{
			destinationArray[i] = data[i];
		}
		for (int j = (index + 1); j < size; j++)
		{
			destinationArray[j - 1] = data[j];
		}
		data = destinationArray;
		dataCount = (short) (dataCount - 1);
	}
	
	static void _load(string filename)
	{
        Stream stream = ResourceManager.LoadBinaryStream(filename);
		BinaryReader br = new BinaryReader(stream);		
		load(br);
		br.Close();
		stream.Close();
	}
	
	/// <summary>
	/// Reads the English file without setting __languageLoaded, so a later reload does nothing
	/// unless a language was loaded by ID.
	/// </summary>
	public static void load()
	{
		_load("BoosterInfo_EN.bytes");
	}
	
	public static string __languageLoaded;
	
	/// <summary>
	/// Builds the file name from the ID, so "FR" reads BoosterInfo_FR.bytes, and records the ID
	/// only after the read returns so reload can repeat it.
	/// </summary>
	public static void load(string languageID)
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("BoosterInfo_");
		sb.Append(languageID);
		sb.Append(".bytes");
		_load(sb.ToString());
		__languageLoaded = languageID;
		
	}

	/// <summary>
	/// Each record is an Int16 unlock level, an Int16 initial amount and a one-byte type, then two
	/// strings. Each string is an Int16 byte length followed by that many UTF-8 bytes. The read
	/// order must match the file exactly.
	/// </summary>
	public static void load(BinaryReader reader)
	{
		dataCount = reader.ReadInt16();
		data = new Data[dataCount];
		for (int i = 0 ; i < dataCount ; i++)
		{
			data[i] = new Data();
			data[i].unlockLevel = reader.ReadInt16();
			data[i].initialAmt = reader.ReadInt16();
			data[i].type = (BoosterType) reader.ReadByte();
			data[i].boosterName = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].description = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
		}
	}
	
	public static void unload()
	{
		dataCount = 0;
		data = null;
		__languageLoaded = null;
	}
	
	public static void reload()
	{
		if (__languageLoaded != null)
			load(__languageLoaded);
	}
	
	public void LockAllBoosters()
	{
		for(int i = 0; i < boosters.Length; i++)
		{
			boosters[i].isLocked = true;
			boosters[i].hasShownPopup = false;
		}
	}
	
	/// <summary>
	/// Refills the spendable count from the total for every booster; lock and popup flags are left
	/// alone.
	/// </summary>
	public void RestorePurchasedBoosters()
	{
		for(int i = 0; i < boosters.Length; i++)
		{
			boosters[i].boosterCount = boosters[i].boosterTotalCount;
		}
	}
	
	public static BoosterType GetEquivalentBooster(LevelTypeData.BoosterTypes typeToConvert, ELimitType limitType = ELimitType.TimeLimit)
	{
		switch(typeToConvert)
		{
        case LevelTypeData.BoosterTypes.Handy:
            return BoosterType.Handy;
        case LevelTypeData.BoosterTypes.Greedy:
            return BoosterType.Greedy;
        case LevelTypeData.BoosterTypes.Miner:
            return BoosterType.Miner;
        case LevelTypeData.BoosterTypes.Papa:
            return BoosterType.Papa;
        case LevelTypeData.BoosterTypes.Jokey:
            return BoosterType.Jokey;
        case LevelTypeData.BoosterTypes.Hefty:
            return BoosterType.Hefty;
        case LevelTypeData.BoosterTypes.Farmer:
            return BoosterType.Farmer;
        case LevelTypeData.BoosterTypes.Timber:
            return BoosterType.Timber;
        // _Count signals no match and is one past the last valid index of the booster array, so
        // check for it before indexing.
        default:
            return BoosterType._Count;
		}
	}
	
	/// <summary>
	/// Returns the first record with that type in file order, or null when none is loaded.
	/// </summary>
	public static Data GetDataForType(BoosterType boosterType)
	{
		for (int i = 0; i < getDataCount(); i++)
		{
			if (data[i].type == boosterType)
			{
				return data[i];
			}
		}
		return null;
	}
	
	public int PendingPurchaseID
	{
		get{return pendingBoosterID;}
		set{pendingBoosterID = value;}
	}
	
	public Booster[] BoosterList
	{
		// Returns the array itself, so writing through BoosterList[i] changes this object's stored
		// state.
		get{return boosters;}
	}
			
	public JSONObject Save()
	{
		JSONObject save_object = new JSONObject (JSONObject.Type.OBJECT);
		JSONObject boosters_count = new JSONObject (JSONObject.Type.ARRAY);
		JSONObject boosters_total_count = new JSONObject(JSONObject.Type.ARRAY);
		JSONObject boosters_is_locked = new JSONObject(JSONObject.Type.ARRAY);
		JSONObject boosters_has_shown_popup = new JSONObject(JSONObject.Type.ARRAY);
		
		for (int i = 0; i < boosters.Length; i++ )
		{
			boosters_count.Add(boosters[i].boosterCount);
			boosters_total_count.Add(boosters[i].boosterTotalCount);
			boosters_is_locked.Add(boosters[i].isLocked);
			boosters_has_shown_popup.Add(boosters[i].hasShownPopup);
		}
		
		// These single-letter keys are the format that Load and Sync read back; renaming them
		// breaks existing saves.
		save_object.AddField("c", boosters_count);
		save_object.AddField("t", boosters_total_count);
		save_object.AddField("l", boosters_is_locked);
		save_object.AddField("s", boosters_has_shown_popup);
		
		return save_object;
	}
	
	public void Load(JSONObject node)
	{
		if(node != null)
		{
			JSONObject boosters_count = node.GetField("c");
			JSONObject boosters_total_count = node.GetField("t");
			JSONObject boosters_is_locked = node.GetField("l");
			JSONObject boosters_has_shown_popup = node.GetField("s");
			
			for (int i = 0; i < boosters.Length && i < boosters_count.list.Count; i++ )
			{
				// Values are read by position; boosters added since the save keep their defaults.
				boosters[i].boosterCount = (int)boosters_count[i].n;
				boosters[i].boosterTotalCount = (int)boosters_total_count[i].n;
				boosters[i].isLocked = boosters_is_locked[i].b;
				boosters[i].hasShownPopup = boosters_has_shown_popup[i].b;
			}
		}
	}
	
	public void Sync(JSONObject node)
	{
		if(node != null)
		{
			// Only the two flags are merged; counts and totals keep their local values.
			JSONObject boosters_is_locked = node.GetField("l");
			JSONObject boosters_has_shown_popup = node.GetField("s");
			
			for (int i = 0; i < boosters.Length && i < boosters_is_locked.list.Count; i++ )
			{
				// stays locked only if locked in both, popup counts as shown if shown in either
				boosters[i].isLocked = boosters[i].isLocked && boosters_is_locked[i].b;
				boosters[i].hasShownPopup = boosters[i].hasShownPopup || boosters_has_shown_popup[i].b;
			}
		}
	}
}
