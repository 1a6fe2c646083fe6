/*
 * Runs the example host from fresh and reused folders and checks the start screen, the
 * configuration load and its fallback to the next URL, the networks set up at start, and the quit
 * path. Each test reads its results from the printed shows and the full output.
 */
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
			// Of the networks, the five lines above must all appear, and no AppLovin line may.
			Assert.DoesNotContain("AppLovin", output);
		}

		[Fact]
		public void TheStartScreenPlaysOpensTheShopMutesLinksAndQuits() {
			// The folder is kept for the second Play below, so the mute from the first run still
			// shows at the start of the second.
			var folder = Folder();
			var output = Play("wait 0.5\nclick Sound\nclick Rate\nclick More Games\nclick Logo\nshow\nclick Seed\nshow\n" +
				"click Shop\nshow\nback\nclick Play\nshow\nback\nback\nwait 1.5", folder);
			var shows = Shows(output);
			Assert.Contains("Sound: sprite no_sound_button", shows[0]);
			Assert.Contains("Open URL: https://store.example/apps/rate", output);
			Assert.Contains("Open URL: https://games.example/more", output);
			Assert.Contains("[ ] Seed", shows[0]);
			Assert.Contains("[x] Seed", shows[1]);
			Assert.StartsWith("Screen: ShopScreen", shows[2]);
			Assert.StartsWith("Screen: WorldSelectScreen", shows[3]);
			// The quit waits for the quit interstitial's delay of one second.
			var quit = output.IndexOf("Show quit interstitial:Some(1)");
			Assert.Matches("Trying to select Ad Network for interstitial|Last interstitial shown at", output.Substring(quit));
			Assert.EndsWith("The game quit.\n", output);

			shows = Shows(Play("show\nclick Play\nclick 1\nback\nback\nclick Sound\nshow", folder));
			Assert.Contains("Sound: sprite no_sound_button", shows[0]);
			// Clicking Sound again in the second run unmutes, so a music line appears.
			Assert.Contains("music Monkeys Spinning Monkeys", shows[1]);
		}

		[Fact]
		public void TheConfigurationUrlsAreTriedInTurn() {
			// The proxy answers 503 with an empty body to a request line containing //1. and sends
			// stubs/config.json otherwise.
			var output = Play("wait 1\nshow", proxy: "http://127.0.0.1:" + FailingFirstProxy());
			Assert.Contains("Configuration from " + LORVARELSettings.configurationUrls[0] + " failed: 503", output);
			Assert.Contains("Configuration loaded from " + LORVARELSettings.configurationUrls[1], output);
			Assert.Contains("  Rate", Shows(output)[0]);
		}
	}
}
