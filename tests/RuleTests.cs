using System.Collections.Generic;
using System.Linq;
using System.Threading;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELLib.Configuration;
using UnityEngine;
using Views;
using Xunit;

namespace Cheese.Tests {
	/// <summary>The rules the jobs rest on, run in this process on the engine stand-in.</summary>
	public class RuleTests {
		/// <summary>
		/// Pairs a flat list of x, y values into points; an odd value at the end is dropped by the
		/// integer halving.
		/// </summary>
		static List<Vector2> Poly(params float[] xy) => Enumerable.Range(0, xy.Length / 2).Select(i => new Vector2(xy[2 * i], xy[2 * i + 1])).ToList();

		[Fact]
		public void GeometryMeetsAtEndsSignsAreasAndFindsConcaveInsides() {
			// Segments that touch at an end meet at that point, while parallel segments and
			// segments out of reach give null.
			Assert.Equal(new Vector2(1, 0), Geometry.Intersection(new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 0), new Vector2(1, 1)));
			Assert.Null(Geometry.Intersection(new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1)));
			Assert.Null(Geometry.Intersection(new Vector2(0, 0), new Vector2(1, 0), new Vector2(2, -1), new Vector2(2, 1)));
			// Steps of one straight swipe lie on one line and never cross.
			Vector2 a = new Vector2(-0.6f, 1.6f), d = new Vector2(0.1f, -0.3f);
			Assert.Null(Geometry.Intersection(a, a + d, a + d + d, a + d + d + d));
			var square = Poly(0, 0, 2, 0, 2, 2, 0, 2);
			// Counter-clockwise order gives a positive area, and the reversed order gives the
			// negative.
			Assert.Equal(4, Geometry.Area(square));
			square.Reverse();
			Assert.Equal(-4, Geometry.Area(square));
			// A U shape with a notch from x 1 to 2 above y 1: a point in the left arm is inside,
			// and a point in the notch is not.
			var u = Poly(0, 0, 3, 0, 3, 3, 2, 3, 2, 1, 1, 1, 1, 3, 0, 3);
			Assert.True(u.ContainsPoint(new Vector2(0.5f, 2)));
			Assert.False(u.ContainsPoint(new Vector2(1.5f, 2)));
			// The point (3,0) lies 1 past the segment's end, so the distance is 1, compared to 4
			// decimal places.
			Assert.Equal(1, Geometry.PointSegmentDistance(new Vector2(0, 0), new Vector2(2, 0), new Vector2(3, 0)), 4);
		}

		[Fact]
		public void StatsOpenLevelsAndWorldsKeepTheBestAndGiveGiftsOnce() {
			PlayerPrefs.SetString("stats", "");
			var stats = new Stats();
			Assert.Equal(0, stats.GetLevelData(1, 1));
			// Level 1-2 reads -1 until 1-1 is won, then reads 0 like the open 1-1.
			Assert.Equal(-1, stats.GetLevelData(1, 2));
			int stars, max, coins;
			stats.LevelComplete(1, 1, 3, out stars, out max, out coins);
			// Three slices earn 2 stars and 20 coins. A worse five-slice run earns 1 star but
			// keeps the best of 2, and the coin total reaches 30.
			Assert.Equal((2, 2, 20), (stars, max, coins));
			stats.LevelComplete(1, 1, 5, out stars, out max, out coins);
			Assert.Equal(1, stars);
			Assert.Equal(3, stats.GetLevelData(1, 1));
			Assert.Equal(2, stats.GetLevelStars(1, 1));
			Assert.Equal(0, stats.GetLevelData(1, 2));
			Assert.Equal(-1, stats.GetWorldStars(2));
			Assert.Equal(2, stats.GetWorldStars(1));
			Assert.Equal(30, stats.coins);

			// Each gift is given only once: a second request for 2-1 is empty. 2-2 gives 100
			// coins, so a fresh Stats reads back 130 coins and one slow_time from the saved
			// string.
			Assert.Equal("slow_time", stats.GetGiftName(2, 1).map(g => g._1).getOrElse(""));
			Assert.True(stats.GetGiftName(2, 1).isEmpty);
			Assert.Equal(100, stats.GetGiftName(2, 2).map(g => g._2).getOrElse(0));
			var reloaded = new Stats();
			Assert.Equal((130, 1), (reloaded.coins, reloaded.powerups["slow_time"]));
			Assert.Equal(2, reloaded.GetLevelStars(1, 1));
		}

		[Fact]
		public void TheConfigurationReadsDottedKeysAndRefusesWhatIsWrong() {
			// Ints also read as floats, but strings don't read as ints. Missing paths give empty
			// results, while get calls on the wrong type throw, as do a root array, truncated
			// text, an unknown network and an empty interstitials block.
			var c = Config.parse("{\"a\":{\"b\":{\"n\":3,\"f\":1.5,\"s\":\"x\",\"t\":true}},\"list\":[{\"k\":1},{\"k\":2}]}");
			Assert.Equal(3, c.optInt("a.b.n").getOrElse(0));
			Assert.Equal(1.5f, c.optFloat("a.b.f").getOrElse(0));
			Assert.Equal(3f, c.optFloat("a.b.n").getOrElse(0));
			Assert.True(c.optBool("a.b.t").getOrElse(false));
			Assert.True(c.optInt("a.b.s").isEmpty);
			Assert.True(c.optString("a.x.s").isEmpty);
			Assert.Equal("x", c.getSubConfig("a").getString("b.s"));
			Assert.Equal(2, c.optSubConfigList("list").map(l => l[1].optInt("k").getOrElse(0)).getOrElse(0));
			Assert.Throws<ConfigException>(() => c.getString("a.b.n"));
			Assert.Throws<ConfigException>(() => Config.parse("[1]"));
			Assert.Throws<ConfigException>(() => Config.parse("{\"a\":"));
			Assert.Throws<ConfigException>(() => new LORVARELConfig(Config.parse("{\"banner\":{\"ad-networks\":[\"nobody\"]}}")));
			Assert.Throws<ConfigException>(() => new LORVARELConfig(Config.parse("{\"interstitials\":{}}")));
		}

		[Fact]
		public void DialogsQueueAndOnlyCancellableOnesGiveWayToBack() {
			Main.root = new GameObject("Root").AddComponent<dfPanel>();
			Main.rootOverlay = new GameObject("Overlay").AddComponent<dfPanel>();
			var screen = new StoryScreen();
			// Lists the text of every label named Text under the main root, which shows which
			// dialog is open.
			string[] texts() => Main.root.GetComponentsInChildren<dfLabel>().Where(l => l.name == "Text").Select(l => l.Text).ToArray();
			screen.DialogBox("first");
			screen.DialogBox("second", cantCancel: true);
			var rate = false;
			screen.CustomDialogBox("RateDialog", () => { }).onSuccess(_ => rate = true);
			// Only the head of the queue shows. Back removes the cancellable first dialog but not
			// the cantCancel second one. No removes that one, and the queued custom dialog then
			// counts as succeeded.
			Assert.Equal(new[] { "first" }, texts());
			screen.ExecuteBackClick();
			Host.Step();
			Assert.Equal(new[] { "second" }, texts());
			screen.ExecuteBackClick();
			Host.Step();
			Assert.Equal(new[] { "second" }, texts());
			Assert.False(rate);
			screen.dialogNo();
			Host.Step();
			Assert.Empty(texts());
			Assert.True(rate);
			// Yes opens the next queued dialog too.
			screen.DialogBox("third", () => { });
			screen.DialogBox("fourth");
			// The first Yes is found under the overlay root and the next under the main root.
			Main.rootOverlay.Find<dfButton>("Yes").Tap();
			Host.Step();
			Assert.Equal(new[] { "third" }, texts());
			Main.root.Find<dfButton>("Yes").Tap();
			Host.Step();
			Assert.Equal(new[] { "fourth" }, texts());
		}

		[Fact]
		public void ConfiguredGuiRectsLetRightAndBottomWinAndSetAnchors() {
			var root = new GameObject("Root").AddComponent<dfPanel>();
			root.Size = new Vector2(480, 800);
			var logo = root.AddControl<dfSprite>();
			logo.name = "Logo";
			logo.Size = new Vector2(100, 100);
			var pause = root.AddControl<dfPanel>();
			pause.name = "Pause Screen";
			pause.Size = new Vector2(480, 800);
			var menu = pause.AddControl<dfButton>();
			menu.name = "Menu";
			menu.Size = new Vector2(200, 60);
			Helpers.GUIConfig(root);
			// Polls up to 100 times, 50 ms apart and one frame each time, until the configured
			// width of 300 has been applied.
			for (var i = 0; i < 100 && logo.Width != 300; i++) {
				Thread.Sleep(50);
				Host.Step();
			}
			// Centred: (480 − 300) / 2 = 90.
			Assert.Equal(new Vector3(90, 40), logo.RelativePosition);
			Assert.Equal(dfAnchorStyle.Top | dfAnchorStyle.CenterHorizontal, logo.Anchor);
			// Anchored to the bottom: y 620 plus the menu's height of 60 leaves 120 below it in
			// the 800-high pause screen.
			Assert.Equal(new Vector3(0, 620), menu.RelativePosition);
			Assert.Equal(dfAnchorStyle.Bottom | dfAnchorStyle.Left, menu.Anchor);
			// Without a logo, only the logo's entry is skipped.
			UnityEngine.Object.Destroy(logo.gameObject);
			Host.Step();
			menu.RelativePosition = Vector3.zero;
			Helpers.GUIConfig(root);
			// The second time, the menu gets its 620 back without any waiting.
			Assert.Equal(new Vector3(0, 620), menu.RelativePosition);
		}
	}
}
