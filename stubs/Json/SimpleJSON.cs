// Stand-in for the SimpleJSON helper script: a JSON tree read through indexers and string conversion.
// A missing key or index gives a plain JSONNode, which compares equal to null, as the library's lazy node does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string aJSON) { return JSONNode.Parse(aJSON); }
	}

	public class JSONNode
	{
		public virtual JSONNode this[int aIndex] { get { return new JSONNode(); } set { } }
		public virtual JSONNode this[string aKey] { get { return new JSONNode(); } set { } }
		public virtual int Count { get { return 0; } }
		public virtual string Value { get { return null; } }
		public virtual JSONArray AsArray { get { return this as JSONArray; } }

		public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }
		public static bool operator ==(JSONNode a, object b)
		{
			if (b == null) return ReferenceEquals(a, null) || a.GetType() == typeof(JSONNode);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(JSONNode a, object b) { return !(a == b); }
		public override bool Equals(object obj) { return this == obj; }
		public override int GetHashCode() { return base.GetHashCode(); }

		/// <summary>Parses JSON text; null when the text is not JSON.</summary>
		public static JSONNode Parse(string aJSON)
		{
			JSONObject o = new JSONObject(aJSON);
			return o.type == JSONObject.Type.NULL ? null : From(o);
		}

		static JSONNode From(JSONObject o)
		{
			switch (o.type)
			{
				case JSONObject.Type.ARRAY:
					JSONArray a = new JSONArray();
					foreach (JSONObject e in o.list) a.list.Add(From(e));
					return a;
				case JSONObject.Type.OBJECT:
					JSONClass c = new JSONClass();
					for (int i = 0; i < o.list.Count; i++) c.dict[o.keys[i]] = From(o.list[i]);
					return c;
				case JSONObject.Type.STRING: return new JSONData(o.str);
				case JSONObject.Type.NULL: return new JSONNode();
				default: return new JSONData(o.print());
			}
		}
	}

	public class JSONArray : JSONNode
	{
		internal readonly List<JSONNode> list = new List<JSONNode>();
		public override JSONNode this[int aIndex]
		{
			get { return aIndex >= 0 && aIndex < list.Count ? list[aIndex] : new JSONNode(); }
			set { if (aIndex >= 0 && aIndex < list.Count) list[aIndex] = value; else list.Add(value); }
		}
		public override int Count { get { return list.Count; } }
	}

	public class JSONClass : JSONNode
	{
		internal readonly Dictionary<string, JSONNode> dict = new Dictionary<string, JSONNode>();
		public override JSONNode this[string aKey]
		{
			get { JSONNode n; return dict.TryGetValue(aKey, out n) ? n : new JSONNode(); }
			set { dict[aKey] = value; }
		}
		public override int Count { get { return dict.Count; } }
	}

	public class JSONData : JSONNode
	{
		readonly string value;
		public JSONData(string aData) { value = aData; }
		public override string Value { get { return value; } }
	}
}
