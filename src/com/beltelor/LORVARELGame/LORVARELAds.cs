/*
 * Declares the ad calls the game makes: showing and hiding a banner, plain, start, quit and
 * midgame interstitials, and incentivized ads whose outcome arrives as a Future.
 */
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame {
	public interface LORVARELAds {
		bool showBanner();
		void hideBanner();
		bool showInterstitial();
		Option<AdNetwork> isIncentivizedAvailable();
		Option<Future<bool>> showIncentivized(AdNetwork network);
		bool showStartInterstitial();
		bool showQuitInterstitial();
		bool startMidgameInterstitials();
		void stopMidgameInterstitials();
	}
}
