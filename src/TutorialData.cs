/*
 * Holds a static table of tutorial step records, read from TutorialData_<tag>_<language>.bytes.
 * load(tag, language) builds the file name and parses every record through load(BinaryReader). It
 * then stores both keys for reload and calls each registered reflection handler with the table
 * name and both keys. Records mix fixed-size fields with length-prefixed UTF-8 strings and arrays,
 * and each array has a matching __count field that holds its length. FloatingSprite uses the
 * finger fields to animate a pointing finger.
 */
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

public class TutorialData
{
	public enum TriggerType : int
	{
		boardSettle = 0,
		immediate = 1,
		gateRemoved = 2,
		tinyDelay = 3,
		shortDelay = 4,
		quarterSecondDelay = 5,
		halfSecondDelay = 6,
		levelComplete = 7,
		_Count,
	}
	public enum DialogType : int
	{
		instructionTop = 0,
		nothing = 1,
		instruction = 2,
		hideObject = 3,
		setVariable = 4,
		storyTop = 5,
		showPunctuation = 6,
		_Count,
	}
	public enum DismissType : int
	{
		button = 0,
		match = 1,
		tinyDelay = 2,
		selectLevel = 3,
		shopButton = 4,
		shopItem = 5,
		gateTouched = 6,
		shortDelay = 7,
		animationFinished = 8,
		quarterSecondDelay = 9,
		halfSecondDelay = 10,
		gateRemoved = 11,
		immediate = 12,
		_Count,
	}
	
	/// <summary>
	/// Fields are listed in the same order in which load(BinaryReader) reads them from the file.
	/// </summary>
	public class Data
	{
		public byte progressionId;
		public TriggerType trigger;
		public byte isDimmed;
		public DialogType dialogType;
		public string text;
		public DismissType dismiss;
		public string[] highlightTiles;
		public int highlightTiles__count;
		public string[] highlightBackTiles;
		public int highlightBackTiles__count;
		public string[] highlightForegroundTiles;
		public int highlightForegroundTiles__count;
		public string[] movableTiles;
		public int movableTiles__count;
		public string[] highlightUI;
		public int highlightUI__count;
		public string[] highlightGameObjects;
		public int highlightGameObjects__count;
		public int touchableMapButton;
		public int touchableGate;
		public byte highlightDressIcon;
		/// <summary>
		/// A flat list of x,y,z triples, three floats per finger waypoint; FloatingSprite reads
		/// indices i*3 to i*3+2 for each travel-time entry.
		/// </summary>
		public float[] fingerPositions;
		public int fingerPositions__count;
		/// <summary>
		/// One time per waypoint, giving how long the finger takes to reach the next one. The last
		/// entry times the move from the final waypoint back to the first.
		/// </summary>
		public float[] fingerTravelTime;
		public int fingerTravelTime__count;
		/// <summary>
		/// FloatingSprite uses this as Euler angles only when it holds exactly three values;
		/// otherwise it applies no rotation.
		/// </summary>
		public float[] fingerRotation;
		public int fingerRotation__count;
		/// <summary>
		/// FloatingSprite multiplies the finger prefab's original scale by this value.
		/// </summary>
		public float fingerScale;
		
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

	public TutorialData() {}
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
	/// Handlers are invoked with (table name, file tag, language ID), so the method must take three
	/// parameters. Entries are never removed.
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

