/*
 * Runs one level of play: Init resets the HUD, builds a Game for the chosen world and level,
 * optionally shows a tutorial image, and starts a coroutine for each gift. Each frame, Update
 * eases the progress bar toward the target set by SetProgress and detects a win when the bar
 * reaches 0.87 with no cats left. It advances the Game unless a win, tutorial, pending restart or
 * gift sequence is holding it, and it periodically refreshes the powerup counters. The pause and
 * win overlays control Time.timeScale, and LocalBackClick routes the back button. A guided gift
 * walkthrough in world 2 uses forceUseGiftState to allow only the next expected click among Power,
 * a power panel and the shop chest.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using com.beltelor.LORVARELGame;

namespace Views
{
    public class GameScreen : BaseScreen
    {
        private dfProgressBar progress;
        private dfControl catEyes;
        private float progressTargetValue;
        private Game game;
        private int world, level;
        /// <summary>
        /// Callbacks from Init: onBack leaves to the menu, and onNextLevel advances after a win.
        /// </summary>
        private Action onBack, onNextLevel;
        private dfControl pauseScreen;
        private dfControl winScreen;
        private dfSprite tutorialScreenSprite;
        private dfControl tutorialScreen;
        /// <summary>
        /// Flags set by their overlays; won, tut and gift each stop game.Update while set, and won
        /// also makes the back button do nothing.
        /// </summary>
        private bool paused;
        private bool won;
        private bool tut;
        private bool gift;
        /// <summary>
        /// Guided gift walkthrough: while true, PowerClick, ShopClick and BoltClick accept only the
        /// click matching forceUseGiftState (1 Power button, 2 first power panel, 3 hide after use,
        /// 4 chest), and pauseClick is ignored.
        /// </summary>
        private bool forceUseGift;
        private int forceUseGiftState;
        private dfSprite muteControl;
        private dfControl background;

        /// <summary>
        /// Set by WrongMove; Update restarts the level once Time.time is at least one second past
        /// restartingBegin, and the Game is not updated in the meantime.
        /// </summary>
        private bool restarting;
        private float restartingBegin;
        private TimeInterval interval = new TimeInterval(-1000, 0, 0);

        private dfControl powers;
        private dfControl giftScreen;
        private bool powersVisible;

        /// <summary>
        /// Holds the seven panel parents, not the sprites: indices 0 to 5 are powerups in
        /// Stats.PowerupNames order, and index 6 is the shop chest, which RefreshPowers skips.
        /// </summary>
        readonly List<dfControl> powerSprites = new List<dfControl>();

        public GameScreen() : base("GameScreen")
        {
            // LocalBackClick is the default back action; ShopCoroutine swaps it out while the shop
            // is open.
            BackClick = LocalBackClick;
            catEyes = container.Find("Cat Eyes");
            progress = container.Find<dfProgressBar>("Progress Bar");
            pauseScreen = container.Find<dfControl>("Pause Screen");
            winScreen = container.Find<dfControl>("Win Screen");
            giftScreen = container.Find<dfControl>("Gift Screen");
            tutorialScreen = container.Find<dfControl>("Tutorial Screen");
            tutorialScreenSprite = tutorialScreen.Find<dfSprite>("Sprite");
            tutorialScreenSprite.Click +=
                (control, @event) =>
                    {
                        TutClicked();
                    };
            background = container.Find("Background");
            // The dim backdrop starts transparent; tutorials and the win screen fade it to 0.8.
            background.Opacity = 0;

            container.Find<dfControl>("Pause").Click += (control, @event) => { pauseClick(); };
            container.Find<dfControl>("Power").Click += (control, @event) => { BoltClick(); };

            pauseScreen.Find<dfControl>("Resume").Click += (control, @event) => { resumeClick(); };
            pauseScreen.Find<dfControl>("Restart").Click += (control, @event) => { restartClick(); };
            muteControl = pauseScreen.Find<dfSprite>("Sound");
            muteControl.Click += (control, @event) => { muteClick(); };
            // Leaving to the menu resumes first: it pops the pause modal and restores timeScale.
            pauseScreen.Find<dfControl>("Menu").Click += (control, @event) => { resumeClick(); onBack(); };

            winScreen.Find("Next").Click += (control, @event) =>
                                                {
                                                    RemoveWinScreen();
                                                    onNextLevel();
                                                };
            winScreen.Find("Restart").Click += (control, @event) =>
                                                {
                                                    RemoveWinScreen();
                                                    restartClick();
                                                };
            winScreen.Find("Menu").Click += (control, @event) =>
                                                {
                                                    RemoveWinScreen();
                                                    onBack();
                                                };
            
            powers = container.Find("Powers");
            // Seven panels named "Panel 1" to "Panel 7": panel i+1 gets a sprite named i, which
            // PowerClick parses back into the powerup index.
            for (int i = 0; i < 6+1; i++)
            {
                var parent = powers.Find<dfPanel>("Panel " + (i+1));
                var control = parent.AddControl<dfSprite>();
                control.Atlas = parent.Atlas;
                // The panel stops taking input so clicks reach the added sprite.
                parent.IsInteractive = false;
                control.name = i.ToString();
                var HoverResize = control.gameObject.AddComponent<DfHoverResize>();
                control.Pivot = dfPivotPoint.MiddleCenter;
                // Powerup slots also get a count label, filled in by RefreshPowers, and a hover
                // effect with an empty sound name; the last slot is the chest that opens the shop.
                if (i != 6)
                {
                    control.SpriteName = Stats.PowerupNames[i];
                    control.Click += (control2, event2) => PowerClick(int.Parse(control2.name));
                    dfControl label = ResourceLoader.Instantiate("Views/PowerupLabel").GetComponent<dfControl>();
                    parent.AddControl(label);
                    label.ZOrder = 1;
                    label.OnSizeChanged();

                    HoverResize.audioName = string.Empty;
                }
                else
                {
                    control.SpriteName = "chest";
                    control.Size *= 1.2f;
                    control.Click += (control2, event2) => ShopClick();
                }
                // Cheating to autoset main size.. 200, 200 is more or less constant enough.
                control.Size *= (parent.Width / 200);
                control.Anchor = dfAnchorStyle.CenterHorizontal | dfAnchorStyle.CenterVertical;
                control.Anchor = dfAnchorStyle.Top | dfAnchorStyle.Bottom | dfAnchorStyle.Left | dfAnchorStyle.Right | dfAnchorStyle.Proportional;
                // Adds the parent panel, so opacity changes in RefreshPowers dim the whole slot,
                // label included.
                powerSprites.Add(parent);
            }
        }

        /// <summary>
        /// Clicks are ignored while the tray is hidden. A power is used only when the player owns
        /// at least one and game.StartPower accepts it; the count then drops by one and is saved,
        /// the slots refresh, and BoltClick hides the tray. During the guided gift only index 0 at
        /// state 2 passes, moving to state 3 so the closing BoltClick is allowed.
        /// </summary>
        private void PowerClick(int index)
        {
            if (forceUseGift)
            {
                if (forceUseGiftState == 2 && index == 0)
                {
                    forceUseGiftState++;
                }
                else
                {
                    return;
                }
            }
            if (!powersVisible) return;
            string powerup = Stats.PowerupNames[index];
            if (stats.powerups[powerup] > 0)
            {
                if (game.StartPower(powerup))
                {
                    Sounds.PlaySound("button clicks/elastic_hair_band_drop_on_table_w2");
                    LORVARELGame.instance.analytics.Event("Use powerup", powerup, nameSuffix, null, null, null);
                    stats.powerups[powerup]--;
                    stats.SaveState();
                    RefreshPowers();
                    BoltClick();
                }
            }
        }

        private void ShopClick()
        {
            if (forceUseGift)
            {
                if (forceUseGiftState == 4)
                {
                    forceUseGiftState++;
                }
                else
                {
                    return;
                }
            }
            // Started on root so the coroutine keeps running while this screen's container is
            // disabled.
            root.StartCoroutine(ShopCoroutine());
        }

        private IEnumerator ShopCoroutine()
        {
            // Hands the display to the shop: this screen is hidden, the main camera is turned off,
            // and back presses go to the shop's BackClick until the shop's close callback sets
            // shopClosed; then everything is restored and the counts refresh to show any purchase.
            var shopScreen = Main.sm.GetScreen<ShopScreen>();
            Disable();
            shopScreen.Enable();
            shopScreen.PositionContainer();
            Main.camera.enabled = false;
            bool shopClosed = false;
            // The guided-gift flag is passed on so the shop can follow the walkthrough.
            shopScreen.Init(() => shopClosed = true, 0, forceUseGift);
            BackClick = shopScreen.BackClick;
            while (!shopClosed) yield return null;
            Main.camera.enabled = true;
            shopScreen.Disable();
            shopScreen.DeInit();
            Enable();
            BackClick = LocalBackClick;
            RefreshPowers();
        }

        /// <summary>
        /// Toggles the powers tray, and each call also removes the game's finger hint. During the
        /// guided gift, state 1 advances to 2, state 3 passes without change, and any other state
        /// blocks the click.
        /// </summary>
        private void BoltClick()
        {
            if (forceUseGift)
            {
                if (forceUseGiftState == 1)
                {
                    forceUseGiftState++;
                }
                else if (forceUseGiftState == 3)
                {

                }
                else
                {
                    return;
                }
            }
            game.RemoveFinger();
            if (!powersVisible)
            {
                powersVisible = true;
                Go.killAllTweensWithTarget(powers);
                dfControl p1 = powers.Find("Panel 1");
                dfControl p2 = container.Find("Power");
                // Slides the tray so Panel 1's center lines up with the Power button: with the
                // button centered at x 60 and Panel 1 centered at 40 inside the tray, the tray
                // moves to x 20.
                float p1center = p1.Position.x + p1.Width/2;
                float p2center = p2.Position.x + p2.Width / 2;
                Go.to(powers, 0.3f, new GoTweenConfig().vector3Prop("Position",
                        new Vector3(p2center - p1center, powers.Position.y, powers.Position.z)).setEaseType(GoEaseType.CubicIn));
            }
            else
            {
                PowersHide();
            }
        }

        private void PowersHide()
        {
            powersVisible = false;
            Go.killAllTweensWithTarget(powers);
            // The hidden position is one tray width off the left edge.
            Go.to(powers, 0.3f, new GoTweenConfig().vector3Prop("Position",
                    new Vector3(-powers.Width, powers.Position.y, powers.Position.z)).setEaseType(GoEaseType.CubicIn));
        }

        public override void SizeChanged()
        {
            if (!powersVisible)
            {
                // After a resize, a hidden tray is parked 1.2 widths to the left; a visible tray
                // keeps its place.
                powers.Position = new Vector3(-powers.Width * 1.2f, powers.Position.y, powers.Position.z);
            }
        }

        /// <summary>
        /// Fades the dim backdrop out and clears tut so Update resumes the game.
        /// </summary>
        private void TutClicked()
        {
            Go.to(background, 0.5f, new GoTweenConfig().floatProp("Opacity", 0));
            tutorialScreen.gameObject.SetActive(false);
            tut = false;
        }

        private void RemoveWinScreen()
        {
            won = false;
            // Restores normal time scale so the next level, a restart or the menu runs at normal
            // speed.
            Time.timeScale = 1f;
            winScreen.enabled = false;
        }

        /// <summary>
        /// Reset runs before the new Game is built, so overlays, tray and progress start clean. A
        /// non-empty tutorial name shows that tutorial image over a dimmed backdrop and stalls the
        /// game until it is dismissed. Returns this for chaining.
        /// </summary>
        public GameScreen Init(Action onBack, int world, int level, Action nextLevel)
        {
            Enable();
            Reset();
            this.world = world;
            this.level = level;
            this.onBack = onBack;
            this.onNextLevel = nextLevel;
            restarting = false;
            paused = false;
            won = false;
            tut = false;
            game = new Game(this, world, level);
            string tutorialName = Stats.GetTutorialName(world, level);
            if (tutorialName != string.Empty)
            {
                tut = true;
                tutorialScreen.gameObject.SetActive(true);
                tutorialScreenSprite.SpriteName = tutorialName;
                container.OnSizeChanged();
                background.Opacity = 0.8f;
            }
            // Level tag used by LogView and the powerup analytics; world 2 level 1 gives "2-1".
            nameSuffix = world + "-" + level;

            // Starts one GiftCoroutine for each gift the stats report for this level, passing the
            // gift's sprite name and count; none starts when there is no gift.
            stats.GetGiftName(world, level).each(giftData => Main.root.StartCoroutine(GiftCoroutine(giftData._1, giftData._2)));

            return this;
        }

        private IEnumerator GiftCoroutine(string giftName, int count)
        {
            // The walkthrough applies only to world 2 levels 1 and 2.
            forceUseGift = (world == 2) && ((level == 1) || (level == 2));
            forceUseGiftState = 0;
            // gift holds the game still during the reveal, and it stays set for the whole
            // walkthrough when forceUseGift is on.
            gift = true;
            container.Find<dfLabel>("Gift Count").Text = string.Format("x{0}", count);
            giftScreen.enabled = true;
            giftScreen.Opacity = 1;
            // Material merging is off while the gift sprite exists and is turned back on after the
            // sprite is destroyed.
            Main.manager.MergeMaterials = false;
            dfSprite s = ResourceLoader.Instantiate("Views/Gift").GetComponent<dfSprite>();
            container.AddControl(s);
            s.SpriteName = giftName;
            s.Size = s.SpriteInfo.sizeInPixels;
            s.OnSizeChanged();
            s.zindex = 1000;
            // Shows the gift for two seconds, then fades the overlay and flies a shrinking copy
            // into the Power button over one second.
            yield return new WaitForSeconds(2);
            Go.to(giftScreen, 1, new GoTweenConfig().floatProp("Opacity", 0));
            dfControl power = container.Find("Power Center");
            Go.to(s, 1, new GoTweenConfig().vector3Prop("Position", power.Position).setEaseType(GoEaseType.CubicIn));
            Go.to(s.transform, 1, new GoTweenConfig().scale(0.1f).setEaseType(GoEaseType.CubicIn));
            if (!forceUseGift) gift = false;
            yield return new WaitForSeconds(1);
            GameObject.Destroy(s.gameObject);
            Main.manager.MergeMaterials = true;
            // Walkthrough: a pointing finger with a hole effect follows the Power button until it
            // is clicked (state 1 to 2). At level 1 it then follows Panel 1 until the first power
            // is used; at level 2 it jumps to state 4 and follows Panel 7 until the chest is
            // clicked.
            if (forceUseGift)
            {
                forceUseGiftState = 1;
                GameObject finger = ResourceLoader.Instantiate("finger", game.polygon);
                finger.layer = Layer.GUI;
                finger.transform.GetChild(0).gameObject.layer = Layer.GUI;
                finger.transform.localScale *= 0.15f;
                finger.transform.Rotate(Vector3.forward, 50);
                finger.GetComponentInChildren<Animator>().Play("Point");
                FollowTarget ft = finger.AddComponent<FollowTarget>();
                ft.target = container.Find<dfControl>("Power Center").gameObject;
                GameObject hole = ResourceLoader.Instantiate("hole");
                hole.AddComponent<FollowTarget>().target = finger;

                while (forceUseGiftState == 1)
                {
                    yield return null;
                }

                if (level == 1)
                {
                    ft.target = container.Find<dfControl>("Panel 1").gameObject;
                    while (forceUseGiftState == 2)
                    {
                        yield return null;
                    }
                }
                else if (level == 2)
                {
                    ft.target = container.Find<dfControl>("Panel 7").gameObject;
                    forceUseGiftState = 4;
                    while (forceUseGiftState == 4)
                    {
                        yield return null;
                    }
                }

                GameObject.Destroy(finger);
                GameObject.Destroy(hole);
                forceUseGift = false;
            }
            gift = false;
        }
        
        public void Reset()
        {
            won = false;
            paused = false;
            tut = false;
            powersVisible = false;
            gift = false;
            forceUseGift = false;
            // Puts the tray fully off-screen to the left and the bar at its empty value of 0.12.
            powers.Position = new Vector3(-powers.Width, powers.Position.y, powers.Position.z);
            catEyes.IsVisible = false;
            Go.killAllTweensWithTarget(background);
            background.Opacity = 0;
            progress.Value = ProgressCalculate(0);
            progressTargetValue = ProgressCalculate(0);
            pauseScreen.gameObject.SetActive(false);
            winScreen.enabled = false;
            giftScreen.enabled = false;
            tutorialScreen.gameObject.SetActive(false);
            updateMuteSkin();
        }

        public void RefreshPowers()
        {
            // Stops before the last slot, the chest, which has no count. A slot is bright only
            // when the player owns the power and the game can use it now; otherwise it is dimmed
            // to 0.4.
            for (int i = 0; i < powerSprites.Count-1; i++)
            {
                int count = stats.powerups[Stats.PowerupNames[i]];
                if (count > 0 && game.CanPower(Stats.PowerupNames[i]))
                {
                    powerSprites[i].Opacity = 1f;
                }
                else
                {
                    powerSprites[i].Opacity = 0.4f;
                }
                powerSprites[i].Find<dfLabel>("Label").Text = count.ToString();
            }
        }

        private void updateMuteSkin()
        {
            muteControl.SpriteName = stats.muted ? "no_sound_button" : "sound_button";

        }

        /// <summary>
        /// Toggles and saves the mute setting, applies it to sound playback and updates the pause
        /// menu icon.
        /// </summary>
        private void muteClick()
        {
            stats.muted = !stats.muted;
            stats.SaveState();
            Sounds.FollowMuted();
            updateMuteSkin();
        }

        private void restartClick()
        {
            // Calls resumeClick first, so restarting from pause also pops the modal and restores
            // time; the call does nothing when not paused.
            resumeClick();
            game.Clear();
            game.Init();
        }

        /// <summary>
        /// Back priority: ignored on the win screen, dismisses a tutorial, resumes when paused, and
        /// otherwise pauses.
        /// </summary>
        private void LocalBackClick()
        {
            if (won)
            {
                return;
            }
            if (tut)
            {
                TutClicked();
            }
            else if (paused)
            {
                resumeClick();
            } else
            {
                pauseClick();
            }
        }

        private void resumeClick()
        {
            // The guard keeps PopModal matched with the PushModal in pauseClick.
            if (!paused) return;
            paused = false;
            dfGUIManager.PopModal();
            pauseScreen.gameObject.SetActive(false);
            Time.timeScale = 1;
        }

        public void pauseClick()
        {
            // Blocked during the guided gift walkthrough and when already paused.
            if (forceUseGift) return;
            if (paused) return;
            game.RemoveFinger();
            paused = true;
            // A timeScale of 0 halts scaled time; the pause panel is shown, resized to the current
            // aspect and pushed as the modal so input stays on it.
            Time.timeScale = 0;
            pauseScreen.gameObject.SetActive(true);
            container.OnSizeChanged();
            AspectRatioResizer.RecalculateRecursive(pauseScreen.gameObject);
            dfGUIManager.PushModal(pauseScreen);
        }

        public void SetProgress(float portion)
        {
            // Only sets the target; Update eases the bar toward it.
            progressTargetValue = ProgressCalculate(portion);
        }

        private float ProgressCalculate(float portion)
        {
            // Maps game progress to a bar value: 0 gives 0.12, 0.7 gives 0.87 (the win threshold
            // in Update), and 1 gives about 1.19.
            return 0.75f * portion / 0.7f + 0.12f;
        }

        /// <summary>
        /// Runs once per win, because won is checked and set first.
        /// </summary>
        private void Win()
        {
            if (won) return;
            won = true;
            game.RemoveFinger();
            Sounds.PlaySound("win loose/wind_chimes_2");
            var delay = Stats.interstitialDelay;
            // Muted players get the rating prompt and interstitial with no delay.
            if (stats.muted) delay = 0;
            // Started on Main.root so the timer runs independently of this screen.
            Main.root.StartCoroutine(InterstitialCoroutine(delay));
            int stars;
            int coinsEarned;
            int maxForThreeStars;
            // Stats records the result from the slice count and returns the stars, the slice limit
            // for three stars and the coins earned.
            stats.LevelComplete(world, level, game.cuts, out stars, out maxForThreeStars, out coinsEarned);
            winScreen.enabled = true;
            AspectRatioResizer.RecalculateRecursive(winScreen.gameObject);
            winScreen.Find<dfLabel>("Coins").Text = coinsEarned.ToString();
            winScreen.Find<dfLabel>("Slice count").Text = game.cuts.ToString();
            dfLabel maxForThreeStarsLabel = winScreen.Find<dfLabel>("Max Slices");
            if (stars == 3)
            {
                maxForThreeStarsLabel.enabled = false;
            }
            else
            {
                maxForThreeStarsLabel.enabled = true;
                // Hidden at three stars; otherwise a limit of 1 reads "For 3 stars: 1 Slice" and a
                // limit of 4 reads "For 3 stars: 4 Slices".
                maxForThreeStarsLabel.Text = string.Format("For 3 stars: {0} Slice{1}", maxForThreeStars, maxForThreeStars == 1 ? string.Empty : "s");
            }

            // Earned stars are opaque and get a spark effect; missing ones are faded to 0.1.
            for (int i = 1; i <= 3; i++)
            {
                var star = winScreen.Find("Star " + i);
                if (stars < i)
                {
                    star.Opacity = 0.1f;
                }
                else
                {
                    star.Opacity = 1f;
                    var sparks = ResourceLoader.Instantiate("Sparks", star.gameObject);
                    sparks.transform.localPosition = Vector3.zero;
                }
            }

            background.Opacity = 0;
            Go.to(background, 0.5f, new GoTweenConfig().floatProp("Opacity", 0.8f));
        }

        IEnumerator InterstitialCoroutine(float delay)
        {
            // After the delay the rating prompt runs, and its callback shows an interstitial
            // unless the player is ad-free.
            yield return new WaitForSeconds(delay);
            RateMyApp.showRate(() =>
            	{
            		if (!stats.adFree)
            		{
            			LORVARELGame.instance.ads.onSuccess(ads => ads.showInterstitial());
            		}
            	});
        }

        public override void Update()
        {
            // Each frame the bar covers deltaTime*10 of the remaining gap, about a sixth at 60
            // frames per second, until it is within 0.0001 of the target.
            if (Mathf.Abs(progressTargetValue - progress.Value) > 0.0001)
            {
                progress.Value = Mathf.Lerp(progress.Value, progressTargetValue, Time.deltaTime * 10);
            }
            catEyes.IsVisible = game.catsLeft != 0;
            // A win needs the bar at 0.87 or more, which is reached once SetProgress gets 0.7, and
            // no cats left.
            if (progress.Value >= 0.87 && game.catsLeft == 0)
            {
                Win();
            }
            if (!won && !tut && !restarting && !gift)
            {
                game.Update();
            }
            if (restarting && Time.time - restartingBegin >= 1)
            {
                restarting = false;
                game.Clear();
                game.Init();
            }

            // RefreshPowers is tied to the interval check rather than run every frame.
            if (interval.ExecuteIfPassed(0.1f))
            {
                RefreshPowers();
            }
        }

        public override void DeInit()
        {
            // Clears the level's game objects when the screen is torn down.
            game.Clear();
        }

        /// <summary>
        /// Reset in case of "wrong" move
        /// </summary>
        public void WrongMove()
        {
            // Delays the restart so the wrong move stays visible for a second; Update performs it.
            game.RemoveFinger();
            restartingBegin = Time.time;
            restarting = true;
        }
    }
}
