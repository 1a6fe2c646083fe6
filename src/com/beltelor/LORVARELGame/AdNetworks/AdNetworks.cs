using System;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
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

	public class InterstitialFns {
		public readonly Act refresh;
		public readonly ShowInterstitialFn show;

		public InterstitialFns(Act refreshInterstitial, ShowInterstitialFn showInterstitial) {
			refresh = refreshInterstitial;
			show = showInterstitial;
		}
	}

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
			videoInterstitalShowing = videoInterstitialShowing ?? new RxVal<bool>(false);
			this.bannerFns = bannerFns == null ? F.none<BannerFns>() : F.some(bannerFns);
			this.interstitialFns = interstitialFns == null ? F.none<InterstitialFns>() : F.some(interstitialFns);
			this.incentivizedFns = incentivizedFns == null ? F.none<IncentivizedFns>() : F.some(incentivizedFns);
		}

		// The SDKs share one shape, so their functions are made alike.
		protected static BannerFns banners(AdSdk sdk) {
			return new BannerFns(type => sdk.showBanner(type == LORVARELConfig.Banner.Type.Top), sdk.hideBanner);
		}

		protected static InterstitialFns interstitials(AdSdk sdk) {
			return new InterstitialFns(sdk.cacheInterstitial, sdk.showInterstitial);
		}

		/// <summary>A video whose future completes with whether it was watched to the end.</summary>
		protected static IncentivizedFns videos(AdSdk sdk, IRxVal<bool> showing) {
			sdk.videoStarted += () => showing.value = true;
			return new IncentivizedFns(sdk.isVideoAvailable, () => {
				var watched = new FutureImpl<bool>();
				sdk.showVideo(completed => {
					showing.value = false;
					watched.completeSuccess(completed);
				});
				return F.some<Future<bool>>(watched);
			});
		}
	}
}
