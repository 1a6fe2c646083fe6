/*
 * Hides the last network's banner, if any, and forgets it, so repeat calls do nothing.
 */
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELGame.AdNetworks;

public partial class LorvarelAdsImpl {
  public void hideBanner() {
    lastBannerNetwork.each(network => bannerFns.get(network).each(fns => fns.hide()));
    lastBannerNetwork = F.none<AdNetwork>();
  }
}
