using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.AdNetworks {
	class RevMobAdNet : BaseAdNetworkProvider {
		RevMobAdNet(
			IRxVal<bool> videoInterstitialShowing = null, BannerFns bannerFns = null, InterstitialFns interstitialFns = null, IncentivizedFns incentivizedFns = null
		) : base(AdNetwork.RevMob, videoInterstitialShowing, bannerFns, interstitialFns, incentivizedFns) { }

		public static Option<IAdNetworkProvider> apply(LORVARELConfig config) {
			if (!config.adNetInterstitialsEnabled(_ => _.revmobEnabled)) return F.none<IAdNetworkProvider>();

			RevMob.sdk.init(config.revMob.appId);
			Log.debug("RevMob initialized with app id " + config.revMob.appId);
			return F.some<IAdNetworkProvider>(new RevMobAdNet(bannerFns: banners(RevMob.sdk), interstitialFns: interstitials(RevMob.sdk)));
		}
	}
}
