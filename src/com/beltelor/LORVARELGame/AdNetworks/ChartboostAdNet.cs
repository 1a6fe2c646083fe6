/*
 * Hands SdkAdNetwork.apply the config, the chartboostEnabled flag, chartboost settings and
 * Chartboost.sdk, with interstitials and videos on and banners off.
 */
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.AdNetworks {
	static class ChartboostAdNet {
		public static Option<IAdNetworkProvider> apply(LORVARELConfig config) {
			return SdkAdNetwork.apply(config, _ => _.chartboostEnabled, config.chartboost,
				AdNetwork.Chartboost, Chartboost.sdk, banners: false, interstitials: true, videos: true);
		}
	}
}
