using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.AdNetworks {
	class ChartboostAdNet : BaseAdNetworkProvider {
		ChartboostAdNet(
			IRxVal<bool> videoInterstitialShowing = null, BannerFns bannerFns = null, InterstitialFns interstitialFns = null, IncentivizedFns incentivizedFns = null
		) : base(AdNetwork.Chartboost, videoInterstitialShowing, bannerFns, interstitialFns, incentivizedFns) { }

		public static Option<IAdNetworkProvider> apply(LORVARELConfig config) {
			if (!config.adNetInterstitialsEnabled(_ => _.chartboostEnabled)) return F.none<IAdNetworkProvider>();

			Chartboost.sdk.init(config.chartboost.appId);
			Log.debug("Chartboost initialized with app id " + config.chartboost.appId);
			var showing = new RxVal<bool>(false);
			return F.some<IAdNetworkProvider>(new ChartboostAdNet(
				showing, interstitialFns: interstitials(Chartboost.sdk), incentivizedFns: videos(Chartboost.sdk, showing)
			));
		}
	}
}
