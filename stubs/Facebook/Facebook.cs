// Stand-in for the Facebook Unity SDK: a local sign-in of one user. Graph queries are answered from what
// this run holds (the user and the friends a test adds); requests and feed posts succeed and are printed.
// Nothing leaves the process.
using System.Collections.Generic;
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
	/// <summary>The local user's id and names (settable by tests).</summary>
	public static string UserId = "100000000000001", FirstName = "Local", LastName = "Player";
	/// <summary>The signed-in user's friends: id, first name, last name.</summary>
	public static readonly List<string[]> Friends = new List<string[]>();
	public static bool IsLoggedIn { get; private set; }
	public static string AccessToken { get { return IsLoggedIn ? "local-token" : ""; } }
	static int requests;

	/// <summary>Signs out and forgets the friends and the user set by tests.</summary>
	public static void Reset()
	{
		IsLoggedIn = false; Friends.Clear(); requests = 0;
		UserId = "100000000000001"; FirstName = "Local"; LastName = "Player";
	}

	public static void AddFriend(string id, string firstName, string lastName) { Friends.Add(new[] { id, firstName, lastName }); }

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		if (onInitComplete != null) onInitComplete();
	}

	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		IsLoggedIn = true;
		Print("signed in as " + FirstName + " " + LastName);
		Reply(callback, "{\"is_logged_in\":true,\"user_id\":" + Q(UserId) + ",\"access_token\":" + Q(AccessToken) + "}");
	}

	public static void Logout()
	{
		if (IsLoggedIn) Print("signed out");
		IsLoggedIn = false;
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
