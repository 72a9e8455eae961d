/*
 * Loads per-level settings from one unlocalized binary file into a static table: level, item and
 * type names plus a target count and three score thresholds. getData reads by position, deleteData
 * removes a record by shifting, and reload just calls load again.
 */
using System.IO;
using System.Text;

public class LevelList
{
	static short dataCount;
	static Data[] data;
	
	public class Data
	{
		public string levelName;
		public string itemName;
		public string levelType;
		public int targetCount;
		public int scoreTarget1;
		public int scoreTarget2;
		public int scoreTarget3;
		
		/// <summary>
		/// Scans by reference; returns -1 once the table has been reloaded or the record deleted.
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
	
	public static void load()
	{
		_load("LevelList.bytes");
	}

	/// <summary>
	/// Each record is three length-prefixed UTF-8 strings then four Int32 values; even with empty
	/// strings a record takes 3 × 2 + 4 × 4 = 22 bytes.
	/// </summary>
	public static void load(BinaryReader reader)
	{
		dataCount = reader.ReadInt16();
		data = new Data[dataCount];
		for (int i = 0 ; i < dataCount ; i++)
		{
			data[i] = new Data();
			data[i].levelName = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].itemName = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].levelType = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].targetCount = reader.ReadInt32();
			data[i].scoreTarget1 = reader.ReadInt32();
			data[i].scoreTarget2 = reader.ReadInt32();
			data[i].scoreTarget3 = reader.ReadInt32();
		}
	}
	
	public static void unload()
	{
		dataCount = 0;
		data = null;
	}
	
	/// <summary>
	/// Replaces every Data object, so references held from before point at records no longer in the
	/// table.
	/// </summary>
	public static void reload()
	{
		load();
	}
}
