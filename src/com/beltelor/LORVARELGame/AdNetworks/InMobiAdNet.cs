/*
 * Hands SdkAdNetwork.apply the config, the inmobiEnabled flag, inMobi settings and InMobi.sdk,
 * with banners and interstitials on, videos off.
 */
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.AdNetworks {
	static class InMobiAdNet {
		public static Option<IAdNetworkProvider> apply(LORVARELConfig config) {
			return SdkAdNetwork.apply(config, _ => _.inmobiEnabled, config.inMobi,
				AdNetwork.InMobi, InMobi.sdk, banners: true, interstitials: true, videos: false);
		}
	}
}
