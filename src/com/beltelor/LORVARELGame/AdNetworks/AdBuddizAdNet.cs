using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.AdNetworks {
	class AdBuddizAdNet : BaseAdNetworkProvider {
		AdBuddizAdNet(
			IRxVal<bool> videoInterstitialShowing = null, BannerFns bannerFns = null, InterstitialFns interstitialFns = null, IncentivizedFns incentivizedFns = null
		) : base(AdNetwork.AdBuddiz, videoInterstitialShowing, bannerFns, interstitialFns, incentivizedFns) { }

		public static Option<IAdNetworkProvider> apply(LORVARELConfig config) {
			if (!config.adNetInterstitialsEnabled(_ => _.adbuddizEnabled)) return F.none<IAdNetworkProvider>();

			AdBuddiz.sdk.init(config.adBuddiz.appId);
			Log.debug("AdBuddiz initialized with app id " + config.adBuddiz.appId);
			return F.some<IAdNetworkProvider>(new AdBuddizAdNet(interstitialFns: interstitials(AdBuddiz.sdk)));
		}
	}
}
