/*
 * Holds one static table of tile records, read from the binary resource TileData.bytes and shared
 * across the whole process. load() opens the stream through ResourceManager, and
 * load(BinaryReader) reads a 16-bit record count followed by fixed-size records. getData and
 * getDataCount read the array that results. reload repeats the same load, and unload empties the
 * table so getData returns null for every index.
 */
using System.IO;

public class TileData
{
	public enum EBlockType : int
	{
		None = 0,
		RegularTile,
		PowerTileHorizontal,
		PowerTileVertical,
		PowerTileGiftbox,
		PowerTileGiftboxDelay,
		PowerTileSpellbook,
		PowerTileSpellbookDelay,
		PuzzleItem,
		HourGlass,
		Flytrap,
		CropBlueberry,
		CropStrawberry,
		CropCarrot,
		CropPotato,
		Flowers,
		Basket,
		Rubble,
		Ice,
		Whirlpool,
		Flood,
		Ants,
		Firework,
		TNT,
		Hammer,
		_Count,
	}
	
	/// <summary>
	/// On disk each record is nine bytes: one byte for BlockType, then four 16-bit values in field
	/// order.
	/// </summary>
	public class Data
	{
		public EBlockType BlockType;
		public short Type;
		public short Colored;
		public short Numbered;
		public short Exit;
		
		/// <summary>
		/// Searches the shared table by reference, so it returns -1 for a record that reload or
		/// unload has dropped.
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

	public TileData() {}
	public static int getDataCount()			{ return dataCount; }
	public static Data getData(int index)		{ if (index < 0 || index >= dataCount) return null; return data[index]; }
	/// <summary>
	/// Builds an array one entry shorter: entries before index are copied as they are and later
	/// ones shift down by one. For length 5 and index 2, entries 3 and 4 move to slots 2 and 3.
	/// </summary>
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
		_load("TileData.bytes");
	}

	public static void load(BinaryReader reader)
	{
		// The count is a signed 16-bit value, so a table holds at most 32767 records.
		dataCount = reader.ReadInt16();
		data = new Data[dataCount];
		
		for(int i = 0; i < dataCount; ++i)
		{
			data[i] = new Data();
			data[i].BlockType = (EBlockType)(reader.ReadByte());
			data[i].Type = reader.ReadInt16();
			data[i].Colored = reader.ReadInt16();
			data[i].Numbered = reader.ReadInt16();
			data[i].Exit = reader.ReadInt16();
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
