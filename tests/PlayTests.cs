/*
 * Plays levels through scripted sessions and checks the dumps and log lines: cut areas, wins and
 * saved progress, mice, obstacles, taps, pause, power-ups, the rate prompt, analytics views and
 * the level data. Outline and Area turn a dump's cheese outline into its area, and Near compares
 * that area within a tolerance, since cuts land only roughly where swiped. Progress, AllOpen and
 * Folder seed saved state so a test can start on any level. Reusing one folder across two Play
 * calls carries progress from one run into the next.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Cheese.Tests.Session;

namespace Cheese.Tests {
	public class PlayTests {
		// Level 1-1: a 456x608 pixel slab with its mouse near the top left; two cuts win it.
		static void Near(float expected, float actual, float tolerance) => Assert.InRange(actual, expected - tolerance, expected + tolerance);

		/// <summary>
		/// Wins 1-1 in two cuts, a vertical swipe down the middle and a horizontal one across the
		/// left half, then shows the win screen; other tests append their own steps to it.
		/// </summary>
		internal const string winOneOne = "click Play\nclick 1\nclick 1\nswipe 240 760 240 80\nswipe 0 492 270 492\nwait 3\nshow\n";

		[Fact]
		public void CuttingAwayTheFreeCheeseWinsTheLevelAndGoesOn() {
			var output = Play("click Play\nclick 1\nclick 1\nshow\nswipe 240 760 240 80\nwait 1.5\nshow\nswipe 0 492 270 492\nwait 3\nshow\nclick Next\nshow");
			var shows = Shows(output);
			Assert.Contains("Overlay Text: \"Cut the Cheese!\"", shows[0]);
			Assert.Contains("finger Cut at", shows[0]);
			Assert.Contains("texture cheese_yellow_diffuse", shows[0]);
			// The whole slab is 456 × 608 = 277,248; after the first cut, half of it, 228 × 608 =
			// 138,624, is left.
			Near(456 * 608, Area(Outline(shows[0])), 1000);
			Near(228 * 608, Area(Outline(shows[1])), 1000);
			Assert.Matches("Progress Bar: value 0.6[56]", shows[1]);
			// Two slices win with three stars and 30 coins, and no max-slices line appears.
			Assert.Contains("  Win Screen", shows[2]);
			Assert.Contains("Coins: \"30\"", shows[2]);
			Assert.Contains("Slice count: \"2\"", shows[2]);
			Assert.DoesNotContain("Max Slices", shows[2]);
			Assert.Equal(3, Regex.Matches(shows[2], "Star \\d: sprite star_big\n").Count);
			// Next leads on to 1-2.
			Assert.Contains("Overlay Text: \"Cut the Cheese!!!\"", shows[3]);
			Assert.Contains("view Game 1-2", output);
		}

		[Fact]
		public void AMouseBouncesOffACutEdge() {
			// The mouse of 1-1 is right of the cut when it is made, then heads left for the cut edge.
			var shows = Shows(Play("click Play\nclick 1\nclick 1\nwait 7.5\nswipe 300 760 300 80\nwait 10\nshow\nwait 2.5\nshow"));
			// Reads the mouse's x from each dump; it must differ between 10 s and 12.5 s after the
			// cut, so the mouse has not stayed at the edge.
			string x(string show) => Regex.Match(show, @"mouse type 1 at \((\d+),").Groups[1].Value;
			Assert.NotEqual(x(shows[0]), x(shows[1]));
		}

		[Fact]
		public void ProgressIsSavedAcrossARestart() {
			var folder = Folder();
			Play(winOneOne, folder);
			// This run uses the same folder as the winning run, so 1-1 shows its three stars,
			// level 2 is open and level 3 is dimmed.
			var show = Shows(Play("click Play\nclick 1\nshow", folder))[0];
			Assert.Equal(3, Regex.Matches(show, "  Star \\d").Count);
			Assert.Contains("  2\n", show);
			Assert.Contains("  3: opacity 0.3", show);
		}

		[Fact]
		public void ACutThroughAMouseMarksItAndRestartsTheLevel() {
			// A swipe at x = 92 crosses the mouse of 1-1. The dump shows an X and no hint, and 1.2
			// s later the level starts over at full area.
			var output = Play("click Play\nclick 1\nclick 1\nswipe 92 760 92 80\nshow\nwait 1.2\nshow");
			var shows = Shows(output);
			Assert.Contains("Mouse on cut path", output);
			Assert.Contains("X at", shows[0]);
			Assert.DoesNotContain("Overlay Text", shows[0]);
			Assert.Contains("Overlay Text: \"Cut the Cheese!\"", shows[1]);
			Near(456 * 608, Area(Outline(shows[1])), 1000);
		}

		[Fact]
		public void CutsThatPartMiceOrCrossSeveralArmsFollowTheRules() {
			// Level 1-2 is a U with a mouse on each end of its bar.
			var output = Play("click Play\nclick 1\nclick 2\nswipe 240 780 240 400\nwait 1.2\nshow\nswipe -20 264 500 264\nwait 1.5\nshow",
				Folder(Progress(won: "1-1:3")));
			var shows = Shows(output);
			Assert.Contains("Mouses on different sizes", output);
			// The vertical cut logs the mice message and leaves about 95000 × 1.52² ≈ 219,488; the
			// horizontal cut leaves about 75000 × 1.52² ≈ 173,280.
			Near(95000 * 1.52f * 1.52f, Area(Outline(shows[0])), 2000);
			// Both arms are cut off at once, one piece per crossing pair.
			Near(75000 * 1.52f * 1.52f, Area(Outline(shows[1])), 2000);
		}

		[Fact]
		public void AnObstacleStopsACut() {
			// Level 6-1: two walls across the middle, a mouse that eats them below.
			var output = Play("click Play\nclick 6\nclick 1\nswipe 300 780 300 80\nshow\nwait 1.5\nshow\nswipe 420 780 420 80\nwait 1.5\nshow",
				Folder(AllOpen()));
			var shows = Shows(output);
			// The swipe stays stopped while held: no new cut at the second wall, no tap on the mouse.
			Assert.Single(Regex.Matches(shows[0], "X at"));
			Assert.Contains("mouse3 type 3", shows[0]);
			Near(456 * 608, Area(Outline(shows[1])), 1000);
			// The second swipe, at x = 420, does cut, and the area drops by more than 10,000.
			Assert.True(Area(Outline(shows[2])) < 456 * 608 - 10000);
			Assert.DoesNotContain("Mouse on cut path", output);
		}

		[Fact]
		public void TappingCharactersTurnsJumpsAndEatsAndClearsTheHints() {
			// Visits four levels, returning through Pause, Menu and back between them: the rotate
			// hint of 1-7, the jump hint of 4-1, the eat hint of 6-1 and the tutorial screen of
			// 3-1. A swipe whose two ends are equal acts as a tap.
			var output = Play("click Play\nclick 1\nclick 7\nshow\nswipe 240 416 240 416\nshow\nclick Pause\nclick Menu\nback\n" +
				"click 4\nclick 1\nshow\nswipe 240 416 240 416\nshow\nclick Pause\nclick Menu\nback\n" +
				"click 6\nclick 1\nshow\nswipe 240 234 240 234\nshow\nclick Pause\nclick Menu\nback\n" +
				"click 3\nclick 1\nshow\nclick Tutorial Screen/Sprite\nshow", Folder(AllOpen()));
			var shows = Shows(output);
			Assert.Contains("Overlay Text: \"Tap mouse to rotate\"", shows[0]);
			Assert.Contains("finger Point at", shows[0]);
			Assert.DoesNotContain("Overlay Text", shows[1]);
			Assert.Contains("Overlay Text: \"Tap to jump\"", shows[2]);
			Assert.DoesNotContain("Overlay Text", shows[3]);
			Assert.Contains("Overlay Text: \"Tap to eat\"", shows[4]);
			Assert.Contains("mouse3 type 3", shows[4]);
			// The tap changes the 6-1 mouse from type 3 to type 1.
			Assert.Contains("mouse3 type 1", shows[5]);
			Assert.Contains("Sprite: sprite tutorial_cat", shows[6]);
			Assert.DoesNotContain("Tutorial Screen", shows[7]);
		}

		[Fact]
		public void PauseFreezesPlayAndLeadsToResumeRestartAndMenu() {
			// While paused, the mouse stays put for a second, and after Resume it moves. Back
			// opens the pause screen and a second back closes it. Sound mutes the music, Restart
			// brings back the first hint, and Menu returns to Level Select.
			var output = Play("click Play\nclick 1\nclick 1\nclick Pause\nshow\nwait 1\nshow\nclick Resume\nwait 1\nshow\n" +
				"back\nshow\nback\nshow\nclick Pause\nclick Pause Screen/Sound\nshow\nclick Pause Screen/Restart\nshow\nclick Pause\nclick Menu\nshow");
			var shows = Shows(output);
			string mouse(string show) => Regex.Match(show, "mouse type 1 at .*").Value;
			Assert.Contains("Resume: \"Resume\"", shows[0]);
			Assert.Equal(mouse(shows[0]), mouse(shows[1]));
			Assert.NotEqual(mouse(shows[1]), mouse(shows[2]));
			Assert.Contains("Pause Screen", shows[3]);
			Assert.DoesNotContain("Pause Screen", shows[4]);
			Assert.Contains("music Monkeys Spinning Monkeys", shows[4]);
			Assert.Contains("Sound: sprite no_sound_button", shows[5]);
			Assert.DoesNotContain("music", shows[5]);
			Assert.Contains("Overlay Text: \"Cut the Cheese!\"", shows[6]);
			Assert.DoesNotContain("Pause Screen", shows[6]);
			Assert.StartsWith("Screen: LevelSelectScreen", shows[7]);
		}
	}
}

namespace Cheese.Tests {
	public class PowerTests {
		[Fact]
		public void EachPowerUpWorksOnceItsRuleAllowsAndTheChestOpensTheShop() {
			// A refused power leaves the panel open; a used one closes it.
			var output = Play("click Play\nclick 1\nclick 2\nshow\nclick Power\nclick 2\nwait 0.5\nshow\nclick Power\nclick 2\nclick 0\n" +
				"click Power\nclick 1\nclick 3\nclick Power\nclick 4\nclick Power\nclick 5\nclick 6\nshow\nback\nshow",
				Folder(Progress(won: "1-1:3", powerups: "slow_time:1 slow_time_extra:1 send_mouse_out:2 change_size:1 mouse_bait:1 cat_bait:1")));
			var shows = Shows(output);
			// Joins every log line that reports a use of the named power, so an empty result means
			// the power was never used.
			string events(string name) => string.Join(",", output.Split('\n').Where(l => l.Contains("event Use powerup/" + name + "/")));
			// Splitting on a text found n times gives n + 1 parts: two mice on 1-2 at first, one
			// after the power sends one out.
			Assert.Equal(2, shows[0].Split("mouse type 1").Length - 1);
			Assert.Equal(1, shows[1].Split("mouse type 1").Length - 1);
			// Tried twice but logged once, so the second try was refused.
			Assert.Single(events("send_mouse_out").Split(','));
			Assert.NotEmpty(events("slow_time"));
			Assert.Empty(events("slow_time_extra"));
			Assert.NotEmpty(events("change_size"));
			Assert.NotEmpty(events("mouse_bait"));
			Assert.Empty(events("cat_bait"));
			// The chest opens the shop over the game, and back closes it again.
			Assert.StartsWith("Screen: GameScreen\n  ShopScreen", shows[2]);
			Assert.StartsWith("Screen: GameScreen\n  GameScreen", shows[3]);
		}

		[Fact]
		public void ABaitPlacedAfterACutTookTheFirstKeepsItsOwnTime() {
			// The first bait (left low on 1-1) goes with the cut; the second comes 2.5 s later.
			var shows = Shows(Play("click Play\nclick 1\nclick 1\nclick Power\nclick 4\nwait 0.5\nswipe 0 600 480 120\nwait 1.5\n" +
				"show\nclick Power\nclick 4\nwait 5.7\nshow", Folder(Progress(won: "1-1:3", powerups: "mouse_bait:2"))));
			// The first bait is gone by the first show, while the second is still on the board 5.7
			// s after being placed.
			Assert.DoesNotContain("mouse_bait at", shows[0]);
			Assert.Contains("mouse_bait at", shows[1]);
		}

		[Fact]
		public void EveryLevelOnOfferHasItsOutline() {
			var levels = new LevelReader().levels;
			// Six worlds of 15 levels give 90 names, from 1-1 to 6-15. Each needs a path whose
			// Color is #000000, and the level's name is the failure message.
			foreach (var name in from w in Enumerable.Range(1, 6) from l in Enumerable.Range(1, 15) select w + "-" + l)
				Assert.True(levels.ContainsKey(name) && levels[name].SelectSingleNode("./path[@Color='#000000']") != null, name);
		}

		[Fact]
		public void AfterThreeWinsTheRatePromptAsksOnceAndOpensTheStore() {
			// Setting rate-wins to 2 makes the 1-1 win the third. After Yes the store opens, the
			// prompt does not come back, and the log must also record a manual interstitial time.
			var output = Play(PlayTests.winOneOne + "wait 1.5\nshow\nclick Yes\nshow", Folder(prefs: "\"rate-wins\": \"2\""));
			var shows = Shows(output);
			Assert.Contains("Text: \"Enjoying the game? Please rate it!\"", shows[1]);
			Assert.Contains("No: \"No, thanks\"", shows[1]);
			Assert.Contains("Open URL: https://store.example/apps/rate", output);
			Assert.DoesNotContain("Enjoying", shows[2]);
			Assert.Contains("Last manual interstitial shown at", output);
		}

		[Fact]
		public void ScreensAndActionsAreReportedToAnalytics() {
			var output = Play("wait 0.5\nclick Play\nclick 1\nclick 1\nclick Pause\nclick Menu");
			var views = output.Split('\n').Where(l => l.Contains("[Analytics SDK] view")).ToArray();
			// Assumes each line begins with "[Analytics SDK] view ", whose 15 + 1 + 4 + 1 = 21
			// characters Substring(21) drops, leaving only the view name.
			Assert.Equal(new[] { "Start", "World Select", "Level Select 1", "Game 1-1", "Level Select 1" }, views.Select(v => v.Substring(21)));
			Assert.Contains("event ad-network/init/adcolony", output);
		}
	}
}
