using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Functional;
using LitJson;
using Store;
using UnityEngine;

/// <summary>
/// The player's saved progress. It is loaded when made (through ModelLocator) and written by
/// SaveState, as JSON in PlayerPrefs.
/// </summary>
public class Stats {
	/// <summary>The powers of Game.StartPower, in the order of the game's power panels.</summary>
	public static readonly string[] PowerupNames = { "slow_time", "slow_time_extra", "send_mouse_out", "change_size", "mouse_bait", "cat_bait" };
	public static readonly int[] PowerupPrices = { 100, 250, 200, 150, 150, 200 };

	/// <summary>The six power-ups, then the ShopScreen.ShopIcons items: four coin packs and the free coins.</summary>
	public static readonly string[] PowerupTitles = {
		"Slow Time", "Freeze Time", "Send Out", "Shrink", "Mouse Bait", "Cat Bait",
		"3000 coins", "11000 coins", "30000 coins", "100000 coins", "300 coins"
	};
	public static readonly string[] PowerupDescriptions = {
		"Mice walk at half speed for 5 seconds", "Mice crawl at a fifth of their speed for 10 seconds",
		"One mouse leaves the cheese", "Everyone shrinks to half size for 6 seconds",
		"Mice run to the bait for 8 seconds", "Cats run to the bait for 8 seconds",
		"No more ads", "No more ads", "No more ads", "No more ads", "Watch a video"
	};

	/// <summary>Total stars needed to open each world.</summary>
	public static readonly int[] NeedStars = { 0, 10, 25, 45, 70, 100 };

	/// <summary>Seconds between a win and its interstitial.</summary>
	public static float interstitialDelay = 1.5f;

	static readonly string[] cheeseColors = { "yellow", "orange", "white", "blue", "green", "red" };
	static readonly string[] tableColors = { "wood", "blue", "green", "red", "purple", "stone" };
	static readonly Color[] outlineColors = {
		new Color(0.8f, 0.6f, 0.1f), new Color(0.8f, 0.4f, 0.1f), new Color(0.7f, 0.7f, 0.6f),
		new Color(0.2f, 0.4f, 0.8f), new Color(0.3f, 0.6f, 0.2f), new Color(0.7f, 0.2f, 0.2f)
	};

	const string prefsKey = "stats";

	public int coins;
	public bool muted, adFree;
	public Dictionary<string, int> powerups = new Dictionary<string, int>();
	public Dictionary<int, int> cashUpgrades = new Dictionary<int, int>();
	State state = new State();

	/// <summary>The saved form; LitJson keys must be strings.</summary>
	class State {
		public int coins;
		public bool muted, adFree;
		public Dictionary<string, int> powerups = new Dictionary<string, int>();
		public Dictionary<string, int> cashUpgrades = new Dictionary<string, int>();
		public Dictionary<string, int> bestCuts = new Dictionary<string, int>();
		public Dictionary<string, int> stars = new Dictionary<string, int>();
		public List<string> gifts = new List<string>();
	}

	public Stats() {
		var saved = PlayerPrefs.GetString(prefsKey, "");
		if (saved != "") {
			state = JsonMapper.ToObject<State>(saved);
		}
		coins = state.coins;
		muted = state.muted;
		adFree = state.adFree;
		foreach (var name in PowerupNames) {
			powerups[name] = state.powerups.ContainsKey(name) ? state.powerups[name] : 0;
		}
		foreach (var pack in Data.COINS) {
			var key = pack.value.ToString();
			cashUpgrades[pack.value] = state.cashUpgrades.ContainsKey(key) ? state.cashUpgrades[key] : 0;
		}
	}

	public void SaveState() {
		state.coins = coins;
		state.muted = muted;
		state.adFree = adFree;
		state.powerups = new Dictionary<string, int>(powerups);
		state.cashUpgrades = cashUpgrades.ToDictionary(p => p.Key.ToString(), p => p.Value);
		PlayerPrefs.SetString(prefsKey, JsonMapper.ToJson(state));
		PlayerPrefs.Save();
	}

	static string Key(int world, int level) {
		return world + "-" + level;
	}

	/// <summary>itemId is 1-based: one more of that power-up, its price off the coins.</summary>
	public void buyPowerup(int itemId) {
		powerups[PowerupNames[itemId - 1]]++;
		coins -= PowerupPrices[itemId - 1];
	}

	/// <summary>
	/// Three stars up to maxForThreeStars cuts, two for up to two more, else one. The best cuts and
	/// stars are kept, which also opens the next level, and the coins are added and saved.
	/// </summary>
	public void LevelComplete(int world, int level, int cuts, out int stars, out int maxForThreeStars, out int coinsEarned) {
		maxForThreeStars = 2 + level / 5;
		stars = cuts <= maxForThreeStars ? 3 : cuts <= maxForThreeStars + 2 ? 2 : 1;
		var key = Key(world, level);
		if (!state.bestCuts.ContainsKey(key) || cuts < state.bestCuts[key]) {
			state.bestCuts[key] = cuts;
		}
		if (stars > GetLevelStars(world, level)) {
			state.stars[key] = stars;
		}
		coinsEarned = 10 * stars;
		coins += coinsEarned;
		SaveState();
	}

	/// <summary>-1 while locked, else the best cuts, 0 before the level is won.</summary>
	public int GetLevelData(int world, int level) {
		var key = Key(world, level);
		if (state.bestCuts.ContainsKey(key)) {
			return state.bestCuts[key];
		}
		var open = level == 1 || state.bestCuts.ContainsKey(Key(world, level - 1));
		return open ? 0 : -1;
	}

	public int GetLevelStars(int world, int level) {
		var key = Key(world, level);
		return state.stars.ContainsKey(key) ? state.stars[key] : 0;
	}

	/// <summary>-1 while the world is locked, else the stars won in it.</summary>
	public int GetWorldStars(int world) {
		if (TotalStars() < NeedStars[world - 1]) {
			return -1;
		}
		return state.stars.Where(p => p.Key.StartsWith(world + "-")).Sum(p => p.Value);
	}

	public int TotalStars() {
		return state.stars.Values.Sum();
	}

	/// <summary>
	/// A level's gift, given and saved once (every time with Settings.ALWAYS_GIFT): 2-1 brings the
	/// first power-up, 2-2 the coins that the shop tutorial after it needs to buy one.
	/// </summary>
	public Option<Tpl<string, int>> GetGiftName(int world, int level) {
		var key = Key(world, level);
		if (state.gifts.Contains(key) && !Settings.ALWAYS_GIFT) {
			return F.none<Tpl<string, int>>();
		}
		Tpl<string, int> gift;
		if (key == "2-1") {
			gift = F.t(PowerupNames[0], 1);
			powerups[PowerupNames[0]] += gift._2;
		} else if (key == "2-2") {
			gift = F.t("coin_1000", PowerupPrices[0]);
			coins += gift._2;
		} else {
			return F.none<Tpl<string, int>>();
		}
		if (!state.gifts.Contains(key)) {
			state.gifts.Add(key);
		}
		SaveState();
		return F.some(gift);
	}

	public static string CheeseColor(int world) {
		return cheeseColors[world - 1];
	}

	public static Color OutlineColor(int world) {
		return outlineColors[world - 1];
	}

	public static string TableColor(int world) {
		return tableColors[world - 1];
	}

	/// <summary>The sprite of the level's tutorial screen, or empty when it has none.</summary>
	public static string GetTutorialName(int world, int level) {
		return world == 3 && level == 1 ? "tutorial_cat" : string.Empty;
	}
}
