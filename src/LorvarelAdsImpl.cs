/*
 * Routes ad requests to ad network providers according to the game config. The constructor
 * registers each provider's banner, interstitial and incentivized functions in per-network
 * dictionaries, chains every interstitial refresh into one action, and keeps the network
 * enumerators from config. Each show or availability request goes through tryDifferentNetworks,
 * which advances one of those stored enumerators, so a later call continues from where the
 * previous one stopped. Manual interstitials must pass a manual cooldown and then a global one,
 * while start, quit and mid-game interstitials check only the global cooldown; both are counted in
 * whole seconds of Time.time.
 */
using System;
using System.Collections;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using AudioListener = UnityEngine.AudioListener;
using System.Collections.Generic;

/**
 * Implementation of Ads.
 */
public partial class LorvarelAdsImpl : LORVARELAds {
  // Initialized networks.
  readonly HashSet<AdNetwork> initializedNetworks = new HashSet<AdNetwork>();
  // Despite the names these are a fns that are supposed to be called when you request refresh.
  // IE: There are no interstitials, but when I request "fn" it will request new interstitials,
  // implementing the caching part.
  Act refreshInterstitialFn = () => { };

  // Network fns structures.
  IDictionary<AdNetwork, BannerFns> bannerFns                       = new Dictionary<AdNetwork, BannerFns>();
  /// <summary>
  /// Keyed by network, so a later provider for the same network replaces the earlier entry.
  /// </summary>
  IDictionary<AdNetwork, ShowInterstitialFn> showInterstitialFns    = new Dictionary<AdNetwork, ShowInterstitialFn>();
  IDictionary<AdNetwork, IncentivizedFns> incentivizedFns           = new Dictionary<AdNetwork, IncentivizedFns>();

  // Config options.
  readonly Option<Tpl<int, LORVARELConfig.Banner.Type, IEnumerator<AdNetwork>>> banner;
  /// <summary>
  /// Each tuple holds the maximum number of tries per request and the enumerator that supplies
  /// networks to try.
  /// </summary>
  readonly Option<Tpl<int, IEnumerator<AdNetwork>>> interstitial;
  readonly Option<Tpl<int, IEnumerator<AdNetwork>>> incentivized;
  readonly Option<float> atStartInterstialDelay;
  readonly Option<float> atQuitInterstitialDelay;
  readonly Option<int> manualInterstitialCooldown;
  /// <summary>
  /// Zero when there is no interstitial config.
  /// </summary>
  readonly int globalCooldown;
  readonly Option<LORVARELConfig.Interstitials.Midgame> midGameInterstitials;

  // Misc buffers.
  Option<AdNetwork> lastBannerNetwork = F.none<AdNetwork>();

  // Internal status.
  bool midGameInterstitialsRunning;
  // Set while a mid-game coroutine lives, which it does until its current wait ends after a stop.
  bool midGameLoopAlive;
  /// <summary>
  /// Both timestamps are whole seconds of Time.time.
  /// </summary>
  int lastManualInterstitial;
  int lastInterstitial;

  /// <summary>
  /// Providers are set up in this order, which is also the order in which their interstitial
  /// refreshes run.
  /// </summary>
  public LorvarelAdsImpl(LORVARELConfig config) {
    // Initialize network FNs.
    AdMobAdNet.apply(config).each(setup);
    AdBuddizAdNet.apply(config).each(setup);
    ChartboostAdNet.apply(config).each(setup);
    RevMobAdNet.apply(config).each(setup);
    ApplifierAdNet.apply(config).each(setup);
    VungleAdNet.apply(config).each(setup);
    AdColonyAdNet.apply(config).each(setup);
    InMobiAdNet.apply(config).each(setup);
    AppLovinAdNet.apply(config).each(setup);

    // Do standard setup.
    banner = config.banner.map(cfg =>
      F.t(cfg.adNetworks.totalCount, cfg.type, cfg.adNetworks.startIndex.GetEnumerator(cfg.adNetworks))
    );
    // Starts the refresh coroutine only when interstitial config exists.
    interstitial = config.interstitials.map(cfg => {
      ASync.StartCoroutine(refreshInterstitials(cfg.refreshPeriod));
      return F.t(cfg.adNetworks.totalCount, cfg.adNetworks.GetEnumerator());
    });
    incentivized = config.incentivized.map(cfg =>
      F.t(cfg.adNetworks.totalCount, cfg.adNetworks.GetEnumerator())
    );
    atStartInterstialDelay = config.interstitials.flatMap(a => a.startDelay);
    atQuitInterstitialDelay = config.interstitials.flatMap(a => a.quitDelay);
    var manualInterConfig = config.interstitials.flatMap(a => a.manual);
    // Backdates the last manual show so that the first one waits for the delay. For example,
    // cooldown 60 and delay 15 give -45, so next is 15 and the first manual show needs now > 15.
    lastManualInterstitial = manualInterConfig
      .map(a => (0 - a.cooldown + a.delay))
      .getOrElse(int.MinValue);
    manualInterstitialCooldown = manualInterConfig.map(a => a.cooldown);
    midGameInterstitials = config.interstitials.flatMap(a => a.midgame);
    // Backdates the last global show, as for the manual one. For example, globalCooldown 30 and
    // globalDelay 10 give -20, so globalNext is 10 and no interstitial shows before 10 seconds.
    lastInterstitial = config.interstitials
      .map(a => (0 - a.globalCooldown + a.globalDelay))
      .getOrElse(int.MinValue);
    // When there is no interstitial config, lastInterstitial is int.MinValue and adding 0 cannot
    // overflow. showInterstitialImpl still returns false in that case, because interstitial is
    // empty.
    globalCooldown = config.interstitials.map(a => a.globalCooldown).getOrElse(0);
  }

