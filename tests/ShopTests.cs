/*
 * Drives the shop through Session.Play with a saved folder and checks the coin totals in each show
 * and the purchase events in the whole output. Starting from 120 coins, item 1 takes the total to
 * 20, item 2 leaves it at 20, item 7 ends in a failure dialog, and item 11 brings it to 320 with
 * no dialog.
 */
using System.Linq;
using Xunit;
using static Cheese.Tests.Session;

namespace Cheese.Tests {
	public class ShopTests {
		[Fact]
		public void PowerUpsAreBoughtWithCoinsPacksAnswerUnpaidAndVideosPay() {
			var output = Play("wait 0.5\nclick Shop\nclick 1\nshow\nclick 2\nshow\nclick 7\nshow\nclick No\nclick 11\nshow",
				Folder(Progress(coins: 120)));
			var shows = Shows(output);
			// 120 - 100 = 20 after the first buy, with one of that power-up now owned.
			Assert.Contains("Current coins: \"20\"", shows[0]);
			Assert.Contains("Ammount: \"x1\"", shows[0]);
			Assert.Contains("event Buy powerup/slow_time", output);
			Assert.Contains("Current coins: \"20\"", shows[1]);
			Assert.DoesNotContain("event Buy powerup/slow_time_extra", output);
			Assert.Contains("Text: \"Your purchase has failed. Please try again later\"", shows[2]);
			Assert.Contains("purchaseConsumableProduct " + Store.Data.COINS[0].id, output);
			Assert.DoesNotContain("Dialog", shows[3]);
			Assert.Contains("Current coins: \"320\"", shows[3]);
		}

		[Fact]
		public void GiftsGiveAPowerUpAndCoinsAndGuideTheirUse() {
			var output = Play("click Play\nclick 2\nclick 1\nwait 3.5\nshow\nclick Pause\nclick 1\nshow\nclick Power\nclick 0\nwait 0.5\n" +
				"click Pause\nclick Menu\nclick 2\nwait 3.5\nclick Power\nclick 6\nclick 2\nshow\nclick 1\nshow\nback\nwait 0.2\nshow",
				Folder(AllOpen(gifts: "")));
			var shows = Shows(output);
			Assert.Contains("Gift Count: \"x1\"", shows[0]);
			Assert.DoesNotContain("Pause Screen", shows[1]);
			Assert.Contains("event Use powerup/slow_time/2-1", output);
			Assert.Contains("Current coins: \"100\"", shows[2]);
			Assert.Contains("Current coins: \"0\"", shows[3]);
			Assert.StartsWith("Screen: GameScreen\n  GameScreen", shows[4]);
		}
	}
}
