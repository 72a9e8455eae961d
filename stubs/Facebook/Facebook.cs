// Stand-in for the Facebook Unity SDK: a local sign-in of one user. The account is a setting of the run:
// the file facebook.txt in the saves folder, read at each sign-in, one person a line as
// "id first-name last-name", the user first, then the friends. With no such file there is no account and
// sign-in fails. As the SDK keeps its session, a sign-in is kept as the file facebook-session in the saves
// folder until a sign-out, and FB.Init, answering in the next frame, signs in again with it. Graph queries
// are answered from that account; requests and feed posts succeed and are printed. Nothing leaves the process.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Facebook;
using UnityEngine;

namespace Facebook
{
	public delegate void FacebookDelegate(FBResult result);
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public enum HttpMethod { GET, POST, DELETE }
}

public class FBResult
{
	public FBResult(string text, string error = null) { Text = text; Error = error; }
	public string Text { get; private set; }
	public string Error { get; private set; }
}

public class FB : ScriptableObject
{
	/// <summary>The account's user id and names, from the saves folder's facebook.txt (null: no account).</summary>
	public static string UserId, FirstName, LastName;
	/// <summary>The signed-in user's friends: id, first name, last name.</summary>
	public static readonly List<string[]> Friends = new List<string[]>();
	public static bool IsLoggedIn { get; private set; }
	public static string AccessToken { get { return IsLoggedIn ? "local-token" : ""; } }
	static int requests;

	/// <summary>Signs out and forgets the account.</summary>
	public static void Reset()
	{
		IsLoggedIn = false; Friends.Clear(); requests = 0;
		UserId = FirstName = LastName = null;
	}

	static string Session { get { return Path.Combine(EngineHost.PersistentDataPath, "facebook-session"); } }

	/// <summary>Answers in the next frame, signed in again when a session is kept from an earlier sign-in.</summary>
	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		Engine.posted.Add((Time.time, () =>
		{
			if (File.Exists(Session)) Login();
			if (onInitComplete != null) onInitComplete();
		}));
	}

	/// <summary>Signs in with the account in the saves folder, read afresh each time, and keeps the session.</summary>
	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		string file = Path.Combine(EngineHost.PersistentDataPath, "facebook.txt");
		Friends.Clear();
		UserId = FirstName = LastName = null;
		if (File.Exists(file))
			foreach (string line in File.ReadAllLines(file).Where(l => l.Trim() != "" && !l.StartsWith("#")))
			{
				string[] p = line.Trim().Split(new[] { ' ' }, 3);
				string[] person = { p[0], p.Length > 1 ? p[1] : "", p.Length > 2 ? p[2] : "" };
				if (UserId == null) { UserId = person[0]; FirstName = person[1]; LastName = person[2]; }
				else Friends.Add(person);
			}
		if (UserId == null)
		{
			Print("no account to sign in with (no facebook.txt in the saves folder)");
			if (callback != null) callback(new FBResult("{\"is_logged_in\":false}", "no account"));
			return;
		}
		IsLoggedIn = true;
		File.WriteAllText(Session, UserId);
		Print("signed in as " + FirstName + " " + LastName);
		Reply(callback, "{\"is_logged_in\":true,\"user_id\":" + Q(UserId) + ",\"access_token\":" + Q(AccessToken) + "}");
	}

	public static void Logout()
	{
		if (IsLoggedIn) Print("signed out");
		IsLoggedIn = false;
		File.Delete(Session);
	}

	public static void API(string query, HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
	{
		string path = query.Split('?')[0].TrimStart('/');
		if (!IsLoggedIn) { if (callback != null) callback(new FBResult("", "not signed in")); return; }
		if (method == HttpMethod.DELETE) { Reply(callback, "true"); return; }
		if (path == "me") { Reply(callback, User(UserId, FirstName, LastName)); return; }
		if (path == "me/friends")
		{
			Reply(callback, "{\"data\":[" + string.Join(",", Friends.Select(f => User(f[0], f[1], f[2]))) + "]}");
			return;
		}
		if (callback != null) callback(new FBResult("", "unknown query " + query));
	}

	public static void AppRequest(string message, string[] to = null, string filters = "", string[] excludeIds = null,
		int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
	{
		if (to == null) to = Friends.Select(f => f[0]).ToArray();
		Print("request \"" + title + "\" to " + to.Length + " friend(s): " + message);
		Reply(callback, "{\"request\":\"" + (++requests) + "\",\"to\":[" + string.Join(",", to.Select(Q)) + "]}");
	}

	public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "",
		string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "",
		Dictionary<string, string[]> properties = null, FacebookDelegate callback = null)
	{
		Print("feed post" + (string.IsNullOrEmpty(toId) ? "" : " to " + toId) + ": " + linkName + " - " + linkDescription);
		Reply(callback, "{\"id\":\"" + UserId + "_" + (++requests) + "\"}");
	}

	static string User(string id, string first, string last)
	{
		return "{\"id\":" + Q(id) + ",\"first_name\":" + Q(first) + ",\"last_name\":" + Q(last) + ",\"name\":" + Q(first + " " + last)
			+ ",\"installed\":true,\"picture\":{\"data\":{\"url\":\"http://images.example/" + id + ".jpg\",\"is_silhouette\":true}}}";
	}
	static string Q(string s) { StringBuilder sb = new StringBuilder(); JSONObject.Quote(sb, s); return sb.ToString(); }
	static void Reply(FacebookDelegate callback, string text) { if (callback != null) callback(new FBResult(text)); }
	static void Print(string line) { EngineHost.Output.WriteLine("[Facebook] " + line); }
}
