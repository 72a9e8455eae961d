/*
 * Loads localized speech words from a packed binary resource chosen by language ID, each word
 * carrying a list of mastery point values and its display text. Records live in a static table
 * shared by all members. The language of the last load(languageID) call is kept so reload can read
 * the same file again, and unload clears the table and that language.
 */
using System.Text;
using System.IO;


public class SpeechMasteryData {
    private static short dataCount = 0;
	private static Data[] data = null;
    public static string __languageLoaded = null;

    public enum Word {
        PlayerName,
        Lorvalor,
        ThankYou,
        Please,
        ByeBye,
        Hello,
        Sick,
        Hungry,
        More,
        Like,
        Play,
        _Count
    }

    /// <summary>
    /// Returns a fixed 3. The loader takes each masteryPoints length from the file and never
    /// compares it with this value.
    /// </summary>
    public static int getMasteryPoints__Count() {
        return 3;
    }

    public class Data {
		public Word word;
        public short[] masteryPoints;
        public string text;

        /// <summary>
        /// Scans by reference, so a record held across a reload no longer matches and yields -1.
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
		_load("SpeechMasteryData_EN.bytes");
    }

	/// <summary>
	/// Builds the file name from the ID, so "DE" gives "SpeechMasteryData_DE.bytes". The
	/// parameterless load reads the _EN file but leaves __languageLoaded unchanged.
	/// </summary>
	public static void load(string languageID) {
        StringBuilder filename = new StringBuilder();
        filename.Append("SpeechMasteryData_");
        filename.Append(languageID);
        filename.Append(".bytes");

		_load(filename.ToString());
        __languageLoaded = languageID;
    }

	public static void load(BinaryReader reader) {
		dataCount= reader.ReadInt16();
		data = new Data[dataCount];
		for(int i = 0; i < dataCount; i++) {
			data[i] = new Data();
			data[i].word= (Word)reader.ReadByte();
			int masteryPoints__count= reader.ReadInt16();
			data[i].masteryPoints = new short[masteryPoints__count];
			for(int ii = 0; ii < masteryPoints__count; ii++) {
			data[i].masteryPoints[ii]= reader.ReadInt16();
			}
			// The text is an Int16 byte count then UTF-8 bytes, read after the mastery points
			// list, so this order must match the file.
			data[i].text= System.Text.Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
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
