using System.Linq;
using com.beltelor.LORVARELGame;
using Xunit;
using static Cheese.Tests.Session;

namespace Cheese.Tests {
	public class StartTests {
		[Fact]
		public void StartUpLoadsTheConfigurationAndEveryEnabledNetwork() {
			var output = Play("wait 0.5\nshow");
			Assert.Contains("  More Games", Shows(output)[0]);
			Assert.Contains("  Rate", Shows(output)[0]);
			Assert.Contains("Configuration loaded from " + LORVARELSettings.configurationUrls[0], output);
			foreach (var line in new[] { "AdMob banners initialized.", "AdMob interstitials initialized.", "Chartboost incentivized initialized.",
				"Vungle incentivized initialized.", "AdColony interstitials initialized." })
				Assert.Contains(line, output);
			Assert.DoesNotContain("AppLovin", output);
		}

		[Fact]
		public void TheStartScreenPlaysOpensTheShopMutesLinksAndQuits() {
			var folder = Folder();
			var output = Play("wait 0.5\nclick Sound\nclick Rate\nclick More Games\nclick Logo\nshow\nclick Seed\nshow\n" +
				"click Shop\nshow\nback\nclick Play\nshow\nback\nback", folder);
			var shows = Shows(output);
			Assert.Contains("Sound: sprite no_sound_button", shows[0]);
			Assert.Contains("Open URL: https://store.example/apps/rate", output);
			Assert.Contains("Open URL: https://games.example/more", output);
			Assert.Contains("[ ] Seed", shows[0]);
			Assert.Contains("[x] Seed", shows[1]);
			Assert.StartsWith("Screen: ShopScreen", shows[2]);
			Assert.StartsWith("Screen: WorldSelectScreen", shows[3]);
			Assert.Contains("Show quit interstitial:Some(0)", output);
			Assert.EndsWith("The game quit.\n", output);

			Assert.Contains("Sound: sprite no_sound_button", Shows(Play("show", folder))[0]);
		}

		[Fact]
		public void TheConfigurationUrlsAreTriedInTurn() {
			var output = Play("wait 1\nshow", proxy: "http://127.0.0.1:" + FailingFirstProxy());
			Assert.Contains("Configuration from " + LORVARELSettings.configurationUrls[0] + " failed: 503", output);
			Assert.Contains("Configuration loaded from " + LORVARELSettings.configurationUrls[1], output);
			Assert.Contains("  Rate", Shows(output)[0]);
		}
	}
}
