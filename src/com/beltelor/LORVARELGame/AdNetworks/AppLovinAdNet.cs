/*
 * Hands SdkAdNetwork.apply the config, the applovinEnabled flag, appLovin settings and
 * AppLovin.sdk, with banners, interstitials and videos all set true.
 */
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.AdNetworks {
	static class AppLovinAdNet {
		public static Option<IAdNetworkProvider> apply(LORVARELConfig config) {
			return SdkAdNetwork.apply(config, _ => _.applovinEnabled, config.appLovin,
				AdNetwork.AppLovin, AppLovin.sdk, banners: true, interstitials: true, videos: true);
		}
	}
}
