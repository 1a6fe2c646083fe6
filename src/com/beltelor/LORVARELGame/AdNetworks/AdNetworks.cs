/*
 * Defines the shape an ad network provider takes: a network id, a reactive flag for a playing
 * video, and optional bundles of banner, interstitial and incentivized-video functions.
 * BaseAdNetworkProvider turns null bundles into empty Options and gives a missing flag one that
 * stays false. SdkAdNetwork builds a provider from an SDK. If the configuration enables the
 * network, it initializes the SDK with the app id and wraps only the ad kinds asked for. All of
 * them share one flag, which is set true when the SDK reports a video start and set false when a
 * video shown through the incentivized bundle ends.
 */
using System;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.AdNetworks {
	public enum AdNetwork { AdMob, AdBuddiz, Chartboost, RevMob, Applifier, Vungle, AdColony, InMobi, AppLovin }

	public static class AdNetworkNames {
		/// <summary>The name the configuration and analytics use, e.g. "adcolony".</summary>
		public static string name(AdNetwork network) {
			return network.ToString().ToLowerInvariant();
		}
	}

	public delegate bool ShowInterstitialFn();

	/// <summary>
	/// show passes the banner's placement type to the wrapped function and returns that function's
	/// bool.
	/// </summary>
	public class BannerFns {
		readonly Fn<LORVARELConfig.Banner.Type, bool> showFn;
		readonly Act hideFn;

		public BannerFns(Fn<LORVARELConfig.Banner.Type, bool> show, Act hide) {
			showFn = show;
			hideFn = hide;
		}

		public bool show(LORVARELConfig.Banner.Type type) { return showFn(type); }
		public void hide() { hideFn(); }
	}

	/// <summary>
	/// In SdkAdNetwork, refresh is the SDK's cacheInterstitial and show is its showInterstitial.
	/// </summary>
	public class InterstitialFns {
		public readonly Act refresh;
		public readonly ShowInterstitialFn show;

		public InterstitialFns(Act refreshInterstitial, ShowInterstitialFn showInterstitial) {
			refresh = refreshInterstitial;
			show = showInterstitial;
		}
	}

	/// <summary>
	/// check reports whether a video can be shown now; show returns a Future that completes when
	/// the video ends.
	/// </summary>
	public class IncentivizedFns {
		public readonly Func<bool> check;
		public readonly Func<Option<Future<bool>>> show;

		public IncentivizedFns(Func<bool> check, Func<Option<Future<bool>>> show) {
			this.check = check;
			this.show = show;
		}
	}

	public interface IAdNetworkProvider {
		AdNetwork network { get; }
		/// <summary>True while the network plays a video, so the game's sound can pause.</summary>
		IRxVal<bool> videoInterstitalShowing { get; }
		Option<BannerFns> bannerFns { get; }
		Option<InterstitialFns> interstitialFns { get; }
		Option<IncentivizedFns> incentivizedFns { get; }
	}

	public abstract class BaseAdNetworkProvider : IAdNetworkProvider {
		public AdNetwork network { get; private set; }
		public IRxVal<bool> videoInterstitalShowing { get; private set; }
		public Option<BannerFns> bannerFns { get; private set; }
		public Option<InterstitialFns> interstitialFns { get; private set; }
		public Option<IncentivizedFns> incentivizedFns { get; private set; }

		protected BaseAdNetworkProvider(
			AdNetwork network, IRxVal<bool> videoInterstitialShowing, BannerFns bannerFns, InterstitialFns interstitialFns, IncentivizedFns incentivizedFns
		) {
			this.network = network;
			// A provider given no flag gets one fixed at false, so videoInterstitalShowing is
			// never null.
			videoInterstitalShowing = videoInterstitialShowing ?? new RxVal<bool>(false);
			// Null bundles become None, so callers use Option methods instead of null checks.
			this.bannerFns = bannerFns == null ? F.none<BannerFns>() : F.some(bannerFns);
			this.interstitialFns = interstitialFns == null ? F.none<InterstitialFns>() : F.some(interstitialFns);
			this.incentivizedFns = incentivizedFns == null ? F.none<IncentivizedFns>() : F.some(incentivizedFns);
		}
	}

	/// <summary>
	/// A network whose SDK has the shape they share: set up with its app id, then serving the kinds
	/// of ad that are asked of it.
	/// </summary>
	class SdkAdNetwork : BaseAdNetworkProvider {
		SdkAdNetwork(
			AdNetwork network, IRxVal<bool> videoInterstitialShowing, BannerFns bannerFns, InterstitialFns interstitialFns, IncentivizedFns incentivizedFns
		) : base(network, videoInterstitialShowing, bannerFns, interstitialFns, incentivizedFns) { }

		public static Option<IAdNetworkProvider> apply(
			LORVARELConfig config, Fn<LORVARELConfig, bool> isEnabled, LORVARELConfig.NetworkSettings settings,
			AdNetwork network, AdSdk sdk, bool banners, bool interstitials, bool videos
		) {
			// A disabled network returns None before init, so its SDK is never initialized.
			if (!config.adNetInterstitialsEnabled(isEnabled)) return F.none<IAdNetworkProvider>();

			sdk.init(settings.appId);
			Log.debug(network + " initialized with app id " + settings.appId);

			var showing = new RxVal<bool>(false);
			// The handler stays attached for the SDK's lifetime, setting the flag true on every
			// video start.
			sdk.videoStarted += () => showing.value = true;
			return F.some<IAdNetworkProvider>(new SdkAdNetwork(
				network, showing,
				banners ? new BannerFns(type => sdk.showBanner(type == LORVARELConfig.Banner.Type.Top), sdk.hideBanner) : null,
				interstitials ? new InterstitialFns(sdk.cacheInterstitial, sdk.showInterstitial) : null,
				videos ? new IncentivizedFns(sdk.isVideoAvailable, () => {
					// Completes with whether the video was watched to the end.
					var watched = new FutureImpl<bool>();
					sdk.showVideo(completed => {
						// The flag goes false before the future completes, so a listener woken by
						// the result already sees no video playing.
						showing.value = false;
						watched.completeSuccess(completed);
					});
					// The future is returned at once, before the video ends.
					return F.some<Future<bool>>(watched);
				}) : null
			));
		}
	}
}
