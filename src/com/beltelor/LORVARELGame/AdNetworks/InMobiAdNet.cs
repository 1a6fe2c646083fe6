using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.AdNetworks {
	class InMobiAdNet : BaseAdNetworkProvider {
		InMobiAdNet(
			IRxVal<bool> videoInterstitialShowing = null, BannerFns bannerFns = null, InterstitialFns interstitialFns = null, IncentivizedFns incentivizedFns = null
		) : base(AdNetwork.InMobi, videoInterstitialShowing, bannerFns, interstitialFns, incentivizedFns) { }

		public static Option<IAdNetworkProvider> apply(LORVARELConfig config) {
			if (!config.adNetInterstitialsEnabled(_ => _.inmobiEnabled)) return F.none<IAdNetworkProvider>();

			InMobi.sdk.init(config.inMobi.appId);
			Log.debug("InMobi initialized with app id " + config.inMobi.appId);
			return F.some<IAdNetworkProvider>(new InMobiAdNet(bannerFns: banners(InMobi.sdk), interstitialFns: interstitials(InMobi.sdk)));
		}
	}
}
