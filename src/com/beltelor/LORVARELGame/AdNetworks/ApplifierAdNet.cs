/*
 * Hands SdkAdNetwork.apply the config, the applifierEnabled flag, applifier settings and
 * Applifier.sdk, with videos on and banners and interstitials off.
 */
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.AdNetworks {
	static class ApplifierAdNet {
		public static Option<IAdNetworkProvider> apply(LORVARELConfig config) {
			return SdkAdNetwork.apply(config, _ => _.applifierEnabled, config.applifier,
				AdNetwork.Applifier, Applifier.sdk, banners: false, interstitials: false, videos: true);
		}
	}
}
