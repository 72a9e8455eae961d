/*
 * Loads a table of scene scripts from a per-language binary file into static storage; each record
 * is mostly text fields plus one integer music value. load(languageID) picks the file and
 * remembers the language so reload can read it again. getData gives bounds-checked access by
 * position, and unload clears both the table and the remembered language.
 */
using System.IO;
using System.Text;

public class CinematicInfo
{
	static short dataCount;
	static Data[] data;
	
	public class Data
	{
		public string CinematicName;
		public string StartLevel; 
		public string Background;
		public int Music;
		public string FadeIn;
		public string FadeOut;
		public string Object1;
		public string Object2;
		public string Object3;
		public string Object4;
		public string ObjectsOther;
		public string Galsafen;
		public string Mivilin1;
		public string Mivilin2;
		public string TimeLimit;
		public string Action;
		public string GiveObject;
		public string UserAbort;
		public string MessageText;
		public string GalsafenText;
		public string Mivilin1Text;
		public string Mivilin2Text;
		
		/// <summary>
		/// Reference match over the live table; returns -1 for objects from an earlier load.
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
	
	/// <summary>
	/// Shifts later records down by one; deleting index 2 of 5 leaves old 0, 1, 3, 4, and dataCount
	/// is reduced to match.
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
	
	/// <summary>
	/// Plain load reads English without setting __languageLoaded, so reload does nothing
	/// afterwards.
	/// </summary>
	public static void load()
	{
		_load("CinematicInfo_EN.bytes");
	}
	
	public static string __languageLoaded;
	
	public static void load(string languageID)
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("CinematicInfo_");
		sb.Append(languageID);
		sb.Append(".bytes");
		_load(sb.ToString());
		__languageLoaded = languageID;
		
	}

	/// <summary>
	/// Each record is three length-prefixed UTF-8 strings, one Int32, then eighteen more strings,
	/// read strictly in field order. A string is an Int16 byte count followed by that many bytes,
	/// so a 4-character ASCII name costs 6 bytes. Adding or moving a field shifts every later read.
	/// </summary>
	public static void load(BinaryReader reader)
	{
		dataCount = reader.ReadInt16();
		data = new Data[dataCount];
		for (int i = 0 ; i < dataCount ; i++)
		{
			data[i] = new Data();
			data[i].CinematicName = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].StartLevel = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].Background = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			// Music is the only fixed-width field, four bytes, sitting between the third and
			// fourth strings.
			data[i].Music = reader.ReadInt32();
			data[i].FadeIn = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].FadeOut = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].Object1 = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].Object2 = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].Object3 = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].Object4 = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].ObjectsOther = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].Galsafen = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].Mivilin1 = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].Mivilin2 = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].TimeLimit = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].Action = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].GiveObject = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].UserAbort = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].MessageText = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].GalsafenText = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].Mivilin1Text = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].Mivilin2Text = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
		}
	}
	
	public static void unload()
	{
		dataCount = 0;
		data = null;
		__languageLoaded = null;
	}
	
	/// <summary>
	/// Re-reads the remembered language file and replaces every Data object, so references held
	/// from before no longer point into the table.
	/// </summary>
	public static void reload()
	{
		if (__languageLoaded != null)
			load(__languageLoaded);
	}
}
