/*
 * Stand-in for the game's servers (server time, analytics manifest, social, gifts, save sync).
 * WWW hands every http(s) request here; nothing reaches the network. Hosts maps the host names the code
 * writes to in-process handlers; each answers in the format the code parses, from what this run sent it.
 * Request signatures (the h= checksums) are not checked. The social server's state is this run's, or, when
 * the environment variable GAME_SERVER_STATE names a file, that file's: read before each request and
 * written after, so the runs of several players (each with its own saves folder) share one server. Its
 * lines: "score LEVEL USERID SCORE", "gift RECIPIENT ID DATA", "meta USERID TEXT", "save USERID BASE64".
 * Run settings (environment): GAME_SERVER_CLOCK = seconds the servers' clock runs ahead of the device
 * (negative: behind); GAME_SERVERS_FAIL = comma list of host names or file names (gettimestamp.php,
 * ss.php, ...) that answer an error; GAME_SERVERS_SILENT = the same kind of list, for servers that never
 * answer (the request stays pending until the caller's timeout); GAME_STORE_VERSION = the app version the store's lookup lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

public static class GameServers
{
	/// <summary>A server's answer to one request: the reply body, or null for a not-found error.</summary>
	public delegate byte[] Handler(string path, Dictionary<string, string> query, byte[] body);

	/// <summary>The error of a request that a silent server never answers: WWW keeps it pending.</summary>
	public const string NoAnswer = "no answer";
	/// <summary>Host name → stand-in. Any host not here answers an error, as with no network.</summary>
	public static Dictionary<string, Handler> Hosts = DefaultHosts();
	/// <summary>Every URL requested in this run.</summary>
	public static readonly List<string> Requests = new List<string>();
	/// <summary>The analytics manifest that ss.php serves.</summary>
	public static string Manifest = "{\"r\":100,\"r_s\":100,\"e\":[\"BP\",\"CC\",\"FP\",\"GC\",\"GE\",\"GP\",\"LC\",\"LL\",\"LP\",\"LS\",\"OT\",\"SB\",\"SI\",\"SL\",\"SR\",\"SS\",\"CP\",\"WV\",\"P\"]}";

	// The social server's state: best score per level and user, gifts per recipient, saves and metadata per user.
	static readonly Dictionary<string, int> scores = new Dictionary<string, int>();
	static readonly List<string[]> gifts = new List<string[]>();	// recipient, id, data line
	static readonly Dictionary<string, byte[]> saves = new Dictionary<string, byte[]>();
	static readonly Dictionary<string, string> metaData = new Dictionary<string, string>();

	public static Dictionary<string, Handler> DefaultHosts()
	{
		Handler hoover = Hoover, social = Social;
		return new Dictionary<string, Handler> {
			{ "cram.game.example", hoover }, { "server.example", hoover }, { "analytics.example", hoover },
			{ "hive.example", hoover }, { "puzzle.game.example", social }, { "dashboard.swrve.com", SwrveDashboard.Items }, { "itunes.apple.com", Store } };
	}

	/// <summary>Forgets what this run sent and restores the default hosts (the manifest stays as set).</summary>
	public static void Reset()
	{
		Hosts = DefaultHosts(); Requests.Clear(); scores.Clear(); gifts.Clear(); saves.Clear(); metaData.Clear();
	}

	/// <summary>Answers one request. Returns false with an error when no stand-in serves the URL.</summary>
	public static bool Handle(string url, byte[] postData, Dictionary<string, string> headers, out byte[] reply, out string error)
	{
		reply = null;
		error = null;
		Requests.Add(url);
		string rest = url.Substring(url.IndexOf("://", StringComparison.Ordinal) + 3);
		int q = rest.IndexOf('?');
		string hostAndPath = q < 0 ? rest : rest.Substring(0, q), hostAndPort = hostAndPath.Split('/')[0];
		string host = hostAndPort.Split(':')[0].ToLowerInvariant(), path = hostAndPath.Substring(hostAndPort.Length);
		Dictionary<string, string> query = new Dictionary<string, string>();
		if (q >= 0)
			foreach (string pair in rest.Substring(q + 1).Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0) query[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1));
			}
		Handler handler;
		if (!Hosts.TryGetValue(host, out handler)) { error = "Couldn't resolve host '" + host + "'"; return false; }
		Func<string, bool> listed = setting => (Environment.GetEnvironmentVariable(setting) ?? "").Split(',').Any(f => f != "" && (f == host || path.EndsWith("/" + f)));
		if (listed("GAME_SERVERS_SILENT")) { error = NoAnswer; return false; }
		if (listed("GAME_SERVERS_FAIL")) { error = "503 Service Unavailable"; return false; }
		try { reply = handler(path, query, FormFile(postData, headers)); }
		catch (Exception e) { error = "500 Internal Server Error: " + e.Message; return false; }
		if (reply == null) error = "404 Not Found";
		return reply != null;
	}

	/// <summary>The analytics and time servers: the time, the manifest (or OK when the client's hash matches), OK to the rest.</summary>
	static byte[] Hoover(string path, Dictionary<string, string> query, byte[] body)
	{
		if (path.EndsWith("/gettimestamp.php"))
		{
			long ahead;
			long.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_CLOCK"), out ahead);
			return Text(((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds + ahead).ToString());
		}
		if (path.EndsWith("/ss.php"))
			return Text(Get(query, "h") == Md5(Manifest) ? "OK" : Manifest);
		return Text("OK");
	}

	/// <summary>The app store's lookup: the listed version of the app, or no result when none is listed.</summary>
	static byte[] Store(string path, Dictionary<string, string> query, byte[] body)
	{
		string version = Environment.GetEnvironmentVariable("GAME_STORE_VERSION");
		if (!path.EndsWith("/lookup")) return null;
		if (string.IsNullOrEmpty(version)) return Text("{\"resultCount\":0,\"results\":[]}");
		return Text("{\"resultCount\":1,\"results\":[{\"version\":\"" + version + "\"}]}");
	}

	/// <summary>The social server, on the state file when there is one.</summary>
	static byte[] Social(string path, Dictionary<string, string> query, byte[] body)
	{
		string file = Environment.GetEnvironmentVariable("GAME_SERVER_STATE");
		if (string.IsNullOrEmpty(file)) return SocialAnswer(path, query, body);
		scores.Clear(); gifts.Clear(); saves.Clear(); metaData.Clear();
		foreach (string[] p in File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split(new[] { ' ' }, 4)) : new string[0][])
			switch (p[0])
			{
				case "score": scores[p[1] + "/" + p[2]] = int.Parse(p[3]); break;
				case "gift": gifts.Add(new[] { p[1], p[2], p[3] }); break;
				case "meta": metaData[p[1]] = p.Length > 2 ? string.Join(" ", p.Skip(2)) : ""; break;
				case "save": saves[p[1]] = Convert.FromBase64String(p[2]); break;
			}
		byte[] reply = SocialAnswer(path, query, body);
		File.WriteAllLines(file, scores.Select(e => "score " + e.Key.Replace('/', ' ') + " " + e.Value)
			.Concat(gifts.Where(g => g[0] != "").Select(g => "gift " + string.Join(" ", g))).Concat(metaData.Select(e => "meta " + e.Key + " " + e.Value))
			.Concat(saves.Select(e => "save " + e.Key + " " + Convert.ToBase64String(e.Value))));
		return reply;
	}

	/// <summary>The social server: leaderboards, gifts and save sync.</summary>
	static byte[] SocialAnswer(string path, Dictionary<string, string> query, byte[] body)
	{
		string level = Get(query, "l"), id1 = Get(query, "id1");
		switch (path.Substring(path.LastIndexOf('/') + 1))
		{
			case "saveleaderboard.php":
				int s = int.Parse(Get(query, "s")), old;
				string key = level + "/" + id1;
				scores[key] = scores.TryGetValue(key, out old) ? Math.Max(old, s) : s;
				return Text("OK");
			case "getleaderboard.php":
				JSONObject list = new JSONObject(JSONObject.Type.ARRAY);
				foreach (string id in Get(query, "ids").Split(',').Distinct().Where(i => scores.ContainsKey(level + "/" + i)).OrderByDescending(i => scores[level + "/" + i]))	// ranked, highest first
				{
					JSONObject e = new JSONObject(JSONObject.Type.OBJECT);
					e.AddField("id", id);
					e.AddField("score", scores[level + "/" + id]);
					list.Add(e);
				}
				JSONObject reply = new JSONObject(JSONObject.Type.OBJECT);
				reply.AddField("scores", list);
				return Text(reply.print());
			case "givegift.php":
				Give(query);
				return Text("SUCCESS");
			case "savegivestate.php":
				Give(query);
				Save(query, body);
				return Text("SUCCESS");
			case "savegamestate.php":
				return Text(Save(query, body) ? "SUCCESS" : "SAVE_FAILED");
			case "getgifts.php":
				string[] me = { id1, Get(query, "id2"), Get(query, "id3") };
				long after;
				long.TryParse(level, out after);
				string lines = string.Join("\n", gifts.Where(g => g[0] != "" && me.Contains(g[0]) && long.Parse(g[1]) > after).Select(g => g[1] + "\n" + g[2]));
				return Text(lines == "" ? "NO_DATA" : lines);
			case "getgamestate.php":
				return SaveOf(id1);
			case "getsng.php":
				return SaveOf(Get(query, "u"));
			case "getrandomgamestate.php":
				return saves.Count == 0 ? Text("NO_DATA") : saves.Values.First();
			case "getmetadata.php":
				return Text(string.Join("\n", query.Where(p => p.Key.StartsWith("u") && metaData.ContainsKey(p.Value)).Select(p => p.Value + ":" + metaData[p.Value])));
		}
		return null;
	}

	static void Give(Dictionary<string, string> query)
	{
		long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
		foreach (string to in Get(query, "userid").Split(','))	// ids grow across runs: seconds * 1000 + count
			gifts.Add(new[] { to, (now * 1000 + gifts.Count + 1).ToString(), Get(query, "data") + now + ":" });
	}

	static bool Save(Dictionary<string, string> query, byte[] body)
	{
		if (body == null || body.Length == 0) return false;
		foreach (string k in new[] { "id1", "id2", "id3" })
			if (Get(query, k) != "") { saves[query[k]] = body; metaData[query[k]] = Get(query, "mdata"); }
		return true;
	}

	static byte[] SaveOf(string id) { return id != "" && saves.ContainsKey(id) ? saves[id] : Text("NO_DATA"); }

	/// <summary>The uploaded file of a multipart form post, or the raw body.</summary>
	static byte[] FormFile(byte[] body, Dictionary<string, string> headers)
	{
		string type = headers == null ? null : headers.Where(h => h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)).Select(h => h.Value).FirstOrDefault();
		int b = type == null ? -1 : type.IndexOf("boundary=", StringComparison.Ordinal);
		if (body == null || b < 0) return body;
		string latin = Encoding.GetEncoding("ISO-8859-1").GetString(body), boundary = "--" + type.Substring(b + 9).Trim('"');
		int start = latin.IndexOf(boundary, StringComparison.Ordinal);
		start = start < 0 ? -1 : latin.IndexOf("\r\n\r\n", start, StringComparison.Ordinal);
		int end = start < 0 ? -1 : latin.IndexOf("\r\n" + boundary, start + 4, StringComparison.Ordinal);
		return end < 0 ? body : body.Skip(start + 4).Take(end - start - 4).ToArray();
	}

	static string Get(Dictionary<string, string> query, string key) { string v; return query.TryGetValue(key, out v) ? v : ""; }
	static byte[] Text(string s) { return Encoding.UTF8.GetBytes(s); }
	static string Md5(string s)
	{
		return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(s)).Select(x => x.ToString("x2")));
	}
}
