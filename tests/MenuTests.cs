/*
 * Plays menu scripts through Session.Play and checks the screen dumps that each show command
 * prints, which Shows picks out of the output. Folder and Progress seed the saved level stars, so
 * each test starts with a known set of worlds and levels open.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Cheese.Tests.Session;

namespace Cheese.Tests {
	public class MenuTests {
		[Fact]
		public void WorldSelectOpensOnlyTheWorldsTheStarsAllow() {
			// Stars of 3 + 3 + 3 + 1 make the total of 10. That opens world 2 but not world 3,
			// which needs 25, so clicking 3 stays on World Select while clicking 2 opens its
			// levels.
			var output = Play("click Play\nshow\nclick 3\nshow\nclick 2\nshow", Folder(Progress(won: "1-1:3 1-2:3 1-3:3 1-4:1")));
			var shows = Shows(output);
			Assert.Contains("Total Stars: \"Total: 10\"", shows[0]);
			Assert.Contains("Background: sprite world_select2\n", shows[0]);
			Assert.Contains("Background: sprite world_select3 - locked", shows[0]);
			Assert.Contains("Need Stars: \"25\"", shows[0]);
			Assert.Equal(4, Regex.Matches(shows[0], "- locked").Count);
			Assert.StartsWith("Screen: WorldSelectScreen", shows[1]);
			Assert.StartsWith("Screen: LevelSelectScreen", shows[2]);
			Assert.Contains("view Level Select 2", output);
		}

		[Fact]
		public void LevelSelectShowsStarsLocksAndTheStoryOfWorldOne() {
			// Stars of 3 + 2 + 3 + 3 give 11 star sprites on world 1. Level 5 is open and level 6
			// is dimmed, so clicking 6 stays put. World 2 has no story button and a different
			// table.
			var output = Play("click Play\nclick 1\nshow\nclick 6\nshow\nback\nclick 2\nshow",
				Folder(Progress(won: "1-1:3 1-2:2 1-3:3 1-4:3")));
			var shows = Shows(output);
			Assert.Equal(11, Regex.Matches(shows[0], "  Star \\d").Count);
			Assert.Contains("  5\n", shows[0]);
			Assert.Contains("  6: opacity 0.3", shows[0]);
			Assert.Contains("Story: sprite story_button", shows[0]);
			Assert.Contains("  table table_wood\n", shows[0]);
			Assert.StartsWith("Screen: LevelSelectScreen", shows[1]);
			Assert.Contains("view Level Select 2", output);
			Assert.DoesNotContain("Story", shows[2]);
			Assert.Contains("  table table_blue\n", shows[2]);
		}

		[Fact]
		public void TheStoryPlaysItsSlidesAndReturns() {
			// The slide changes by 3.6 s and again on a tap, and 7 s later the story ends back on
			// Level Select.
			var output = Play("click Play\nclick 1\nclick Story\nshow\nwait 3.6\nshow\nclick Display\nwait 0.2\nshow\nwait 7\nshow");
			var shows = Shows(output);
			Assert.Contains("Display: sprite story_1", shows[0]);
			Assert.Contains("Display: sprite story_2", shows[1]);
			Assert.Contains("Display: sprite story_3", shows[2]);
			Assert.StartsWith("Screen: LevelSelectScreen", shows[3]);
		}
	}
}
