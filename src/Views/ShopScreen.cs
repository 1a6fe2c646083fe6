/*
 * Builds a shop of powerup buttons followed by extra items (coin packs and a free-coins button),
 * and refreshes their amounts and prices through Init. Powerups are bought with coins in OnBuy.
 * Coin packs go through buyClicked and the in-app purchase callback. The free-coins item plays an
 * incentivized ad and credits coins when it finishes. Init can also start a guided sequence: a
 * pointer first forces the purchase of powerup 1 and then a press of Back. The forceBuy and
 * forceBuyState fields gate every click handler during that sequence. Ad availability is polled
 * from Update while the free-coins button is disabled.
 */
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using Store;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Views {
    public class ShopScreen : BaseScreen {
        public static string[] ShopIcons = { "coin_1000", "coin_3000", "coin_10000", "chest", "story_button_big" };
        private int freeCoinsReward = 300;
        private dfScrollPanel panel;
        private dfControl freeCoinsButton;
        private Action onBack;

        public ShopScreen() : base("ShopScreen") {
            panel = container.Find<dfScrollPanel>("Scroll Panel");
            var buyItems = Stats.PowerupNames.ToList();
            // Powerups come first, then the five shop icons. The title and description arrays are
            // indexed by the same 1-based position, so they must cover every entry.
            buyItems.AddRange(ShopIcons);

            BackClick = LocalBackClick;
            for (var i = 1; i <= buyItems.Count; i++) {
                var button = ResourceLoader.Instantiate("Views/ShopButton").GetComponent<dfControl>();
                button.name = i.ToString();
                panel.AddControl(button);
                button.ZOrder = i;
                var icon = button.Find<dfSprite>("Icon");
                icon.SpriteName = buyItems[i - 1];
                icon.Size = icon.SpriteInfo.sizeInPixels;
                button.Find<dfLabel>("Title").Text = Stats.PowerupTitles[i - 1];
                button.Find<dfLabel>("Description").Text = Stats.PowerupDescriptions[i - 1];

                // Positions past the powerups are shop-icon items, which show neither a coin
                // amount nor a coin price.
                if (i > Stats.PowerupNames.Length) {
                    UnityEngine.Object.Destroy(button.Find("Ammount").gameObject);
                    UnityEngine.Object.Destroy(button.Find("Coin Sprite").gameObject);
                    button.Find<dfLabel>("Price").enabled = false;

                    if (i == buyItems.Count) {
                        button.Find<dfLabel>("Buy").Text = "FREE";
                        button.Find("Ads").enabled = false;
                        button.Click += (control, @event) => FreeCoins();
                        this.freeCoinsButton = button;
                    } else {
                        // Turns the button name into a 0-based pack index. With 4 powerups, button
                        // 5 gives 0 and button 8 gives 3.
                        button.Click += (control, @event) => OnBuyDollar(int.Parse(control.name) - Stats.PowerupNames.Length - 1);
                    }
                } else {
                    button.Find("Buy").enabled = false;
                    button.Find("Ads").enabled = false;
                    button.Find<dfLabel>("Price").Text = Stats.PowerupPrices[i - 1].ToString();
                    // Powerup buttons pass their 1-based number, which OnBuy uses to index the
                    // price and name arrays.
                    button.Click += (control, @event) => OnBuy(int.Parse(control.name));
                    
                    var hrs = button.gameObject.GetComponentInChildren<DfHoverResize>();
                    hrs.audioName = string.Empty;
                }
            }

            // Stays disabled until RefreshIncentivized finds an ad network that can show an
            // incentivized ad.
            this.freeCoinsButton.enabled = false;
            // Once the configuration loads, an optional integer replaces the default 300-coin
            // reward and updates the button title.
            LORVARELGame.instance.configuration.onSuccess(c => 
                c.underlying.optInt("game.video-reward")
                    .each(reward => {
                        freeCoinsReward = reward;
                        this.freeCoinsButton.Find<dfLabel>("Title").Text = String.Format("{0} coins", freeCoinsReward);
                    }));
            LORVARELGame.instance.configuration.onSuccess(c => 
                c.underlying.optInt("game.video-reward-zindex")
                    .each(a => {
                        this.freeCoinsButton.zindex = a;
                    }));
        }

        /// <summary>
        /// On success, credits the reward, saves, and calls Init with sparkItem -1 to redraw the
        /// labels and spark the big coin. Availability is checked again whether or not the video
        /// succeeded.
        /// </summary>
        private void VideoCompleted(bool succss) {
            if (succss) {
                stats.coins += freeCoinsReward;
                stats.SaveState();
                this.Init(null, -1);
            }
            RefreshIncentivized();
        }

        private void FreeCoins() {
            // During the first step of the forced purchase, only powerup 1 may be used.
            if(forceBuy && forceBuyState == 1) return;
            LORVARELGame.instance.ads.onSuccess(ads => {
                // The first branch shows an unavailable message, and the second waits for the
                // result and passes it to VideoCompleted.
                ads.showIncentivized(incentivizedAdNetwork)
                    .voidFold(() => Main.sm.currentScreen.DialogBox("Free coins not available.\nPlease try again later"),
                              f => f.onSuccess(this.VideoCompleted));
            });
        }

        private void OnBuyDollar(int id) {
            if (this.forceBuy && this.forceBuyState == 1)
                return;
            
            LORVARELGame.instance.analytics.Event("Cash buy", "Click", id.ToString());

            // Buys only when the index is non-negative and within both the fetched products and
            // the coin pack count. Otherwise the click is logged and nothing else happens.
            if (Main.fetchedProducts != null && Main.fetchedProducts.Length > id && Data.COIN_PACKS > id && id >= 0) {
                this.buyClicked(Main.fetchedProducts[id]);
            }
        }

        private void buyClicked(Data.FetchedProduct product) {
            // makingPurchase blocks a second purchase until the callback for the first one has
            // run.
            if (this.makingPurchase) return;

            LORVARELGame.instance.analytics.Event("Cash buy", "Start", product.value.ToString());

            Main.sm.currentScreen.DialogBox("Please wait", null, null, "", "", true);
            this.makingPurchase = true;
            IAP.purchaseConsumableProduct(product.id, onProductPurchase(product));
        }

        private Action<bool, string> onProductPurchase(Data.FetchedProduct product) {
            return (success, error) => {
                // The flag is cleared and the wait dialog is closed before checking success, so a
                // failed purchase can be tried again.
                this.makingPurchase = false;

                Main.sm.currentScreen.dialogNo();
                if (success) {
                    Debug.Log(product + " purchased");
                    onProductPurchaseSuccess(product);
                } else {
                    Debug.Log(product + " purchase failed: " + error);
				    Main.sm.currentScreen.DialogBox("Your purchase has failed.\nPlease try again later");
                }
            };
        }

        private void onProductPurchaseSuccess(Data.FetchedProduct product) {
            LORVARELGame.instance.analytics.Event("Cash buy", "Success", product.value.ToString());

            Sounds.PlaySound("coins/c");
            stats.coins += product.value;
            // Counts purchases per pack, keyed by the pack's coin value, and any cash purchase
            // also turns the game ad-free.
            stats.cashUpgrades[product.value]++;
            stats.adFree = true;
            stats.SaveState();
            Init(null, -1);
        }

        private void OnBuy(int itemId) {
            if (this.forceBuy) {
                // In forced mode, step 1 accepts only item 1 and moves the sequence to step 2,
                // which lets the coroutine move the pointer to Back. Any other item is ignored
                // during step 1.
                if (itemId == 1 && this.forceBuyState == 1) {
                    this.forceBuyState++;
                } else if (this.forceBuyState == 1) {
                    return;
                }
            }
            var cost = Stats.PowerupPrices[itemId - 1];
            if (stats.coins >= cost) {
                stats.buyPowerup(itemId);
                stats.SaveState();

                Sounds.PlaySound("coins/c");
                
                LORVARELGame.instance.analytics.Event("Buy powerup", Stats.PowerupNames[itemId - 1]);
                // Passing itemId sparks that powerup's coin sprite once the amounts have been
                // redrawn.
                Init(null, itemId);
            } else {
                // A purchase with too few coins only plays a failure sound.
                Sounds.PlaySound("button clicks/elastic_hair_band_drop_on_table_w2");
            }
        }

        /// <summary>
        /// sparkItem selects the effect: 1 to the powerup count sparks that powerup, -1 sparks the
        /// big coin, and 0 sparks nothing. A null onBack keeps the previous callback, which is why
        /// the internal refresh calls pass null.
        /// </summary>
        public ShopScreen Init(Action onBack, int sparkItem = 0, bool forceBuy = false) {
            LogView();
            Enable();
            if (forceBuy) {
                Main.root.StartCoroutine(ForceBuyCoroutine());
            }

            if (null != onBack)
                this.onBack = onBack;
            
            for (var i = 1; i <= Stats.PowerupNames.Length; i++) {
                var p = panel.Find(i.ToString());
                p.Find<dfLabel>("Ammount").Text = "x" + stats.powerups[Stats.PowerupNames[i - 1]];
                p.Find<dfLabel>("Price").Text = Stats.PowerupPrices[i - 1].ToString();

                if (i == sparkItem)
                    CreateSparks(p.Find("Coin Sprite").gameObject);
            }

            // Shop-icon buttons are found by name, continuing after the powerups, which matches
            // how the constructor named them.
            for (int i = 0; i < ShopIcons.Length; i++) {
                var id = Stats.PowerupNames.Length + 1 + i;
                var p = panel.Find(id.ToString());

                if (stats.adFree) {
                    p.Find("Ads").enabled = false;
                    // The first shop icon gets a different description once the game is ad-free.
                    if (i == 0) {
                        p.Find<dfLabel>("Description").Text = "Saves time";
                    }
                }
            }

            this.container.Find<dfLabel>("Current coins").Text = stats.coins.ToString();

            if (sparkItem == -1)
                CreateSparks(this.container.Find("Big Coin").gameObject);

            LORVARELGame.instance.ads.onSuccess(a => {
                a.hideBanner();            
            });

            // Product data is requested only when none has been fetched, so OnBuyDollar can work
            // on a later click.
            if (Main.fetchedProducts == null || Main.fetchedProducts.Length == 0) {
                Main.RequestProductData();
            }

            // Recreates the interval that Update uses to poll for ads, then checks availability at
            // once.
            this.incentivizedCheckInterval = new TimeInterval(-1000, 0, 0);
            RefreshIncentivized();

            return this;
        }
        
        private void RefreshIncentivized() {
            LORVARELGame.instance.ads.onSuccess(ads => {
                ads.isIncentivizedAvailable().voidFold(
                    () => { freeCoinsButton.enabled = false; }, 
                    adn => {
                        this.incentivizedAdNetwork = adn;
                        // Remembers the network that reported an available ad, so FreeCoins shows
                        // the ad from that network.
                        freeCoinsButton.enabled = true;
                    });
            });
        }

        private void LocalBackClick() {
            // In forced mode, Back works only in step 2 and advances to step 3, which ends the
            // coroutine. In step 1 it is ignored.
            if (this.forceBuy) {
                if (this.forceBuyState == 2) {
                    this.forceBuyState++;
                } else {
                    return;
                }
            }
                
            onBack();
        }

        private bool forceBuy, makingPurchase;
        private int forceBuyState;

        private IEnumerator ForceBuyCoroutine() {
            forceBuy = true;
            forceBuyState = 1;

            //Get the cursor
            GameObject finger = ResourceLoader.Instantiate("finger");
            finger.layer = Layer.GUI;
            finger.transform.GetChild(0).gameObject.layer = Layer.GUI;
            finger.transform.localScale *= 0.15f;
            finger.transform.Rotate(Vector3.forward, 50);
            finger.GetComponentInChildren<Animator>().Play("Point");
            FollowTarget follow = finger.AddComponent<FollowTarget>();
            follow.target = container.Find("1").Find("Coin Sprite").gameObject;

            // Holds the scroll position at zero while step 1 lasts, so powerup 1 stays under the
            // pointer.
            while (forceBuyState == 1) {
                panel.ScrollPosition = Vector2.zero;
                yield return null;
            }
            // Hides the pointer for one second before moving it to the Back button.
            finger.SetActive(false);
            yield return new WaitForSeconds(1);
            finger.SetActive(true);
            follow.target = container.Find("Back").gameObject;

            while (forceBuyState == 2) {
                yield return null;
            }

            UnityEngine.Object.Destroy(finger);
            // Ends the guided mode, so the click handlers are no longer gated.
            panel.IsInteractive = true;
            forceBuy = false;
        }

        public override void DeInit() {
            base.DeInit();
            // Restores the banner that Init hid, except when the game is ad-free.
            if (!stats.adFree) {
                LORVARELGame.instance.ads.onSuccess(a => {
                    a.showBanner();
                });
            }
        }

        TimeInterval incentivizedCheckInterval;
        private void CreateSparks(GameObject go) {
            var sparks = ResourceLoader.Instantiate("Sparks", go);
            sparks.AddComponent<ParticleNoTimescale>();
            // Places the sparks 0.1 along the local negative z axis of the target object they are
            // parented to.
            sparks.transform.localPosition = Vector3.back * 0.1f;
        }

        public override void Update() {
            // Polls only while the free-coins button is disabled and stops once an ad is
            // available.
            if (!freeCoinsButton.enabled) {
                if (this.incentivizedCheckInterval.ExecuteIfPassed(2))
                    this.RefreshIncentivized();
            }
        }

        AdNetwork incentivizedAdNetwork;
    }
}
