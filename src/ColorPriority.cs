/*
 * Loads a list of color types from a single unlocalized binary file into a static array, one byte
 * per record, kept in file order. reload simply reads the same file again.
 */
using System.IO;

public class ColorPriority
{
	static short dataCount;
	static Data[] data;
	
	public enum EColorType
	{
		Fire = 0,

		Storm,

		Earth,

		Air,

		Water,

		_Count
	};
	
	public class Data
	{
		public EColorType colorType;
		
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
	/// Removes one record by copying the rest into an array one shorter, keeping their order.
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
		_load("ColorPriority.bytes");
	}

	/// <summary>
	/// The file is an Int16 count then one byte per record, cast straight to the enum; a byte of 2
	/// becomes Earth.
	/// </summary>
	public static void load(BinaryReader reader)
	{
		dataCount = reader.ReadInt16();
		data = new Data[dataCount];
		for (int i = 0 ; i < dataCount ; i++)
		{
			data[i] = new Data();
			data[i].colorType = (EColorType) reader.ReadByte();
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
