/*
 * Stand-in for the Swrve dashboard's items API (dashboard.swrve.com/api/1/items), which the level
 * designer posts a level to. A post with the game's API key, a personal key, an item name and its JSON
 * attributes creates that item as a remote resource of this run (SwrveSDK.Resources), and answers the
 * item as JSON; a post without either key is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

public static class SwrveDashboard
{
	public static byte[] Items(string path, Dictionary<string, string> query, byte[] body)
	{
		if (!path.EndsWith("/items") || body == null) return null;
		Dictionary<string, string> form = Encoding.UTF8.GetString(body).Split('&').Select(p => p.Split('='))
			.Where(p => p.Length == 2).ToDictionary(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p[1]));
		string Get(string key) => form.TryGetValue(key, out string v) ? v : "";
		if (Get("api_key") == "" || Get("personal_key") == "" || Get("item") == "") throw new ArgumentException("401 Unauthorized");
		JSONObject data = new JSONObject(Get("data"));
		Dictionary<string, string> attributes = new Dictionary<string, string>();
		for (int i = 0; data.keys != null && i < data.keys.Count; i++) attributes[data.keys[i]] = data.list[i].str;
		SwrveSDK.Resources[Get("item")] = attributes;
		JSONObject reply = new JSONObject(JSONObject.Type.OBJECT);
		reply.AddField("item", Get("item"));
		reply.AddField("data", data);
		return Encoding.UTF8.GetBytes(reply.print());
	}
}
