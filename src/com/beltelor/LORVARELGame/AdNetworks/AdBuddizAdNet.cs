/*
 * Offers AdBuddiz as an interstitial-only network, set up with its app id, when the configuration
 * enables it.
 */
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.AdNetworks {
	static class AdBuddizAdNet {
		public static Option<IAdNetworkProvider> apply(LORVARELConfig config) {
			return SdkAdNetwork.apply(config, _ => _.adbuddizEnabled, config.adBuddiz,
				AdNetwork.AdBuddiz, AdBuddiz.sdk, banners: false, interstitials: true, videos: false);
		}
	}
}
