using System.Collections.Generic;
using GameNetcodeStuff;
using LethalControls.Bindings;
using Lc.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LethalControls.UI;

/// <summary>The full-screen overlay, a stack of layers (see <see cref="OverlayLayer"/>).</summary>
internal sealed class OverlayHost : MonoBehaviour
{
    /// <summary>
    /// Only the most recently awoken host is reachable; OnDestroy clears it only when it still
    /// points at this instance.
    /// </summary>
    private static OverlayHost? _instance;

    /// <summary>
    /// A stack, top last. First is the control the layer's Create returned, the focus fallback when
    /// the layer is revealed again.
    /// </summary>
    private readonly List<(OverlayLayer Layer, Selectable? First)> _layers = new();

    private Canvas? _canvas;

    private GameObject? _previousSelection;

    private QuickMenuManager? _openedQuickMenu;

    private bool _blockPending;

    /// <summary>
    /// Frame on which a layer last closed; -1 never matches a real frame, so nothing counts as
    /// closed before the first close.
    /// </summary>
    private int _lastCloseFrame = -1;

    internal static bool IsOpen => _instance != null && _instance._layers.Count > 0;

    /// <summary>
    /// Lets other input handlers skip a cancel or back press that already closed a layer this
    /// frame.
    /// </summary>
    internal static bool ClosedThisFrame => _instance != null && _instance._lastCloseFrame == Time.frameCount;

    private void Awake()
    {
        _instance = this;
        SceneManager.activeSceneChanged += OnSceneChanged;
    }

    private void OnDestroy()
    {
        SceneManager.activeSceneChanged -= OnSceneChanged;
        ReleaseInput();
        if (_instance == this)
        {
            _instance = null;
        }
    }

    /// <summary>Anything a layer or the captured quick menu was built on is gone with the old scene.</summary>
    private void OnSceneChanged(Scene from, Scene to) =>
        ReflectionGuard.Run("Controls.SceneChanged", () =>
        {
            // Cleared before CloseAll so it does not try to close a quick menu that went with the
            // old scene.
            _openedQuickMenu = null;
            CloseAll(closeQuickMenu: false);
            ReleaseInput();
            FontProvider.Invalidate();
        });

    internal static void ToggleFromHotkey(OverlayKind kind)
    {
        if (_instance == null)
        {
            return;
        }

        if (IsOpen)
        {
            // The hotkey toggles: with any layer up it closes the whole stack and the quick menu
            // the hotkey opened, not just the top layer.
            _instance.CloseAll(closeQuickMenu: true);

            return;
        }

        // A remap in progress owns the keys; the hotkey opens nothing then.
        if (InputUtilsBridge.RemapVisible())
        {
            return;
        }

        PlayerControllerB? player = LocalPlayer();
        if (player != null)
        {
            if (player.isTypingChat || player.inTerminalMenu || player.inSpecialMenu)
            {
                Log.Debug("Hotkey ignored: typing in chat, in the terminal or in a special menu");

                return;
            }

            QuickMenuManager quickMenu = player.quickMenuManager;
            // Only a menu that was closed is remembered, so closing the overlay never shuts a
            // quick menu the player had opened themselves.
            if (quickMenu != null && !quickMenu.isMenuOpen)
            {
                quickMenu.OpenQuickMenu();
                _instance._openedQuickMenu = quickMenu;
            }

            // Frees the cursor for pointer use on the overlay; outside a game there is no player
            // and the cursor is left alone.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            // The input block is deferred to Update.
            _instance._blockPending = true;
        }

        // Also reached outside a game, where no input block is requested.
        Open(kind);
    }

    /// <summary>Pushes the page for a hotkey.</summary>
    internal static void Open(OverlayKind kind)
    {
        if (_instance == null)
        {
            return;
        }

        if (kind == OverlayKind.Layout)
        {
            Push(new LayoutOverlay());
        }
    }

