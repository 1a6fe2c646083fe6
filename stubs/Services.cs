// Stand-ins for the ad networks' SDKs, the app store (IAP) and the Google Analytics client: calls
// are recorded and logged, nothing is sent; a video plays at once and completes; a purchase
// answers unpaid.
using System;
using System.Collections.Generic;
using System.Linq;

public static class AdColony {
	public static event Action<bool, string> OnAdAvailabilityChange;
	public static event Action<bool, string, int> OnV4VCResult;
	public static event Action OnVideoStarted;
	public static event Action<bool> OnVideoFinished;
	static readonly HashSet<string> readyZones = new HashSet<string>();

	public static void Configure(string appVersion, string appId, string[] zoneIds) {
		AdSdk.Record("AdColony", "Configure " + appId);
		SetVideoAvailable(zoneIds[0], true);
	}

	/// <summary>Host-facing: a zone's video is ready or not, reported as the SDK reports it.</summary>
	public static void SetVideoAvailable(string zoneId, bool available) {
		if (available) readyZones.Add(zoneId); else readyZones.Remove(zoneId);
		OnAdAvailabilityChange?.Invoke(available, zoneId);
	}

	public static bool IsVideoAvailable(string zoneId) => readyZones.Contains(zoneId);

	public static void ShowVideoAd() {
		AdSdk.Record("AdColony", "ShowVideoAd");
		OnVideoStarted?.Invoke();
		OnVideoFinished?.Invoke(true);
		OnV4VCResult?.Invoke(false, "", 0);
	}
}

/// <summary>What one ad network's SDK offers: banners, interstitials and videos.</summary>
public class AdSdk {
	/// <summary>Every call made to a network, as "Network.call".</summary>
	public static readonly List<string> calls = new List<string>();
	readonly string network;
	readonly bool banners, interstitials, videos;
	public event Action videoStarted;

	protected AdSdk(bool banners, bool interstitials, bool videos) {
		network = GetType().Name;
		this.banners = banners;
		this.interstitials = interstitials;
		this.videos = videos;
	}

	internal static void Record(string network, string call) {
		calls.Add(network + "." + call);
		Console.WriteLine("[" + network + " SDK] " + call);
	}

	void Call(string call, bool offered) {
		if (!offered) throw new NotSupportedException(network + " offers no " + call);
		Record(network, call);
	}

	public void init(string appId) { Record(network, "init " + appId); }
	public bool showBanner(bool top) { Call("showBanner", banners); return true; }
	public void hideBanner() { Call("hideBanner", banners); }
	public void cacheInterstitial() { Call("cacheInterstitial", interstitials); }
	public bool showInterstitial() { Call("showInterstitial", interstitials); return true; }
	public bool isVideoAvailable() { Call("isVideoAvailable", videos); return true; }

	public void showVideo(Action<bool> finished) {
		Call("showVideo", videos);
		videoStarted?.Invoke();
		finished(true);
	}
}

public class AdMob : AdSdk { public static readonly AdMob sdk = new AdMob(); AdMob() : base(true, true, false) { } }
public class AdBuddiz : AdSdk { public static readonly AdBuddiz sdk = new AdBuddiz(); AdBuddiz() : base(false, true, false) { } }
public class Chartboost : AdSdk { public static readonly Chartboost sdk = new Chartboost(); Chartboost() : base(false, true, true) { } }
public class RevMob : AdSdk { public static readonly RevMob sdk = new RevMob(); RevMob() : base(true, true, false) { } }
public class Applifier : AdSdk { public static readonly Applifier sdk = new Applifier(); Applifier() : base(false, false, true) { } }
public class Vungle : AdSdk { public static readonly Vungle sdk = new Vungle(); Vungle() : base(false, false, true) { } }
public class InMobi : AdSdk { public static readonly InMobi sdk = new InMobi(); InMobi() : base(true, true, false) { } }
public class AppLovin : AdSdk { public static readonly AppLovin sdk = new AppLovin(); AppLovin() : base(true, true, true) { } }

public class IAPProduct {
	public string productId, title, price, description;
}

public static class IAP {
	/// <summary>Only a test's own call sets this; the store answers unpaid otherwise.</summary>
	public static bool answerPaid;

	public static void init(string key) { AdSdk.Record("IAP", "init"); }

	public static void requestProductData(string[] iosIds, string[] androidIds, Action<List<IAPProduct>> completion) {
		AdSdk.Record("IAP", "requestProductData");
		completion(androidIds.Select(id => new IAPProduct { productId = id, title = id, price = "", description = "" }).ToList());
	}

	public static void purchaseConsumableProduct(string productId, Action<bool, string> completion) {
		AdSdk.Record("IAP", "purchaseConsumableProduct " + productId);
		completion(answerPaid, answerPaid ? null : "the store stand-in takes no payment");
	}
}

namespace com.beltelor.GoogleAnalytics {
	public class GAClient {
		public GAClient(string trackingId, string appName, string appVersion) {
			AdSdk.Record("Analytics", "tracker " + trackingId + " for " + appName + " " + appVersion);
		}

		public void AppView(string screenName) { AdSdk.Record("Analytics", "view " + screenName); }

		public void Event(string category, string action, string label = null, int? value = null, string x = null, string y = null) {
			AdSdk.Record("Analytics", "event " + string.Join("/", new[] { category, action, label }.Where(s => s != null)));
		}
	}
}
