/*
 * Hands SdkAdNetwork.apply the config, the revmobEnabled flag, revMob settings and RevMob.sdk,
 * with banners and interstitials on, videos off.
 */
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.AdNetworks {
	static class RevMobAdNet {
		public static Option<IAdNetworkProvider> apply(LORVARELConfig config) {
			return SdkAdNetwork.apply(config, _ => _.revmobEnabled, config.revMob,
				AdNetwork.RevMob, RevMob.sdk, banners: true, interstitials: true, videos: false);
		}
	}
}
