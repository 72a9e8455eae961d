// Stand-in for the engine's Java bridge and for the game's Android plug-in activity behind it: device
// services, the analytics plug-in and Google Play billing, keyed on the Java method names. Replies to the
// game go through EngineHost.PostMessage to the object named GameData, as the plug-in's UnitySendMessage does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return (ReturnType)AndroidPlugin.Call(methodName, args);
		}
		public void CallStatic(string methodName, params object[] args) { AndroidPlugin.Call(methodName, args); }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { }
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread() { return 0; }
	}
}

/// <summary>The plug-in's side, for the host and the tests.</summary>
public static class AndroidPlugin
{
	/// <summary>Products whose purchase completes; set only by tests. Any other purchase is cancelled.</summary>
	public static HashSet<string> PaidProducts = new HashSet<string>();
	/// <summary>Every call made to the plug-in, as "method(arg, ...)".</summary>
	public static readonly List<string> Calls = new List<string>();
	/// <summary>The analytics events tracked, as "name {key:value,...}".</summary>
	public static readonly List<string> AnalyticsEvents = new List<string>();
	/// <summary>What haveInternet answers.</summary>
	public static bool Online = true;
	public const string DeviceId = "local-device-0001", ProductId = "local-product-0001";
	static StringBuilder analyticsEvent;
	static int orders;

	public static void Reset()
	{
		PaidProducts = new HashSet<string>(); Calls.Clear(); AnalyticsEvents.Clear();
		Online = true; analyticsEvent = null; orders = 0;
	}

	internal static object Call(string method, object[] args)
	{
		args = args ?? new object[0];
		Calls.Add(method + "(" + string.Join(", ", args.Select(a => Convert.ToString(a, CultureInfo.InvariantCulture))) + ")");
		string a0 = args.Length > 0 ? Convert.ToString(args[0], CultureInfo.InvariantCulture) : null;
		switch (method)
		{
			case "haveInternet": return Online;
			case "getLanguage": return "en";
			case "getLocaleID": return "US";
			case "getDeviceID": return DeviceId;
			case "getProductID": return ProductId;
			case "clearNotifications": Print("[Notifications] cleared"); break;
			case "sendNotification": Print("[Notifications] #" + args[2] + " in " + args[3] + " s: " + args[1]); break;
			case "CopyToClipboard": UnityEngine.EngineHost.Clipboard = a0; Print("[Clipboard] " + a0); break;
			case "showIAP": Print("[Dialog] " + a0 + ": " + args[1] + " [" + args[2] + "]"); break;
			case "InitMixpanel": Print("[Analytics] started, token " + a0); break;
			case "MixpanelManifest": Print("[Analytics] sampling manifest " + a0); break;
			case "BeginTrackEvent": analyticsEvent = new StringBuilder(a0 + " {"); break;
			case "AddEventString":
			case "AddEventInt":
			case "AddEventInts":
				if (analyticsEvent == null) break;
				for (int i = 0; i + 1 < args.Length; i += 2)
					analyticsEvent.Append(analyticsEvent[analyticsEvent.Length - 1] == '{' ? "" : ",").Append(args[i]).Append(':').Append(args[i + 1]);
				break;
			case "EndTrackEvent":
				if (analyticsEvent == null) break;
				string e = analyticsEvent.Append('}').ToString();
				analyticsEvent = null;
				AnalyticsEvents.Add(e);
				Print("[Analytics] " + e);
				break;
			case "buyItem":
				if (PaidProducts.Contains(a0))
				{
					string order = "GPA.local-" + (++orders);
					Send("TransactionID", order, 1);
					Send("TransactionTime", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString(), 1);
					Send("TransactionReceipt", "{\"orderId\":\"" + order + "\",\"productId\":\"" + a0 + "\",\"purchaseState\":0}", 1);
					Print("[Google Play] purchase of " + a0 + " completed");
					Send("TransactionComplete", a0, 1);
				}
				else
				{
					Print("[Google Play] purchase of " + a0 + " cancelled");
					Send("ReasonPurchaseFailed", "User canceled", 1);
					Send("PurchaseFailed", a0, 1);
				}
				break;
			case "GetGoogleShopItems": Send("GoogleShopItems", ShopListing()); break;
		}
		return null;
	}

	/// <summary>The listing of the products the game offers (its IAPInfo table), each with its table price.</summary>
	static string ShopListing()
	{
		StringBuilder sb = new StringBuilder("{");
		Type info = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("IAPInfo")).FirstOrDefault(t => t != null);
		int count = info == null ? 0 : (int)info.GetMethod("getDataCount").Invoke(null, null);
		for (int i = 0; i < count; i++)
		{
			object d = info.GetMethod("getData").Invoke(null, new object[] { i });
			Func<string, string> f = name => Convert.ToString(d.GetType().GetField(name).GetValue(d), CultureInfo.InvariantCulture);
			if (i > 0) sb.Append(',');
			JSONObject.Quote(sb, f("productId"));
			sb.Append(":{\"productId\":"); JSONObject.Quote(sb, f("productId"));
			sb.Append(",\"price\":"); JSONObject.Quote(sb, f("price"));
			sb.Append(",\"title\":"); JSONObject.Quote(sb, f("name"));
			sb.Append('}');
		}
		return sb.Append('}').ToString();
	}

	// A purchase's answer comes when the user has answered the billing dialog, a second after it opened.
	static void Send(string method, string arg, float delay = 0) { UnityEngine.EngineHost.PostMessage("GameData", method, arg, delay); }
	static void Print(string line) { UnityEngine.EngineHost.Output.WriteLine(line); }
}
