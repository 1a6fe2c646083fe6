/*
 * Holds the registered screens and the one active screen, and switches between them. Showing a
 * screen always tears down the current one first: it is disabled, de-initialised, and coroutines
 * on the main root are stopped. After that the new screen is enabled, positioned and logged. The
 * manager forwards the root's size changes and its per-frame Update and FixedUpdate calls only to
 * the current screen. It also turns the game's escape flag into a back click.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Views;

public class ScreenManager {
    private readonly List<BaseScreen> list = new List<BaseScreen>();
    private readonly dfControl _root;
    public BaseScreen currentScreen;

    public ScreenManager(dfControl root) {
        this._root = root;
        // Every size change of the root control is forwarded only to whichever screen is current
        // at that moment.
        root.SizeChanged += (control, value) => this.SizeChanged();
    }

    private void SizeChanged() {
        if(this.currentScreen != null)
            this.currentScreen.SizeChanged();
    }

    public void AddScreen(BaseScreen screen) {
        this.list.Add(screen);
        // Registered screens start disabled and only become visible through ShowScreen.
        screen.Disable();
    }

    public void RemoveScreen() {
        if (currentScreen != null) {
            currentScreen.Disable();
            currentScreen.DeInit();
            // Stops every coroutine on the main root, including ones that other screens started
            // there, so none of them outlives the screen that started it.
            Main.root.StopAllCoroutines();
            currentScreen = null;
        }
    }
    public void ShowScreen(BaseScreen screen) {
        RemoveScreen();
        EnableScreen(screen);
    }

    /// <summary>
    /// The factory runs only after the old screen has been removed, so a new screen is built with
    /// nothing else active.
    /// </summary>
    public void ShowScreen(Func<BaseScreen> createScreen) {
        RemoveScreen();
        var screen = createScreen();
        EnableScreen(screen);
    }

    private void EnableScreen(BaseScreen screen) {
        currentScreen = screen;
        screen.Enable();
        screen.PositionContainer();
        screen.LogView();
        Helpers.GUIConfig(this._root);
    }

    /// <summary>
    /// Returns the first registered screen that can be cast to T, in registration order. Screens
    /// shown only through the factory overload are not in the list unless AddScreen was called for
    /// them.
    /// </summary>
    public T GetScreen<T>() where T : BaseScreen {
        foreach (var screen in this.list) {
            var result = screen as T;
            if (result != null) {
                return result;
            }
        }
        throw new Exception("This screen was not created");
    }

    public void Update() {
        if (this.currentScreen == null)
            return;
        currentScreen.Update();
        // The back action runs after the screen's own Update in the same frame.
        if(com.beltelor.LORVARELGame.LORVARELGame.ESCPressed)
            currentScreen.ExecuteBackClick();
    }

    public void FixedUpdate() {
        if (this.currentScreen == null)
            return;
        currentScreen.FixedUpdate();
    }
}
