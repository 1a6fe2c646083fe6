using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.AdNetworks {
	class AppLovinAdNet : BaseAdNetworkProvider {
		AppLovinAdNet(
			IRxVal<bool> videoInterstitialShowing = null, BannerFns bannerFns = null, InterstitialFns interstitialFns = null, IncentivizedFns incentivizedFns = null
		) : base(AdNetwork.AppLovin, videoInterstitialShowing, bannerFns, interstitialFns, incentivizedFns) { }

		public static Option<IAdNetworkProvider> apply(LORVARELConfig config) {
			if (!config.adNetInterstitialsEnabled(_ => _.applovinEnabled)) return F.none<IAdNetworkProvider>();

			AppLovin.sdk.init(config.appLovin.appId);
			Log.debug("AppLovin initialized with app id " + config.appLovin.appId);
			var showing = new RxVal<bool>(false);
			return F.some<IAdNetworkProvider>(new AppLovinAdNet(
				showing, banners(AppLovin.sdk), interstitials(AppLovin.sdk), videos(AppLovin.sdk, showing)
			));
		}
	}
}
