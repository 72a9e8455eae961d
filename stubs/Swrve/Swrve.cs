// Stand-in for the Swrve Unity SDK: events are recorded and printed, one line each; remote resources are
// only what a run sets in SwrveSDK.Resources (none by default) and in the JSON file the run names in the
// SWRVE_RESOURCES environment setting ({"resource":{"attribute":"value"}}, read at each fetch), delivered
// on the component's next Update. SWRVE_DOWN=1 stands for a Swrve service that can't be started: Init fails.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

public class SwrveConfig
{
	public string AppVersion, EventsServer, Language;
	public bool TalkEnabled;
}

public class SwrveComponent : MonoBehaviour
{
	public string ApiKey;
	public SwrveConfig Config = new SwrveConfig();
	public SwrveSDK SDK = new SwrveSDK();

	public void Init(int gameId, string apiKey)
	{
		ApiKey = apiKey;
		if (Environment.GetEnvironmentVariable("SWRVE_DOWN") == "1") throw new InvalidOperationException("Swrve could not be started");
		SDK.EventsServer = Config.EventsServer;
	}

	void Update() { SDK.Deliver(); }
}

public class SwrveSDK
{
	/// <summary>Every event line given to any SDK in this run.</summary>
	public static readonly List<string> Events = new List<string>();
	/// <summary>The A/B test resources the run hands to GetUserResourcesDiff (resource → attribute → value).</summary>
	public static Dictionary<string, Dictionary<string, string>> Resources = new Dictionary<string, Dictionary<string, string>>();

	public string UserId = "local-swrve-user";
	public string EventsServer;
	readonly List<Action> pending = new List<Action>();

	public static void Reset() { Events.Clear(); Resources = new Dictionary<string, Dictionary<string, string>>(); }

	public void NamedEvent(string name, Dictionary<string, string> payload = null)
	{
		Record("event " + name, payload == null ? "" : string.Join(",", payload.Select(p => Q(p.Key) + ":" + Q(p.Value))));
	}
	public void Purchase(string item, string currency, int cost, int quantity)
	{
		Record("purchase " + item, "\"currency\":" + Q(currency) + ",\"cost\":" + cost + ",\"quantity\":" + quantity);
	}
	public void Iap(int quantity, string productId, double productPrice, string currency)
	{
		Record("iap " + productId, "\"quantity\":" + quantity + ",\"price\":" + productPrice.ToString("R", CultureInfo.InvariantCulture) + ",\"currency\":" + Q(currency));
	}
	public void CurrencyGiven(string givenCurrency, double amount)
	{
		Record("currency_given " + givenCurrency, "\"amount\":" + amount.ToString("R", CultureInfo.InvariantCulture));
	}
	public void UserUpdate(Dictionary<string, string> attributes)
	{
		Record("user", string.Join(",", attributes.Select(p => Q(p.Key) + ":" + Q(p.Value))));
	}
	public void SessionStart() { Record("session_start", ""); }
	public void SessionEnd() { Record("session_end", ""); }
	public bool IsMessageDispaying() { return false; }
	public void ResetEventsServer(string eventsServer) { EventsServer = eventsServer; }

	public void GetUserResourcesDiff(Action<Dictionary<string, Dictionary<string, string>>, Dictionary<string, Dictionary<string, string>>, string> onResult, Action<Exception> onError)
	{
		Dictionary<string, Dictionary<string, string>> now = Resources.ToDictionary(r => r.Key, r => new Dictionary<string, string>(r.Value));
		string file = Environment.GetEnvironmentVariable("SWRVE_RESOURCES");
		try
		{
			JSONObject set = string.IsNullOrEmpty(file) ? new JSONObject(JSONObject.Type.OBJECT) : new JSONObject(System.IO.File.ReadAllText(file));
			for (int i = 0; i < set.keys.Count; i++)
			{
				if (!now.ContainsKey(set.keys[i])) now[set.keys[i]] = new Dictionary<string, string>();
				for (int j = 0; j < set.list[i].keys.Count; j++)
					now[set.keys[i]][set.list[i].keys[j]] = set.list[i].list[j].str;
			}
		}
		catch (Exception e) { pending.Add(() => onError(e)); return; }
		pending.Add(() => onResult(now, new Dictionary<string, Dictionary<string, string>>(), ""));
	}

	internal void Deliver()
	{
		Action[] due = pending.ToArray();
		pending.Clear();
		foreach (Action a in due) a();
	}

	static void Record(string what, string payload)
	{
		string line = "[Swrve] " + what + " {" + payload + "}";
		Events.Add(line);
		EngineHost.Output.WriteLine(line);
	}
	static string Q(string s) { StringBuilder sb = new StringBuilder(); JSONObject.Quote(sb, s); return sb.ToString(); }
}

namespace Swrve.Messaging
{
	public class SwrveMessageFormat { }
	public class SwrveButton { }
	public class SwrveMessage { }
}