	public static void load(string filetag, string languageID)
	{
		StringBuilder sbfilename = new StringBuilder();
		sbfilename.Append("TutorialData_");
		sbfilename.Append(filetag);
		sbfilename.Append("_");
		sbfilename.Append(languageID);
		// For tag "T" and language "L" the name is TutorialData_T_L.bytes.
		sbfilename.Append(".bytes");
		_load(sbfilename.ToString());

		// Both keys are stored only after parsing returns; reload needs both of them to be
		// non-null.
		__languageLoaded = languageID;
		__fileLoaded = filetag;
		
		if (onLoadHandlersInfo != null)
		{
			foreach (LoadHandlerInfo lhi in onLoadHandlersInfo)
			{
				lhi.method.Invoke(lhi.instance, new object[] { "TutorialData", filetag, languageID });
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
			data[i].progressionId = (byte)(reader.ReadByte());
			data[i].trigger = (TriggerType)(reader.ReadByte());
			data[i].isDimmed = (byte)(reader.ReadByte());
			data[i].dialogType = (DialogType)(reader.ReadByte());
			// A string is stored as a 16-bit byte length followed by that many UTF-8 bytes, so a
			// length of 0 gives an empty string.
			data[i].text = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
			data[i].dismiss = (DismissType)(reader.ReadByte());
			{
				// Each array is stored as a 16-bit element count followed by that many elements.
				// The same count goes into the matching __count field, so it always equals the
				// array length.
				int l = reader.ReadInt16();
				data[i].highlightTiles = new string[l];
				for(int j = 0; j < l; ++j)
					data[i].highlightTiles[j] = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
				data[i].highlightTiles__count = l;
			}
			{
				int l = reader.ReadInt16();
				data[i].highlightBackTiles = new string[l];
				for(int j = 0; j < l; ++j)
					data[i].highlightBackTiles[j] = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
				data[i].highlightBackTiles__count = l;
			}
			{
				int l = reader.ReadInt16();
				data[i].highlightForegroundTiles = new string[l];
				for(int j = 0; j < l; ++j)
					data[i].highlightForegroundTiles[j] = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
				data[i].highlightForegroundTiles__count = l;
			}
			{
				int l = reader.ReadInt16();
				data[i].movableTiles = new string[l];
				for(int j = 0; j < l; ++j)
					data[i].movableTiles[j] = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
				data[i].movableTiles__count = l;
			}
			{
				int l = reader.ReadInt16();
				data[i].highlightUI = new string[l];
				for(int j = 0; j < l; ++j)
					data[i].highlightUI[j] = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
				data[i].highlightUI__count = l;
			}
			{
				int l = reader.ReadInt16();
				data[i].highlightGameObjects = new string[l];
				for(int j = 0; j < l; ++j)
					data[i].highlightGameObjects[j] = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt16()));
				data[i].highlightGameObjects__count = l;
			}
			// Two 32-bit integers; unlike the other fields, these have no count prefix.
			data[i].touchableMapButton = reader.ReadInt32();
			data[i].touchableGate = reader.ReadInt32();
			data[i].highlightDressIcon = (byte)(reader.ReadByte());
			{
				// Float arrays hold raw 4-byte singles after their count.
				int l = reader.ReadInt16();
				data[i].fingerPositions = new float[l];
				for(int j = 0; j < l; ++j)
					data[i].fingerPositions[j] = (float)(reader.ReadSingle());
				data[i].fingerPositions__count = l;
			}
			{
				int l = reader.ReadInt16();
				data[i].fingerTravelTime = new float[l];
				for(int j = 0; j < l; ++j)
					data[i].fingerTravelTime[j] = (float)(reader.ReadSingle());
				data[i].fingerTravelTime__count = l;
			}
			{
				int l = reader.ReadInt16();
				data[i].fingerRotation = new float[l];
				for(int j = 0; j < l; ++j)
					data[i].fingerRotation[j] = (float)(reader.ReadSingle());
				data[i].fingerRotation__count = l;
			}
			// The last field of a record; the next record starts straight after it, so any change
			// to the field order here breaks every record that follows.
			data[i].fingerScale = (float)(reader.ReadSingle());
		}
	}
	
	public static void unload()
	{
		dataCount = 0;
		data = null;
		__languageLoaded = null;
		__fileLoaded = null;
	}
	
	public static string __languageLoaded;
	public static string __fileLoaded;
	public static void reload()
	{
		// Runs only when both keys are set, that is after a load has finished and before unload.
		if (__languageLoaded != null && __fileLoaded != null)
			load(__fileLoaded, __languageLoaded);
	}
	
#endregion
}
