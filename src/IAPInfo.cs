/*
 * Loads store pack definitions from a per-language binary file into a static table. Each record
 * holds product text, a display price, a numeric price and two arrays: the pack kinds granted and
 * their quantities, read as separate length-prefixed lists. getData gives access by position, and
 * load(languageID) remembers the language for reload.
 */
using System.IO;
using System.Text;

public class IAPInfo
{
	static short dataCount;
	static Data[] data;
	
	public enum IAPPacks
	{
		Stars1 = 0,

		Stars2,

		Stars3,

		Stars4,

		Stars5,

		Coins1,

		Coins2,

		Coins3,

		Coins4,

		Coins5,

		_Count
	}
	
	public class Data
	{
		public short expId;
		public string productId;
		public string name;
		public string desc;
		public string price;
		public double unformattedPrice;
		public string currencyCode;
		public IAPPacks[] packIDs;
		public int packIDs__count;
		public int[] packQuantity;
		public string bundleName;
		public string description;
		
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
	
	/// <summary>
	/// Shifts later records down one slot and reduces dataCount by one.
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
	
	public static void load()
	{
		_load("IAPInfo_EN.bytes");
	}
	
	public static string __languageLoaded;
	
	public static void load(string languageID)
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("IAPInfo_");
		sb.Append(languageID);
		sb.Append(".bytes");
		_load(sb.ToString());
		__languageLoaded = languageID;
		
	}

	/// <summary>
	/// Each string is an Int16 byte count plus UTF-8 bytes; the price is an eight-byte double read
	/// between the price text and the currency code.
	/// </summary>
	public static void load(BinaryReader reader)
	{
		dataCount = reader.ReadInt16();
		data = new Data[dataCount];
		for (int i = 0 ; i < dataCount ; i++)
		{
			data[i] = new Data();
			data[i].expId = reader.ReadInt16();
			data[i].productId = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].name = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].desc = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].price = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].unformattedPrice = reader.ReadDouble();
			data[i].currencyCode = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			// Pack IDs are an Int16 count then one byte each; a count of 2 with bytes 5 and 0
			// gives Coins1 then Stars1.
			int packIDs__Count = reader.ReadInt16();
			data[i].packIDs = new IAPPacks[packIDs__Count];
			for (int j = 0 ; j < packIDs__Count ; j++)
			{
				data[i].packIDs[j] = (IAPPacks) reader.ReadByte();
			}
			// Stored beside the array so callers get the count read from the file.
			data[i].packIDs__count = packIDs__Count;
			// Quantities carry their own count, read separately from the pack ID count, so entry j
			// of each list lines up only if the file keeps the two in step.
			int packQuantity__Count = reader.ReadInt16();
			data[i].packQuantity = new int[packQuantity__Count];
			for (int j = 0 ; j < packQuantity__Count ; j++)
			{
				data[i].packQuantity[j] = reader.ReadInt32();
			}
			data[i].bundleName = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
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
}
