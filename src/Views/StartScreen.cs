/*
 * Drives the title screen's Play, Shop, sound, back and external-link buttons. The constructor
 * wires the clicks to callbacks that Init supplies later, so Init must run before any click. The
 * link buttons stay hidden until the remote configuration loads. The mute button flips and saves
 * the muted setting, then updates its sprite.
 */
using System;
using com.beltelor.LORVARELGame;
using UnityEngine;

namespace Views {
    public class StartScreen : BaseScreen {
        private Action onPlay, onShop;
        private readonly dfSprite muteControl;

        public StartScreen() : base("StartScreen") {
            muteControl = container.Find<dfSprite>("Sound");
            this.muteControl.Click += (control, @event) => this.muteClick();
            container.Find<dfControl>("Play").Click += (control, @event) => this.onPlay();
            container.Find("Shop").Click += (control, @event) => this.onShop();

            // Hides the named button and, once the configuration succeeds, adds its click handler
            // and shows it. A button whose configuration never loads stays hidden.
            Action<string, Action<LORVARELConfig>> setLink = (name, act) => {
                var btn = container.Find(name);
                btn.IsVisible = false;
                LORVARELGame.instance.configuration.onSuccess(cfg => {
                    btn.Click += (control, @event) => act.Invoke(cfg);
                    btn.IsVisible = true;
                });
            };

            // Opens a URL only when the configuration supplies one, and each open is logged as an
            // analytics event.
            setLink("More Games", cfg => cfg.links.moreGames.each(OpenUrl));
            setLink("Rate", cfg => cfg.links.rate.each(OpenUrl));
            
            container.Find("Logo").Click += (control, @event) => {
                // Toggles the settings GUI only when settings are allowed, and DeInit turns it off
                // again.
                if (Settings.CAN_SETTINGS)
                    Settings.GUI_SETTINGS = !Settings.GUI_SETTINGS;
            };
        }

        private void OpenUrl(string url) {
            LORVARELGame.instance.analytics.Event("External URL", url);
            Application.OpenURL(url);
        }

        public void Init(Action onPlay, Action onBack, Action onShop) {
            BackClick = onBack;
            this.onPlay = onPlay;
            this.onShop = onShop;
            Enable();
            // Plays the float tween on the Back2 control each time the screen is initialised.
            container.Find("Back2").gameObject.GetComponent<dfTweenFloat>().Play();
            updateMuteSkin();
        }

        private void updateMuteSkin() {
            muteControl.SpriteName = stats.muted ? "no_sound_button" : "sound_button";
        }

        private void muteClick() {
            // Saves the flipped value first, then applies it to the sound and redraws the icon.
            stats.muted = !stats.muted;
            stats.SaveState();
            Sounds.FollowMuted();
            updateMuteSkin();
        }

        public override void DeInit() {
            Settings.GUI_SETTINGS = false;
        }
    }
}
