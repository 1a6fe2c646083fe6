using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.AdNetworks {
	class ApplifierAdNet : BaseAdNetworkProvider {
		ApplifierAdNet(
			IRxVal<bool> videoInterstitialShowing = null, BannerFns bannerFns = null, InterstitialFns interstitialFns = null, IncentivizedFns incentivizedFns = null
		) : base(AdNetwork.Applifier, videoInterstitialShowing, bannerFns, interstitialFns, incentivizedFns) { }

		public static Option<IAdNetworkProvider> apply(LORVARELConfig config) {
			if (!config.adNetInterstitialsEnabled(_ => _.applifierEnabled)) return F.none<IAdNetworkProvider>();

			Applifier.sdk.init(config.applifier.appId);
			Log.debug("Applifier initialized with app id " + config.applifier.appId);
			var showing = new RxVal<bool>(false);
			return F.some<IAdNetworkProvider>(new ApplifierAdNet(showing, incentivizedFns: videos(Applifier.sdk, showing)));
		}
	}
}
