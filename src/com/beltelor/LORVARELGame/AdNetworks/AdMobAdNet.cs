using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.AdNetworks {
	class AdMobAdNet : BaseAdNetworkProvider {
		AdMobAdNet(
			IRxVal<bool> videoInterstitialShowing = null, BannerFns bannerFns = null, InterstitialFns interstitialFns = null, IncentivizedFns incentivizedFns = null
		) : base(AdNetwork.AdMob, videoInterstitialShowing, bannerFns, interstitialFns, incentivizedFns) { }

		public static Option<IAdNetworkProvider> apply(LORVARELConfig config) {
			if (!config.adNetInterstitialsEnabled(_ => _.admobEnabled)) return F.none<IAdNetworkProvider>();

			AdMob.sdk.init(config.admob.appId);
			Log.debug("AdMob initialized with app id " + config.admob.appId);
			return F.some<IAdNetworkProvider>(new AdMobAdNet(bannerFns: banners(AdMob.sdk), interstitialFns: interstitials(AdMob.sdk)));
		}
	}
}
