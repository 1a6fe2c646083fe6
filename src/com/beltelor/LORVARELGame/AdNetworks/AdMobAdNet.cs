/*
 * Offers AdMob with banners and interstitials but no videos, when the configuration enables it.
 */
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.AdNetworks {
	static class AdMobAdNet {
		public static Option<IAdNetworkProvider> apply(LORVARELConfig config) {
			return SdkAdNetwork.apply(config, _ => _.admobEnabled, config.admob,
				AdNetwork.AdMob, AdMob.sdk, banners: true, interstitials: true, videos: false);
		}
	}
}
