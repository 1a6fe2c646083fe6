/*
 * Base for full-screen views: each instance loads a panel prefab named after the screen from
 * Resources, stretches it over the shared GUI root and wires an optional Back control to
 * ExecuteBackClick. Enable and Disable toggle the panel's GameObject, and Enable also shows or
 * hides the ad banner. Modal dialogs go through a one-at-a-time queue: DialogBox and
 * CustomDialogBox open at once when no dialog is active, and otherwise wait until the open one
 * closes through Yes or dialogNo. While a dialog is active, the back action cancels it instead of
 * calling BackClick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.beltelor.LORVARELGame;
using System.Text.RegularExpressions;
using System.Collections;
using com.beltelor.LORVARELLib.Concurrent;

namespace Views
{
    public abstract class BaseScreen
    {
        /// <summary>
        /// Prefab name under Views/ and the base of the analytics view name; Enable also compares
        /// it against StartScreen and ShopScreen.
        /// </summary>
        public string containerName;
        /// <summary>
        /// Invoked by ExecuteBackClick when no dialog is open; subclasses assign it, and it can be
        /// swapped at runtime to forward back presses to another screen.
        /// </summary>
        public System.Action BackClick;
        public dfControl root;
        /// <summary>
        /// When not null, LogView appends it after a space, for example a level tag set by a
        /// subclass.
        /// </summary>
        protected string nameSuffix;
        private readonly dfPanel _container;
        protected Stats stats;
        
        protected BaseScreen(string containerName)
        {
            this.containerName = containerName;
            stats = ModelLocator.GetModelInstance<Stats>();
            root = Main.root;
            // The prefab must have a dfPanel on its root object; the panel is added to root and
            // sized to fill it before any child lookup.
            _container = ((GameObject) GameObject.Instantiate(Resources.Load<GameObject>("Views/" + containerName))).GetComponent<dfPanel>();
            root.AddControl(container);
            PositionContainer();
            // The Back control is optional; screens without it rely on outside calls to
            // ExecuteBackClick.
            var backControl = container.Find<dfControl>("Back");
            if (backControl != null)
            {
                backControl.Click +=
                    (dfControl, args) =>
                        {
                            ExecuteBackClick();
                        };
            }
        }

        public dfPanel container
        {
            get { return _container; }
        }

        /// <summary>
        /// Pins the panel to the root's top-left and sizes it to the root's current width and
        /// height; call it again after the root resizes or the panel is reused.
        /// </summary>
        public void PositionContainer()
        {
            container.RelativePosition = Vector2.zero;
            container.Size = new Vector2(root.Width, root.Height);
        }

        public void LogView()
        {
            // Builds the analytics name: for a containerName of "WorldMapScreen", removing
            // "Screen" gives "WorldMap", the regex puts a space before each run of capitals giving
            // " World Map", and Trim yields "World Map"; a nameSuffix of "2-3" makes it "World Map
            // 2-3".
            var n = containerName;
            n = n.Replace("Screen", string.Empty);
            n = Regex.Replace(n, "([A-Z]+)", " $1").Trim();
            if (nameSuffix != null) n += " " + nameSuffix;
            LORVARELGame.instance.analytics.AppView(n);
        }

        public virtual void Update()
        {
        }

        public virtual void FixedUpdate()
        {
        }

        public virtual void DeInit()
        {
        }
        
        public virtual void SizeChanged()
        {
            
        }

        public void Disable()
        {
            container.gameObject.SetActive(false);
        }

        public void Enable()
        {
            container.gameObject.SetActive(true);
            // The banner choice runs only in the ads future's success callback; the banner stays
            // hidden for ad-free players and on the start and shop screens.
            LORVARELGame.instance.ads.onSuccess(ads =>
            	{
            		if (stats.adFree || containerName == "StartScreen" || containerName == "ShopScreen")
            		{
            			ads.hideBanner();
            		}
            		else
            		{
            			ads.showBanner();
            		}
            	});
        }

        /// <summary>
        /// Routes back presses: with a dialog open it closes it through dialogNo, unless that
        /// dialog was opened with cantCancel, in which case the press is ignored; with no dialog it
        /// calls BackClick.
        /// </summary>
        public void ExecuteBackClick()
        {
            if (dialogActive)
            {
                if (!cantCancel)
                    dialogNo();
            }
            else
            {
                BackClick();
            }
        }
        
        /// <summary>
        /// True from the end of a dialog's setup until it closes; PushDialogBox queues new dialogs
        /// while it is set.
        /// </summary>
        bool dialogActive;
        bool cantCancel;
        /// <summary>
        /// Close-as-No action of the most recent dialog; each dialog setup replaces it, so it
        /// refers to the current modal.
        /// </summary>
        public Action dialogNoInternal;

        public void dialogNo()
        {
            // Closes the current dialog, runs its onNo, then opens the next queued dialog if there
            // is one; with no dialog active it does nothing.
            if (dialogActive)
            {
                dialogNoInternal();
                if (dialogBoxQueue.Count > 0)
                    dialogBoxQueue.Dequeue()();
            }
        }

        /// <summary>
        /// Holds deferred dialog creators, opened one at a time as earlier dialogs close.
        /// </summary>
        readonly Queue<Action> dialogBoxQueue = new Queue<Action>();
        
        public void DialogBox(string text, Action onYes = null, Action onNo = null, string yesText = "Yes", string noText = "No", bool cantCancel = false)
        {
            // Deferred through PushDialogBox, so a request made while a dialog is up is shown only
            // after that dialog closes.
            PushDialogBox(() => _DialogBox(text, onYes, onNo, yesText, noText, cantCancel));
        }

        public void _DialogBox(string text, Action onYes = null, Action onNo = null, string yesText = "Yes", string noText = "No", bool cantCancel = false)
        {
            // Stored so ExecuteBackClick can refuse to cancel this dialog; when it is set, No and
            // the background get no click handlers, leaving Yes as the only way out.
            this.cantCancel = cantCancel;
            var modal = (dfPanel) GameObject.Instantiate(Resources.Load<dfPanel>("Views/Dialog"));
            // Drawn above the screen and sized to cover the whole root, so the Background panel
            // catches clicks outside the dialog box.
            modal.zindex = 1000;
            root.AddControl(modal);
            modal.RelativePosition = Vector2.zero;
            modal.Size = new Vector2(root.Width, root.Height);
            modal.Find<dfLabel>("Text").Text = text;
            var yes = modal.Find<dfButton>("Yes");
            var no = modal.Find<dfButton>("No");
            var bg = modal.Find<dfPanel>("Background");
            yes.Text = yesText;
            no.Text = noText;
            // Without onYes the Yes button gets no handler.
            if (onYes != null)
            {
                yes.Click += (dfControl, args) =>
                    {
                        // Clears the flag before onYes, so a dialog requested from onYes opens
                        // immediately; only then is the next waiting dialog dequeued.
                        dialogActive = false;
                        GameObject.Destroy(modal.gameObject);
                        onYes();
                        if (dialogBoxQueue.Count > 0)
                            dialogBoxQueue.Dequeue()();
                    };
            }
            dialogNoInternal =
                () =>
                    {
                        dialogActive = false;
                        GameObject.Destroy(modal.gameObject);
                        if (onNo != null)
                            onNo();
                    };
            if (!cantCancel)
            {
                no.Click +=
                    (dfControl, args) =>
                        {
                            dialogNo();
                        };
                bg.Click +=
                    (dfControl, args) =>
                        {
                            dialogNo();
                        };
            }

            // Set last, after all handlers are wired.
            dialogActive = true;
        }

        /// <summary>
        /// Returns a future completed with the instantiated panel once the dialog actually opens,
        /// which may be later if another dialog is in the way, so callers can fill in view-specific
        /// content.
        /// </summary>
        public Future<dfPanel> CustomDialogBox(string viewName, Action onYes = null, Action onNo = null) {
            var future = new FutureImpl<dfPanel>();
            PushDialogBox(() => _CustomDialogBox(future, viewName, onYes, onNo));
            return future;
        }

        private void _CustomDialogBox(FutureImpl<dfPanel> future, string viewName, Action onYes = null, Action onNo = null)
        {
            // Custom dialogs can always be cancelled by a back press; Yes, No and Background are
            // each optional in the view.
            cantCancel = false;
            var modal = (dfPanel) GameObject.Instantiate(Resources.Load<dfPanel>("Views/" + viewName));
            modal.zindex = 1000;
            // Attached to the overlay root rather than root, but sized from root's dimensions.
            Main.rootOverlay.AddControl(modal);
            modal.RelativePosition = Vector2.zero;
            modal.Size = new Vector2(root.Width, root.Height);
            var yes = modal.Find<dfButton>("Yes");
            var no = modal.Find<dfButton>("No");
            var bg = modal.Find("Background");
            if (yes != null && onYes != null)
            {
                yes.Click +=
                    delegate(dfControl control, dfMouseEventArgs @event)
                        {
                            dialogActive = false;
                            GameObject.Destroy(modal.gameObject);
                            onYes();
                            if (dialogBoxQueue.Count > 0)
                                dialogBoxQueue.Dequeue()();
                        };
            }
            dialogNoInternal =
                () =>
                    {
                        dialogActive = false;
                        GameObject.Destroy(modal.gameObject);
                        if (onNo != null)
                            onNo();
                    };
            if (no != null)
            {
                no.Click +=
                    (dfControl, args) =>
                        {
                            dialogNo();
                        };
            }
            if (bg != null)
            {
                bg.Click +=
                    (dfControl, args) =>
                        {
                            dialogNo();
                        };
            }

            dialogActive = true;
            // Completed only after dialogActive is set, so a dialog pushed from the completion
            // callback is queued behind this one.
            future.completeSuccess(modal);
        }

        /// <summary>
        /// Runs the creator now when no dialog is open, otherwise appends it to the queue, which is
        /// drained one entry per close.
        /// </summary>
        private void PushDialogBox(Action create)
        {
            if (dialogActive)
            {
                dialogBoxQueue.Enqueue(create);
            }
            else
            {
                create();
            }
        }
    }
}