  public bool networkInitialized(AdNetwork network) { return initializedNetworks.Contains(network); }

  /// <summary>
  /// Registers whatever function sets the provider offers. The network counts as initialized even
  /// if it offers none.
  /// </summary>
  void setup(IAdNetworkProvider provider) {
    provider.bannerFns.each(t => {
      bannerFns[provider.network] = t;
      Log.debug(provider.network + " banners initialized.");
    });
    provider.interstitialFns.each(t => {
      // Appends to the chain, so one call to refreshInterstitialFn refreshes every registered
      // network in setup order.
      refreshInterstitialFn = refreshInterstitialFn.andThen(() => t.refresh());
      showInterstitialFns[provider.network] = t.show;
      Log.debug(provider.network + " interstitials initialized.");
    });
    provider.incentivizedFns.each(t => {
      incentivizedFns[provider.network] = t;
      Log.debug(provider.network + " incentivized initialized.");
    });
    // Keeps game audio paused for as long as the provider reports a video interstitial on screen.
    provider.videoInterstitalShowing.subscribe(showing => {
      AudioListener.pause = showing;
    });
    com.beltelor.LORVARELGame.LORVARELGame.instance.analytics.Event(
      "ad-network", "init", AdNetworkNames.name(provider.network)
    );
    initializedNetworks.Add(provider.network);
  }

  public bool showBanner() {
    hideBanner();
    // Returns true whenever banner config exists, even if no network showed. In that case
    // lastBannerNetwork becomes none.
    return banner.tap(t => {
      lastBannerNetwork = tryDifferentNetworks(
        t._1, t._3, "banner",
        network => bannerFns.get(network)
          .fold(() => false, bfns => bfns.show(t._2))
      );
    }).isDefined;
  }

  /// <summary>
  /// Refreshes at once and then every period seconds, for as long as the coroutine runs.
  /// </summary>
  IEnumerator refreshInterstitials(int period) {
    var wait = new WaitForSeconds(period);
    while (true) {
      Log.debug("Requested new interstitials");
      refreshInterstitialFn();
      yield return wait;
    }
  }

  /// <summary>
  /// Checking availability moves the shared enumerator forward, so each call can start the search
  /// at a different network.
  /// </summary>
  public Option<AdNetwork> isIncentivizedAvailable() {
    var found = F.none<AdNetwork>();
    incentivized.each(t => {
      found = tryDifferentNetworks(
        t._1, t._2, "incentivized",
        network => incentivizedFns.get(network)
          .fold(() => false, incFns => incFns.check())
      );
    });
    return found;
  }

  public Option<Future<bool>> showIncentivized() {
    // Shows on the network that the availability check just selected, and returns none when none
    // was found.
    return isIncentivizedAvailable().flatMap(showIncentivized);
  }

  public Option<Future<bool>> showIncentivized(AdNetwork network) {
    return incentivizedFns.get(network).flatMap(a => a.show());
  }

  public bool showInterstitial() {
    return manualInterstitialCooldown.fold(
      () => false,
      cooldown => {
        // The comparison is strict, so with lastManualInterstitial 10 and cooldown 30, a show at
        // second 40 is refused and one at 41 is allowed.
        var now = (int)Time.time;
        var next = (lastManualInterstitial + cooldown);
        if (now > next) {
          // The manual time is recorded before the global check, so an attempt that the global
          // cooldown blocks still restarts the manual cooldown.
          lastManualInterstitial = now;
          return showInterstitialImpl();
        }
        Log.debug(String.Format(
          "Last manual interstitial shown at {0}, now is {1}, needed at least {2}",
          lastManualInterstitial, now, next
        ));
        return false;
      }
    );
  }

