/*
 * Turns a parsed IConfig into typed, read-only settings: links, optional banner, interstitial and
 * incentivized sections, and settings for nine ad networks. Every class reads its keys in its own
 * constructor, so bad input fails while LORVARELConfig is being built. A missing required int or
 * an unknown network name throws ConfigException, which LORVARELGame's fetch catches. Network
 * lists are walked as endless rotations that start wherever StartIndex says.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame {
	/// <summary>
	/// Identifiers that LORVARELGame passes to GAClient when LORVARELSettings.analytics holds a
	/// value.
	/// </summary>
	public class AnalyticsData {
		public readonly string trackingId, appName, appVersion;

		public AnalyticsData(string trackingId, string appName, string appVersion) {
			this.trackingId = trackingId;
			this.appName = appName;
			this.appVersion = appVersion;
		}
	}

	/// <summary>The game's remote configuration, read from its JSON form.</summary>
	public class LORVARELConfig {
		public readonly IConfig underlying;
		public readonly Links links;
		public readonly Option<Banner> banner;
		public readonly Option<Interstitials> interstitials;
		public readonly Option<Incentivized> incentivized;
		public readonly NetworkSettings admob, adBuddiz, chartboost, revMob, applifier, vungle, adColony, inMobi, appLovin;

		public LORVARELConfig(IConfig config) {
			underlying = config;
			links = new Links(config);
			// A missing section, or one that is not an object, stays none; a present one is built
			// at once and may throw.
			banner = config.optSubConfig("banner").map(c => new Banner(c));
			interstitials = config.optSubConfig("interstitials").map(c => new Interstitials(c));
			incentivized = config.optSubConfig("incentivized").map(c => new Incentivized(c));
			// Reads '<name>.enabled', '<name>.app-id' and '<name>.zone-id' at the top level;
			// absent keys give false or an empty string, which leaves the network disabled.
			Fn<AdNetwork, NetworkSettings> settings = n => new NetworkSettings(config, AdNetworkNames.name(n));
			admob = settings(AdNetwork.AdMob);
			adBuddiz = settings(AdNetwork.AdBuddiz);
			chartboost = settings(AdNetwork.Chartboost);
			revMob = settings(AdNetwork.RevMob);
			applifier = settings(AdNetwork.Applifier);
			vungle = settings(AdNetwork.Vungle);
			adColony = settings(AdNetwork.AdColony);
			inMobi = settings(AdNetwork.InMobi);
			appLovin = settings(AdNetwork.AppLovin);
		}

		public bool admobEnabled { get { return admob.enabled; } }
		public bool adbuddizEnabled { get { return adBuddiz.enabled; } }
		public bool chartboostEnabled { get { return chartboost.enabled; } }
		public bool revmobEnabled { get { return revMob.enabled; } }
		public bool applifierEnabled { get { return applifier.enabled; } }
		public bool vungleEnabled { get { return vungle.enabled; } }
		public bool adcolonyEnabled { get { return adColony.enabled; } }
		public bool inmobiEnabled { get { return inMobi.enabled; } }
		public bool applovinEnabled { get { return appLovin.enabled; } }

		/// <summary>Whether a network is turned on, so that its SDK is set up at all.</summary>
		public bool adNetInterstitialsEnabled(Fn<LORVARELConfig, bool> isEnabled) {
			// Only applies the selector; for example, c => c.vungleEnabled returns vungle.enabled.
			return isEnabled(this);
		}

		static int getInt(IConfig c, string key) {
			// optInt gives none for a missing key or for a non-integer such as 30.5, and fold
			// turns that none into a ConfigException.
			return c.optInt(key).fold(() => { throw new ConfigException("Missing int: " + key); }, a => a);
		}

		public class Links {
			public readonly Option<string> moreGames, rate;

			public Links(IConfig c) {
				moreGames = c.optString("links.more-games");
				rate = c.optString("links.rate");
			}
		}

		public class NetworkSettings {
			public readonly bool enabled;
			public readonly string appId, zoneId;

			public NetworkSettings(IConfig c, string name) {
				enabled = c.optBool(name + ".enabled").getOrElse(false);
				appId = c.optString(name + ".app-id").getOrElse("");
				zoneId = c.optString(name + ".zone-id").getOrElse("");
			}
		}

		/// <summary>
		/// The networks to try in turn. The rotation never ends, so that one enumerator can go on
		/// where the last selection stopped.
		/// </summary>
		public class AdNetworks {
			readonly List<AdNetwork> networks;
			public readonly StartIndex startIndex;

			public AdNetworks(IConfig c) {
				// A missing list counts as empty; names match AdNetwork ignoring case, and a
				// single unknown name rejects the whole configuration.
				networks = c.optStringList("ad-networks").getOrElse(new List<string>()).Select(name => {
					AdNetwork network;
					if (!Enum.TryParse(name, true, out network)) throw new ConfigException("Unknown ad network: " + name);
					return network;
				}).ToList();
				startIndex = new StartIndex(c.optInt("start-index"));
			}

			public int totalCount { get { return networks.Count; } }

			/// <summary>
			/// Starts at the first network and never ends, so a foreach over it must break.
			/// </summary>
			public IEnumerator<AdNetwork> GetEnumerator() { return rotation(0); }

			internal IEnumerator<AdNetwork> rotation(int start) {
				// With 3 networks and start 4, this yields networks[1], [2], [0], [1] and so on;
				// an empty list yields nothing, so the modulo never divides by zero.
				for (var i = start; networks.Count > 0; i++) yield return networks[i % networks.Count];
			}
		}

		/// <summary>Where a rotation starts: the configured index, else a random one.</summary>
		public class StartIndex {
			readonly Option<int> index;

			public StartIndex(Option<int> index) { this.index = index; }

			public IEnumerator<AdNetwork> GetEnumerator(AdNetworks adNetworks) {
				// The int overload of Random.Range excludes its max, so 3 networks start at 0, 1
				// or 2 and an empty list starts at 0; a configured 7 over 3 networks starts at
				// networks[1].
				return adNetworks.rotation(index.getOrElse(UnityEngine.Random.Range(0, Math.Max(1, adNetworks.totalCount))));
			}
		}

		public class Banner {
			public enum Type { Bottom, Top }

			public readonly Type type;
			public readonly AdNetworks adNetworks;

			public Banner(IConfig c) {
				// Only the exact string 'top' gives Top; any other value, or no value, gives
				// Bottom.
				type = c.optString("type").getOrElse("bottom") == "top" ? Type.Top : Type.Bottom;
				adNetworks = new AdNetworks(c);
			}
		}

		public class Interstitials {
			public readonly int refreshPeriod, globalCooldown, globalDelay;
			public readonly AdNetworks adNetworks;
			public readonly Option<float> startDelay, quitDelay;
			public readonly Option<Manual> manual;
			public readonly Option<Midgame> midgame;

			public Interstitials(IConfig c) {
				// Only refresh-period is required at this level; the global cooldown and delay
				// default to 0.
				refreshPeriod = getInt(c, "refresh-period");
				adNetworks = new AdNetworks(c);
				startDelay = c.optFloat("start-delay");
				quitDelay = c.optFloat("quit-delay");
				// A manual section that is present must have both cooldown and delay.
				manual = c.optSubConfig("manual").map(m => new Manual(getInt(m, "cooldown"), getInt(m, "delay")));
				midgame = c.optSubConfig("midgame").map(m => new Midgame(m));
				globalCooldown = c.optInt("global-cooldown").getOrElse(0);
				globalDelay = c.optInt("global-delay").getOrElse(0);
			}

			public class Manual {
				public readonly int cooldown, delay;
				public Manual(int cooldown, int delay) {
					this.cooldown = cooldown;
					this.delay = delay;
				}
			}

			public class Midgame {
				public readonly float periodS, counterMultiplier, maxPeriodS;

				public Midgame(IConfig c) {
					periodS = c.optFloat("period-s").getOrElse(60);
					counterMultiplier = c.optFloat("counter-multiplier").getOrElse(1);
					// With only period-s 45 set, both periods are 45; with nothing set, both are
					// 60 and the multiplier is 1.
					maxPeriodS = c.optFloat("max-period-s").getOrElse(periodS);
				}
			}
		}

		public class Incentivized {
			public readonly AdNetworks adNetworks;
			public Incentivized(IConfig c) { adNetworks = new AdNetworks(c); }
		}
	}
}