    /// <summary>Pushes a layer as a child of the canvas, then gives it a chance to focus.</summary>
    internal static void Push(OverlayLayer layer)
    {
        OverlayHost? host = _instance;
        if (host == null)
        {
            return;
        }

        Canvas canvas = host.EnsureCanvas();
        if (host._layers.Count == 0)
        {
            // What was selected under the overlay, restored when the last layer closes.
            EventSystem? system = EventSystem.current;
            host._previousSelection = system != null ? system.currentSelectedGameObject : null;
        }

        // The root fills the canvas with no margin, and the backdrop goes in first so it draws
        // behind the layer's content.
        RectTransform root = UiFactory.Fill(UiFactory.Rect(canvas.transform, layer.GetType().Name), 0f);
        UiKit.Backdrop(root, "Backdrop");

        Selectable? first = null;
        // If Create throws, the layer is still pushed with no first control, so Pop and CloseAll
        // can find and remove it.
        ReflectionGuard.Run("Controls.BuildLayer", () => first = layer.Create(root));

        host._layers.Add((layer, first));
        UiFactory.Select(first);
    }

    /// <summary>
    /// Removes one layer wherever it sits in the stack and repairs the focus under it.
    /// </summary>
    internal static void Pop(OverlayLayer layer)
    {
        // A layer already closed, for example by CloseAll, is not popped a second time.
        if (_instance == null || layer.Closed)
        {
            return;
        }

        OverlayHost host = _instance;
        int index = host._layers.FindIndex(l => ReferenceEquals(l.Layer, layer));
        if (index < 0)
        {
            return;
        }

        // A second Escape press later the same frame would pop the layer below too.
        host._lastCloseFrame = Time.frameCount;
        host._layers.RemoveAt(index);

        layer.MarkClosed();
        UiFactory.Destroy(layer.Root);
        ReflectionGuard.Run("Controls.LayerClosed", layer.OnClosed);

        if (host._layers.Count > 0)
        {
            (OverlayLayer top, Selectable? first) = host._layers[^1];
            Selectable? focus = null;
            ReflectionGuard.Run("Controls.LayerRevealed", () => focus = top.OnRevealed());
            // A focus returned by OnRevealed wins; otherwise the control chosen when the layer was
            // built.
            UiFactory.Select(focus != null ? focus : first);
        }
        else
        {
            // The last layer is gone: release input and close the quick menu we opened.
            host.AfterLastClosed(closeQuickMenu: true);
        }
    }

    internal static void CloseTop()
    {
        if (_instance == null || _instance._layers.Count == 0)
        {
            return;
        }

        Pop(_instance._layers[^1].Layer);
    }

    /// <summary>The game closed the very menu we opened; just drop our canvas and state.</summary>
    internal static void OnQuickMenuClosed()
    {
        if (_instance == null)
        {
            return;
        }

        _instance._openedQuickMenu = null;
        _instance.CloseAll(closeQuickMenu: false);
    }

    /// <summary>The lobby is gone: close everything, release input and drop cached fonts.</summary>
    internal static void OnLobbyDestroyed()
    {
        if (_instance == null)
        {
            return;
        }

        _instance._openedQuickMenu = null;
        _instance.CloseAll(closeQuickMenu: false);
        _instance.ReleaseInput();
        FontProvider.Invalidate();
    }

    /// <summary>While the overlay is up, the game's open-menu press closes the top layer instead. Returns true when consumed.</summary>
    internal static bool ConsumeOpenMenu()
    {
        if (!IsOpen)
        {
            return false;
        }

        // Returns true even when nothing is closed, so the game's menu press is still swallowed on
        // the frame a layer already closed.
        if (_instance!._lastCloseFrame != Time.frameCount)
        {
            CloseTop();
        }

        return true;
    }

