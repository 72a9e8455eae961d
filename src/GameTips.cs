/*
 * Loads localized tip text from a per-language binary file into a static table. Each record pairs
 * an integer index read from the file with its tip string. getData looks records up by array
 * position, not by that stored index.
 */
using System.IO;
using System.Text;

public class GameTips
{
	static short dataCount;
	static Data[] data;
	
	public class Data
	{
		public int index;
		public string gameTip;
		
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
	
	/// <summary>
	/// Records no language, so a reload after this does nothing.
	/// </summary>
	public static void load()
	{
		_load("GameTips_EN.bytes");
	}
	
	public static string __languageLoaded;
	
	/// <summary>
	/// For example, "DE" reads GameTips_DE.bytes and is remembered so reload can repeat it.
	/// </summary>
	public static void load(string languageID)
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("GameTips_");
		sb.Append(languageID);
		sb.Append(".bytes");
		_load(sb.ToString());
		__languageLoaded = languageID;
		
	}

	/// <summary>
	/// A record is a four-byte Int32, then an Int16 byte length and that many UTF-8 bytes; a
	/// 10-byte tip takes 4 + 2 + 10 = 16 bytes.
	/// </summary>
	public static void load(BinaryReader reader)
	{
		dataCount = reader.ReadInt16();
		data = new Data[dataCount];
		for (int i = 0 ; i < dataCount ; i++)
		{
			data[i] = new Data();
			data[i].index = reader.ReadInt32();
			data[i].gameTip = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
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
