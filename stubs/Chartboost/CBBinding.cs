// Stand-in for the Chartboost plug-in's static binding: no ad ever shows; requests are printed.
using UnityEngine;

namespace Chartboost
{
	public static class CBBinding
	{
		public static void init(string appId, string appSignature) { }
		public static void pause(bool paused) { }
		public static void destroy() { }
		public static bool isImpressionVisible() { return false; }
		public static bool onBackPressed() { return false; }
		public static void showInterstitial(string location) { EngineHost.Output.WriteLine("[Chartboost] interstitial \"" + location + "\" requested: no ad"); }
	}
}
