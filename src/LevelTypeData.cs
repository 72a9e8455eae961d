/*
 * Reads a table of level kinds from a packed binary resource into a static array, each record
 * pairing a level kind with two lists of booster kinds. Every member shares the static dataCount
 * and data fields, so load must run before getData returns anything, and deleteData, unload and a
 * further load all change what every caller sees.
 */
using System.IO;


public class LevelTypeData {
    private static short dataCount = 0;
	private static Data[] data = null;

    /// <summary>
    /// Bytes from the file are cast straight to this enum, and its order differs from
    /// PurchaseInfo.BoosterType, so the same number names different boosters in the two tables.
    /// </summary>
    public enum BoosterTypes {
        Jokey,
        Papa,
        Greedy,
        Handy,
        Timber,
        Miner,
        Farmer,
        Hefty,
        _Count
    }

    public enum ELevelType {
        ScoreAttack = 0,
        TimeAttack,
        Mud,
        Alchemy,
        GrowCrops,
        Feed,
        Unused,
        _Count //Not a type, just a count
    }
    public class Data {
		public ELevelType levelType;
        public BoosterTypes[] boosterTypes;
        public int boosterTypes__count;
        public BoosterTypes[] gameBoosterTypes;
        public int gameBoosterTypes__count;

        /// <summary>
        /// Matches by reference against the current table, so it yields -1 once the record was
        /// deleted or the table unloaded or reloaded.
        /// </summary>
        public int getIndex() {
            for(int i = 0; i < dataCount; i++) { 
                if(getData(i) == this) {
                    return i;
                }
            }
            
            return -1;
        }
    }

	public static int getDataCount() {
        return dataCount;
    }




	public static Data getData(int index) {
		if(index < 0 || index >= dataCount) {
			return null;
		}
		return data[index];
	}

	/// <summary>
	/// Copies into an array one shorter and shifts later entries down: with four records and index
	/// 1 the result holds old entries 0, 2 and 3.
	/// </summary>
	public static void deleteData(int index) {
		int newLen = data.Length - 1;
		Data[] dataNew = new Data[newLen];

		for(int i = 0; i < index; i++) {
			dataNew[i] = data[i];
		}


		for(int i = index + 1; i < data.Length; i++) {
			dataNew[i - 1] = data[i];
		}
		data = dataNew;
		
		dataCount--;
	}

	private static void _load(string filename) {
		Stream inFile = ResourceManager.LoadBinaryStream(filename);
		BinaryReader br = new BinaryReader(inFile);
		load(br);
		br.Close();
		inFile.Close();
	}

	public static void load() {
		_load("LevelTypeData.bytes");
    }

	/// <summary>
	/// Layout is an Int16 record count, then per record a level-kind byte and two lists, each an
	/// Int16 length followed by one byte per booster.
	/// </summary>
	public static void load(BinaryReader reader) {
		dataCount= reader.ReadInt16();
		data = new Data[dataCount];
		for(int i = 0; i < dataCount; i++) {
			data[i] = new Data();
			data[i].levelType= (ELevelType)reader.ReadByte();
			int boosterTypes__count = reader.ReadInt16();
			data[i].boosterTypes = new BoosterTypes[boosterTypes__count];
			for(int ii = 0; ii < boosterTypes__count; ii++) {
			data[i].boosterTypes[ii]= (BoosterTypes)reader.ReadByte();
			}
			data[i].boosterTypes__count = boosterTypes__count;
			int gameBoosterTypes__count = reader.ReadInt16();
			data[i].gameBoosterTypes = new BoosterTypes[gameBoosterTypes__count];
			for(int ii = 0; ii < gameBoosterTypes__count; ii++) {
			data[i].gameBoosterTypes[ii]= (BoosterTypes)reader.ReadByte();
			}
			data[i].gameBoosterTypes__count = gameBoosterTypes__count;
		}
	}

	public static void unload() {
	
		dataCount = 0;
		data = null;
    }
	
	public static void reload() {
		load();
    }
}