  private bool showInterstitialImpl() {
    // Unlike the manual check, equality passes here: now == globalNext is allowed.
    var globalNext = lastInterstitial + globalCooldown;
    var now = (int)Time.time;
    if (now < globalNext) {
      Log.debug(String.Format(
        "Last interstitial shown at {0}, now is {1}, needed at least {2}",
        lastInterstitial, now, globalNext
      ));
      return false;
    }
    // Returns true whenever interstitial config exists, whether or not a network showed.
    return interstitial.tap(t => {
      tryDifferentNetworks(
        t._1, t._2, "interstitial",
        network => showInterstitialFns.get(network).fold(
          () => false,
          f => {
            var ret = f();
            // Only a successful show resets the global cooldown.
            if (ret) lastInterstitial = (int) Time.time;
            return ret;
          }
        )
      );
    }).isDefined;
  }

  /// <summary>
  /// Stops at the first network whose tryFn returns true, after maxTries attempts, or when the
  /// enumerator runs out. For example, with maxTries 3, two failures and then a success, it returns
  /// the third network with i = 3 and sends one analytics event.
  /// </summary>
  Option<AdNetwork> tryDifferentNetworks(
    int maxTries, IEnumerator<AdNetwork> networks, string purpose, 
    Fn<AdNetwork, bool> tryFn
  ) {
    var ret = F.none<AdNetwork>();
    var i = 0;
    Log.debug("Trying to select Ad Network for " + purpose + ".");
    while (ret.isEmpty && i < maxTries && networks.MoveNext()) {
      i++;
      var network = networks.Current;
      Log.debug(String.Format("Ad Network selection try {0} for {1}: {2}", i, purpose, network));
      if (tryFn(network)) ret = F.some(network);
      if (ret.isDefined) {
        com.beltelor.LORVARELGame.LORVARELGame.instance.analytics.Event(
          "ad-" + purpose, "show", AdNetworkNames.name(network)
        );
        Log.debug(String.Format(
          "Selected {0} (try {1}) for {2}", networks.Current, i, purpose
        ));
      }
    }
    if (ret.isEmpty)
      Log.debug(String.Format("Selection of {0} failed in {1} tries.", purpose, i));
    return ret;
  }

  public bool showStartInterstitial() {
    Log.debug("Show quit interstitial:" + atStartInterstialDelay);

    // Schedules a single attempt after the delay. The return value only says whether one was
    // scheduled, not whether an ad showed.
    atStartInterstialDelay.each(delay => {
      ASync.WithDelay(delay, () => {
        showInterstitialImpl();
      });
    });

    return atStartInterstialDelay.isDefined;
  }
  
  public bool showQuitInterstitial() {
    Log.debug("Show quit interstitial:" + atQuitInterstitialDelay);

    atQuitInterstitialDelay.each(delay => {
      ASync.WithDelay(delay, () => {
        showInterstitialImpl();
      });
    });

    return atQuitInterstitialDelay.isDefined;
  }

  public bool startMidgameInterstitials() {
    // A loop that is running, or stopped but still in its wait, carries on, so a second coroutine
    // is not started.
    if (midGameLoopAlive) return midGameInterstitialsRunning = true;
    // Starts a loop only when mid-game config exists. Otherwise it returns false and leaves both
    // flags unchanged.
    midGameInterstitials.each(mg => {
      ASync.StartCoroutine(midgameInterstitialsEnumerator(mg));
    });
    return midGameInterstitials.isDefined;
  }

  /// <summary>
  /// Only clears the flag. The running coroutine ends after its current wait, so restarting inside
  /// that window lets it carry on and returns true without starting a new loop.
  /// </summary>
  public void stopMidgameInterstitials() { midGameInterstitialsRunning = false; }

  /// <summary>
  /// The wait grows with each shown ad and is capped at maxPeriodS. For example, periodS 30 and
  /// counterMultiplier 1.5 give waits of 45, then 90, then 135.
  /// </summary>
  IEnumerator midgameInterstitialsEnumerator(LORVARELConfig.Interstitials.Midgame mg) {
    var counter = 1f;
    // Set as the coroutine first runs, which StartCoroutine does at once.
    midGameLoopAlive = midGameInterstitialsRunning = true;
    while (midGameInterstitialsRunning) {
      var wait = Math.Min(mg.periodS * counter * mg.counterMultiplier, mg.maxPeriodS);
      Log.debug(String.Format("Waiting for midgame interstitial: wait={0} counter={1}", wait, counter));
      yield return new WaitForSeconds(wait);
      // Checked again after the wait, so a stop during the wait skips the show.
      if (midGameInterstitialsRunning) {
        Log.debug("Showing midgame interstitial: counter=" + counter);
        showInterstitialImpl();
        counter += 1;
      }
    }
    // Cleared only here, so startMidgameInterstitials can start a fresh coroutine only after this
    // loop has finished.
    midGameLoopAlive = false;
    Log.debug("Stopping midgame interstitial as requested: counter=" + counter);
  }
}
