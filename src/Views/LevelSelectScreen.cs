/*
 * Builds a panel of fifteen level buttons for one world and refreshes them each time a world is
 * chosen. The constructor creates the buttons once and wires their clicks. Init then sets the
 * callbacks and the current world, updates each button's sprite, stars and opacity from the saved
 * stats, and picks the table texture and background music. Init must run before any click, because
 * the story and level handlers call callbacks that only Init assigns.
 */
using System;
using System.Collections.Generic;

namespace Views {
    public class LevelSelectScreen : BaseScreen {
        private readonly List<dfControl> buttons = new List<dfControl>();
        private Action<int, int> onLevelSelect;
        private int world;

        private dfControl story;
        private Action storyClick;

        public LevelSelectScreen()
            : base("LevelSelectScreen") {
            var levelPanel = container.Find<dfControl>("Levels panel");
            this.story = this.container.Find<dfControl>("Story");
            this.story.Click += (control, @event) => this.storyClick();

            // Each button is named after its level number (1 to 15), and the click handler parses
            // that name back, so the name and the level must stay in step.
            for (var i = 1; i <= 15; i++) {
                var button = ResourceLoader.Instantiate("Views/LevelButton").GetComponent<dfControl>();
                button.name = i.ToString();
                levelPanel.AddControl(button);
                button.ZOrder = i;
                button.Find<dfLabel>("Text").Text = i.ToString();
                button.Click+= (control, @event) => {
                    // Locked levels are drawn at 0.3 opacity by Init, so this check lets only
                    // unlocked (1.0 opacity) buttons report a selection.
                    if(control.Opacity > 0.9f)
                        this.onLevelSelect(this.world, int.Parse(control.name));
                };
                this.buttons.Add(button);
            }
        }

        public void Init(Action onBack, Action onStory, int world, Action<int, int> onLevelSelect) {
            BackClick = onBack;
            this.storyClick = onStory;
            // The story button is active only in world 1.
            this.story.enabled = world == 1;
            this.world = world;
            this.onLevelSelect = onLevelSelect;

            Main.backgroundTable.renderer.material.SetTexture(UnityEngine.Shader.PropertyToID("_MainTex"), UnityEngine.Resources.Load<UnityEngine.Texture>("Textures/table_" + Stats.TableColor(world)));

            for (var i = 1; i <= 15; i++) {
                var button = this.buttons[i - 1];
                button.Find<dfSprite>("Background").SpriteName = "world" + world;
                // A level value of -1 marks the level as locked, as the opacity below shows.
                var level = this.stats.GetLevelData(world, i);
                var stars = this.stats.GetLevelStars(world, i);
                if (Settings.BEST_SCORES)
                    button.Find<dfLabel>("Text").Text = this.stats.GetLevelData(world, i).ToString();
                for (var j = 1; j <= 3; j++) {
                    var starc = button.Find<dfControl>("Star "+j);
                    // Shows the first 'stars' of the three star icons. With stars = 2, Star 1 and
                    // Star 2 are on and Star 3 is off.
                    starc.enabled = j <= stars;
                }
                button.Opacity = level == -1 ? 0.3f : 1.0f;
            }

            // Worlds 1 to 3 share one music track, and every higher world gets the other.
            if(world <= 3)
                Sounds.PlayInBackground("main music/1/Monkeys Spinning Monkeys", 0.7f);
            else
                Sounds.PlayInBackground("main music/2/Sneaky Snitch", 0.7f);

            this.nameSuffix = world.ToString();
        }
    }
}
