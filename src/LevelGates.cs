/*
 * Loads a table of fixed-size gate records from one unlocalized binary file into static storage
 * read by position. Each record holds a gate enum, a blocking level number, a required item count
 * and an expId.
 */
using System.IO;

public class LevelGates
{
	static short dataCount;
	static Data[] data;
	
	public enum LevelGate
	{
		Gate01 = 0,

		Gate02,

		Gate03,

		Gate04,

		Gate05,

		Gate06,

		Gate07,

		Gate08,

		_Count
	}
	
	public class Data
	{
		public LevelGate gateName;
		public int blockingLevelNum;
		public int requiredLorvalorItemNum;
		public short expId;
		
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
		_load("LevelGates.bytes");
	}

	/// <summary>
	/// Each record is 1 + 4 + 4 + 2 = 11 bytes after the two-byte count, so eight gates make a
	/// 90-byte file.
	/// </summary>
	public static void load(BinaryReader reader)
	{
		dataCount = reader.ReadInt16();
		data = new Data[dataCount];
		for (int i = 0 ; i < dataCount ; i++)
		{
			data[i] = new Data();
			data[i].gateName = (LevelGate) reader.ReadByte();
			data[i].blockingLevelNum = reader.ReadInt32();
			data[i].requiredLorvalorItemNum = reader.ReadInt32();
			data[i].expId = reader.ReadInt16();
		}
	}
	
	/// <summary>
	/// Clears the table; getData then returns null for every index.
	/// </summary>
	public static void unload()
	{
		dataCount = 0;
		data = null;
	}
}
