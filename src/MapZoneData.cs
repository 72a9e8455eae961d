/*
 * Loads map zones from a packed binary resource into a static table shared by every member, each
 * zone holding a starting level, a count of items required and a list of challenge levels. load
 * must run first, and getData returns null for any index outside the loaded count.
 */
using System.IO;


public class MapZoneData {
    private static short dataCount = 0;
	private static Data[] data = null;

    public class Data {
		public int levelStart;
        public short itemsRequired;
        public short[] challengeLevels;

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
		_load("MapZoneData.bytes");
    }

	/// <summary>
	/// Per record it reads an Int32 levelStart and an Int16 itemsRequired, then an Int16 length and
	/// that many Int16 challenge levels. A length of zero gives an empty array, not null.
	/// </summary>
	public static void load(BinaryReader reader) {
		dataCount= reader.ReadInt16();
		data = new Data[dataCount];
		for(int i = 0; i < dataCount; i++) {
			data[i] = new Data();
			data[i].levelStart= reader.ReadInt32();
			data[i].itemsRequired= reader.ReadInt16();
			int challengeLevels__count= reader.ReadInt16();
			data[i].challengeLevels = new short[challengeLevels__count];
			for(int ii = 0; ii < challengeLevels__count; ii++) {
			data[i].challengeLevels[ii]= reader.ReadInt16();
			}
		}
	}

	public static void unload() {
	
		dataCount = 0;
		data = null;
    }
	
	/// <summary>
	/// Rereads the file and replaces the whole table, so earlier deleteData calls are undone.
	/// </summary>
	public static void reload() {
		load();
    }
}
