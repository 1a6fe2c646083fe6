using System.Linq;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELLib.Configuration;
using UnityEngine;
using Xunit;

namespace Cheese.Tests {
	/// <summary>The ads' rules, run in this process on the engine stand-in from a game start at time 0.</summary>
	public class AdsTests {
		/// <summary>
		/// Each test passes its own members here; they land after the interstitial network list and
		/// follow a comma that is already in the text.
		/// </summary>
		static LorvarelAdsImpl Ads(string interstitials) {
			Time.time = 0;
			AdSdk.calls.Clear();
			return new LorvarelAdsImpl(new LORVARELConfig(Config.parse(
				"{\"banner\":{\"ad-networks\":[\"admob\",\"applovin\"],\"start-index\":0}," +
				"\"interstitials\":{\"refresh-period\":1000,\"ad-networks\":[\"adcolony\",\"admob\"]," + interstitials + "}," +
				"\"incentivized\":{\"ad-networks\":[\"admob\",\"vungle\"]}," +
				"\"admob\":{\"enabled\":true},\"applovin\":{\"enabled\":true},\"adcolony\":{\"enabled\":true},\"vungle\":{\"enabled\":true}}")));
		}

		/// <summary>
		/// Counts 60 engine steps to a second and truncates the result, so Wait(1.5f) runs 90 steps
		/// and Wait(2.5f) runs 150.
		/// </summary>
		static void Wait(float seconds) => Host.Step((int)(seconds * 60));

		/// <summary>
		/// Keeps only calls that mention show or Show, which leaves out hideBanner and every
		/// Analytics call.
		/// </summary>
		static string[] Shown() => AdSdk.calls.Where(c => !c.StartsWith("Analytics") && (c.Contains("show") || c.Contains("Show"))).ToArray();

		[Fact]
		public void ManualInterstitialsKeepTheirCooldownAndTheGlobalDelay() {
			var ads = Ads("\"manual\":{\"cooldown\":10,\"delay\":5},\"global-cooldown\":4,\"global-delay\":8");
			// Nothing shows at time 0. At about 6.1 s the manual delay of 5 has passed but the
			// global delay of 8 has not, so still nothing. At about 17.1 s the first network,
			// AdColony, shows. One second later the manual cooldown of 10 refuses again.
			Assert.False(ads.showInterstitial());
			Wait(6.1f);
			Assert.False(ads.showInterstitial());
			Wait(11);
			Assert.True(ads.showInterstitial());
			Assert.Equal(new[] { "AdColony.ShowVideoAd" }, Shown());
			Wait(1);
			Assert.False(ads.showInterstitial());
			Assert.Single(Shown());
		}

		[Fact]
		public void NetworksTakeTurnsForBannersAndInterstitials() {
			var ads = Ads("\"manual\":{\"cooldown\":0,\"delay\":0}");
			for (var i = 0; i < 3; i++) {
				// With no video ready, AdColony gives its turn to the next network.
				AdColony.SetVideoAvailable("", i < 2);
				Wait(1.1f);
				ads.showInterstitial();
			}
			Assert.True(ads.showBanner());
			ads.hideBanner();
			ads.showBanner();
			// The three interstitials come from AdColony, then AdMob on its turn, then AdMob again
			// in place of AdColony, which has no video. After a hide, the banner moves from AdMob
			// to AppLovin.
			Assert.Equal(new[] { "AdColony.ShowVideoAd", "AdMob.showInterstitial", "AdMob.showInterstitial", "AdMob.showBanner", "AppLovin.showBanner" }, Shown());
			Assert.Contains("AdMob.hideBanner", AdSdk.calls);
		}

		[Fact]
		public void StartQuitAndMidgameInterstitialsWaitTheirDelays() {
			var ads = Ads("\"start-delay\":2,\"quit-delay\":0,\"midgame\":{\"period-s\":3,\"max-period-s\":3}");
			// The call returns true at once, but the ad waits out the 2 s start delay: none by 1.5
			// s and one by 2.5 s.
			Assert.True(ads.showStartInterstitial());
			Wait(1.5f);
			Assert.Empty(Shown());
			Wait(1);
			Assert.Single(Shown());
			ads.startMidgameInterstitials();
			// With a midgame period of 3 s, exactly one more ad shows by 3.2 s.
			Wait(3.2f);
			Assert.Equal(2, Shown().Length);
			// Left and entered again within the wait: the loop carries on alone.
			ads.stopMidgameInterstitials();
			ads.startMidgameInterstitials();
			// Only one ad comes in the next 3.2 s, so restarting added no second loop.
			Wait(3.2f);
			Assert.Equal(3, Shown().Length);
			ads.stopMidgameInterstitials();
			// After the stop, 6.5 s, more than two periods, pass with no ad.
			Wait(6.5f);
			Assert.Equal(3, Shown().Length);
			// With a quit delay of 0, the quit ad shows within 0.1 s.
			ads.showQuitInterstitial();
			Wait(0.1f);
			Assert.Equal(4, Shown().Length);
		}

		[Fact]
		public void TheBannerShowsOnTheMenusAndHidesOnTheStartScreen() {
			// The banner must be shown before World Select opens, and hidden after that but before
			// the last return to Start.
			var output = Session.Play("wait 0.5\nclick Play\nback");
			var worlds = output.IndexOf("view World Select");
			var banner = output.IndexOf("[AdMob SDK] showBanner");
			Assert.InRange(banner, 0, worlds);
			Assert.InRange(output.IndexOf("[AdMob SDK] hideBanner"), worlds, output.LastIndexOf("view Start"));
		}

		[Fact]
		public void AdFreePlayersGetNoInterstitialsAndQuitAtOnce() {
			// The saved progress is copied with adFree set to true. The session must then log no
			// interstitial selection and no midgame wait, and the final back must quit the game.
			var output = Session.Play("wait 2.5\nclick Play\nclick 1\nclick 1\nclick Pause\nclick Menu\nback\nback\nback",
				Session.Folder(Session.Progress().Replace("\"adFree\":false", "\"adFree\":true")));
			Assert.DoesNotContain("Trying to select Ad Network for interstitial", output);
			Assert.DoesNotContain("Waiting for midgame interstitial", output);
			Assert.EndsWith("The game quit.\n", output);
		}

		[Fact]
		public void AnIncentivizedVideoComesFromANetworkThatHasOneAndPays() {
			var ads = Ads("\"global-cooldown\":0");
			var network = ads.isIncentivizedAvailable();
			// Using AdMob as the fallback makes an empty answer fail this check too.
			Assert.Equal(AdNetwork.Vungle, network.getOrElse(AdNetwork.AdMob));
			bool? watched = null;
			var paused = false;
			// Records whether audio was paused when the video started; once the reward is paid,
			// audio must be unpaused again.
			Vungle.sdk.videoStarted += () => paused = AudioListener.pause;
			ads.showIncentivized(AdNetwork.Vungle).each(f => f.onSuccess(w => watched = w));
			Assert.True(watched);
			Assert.True(paused);
			Assert.False(AudioListener.pause);
		}
	}
}
