/*
 * Holds a static table of tutorial block records, read from TutorialBlocks_<tag>.bytes for a
 * chosen file tag. load(tag) builds the file name and parses the file through load(BinaryReader).
 * It then stores the tag in __fileLoaded and calls every registered load handler through
 * reflection. reload repeats the last tagged load. unload clears both the table and the stored
 * tag, so reload does nothing until load is called again.
 */
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

public class TutorialBlocks
{
	public enum EBlockType : int
	{
		RegularTile = 0,
		_Count,
	}
	public enum EColorType : int
	{
		Blue = 0,
		White,
		Pink,
		Orange,
		Green,
		_Count,
	}
	
	public class Data
	{
		public EBlockType blockType;
		public short number;
		public EColorType colorType;
		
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

	public TutorialBlocks() {}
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
	
	private struct LoadHandlerInfo
	{
		public MethodInfo method;
		public object instance;
		
		public LoadHandlerInfo(MethodInfo method, object instance)
		{
			this.method = method;
			this.instance = instance;
		}
	}

	private static List<LoadHandlerInfo> onLoadHandlersInfo;
	
	/// <summary>
	/// Each handler is invoked with three arguments, so its method must take three parameters. The
	/// list is created on the first registration and entries are never removed, so registering the
	/// same handler twice means it runs twice on every load.
	/// </summary>
	public static void AddOnLoadHandler(MethodInfo method, object instance)
	{
		if (onLoadHandlersInfo == null) onLoadHandlersInfo = new List<LoadHandlerInfo>();
		onLoadHandlersInfo.Add(new LoadHandlerInfo(method, instance));
	}

	
	private static void _load(string filename)
	{
		Stream stream = ResourceManager.LoadBinaryStream(filename);
		BinaryReader reader = new BinaryReader(stream);
		load(reader);
		reader.Close();
		stream.Close();
	}

	public static void load(string filetag)
	{
		StringBuilder sbfilename = new StringBuilder();
		sbfilename.Append("TutorialBlocks_");
		sbfilename.Append(filetag);
		sbfilename.Append(".bytes");
		_load(sbfilename.ToString());

		// Set only after the file has been parsed, and handlers run only after that.
		__fileLoaded = filetag;
		
		if (onLoadHandlersInfo != null)
		{
			foreach (LoadHandlerInfo lhi in onLoadHandlersInfo)
			{
				// For tag "A", handlers receive ("TutorialBlocks", "A", null); the third argument
				// is always null here because this table has no language.
				lhi.method.Invoke(lhi.instance, new object[] { "TutorialBlocks", filetag, null });
			}
		}
	}

	public static void load(BinaryReader reader)
	{
		dataCount = reader.ReadInt16();
		data = new Data[dataCount];
		
		for(int i = 0; i < dataCount; ++i)
		{
			data[i] = new Data();
			// A record is four bytes: a block type byte, a 16-bit number and a color byte.
			data[i].blockType = (EBlockType)(reader.ReadByte());
			data[i].number = reader.ReadInt16();
			data[i].colorType = (EColorType)(reader.ReadByte());
		}
	}
	
	public static void unload()
	{
		dataCount = 0;
		data = null;
		__fileLoaded = null;
	}
	
	public static string __fileLoaded;
	public static void reload()
	{
		if (__fileLoaded != null)
			load(__fileLoaded);
	}
	
#endregion
}
