/*
 * Loads shop items for one language from a packed binary resource named by language ID, holding
 * price, quantity, currency and a localized name and description per item. The table and the
 * remembered language are static and shared. reload repeats only the last load(languageID) call,
 * and unload clears both.
 */
using System.Text;
using System.IO;


public class PurchaseInfo {
    private static short dataCount = 0;
	private static Data[] data = null;
    public static string __languageLoaded = null;

    /// <summary>
    /// Its order differs from LevelTypeData.BoosterTypes, so booster numbers from the two tables
    /// are not interchangeable.
    /// </summary>
    public enum BoosterType {
        Papa = 0,
        Miner,
        Jokey,
        Farmer,
        Handy,
        Hefty,
        Timber,
        Greedy,
        ExtraLives,
        UnlockBlocker,
        _Count
    }

    public enum CurrencyType {
        Premium = 0,
        _Count
    }

    public class Data {
		/// <summary>
		/// This value comes from the file and stays apart from the record's array position, which
		/// getIndex returns and deleteData shifts.
		/// </summary>
		public int index;
        public BoosterType type;
        public byte analyticsType;
        public int cost;
        public int quantity;
        public CurrencyType currencyType;
        public string boosterName;
        public string description;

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

	/// <summary>
	/// Reads the English file without setting __languageLoaded, so a later reload does nothing
	/// unless load(languageID) has run.
	/// </summary>
	public static void load() {
		_load("PurchaseInfo_EN.bytes");
    }

	public static void load(string languageID) {
        StringBuilder filename = new StringBuilder();
        filename.Append("PurchaseInfo_");
        filename.Append(languageID);
        filename.Append(".bytes");

		_load(filename.ToString());
        // Set only after _load returns, so an exception while loading leaves the previous language
        // ID in place.
        __languageLoaded = languageID;
    }

	public static void load(BinaryReader reader) {
		dataCount= reader.ReadInt16();
		data = new Data[dataCount];
		for(int i = 0; i < dataCount; i++) {
			data[i] = new Data();
			data[i].index= reader.ReadInt32();
			data[i].type= (BoosterType)reader.ReadByte();
			data[i].analyticsType= reader.ReadByte();
			data[i].cost= reader.ReadInt32();
			data[i].quantity= reader.ReadInt32();
			data[i].currencyType= (CurrencyType)reader.ReadByte();
			// Each string is an Int16 byte count followed by that many UTF-8 bytes, so the count
			// is bytes, not characters: "Café" is stored as 5 and then 5 bytes.
			data[i].boosterName= System.Text.Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].description= System.Text.Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
		}
	}

	public static void unload() {
	
		dataCount = 0;
		data = null;
        __languageLoaded = null;
    }
	
	public static void reload() {
        if(__languageLoaded != null) {
		    load(__languageLoaded);
        }
    }
}
