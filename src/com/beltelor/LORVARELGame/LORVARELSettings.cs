/*
 * Holds fixed app-wide settings as static readonly values.
 */
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame {
	public static class LORVARELSettings {
		static Fn<int, string> ps;

		public static readonly bool
			portrait = true;

		public static readonly int
			screenTimeout = -1;
		
		public static readonly string appName = "Slice the Cheese";
		
		public static readonly string appVersion = "1.6.2";
		
		/// <summary>
		/// Builds three configuration URLs, each host number being the passed index plus one.
		/// </summary>
		public static readonly string[] configurationUrls = F.arrayFill(3, idx => "http://" + (idx+1) + ".config.game-studio.example/configs/" + "slice-the-cheese" + ".json");
		/// <summary>
		/// Must stay below appName and appVersion, because static initializers run in textual order
		/// and moving this line up would pass nulls.
		/// </summary>
		public static readonly Option<AnalyticsData> analytics = F.some(new AnalyticsData("UA-00000000-0", appName, appVersion));
	}
}
