/*
 * Hands SdkAdNetwork.apply the config, the vungleEnabled flag, vungle settings and Vungle.sdk,
 * with videos on and banners and interstitials off.
 */
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.AdNetworks {
	static class VungleAdNet {
		public static Option<IAdNetworkProvider> apply(LORVARELConfig config) {
			return SdkAdNetwork.apply(config, _ => _.vungleEnabled, config.vungle,
				AdNetwork.Vungle, Vungle.sdk, banners: false, interstitials: false, videos: true);
		}
	}
}
