/*
 * Plays a four-image story as a coroutine and then calls the back callback. Each image fades in
 * over one second and stays until 2.5 seconds after it started. It then fades out over one second.
 * For example, an image that starts at t = 10 is fully shown at 11, starts fading at 12.5 and is
 * gone at 13.5. Tapping the display ends the current wait early, as Next describes.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Views {
    public class StoryScreen : BaseScreen {
        private readonly dfSprite display;

        public StoryScreen() : base("StoryScreen") {
            this.display = container.Find<dfSprite>("Display");
            container.Find("Display").Click += (control, @event) => this.Next();
        }

        public StoryScreen Init(Action onBack) {
            BackClick = onBack;

            // The coroutine runs on the root, so removing the screen through the manager stops it.
            root.StartCoroutine(Animation());

            return this;
        }

        /// <summary>
        /// Killing the fade and zeroing nextResume ends the current wait on the next frame.
        /// clickedNext then skips the fade-out; a tap during the fade-out only ends it.
        /// </summary>
        private void Next() {
            Go.killAllTweensWithTarget(display);
            this.nextResume = 0;
            this.clickedNext = true;
        }

        float nextResume;
        bool clickedNext;

        IEnumerator Animation() {
            // The waits below compare against Time.time, so the time scale is reset to 1 to keep
            // them from stalling.
            Time.timeScale = 1;

            display.Opacity = 0;
            for (int i = 1; i <= 4; i++) {
                display.SpriteName = "story_" + i;
                // Opacity is reset for every image, because a tap can leave the previous image
                // partly faded in.
                display.Opacity = 0;
                this.clickedNext = false;

                Go.to(display, 1, new GoTweenConfig().floatProp("Opacity", 1, false));
                nextResume = Time.time + 2.5f;
                while (Time.time < this.nextResume) {
                    yield return null;
                }

                if (this.clickedNext) {
                    this.clickedNext = false;
                    continue;
                }
                
                // Forces full opacity in case the fade-in tween has not quite finished.
                display.Opacity = 1;
                Go.to(display, 1, new GoTweenConfig().floatProp("Opacity", 0, false));

                nextResume = Time.time + 1;
                while (Time.time < this.nextResume) {
                    yield return null;
                }
            }

            // Leaving through BackClick after the fourth image means Init must have set the
            // callback.
            this.BackClick();
        }
    }
}