    private void Update()
    {
        // Backstop for a block still pending or engaged after the stack emptied by any path.
        if (_layers.Count == 0)
        {
            // No layers left: make sure nothing stays blocked.
            if (_blockPending || InputBlock.Engaged)
            {
                ReleaseInput();
            }

            return;
        }

        // Engaged only while at least one layer exists, so a request left over after the stack
        // emptied is dropped by the branch above.
        if (_blockPending)
        {
            // Deferred from ToggleFromHotkey.
            _blockPending = false;
            InputBlock.Engage();
        }

        if (_lastCloseFrame == Time.frameCount)
        {
            // A layer closed this frame; consuming its cancel again would close the next one down.
            return;
        }

        ReflectionGuard.Run("Controls.OverlayCancel", () =>
        {
            Gamepad? pad = Gamepad.current;
            Keyboard? keyboard = Keyboard.current;

            // With a local player, the pad's east button is the only back press read here, leaving
            // Escape and Start to the game's menu press that ConsumeOpenMenu handles.
            bool escape = (pad is not null && pad.buttonEast.wasPressedThisFrame) ||
                          // Escape and Start only count without a local player.
                          (LocalPlayer() == null && ((keyboard?.escapeKey.wasPressedThisFrame ?? false) ||
                                                     (pad?.startButton.wasPressedThisFrame ?? false)));

            if (escape)
            {
                CloseTop();
            }
        });
    }

    /// <summary>Closes every layer; closeQuickMenu also closes a quick menu the hotkey opened.</summary>
    private void CloseAll(bool closeQuickMenu)
    {
        if (_layers.Count == 0)
        {
            // Even with no layers, a toggle close still releases input and closes a quick menu the
            // hotkey opened.
            if (closeQuickMenu)
            {
                AfterLastClosed(closeQuickMenu: true);
            }

            return;
        }

        _lastCloseFrame = Time.frameCount;

        // Top-down, so layers close in the reverse of the order they were pushed.
        for (int i = _layers.Count - 1; i >= 0; i--)
        {
            OverlayLayer layer = _layers[i].Layer;
            layer.MarkClosed();
            UiFactory.Destroy(layer.Root);
            ReflectionGuard.Run("Controls.LayerClosed", layer.OnClosed);
        }

        // Cleared only after every OnClosed ran, so IsOpen stays true while layers are closing.
        _layers.Clear();
        AfterLastClosed(closeQuickMenu);
    }

    private void ReleaseInput()
    {
        _blockPending = false;
        ReflectionGuard.Run("Controls.InputBlock.Release", InputBlock.Release);
    }

    /// <summary>Closes a quick menu we opened (the hotkey path); otherwise restores the selection.</summary>
    private void AfterLastClosed(bool closeQuickMenu)
    {
        ReleaseInput();

        QuickMenuManager? opened = _openedQuickMenu;
        _openedQuickMenu = null;

        // When the quick menu is closed, the earlier selection is not restored and
        // _previousSelection is kept for the next push to overwrite.
        if (closeQuickMenu && opened != null && opened.isMenuOpen)
        {
            opened.CloseQuickMenu();

            return;
        }

        EventSystem? system = EventSystem.current;
        // The old selection may have been deactivated or destroyed while the overlay was up;
        // selecting it then is skipped.
        if (system != null && _previousSelection != null && _previousSelection.activeInHierarchy)
        {
            system.SetSelectedGameObject(_previousSelection);
        }

        _previousSelection = null;
    }

    private Canvas EnsureCanvas()
    {
        if (_canvas == null)
        {
            _canvas = UiFactory.Canvas("LethalControls.Overlay", 500, true);
        }

        return _canvas;
    }

    /// <summary>The local player, or null outside a game.</summary>
    internal static PlayerControllerB? LocalPlayer()
    {
        GameNetworkManager? manager = GameNetworkManager.Instance;
        if (manager == null)
        {
            return null;
        }

        PlayerControllerB player = manager.localPlayerController;

        // Turns a destroyed Unity object, which compares equal to null, into a real null for
        // callers that use is null or ?.
        return player != null ? player : null;
    }
}
