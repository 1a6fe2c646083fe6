/*
 * Wraps the AdColony SDK as an interstitial-only ad network provider. `apply` returns none when
 * the config turns AdColony interstitials off. Otherwise it configures the SDK with the app
 * version, the app id and the one zone id, and routes the SDK's events to debug logs. It then
 * builds a provider whose show function plays a video, while banner and incentivized functions
 * stay at their null defaults.
 */
using System;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.AdNetworks {
    class AdColonyAdNet : BaseAdNetworkProvider {
        AdColonyAdNet(
            AdNetwork network, IRxVal<bool> videoInterstitialShowing = null, BannerFns bannerFns = null, InterstitialFns interstitialFns = null, IncentivizedFns incentivizedFns = null
        ) : base(network, videoInterstitialShowing, bannerFns, interstitialFns, incentivizedFns) { }

        public static Option<IAdNetworkProvider> apply(LORVARELConfig config) {
            // When disabled, the SDK is neither configured nor subscribed to.
            if (!config.adNetInterstitialsEnabled(_ => _.adcolonyEnabled)) return F.none<IAdNetworkProvider>();
            
            AdColony.Configure(
                LORVARELSettings.appVersion, config.adColony.appId, new [] { config.adColony.zoneId }
            );

            // Curried logger, so `log("OnVideoStarted")("x")` writes "AdColony OnVideoStarted: x".
            Fn<string, Action<string>> log = prefix => msg => Log.debug($"AdColony {prefix}: {msg}");
            Fn<string, Action> log0 = prefix => () => Log.debug($"AdColony {prefix}");
            
            AdColony.OnAdAvailabilityChange += (available, zoneId) => 
                log("OnAdAvailabilityChange")($"[available:{available}] [zone id:{zoneId}]");
            AdColony.OnV4VCResult += (success, name, amount) =>
                log("OnV4VCResult")($"[success:{success}] [name:{name}] [amount:{amount}]");
            AdColony.OnVideoStarted += () => log0("OnVideoStarted")();
            AdColony.OnVideoFinished += (adShown) => log("OnVideoFinished")($"[ad shown:{adShown}]");

            var interstitialFns = new InterstitialFns(
                refreshInterstitial: delegate { },
                showInterstitial: () => {
                    // Without a video ready in the zone it fails, so the next network is tried.
                    if (!AdColony.IsVideoAvailable(config.adColony.zoneId)) return false;
                    AdColony.ShowVideoAd();
                    // True only means the video was requested; playback results arrive later
                    // through `OnVideoFinished`.
                    return true;
                }
            );

            return F.some<IAdNetworkProvider>(new AdColonyAdNet(
                AdNetwork.AdColony, interstitialFns: interstitialFns
            ));
        }
    }
}
