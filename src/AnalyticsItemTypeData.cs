/*
 * Holds a read-only table of item types in static arrays, loaded from a bundled binary file. load
 * fills the table, getData gives bounds-checked access, deleteData removes a record by shifting
 * the rest, and unload empties it.
 */
using System.IO;

public class AnalyticsItemTypeData
{
	static short dataCount;
	static Data[] data;
	
	public enum Type
	{
		regular = 0,
		consumable = 1,
		limitedTimeOffer = 2,
		upgrade = 3,
		special = 4,
		reserved = 5,
		custom = 6,
		_Count = 7
	};
	
	public class Data
	{
		public Type type;
		
		/// <summary>
		/// Matches by reference, so a Data object from an earlier load returns -1 once the table
		/// has been reloaded.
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
		_load("AnalyticsItemTypeData.bytes");
	}

	/// <summary>
	/// The file is an Int16 record count followed by one byte per record, so seven records take 2 +
	/// 7 = 9 bytes.
	/// </summary>
	public static void load(BinaryReader reader)
	{
		dataCount = reader.ReadInt16();
		data = new Data[dataCount];
		for (int i = 0 ; i < dataCount ; i++)
		{
			data[i] = new Data();
			data[i].type = (Type) reader.ReadByte();
		}
	}
	
	public static void unload()
	{
		dataCount = 0;
		data = null;
	}
	
	public static void reload()
	{
		load();
	}
}
