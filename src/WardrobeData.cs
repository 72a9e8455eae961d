/*
 * Holds a static table of clothing item records, read from WardrobeData.bytes. load() opens the
 * resource, and load(BinaryReader) reads a 16-bit count and then each record's strings, numbers
 * and types in file order. getData and getDataCount expose the array that results. reload repeats
 * the load, and unload empties the table so getData returns null for every index.
 */
using System.Text;
using System.IO;

public class WardrobeData
{
	public enum EClothingType : int
	{
		Hat = 0,
		Dress,
		Top,
		Pants,
		Shoes,
		AccHand,
		AccNeck,
		AccHead,
		AccWings,
		_Count,
		Null = 255,
	}
	
	public class Data
	{
		public string itemName;
		public string spriteName;
		public string materialName;
		public int cost;
		public EClothingType type;
		public string attachMaterial;
		/// <summary>
		/// Uses the same clothing enum as type, read from its own byte.
		/// </summary>
		public EClothingType attachType;
		public int currencyType;
		public int unlockZone;
		
		/// <summary>
		/// Searches the current table by reference and returns -1 once reload or unload has
		/// replaced the array.
		/// </summary>
		public int getIndex()
		{
			for (int i = 0; i < dataCount; ++i) 
			{
				if (getData(i) == this) return i;
			}
			return -1;
		}
	}
	
	static private short dataCount;
	static private Data[] data;

	public WardrobeData() {}
	public static int getDataCount()			{ return dataCount; }
	public static Data getData(int index)		{ if (index < 0 || index >= dataCount) return null; return data[index]; }
	public static void deleteData(int index) 
	{ 
		int oldLength = data.Length;
		Data[] newData = new Data[oldLength - 1];
		for (int i = 0; i < index; ++i) { newData[i] = data[i]; }
		for (int i = index + 1; i < oldLength; ++i) { newData[i - 1] = data[i]; }
		data = newData;
		dataCount -= 1;
	}

#region Load/Save
	
	private static void _load(string filename)
	{
		Stream stream = ResourceManager.LoadBinaryStream(filename);
		BinaryReader reader = new BinaryReader(stream);
		load(reader);
		reader.Close();
		stream.Close();
	}

	public static void load()
	{
		_load("WardrobeData.bytes");
	}

	public static void load(BinaryReader reader)
	{
		dataCount = reader.ReadInt16();
		data = new Data[dataCount];
		
		for(int i = 0; i < dataCount; ++i)
		{
			data[i] = new Data();
			// A string is a 16-bit byte length followed by UTF-8 bytes. Nothing marks where one
			// field ends, so this read order must match the file exactly.
			data[i].itemName = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].spriteName = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].materialName = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].cost = reader.ReadInt32();
			// Stored as a single byte even though the enum is int-sized.
			data[i].type = (EClothingType)(reader.ReadByte());
			data[i].attachMaterial = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].attachType = (EClothingType)(reader.ReadByte());
			data[i].currencyType = reader.ReadInt32();
			data[i].unlockZone = reader.ReadInt32();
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
	
#endregion
}
