// Stand-in for the JSONObject helper script (a JSON tree with parse and print), with the field
// accessors the project's copy carries (GetFieldNumber/String/Bool with fallbacks).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type = Type.NULL;
	public List<JSONObject> list;
	public List<string> keys;
	public string str;
	public double n;
	public bool b;

	public JSONObject() { }
	public JSONObject(Type t)
	{
		type = t;
		if (t == Type.ARRAY || t == Type.OBJECT) list = new List<JSONObject>();
		if (t == Type.OBJECT) keys = new List<string>();
	}
	/// <summary>Parses JSON text; text that is not JSON gives a NULL object.</summary>
	public JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
	{
		// In this stub, maxDepth, storeExcessLevels and strict are ignored, and every text is
		// parsed to its full depth. The JSONObject script uses maxDepth to limit how many levels
		// it parses, and with storeExcessLevels it keeps the deeper levels as unparsed text.
		if (str == null) return;
		int i = 0;
		try
		{
			JSONObject o = Parse(str, ref i);
			Ws(str, ref i);
			if (i == str.Length) Absorb(o);
		}
		catch (Exception) { }
	}

	void Absorb(JSONObject o) { type = o.type; list = o.list; keys = o.keys; str = o.str; n = o.n; b = o.b; }

	public JSONObject this[int index]
	{
		get { return list != null && index < list.Count ? list[index] : null; }
		set { list[index] = value; }
	}

	public void Add(bool val) { Add(new JSONObject(Type.BOOL) { b = val }); }
	public void Add(int val) { Add(new JSONObject(Type.NUMBER) { n = val }); }
	public void Add(JSONObject obj)
	{
		if (obj == null) return;
		if (type != Type.ARRAY) { type = Type.ARRAY; if (list == null) list = new List<JSONObject>(); }
		list.Add(obj);
	}

	public void AddField(string name, bool val) { AddField(name, new JSONObject(Type.BOOL) { b = val }); }
	public void AddField(string name, double val) { AddField(name, new JSONObject(Type.NUMBER) { n = val }); }
	public void AddField(string name, float val) { AddField(name, (double)val); }
	public void AddField(string name, int val) { AddField(name, (double)val); }
	public void AddField(string name, string val) { AddField(name, val == null ? new JSONObject() : new JSONObject(Type.STRING) { str = val }); }
	public void AddField(string name, JSONObject obj)
	{
		if (obj == null) return;
		if (type != Type.OBJECT)
		{
			keys = new List<string>();
			if (type == Type.ARRAY) for (int i = 0; i < list.Count; i++) keys.Add(i.ToString());
			else if (list == null) list = new List<JSONObject>();
			type = Type.OBJECT;
		}
		keys.Add(name);
		list.Add(obj);
	}

	public JSONObject GetField(string name)
	{
		int i = type == Type.OBJECT ? keys.IndexOf(name) : -1;
		return i < 0 ? null : list[i];
	}
	public double GetFieldNumber(string name, double fallback = 0)
	{
		JSONObject f = GetField(name);
		double d;
		if (f != null && f.type == Type.NUMBER) return f.n;
		if (f != null && f.type == Type.STRING && double.TryParse(f.str, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
		return fallback;
	}
	public string GetFieldString(string name, string fallback = null)
	{
		JSONObject f = GetField(name);
		return f == null || f.type == Type.NULL ? fallback : f.type == Type.STRING ? f.str : f.print();
	}
	public bool GetFieldBool(string name, bool fallback = false)
	{
		JSONObject f = GetField(name);
		return f != null && f.type == Type.BOOL ? f.b : f != null && f.type == Type.NUMBER ? f.n != 0 : fallback;
	}

	public string print(bool pretty = false)
	{
		StringBuilder sb = new StringBuilder();
		Print(sb, pretty, 0);
		return sb.ToString();
	}
	public override string ToString() { return print(); }

	void Print(StringBuilder sb, bool pretty, int depth)
	{
		switch (type)
		{
			case Type.STRING: Quote(sb, str); break;
			case Type.NUMBER:
				sb.Append(double.IsNaN(n) || double.IsInfinity(n) ? "0" : n.ToString("R", CultureInfo.InvariantCulture)); break;
			case Type.BOOL: sb.Append(b ? "true" : "false"); break;
			case Type.OBJECT:
			case Type.ARRAY:
				bool obj = type == Type.OBJECT;
				sb.Append(obj ? '{' : '[');
				for (int i = 0; i < list.Count; i++)
				{
					if (i > 0) sb.Append(',');
					if (pretty) sb.Append('\n').Append('\t', depth + 1);
					if (obj) { Quote(sb, keys[i]); sb.Append(pretty ? ": " : ":"); }
					if (list[i] == null) sb.Append("null"); else list[i].Print(sb, pretty, depth + 1);
				}
				if (pretty && list.Count > 0) sb.Append('\n').Append('\t', depth);
				sb.Append(obj ? '}' : ']');
				break;
			default: sb.Append("null"); break;
		}
	}

	internal static void Quote(StringBuilder sb, string s)
	{
		sb.Append('"');
		foreach (char c in s ?? "")
		{
			switch (c)
			{
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				default:
					if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
					break;
			}
		}
		sb.Append('"');
	}

	static void Ws(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

	static JSONObject Parse(string s, ref int i)
	{
		Ws(s, ref i);
		char c = s[i];
		if (c == '{' || c == '[')
		{
			bool obj = c == '{';
			JSONObject o = new JSONObject(obj ? Type.OBJECT : Type.ARRAY);
			i++; Ws(s, ref i);
			if (s[i] == (obj ? '}' : ']')) { i++; return o; }
			while (true)
			{
				if (obj)
				{
					Ws(s, ref i);
					string k = ParseString(s, ref i);
					Ws(s, ref i);
					if (s[i++] != ':') throw new FormatException();
					o.AddField(k, Parse(s, ref i));
				}
				else o.Add(Parse(s, ref i));
				Ws(s, ref i);
				c = s[i++];
				if (c == (obj ? '}' : ']')) return o;
				if (c != ',') throw new FormatException();
			}
		}
		if (c == '"') return new JSONObject(Type.STRING) { str = ParseString(s, ref i) };
		foreach (string lit in new[] { "true", "false", "null" })
			if (string.CompareOrdinal(s, i, lit, 0, lit.Length) == 0)
			{
				i += lit.Length;
				return lit == "null" ? new JSONObject() : new JSONObject(Type.BOOL) { b = lit == "true" };
			}
		int start = i;
		while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
		return new JSONObject(Type.NUMBER) { n = double.Parse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture) };
	}

	internal static string ParseString(string s, ref int i)
	{
		if (s[i++] != '"') throw new FormatException();
		StringBuilder sb = new StringBuilder();
		while (true)
		{
			char c = s[i++];
			if (c == '"') return sb.ToString();
			if (c != '\\') { sb.Append(c); continue; }
			c = s[i++];
			switch (c)
			{
				case 'n': sb.Append('\n'); break;
				case 'r': sb.Append('\r'); break;
				case 't': sb.Append('\t'); break;
				case 'b': sb.Append('\b'); break;
				case 'f': sb.Append('\f'); break;
				case 'u': sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber)); i += 4; break;
				default: sb.Append(c); break;
			}
		}
	}
}
