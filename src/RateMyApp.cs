using System;
using com.beltelor.LORVARELGame;
using UnityEngine;

/// <summary>Asks once, after a few wins, for a rating in the store.</summary>
public static class RateMyApp {
	const int winsBeforeAsking = 3;

	/// <summary>after runs once the player has answered, or at once when nothing is asked.</summary>
	public static void showRate(Action after) {
		var wins = PlayerPrefs.GetInt("rate-wins") + 1;
		PlayerPrefs.SetInt("rate-wins", wins);
		var ask = wins >= winsBeforeAsking && PlayerPrefs.GetInt("rate-asked") == 0;
		if (ask) {
			PlayerPrefs.SetInt("rate-asked", 1);
		}
		PlayerPrefs.Save();
		if (!ask) {
			after();
			return;
		}
		Main.sm.currentScreen.CustomDialogBox("RateDialog", () => {
			LORVARELGame.instance.configuration.onSuccess(cfg => cfg.links.rate.each(Application.OpenURL));
			after();
		}, after);
	}
}
