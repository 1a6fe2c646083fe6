/*
 * Builds the one shared service object on first access. It applies the screen orientation and
 * sleep timeout from LORVARELSettings, makes a GAClient when analytics data is set, and starts
 * fetching the remote configuration on a coroutine. The ads future completes from the
 * configuration future, so ads exist only once a configuration has loaded.
 */
using System.Collections;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.LORVARELGame {
	/// <summary>The game's services: its remote configuration, the ads made from it, analytics.</summary>
	public class LORVARELGame {
		static LORVARELGame _instance;
		/// <summary>
		/// Built on first read, which is when the screen settings apply and the fetch starts.
		/// </summary>
		public static LORVARELGame instance { get { return _instance ?? (_instance = new LORVARELGame()); } }

		public static bool ESCPressed { get { return Input.GetKeyDown(KeyCode.Escape); } }

		public readonly Future<LORVARELConfig> configuration;
		public readonly Future<LORVARELAds> ads;
		public readonly GAClient analytics;

		LORVARELGame() {
			Screen.orientation = LORVARELSettings.portrait ? ScreenOrientation.Portrait : ScreenOrientation.Landscape;
			Screen.sleepTimeout = LORVARELSettings.screenTimeout;
			// Null when no analytics data is set, so callers must check it.
			analytics = LORVARELSettings.analytics.fold(() => null, a => new GAClient(a.trackingId, a.appName, a.appVersion));

			var config = new FutureImpl<LORVARELConfig>();
			var adsFuture = new FutureImpl<LORVARELAds>();
			configuration = config;
			ads = adsFuture;
			config.onSuccess(c => adsFuture.completeSuccess(new LorvarelAdsImpl(c)));
			ASync.StartCoroutine(fetchConfiguration(config));
		}

		/// <summary>Tries the configuration URLs in turn; the first that answers with a valid one wins.</summary>
		static IEnumerator fetchConfiguration(FutureImpl<LORVARELConfig> future) {
			// When every URL fails or is invalid, the loop just ends, so configuration and ads
			// never complete.
			foreach (var url in LORVARELSettings.configurationUrls) {
				var www = new WWW(url);
				yield return www;
				if (www.error != null) {
					Log.debug("Configuration from " + url + " failed: " + www.error);
					continue;
				}
				LORVARELConfig config;
				try {
					config = new LORVARELConfig(Config.parse(www.text));
				} catch (ConfigException e) {
					Log.debug("Configuration from " + url + " is invalid: " + e.Message);
					continue;
				}
				Log.debug("Configuration loaded from " + url);
				future.completeSuccess(config);
				yield break;
			}
		}
	}
}
