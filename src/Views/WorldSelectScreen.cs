/*
 * Builds six world buttons once and, on each Init, shows them as locked or unlocked from the saved
 * stars. The click handler parses the world number from the button name and passes it to the
 * callback that Init assigns, so Init must run first. Unlocked worlds show their star count and a
 * fire effect. Locked worlds show the number of stars needed to unlock them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Views {
    public class WorldSelectScreen : BaseScreen {
        private readonly List<dfControl> worlds = new List<dfControl>();
        private readonly List<GameObject> fires = new List<GameObject>(); 
        private Action<int> onWorldlSelect;

        public WorldSelectScreen()
            : base("WorldSelectScreen") {
            var panel = container.Find<dfControl>("Scroll Panel");
            // Buttons are named 1 to 6, and the fire objects are stored in the same order, so
            // index i - 1 matches world i in both lists.
            for (var i = 1; i <= 6; i++) {
                var button = ResourceLoader.Instantiate("Views/WorldButton").GetComponent<dfControl>();
                button.name = i.ToString();
                panel.AddControl(button);
                button.ZOrder = i;
                button.Click+= (control, @event) => this.onWorldlSelect(int.Parse(control.name));
                this.worlds.Add(button);
                this.fires.Add(button.Find<dfControl>("Fire").gameObject);
                button.Find<dfLabel>("Need Stars").Text = Stats.NeedStars[i - 1].ToString();
            }
        }

        public void Init(Action onBack, Action<int> onWorldlSelect) {
            BackClick = onBack;
            int totalStars = stats.TotalStars();
            this.onWorldlSelect = onWorldlSelect;
            for (var i = 1; i <= 6; i++) {
                var worldc = this.worlds[i - 1];
                var stars = stats.GetWorldStars(i);
                var background = worldc.Find<dfSprite>("Background");
                GameObject fire = fires[i-1];

                // A negative star count means the world is locked. Zero or more means it is open.
                if (stars >= 0) {
                    background.SpriteName = "world_select" + i;
                    worldc.Find("Stars").enabled = true;
                    worldc.Find("Need Stars").enabled = false;
                    fire.gameObject.SetActive(true);
                } else {
                    background.SpriteName = "world_select" + i + " - locked";
                    worldc.Find("Stars").enabled = false;
                    worldc.Find("Need Stars").enabled = true;
                    fire.gameObject.SetActive(false);
                }
                // 45 is fifteen levels times three stars each. The text is set even for locked
                // worlds, whose Stars label is disabled.
                worldc.Find<dfLabel>("Stars").Text = string.Empty + stars + "/45";

                worldc.Find<dfLabel>("Need Stars").Text = Stats.NeedStars[i-1].ToString();
            }
            this.container.Find<dfLabel>("Total Stars").Text = "Total: "+totalStars;
        }
    }
}
