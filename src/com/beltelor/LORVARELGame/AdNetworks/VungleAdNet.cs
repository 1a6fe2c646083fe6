using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.AdNetworks {
	class VungleAdNet : BaseAdNetworkProvider {
		VungleAdNet(
			IRxVal<bool> videoInterstitialShowing = null, BannerFns bannerFns = null, InterstitialFns interstitialFns = null, IncentivizedFns incentivizedFns = null
		) : base(AdNetwork.Vungle, videoInterstitialShowing, bannerFns, interstitialFns, incentivizedFns) { }

		public static Option<IAdNetworkProvider> apply(LORVARELConfig config) {
			if (!config.adNetInterstitialsEnabled(_ => _.vungleEnabled)) return F.none<IAdNetworkProvider>();

			Vungle.sdk.init(config.vungle.appId);
			Log.debug("Vungle initialized with app id " + config.vungle.appId);
			var showing = new RxVal<bool>(false);
			return F.some<IAdNetworkProvider>(new VungleAdNet(showing, incentivizedFns: videos(Vungle.sdk, showing)));
		}
	}
}
