/*
 * Shows a hold-to-open ring of terminal favorites while the local player uses the terminal with a
 * gamepad. Update runs Tick every frame through ReflectionGuard. Tick drops any hold when the
 * config or terminal conditions lapse and starts a hold on a fresh press of the configured button.
 * It opens the ring once the button has been held long enough, then follows the selection from the
 * right stick and d-pad. On release it runs the lit entry. The canvas and status line are built
 * once and kept, while the ring under _root is rebuilt on each open and destroyed on close.
 */
using System;
using System.Collections.Generic;
using LethalControls.Core.Favorites;
using Lc.Common;
using LethalControls.UI;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace LethalControls.Favorites;

/// <summary>
/// The terminal radial: hold the chosen button with the terminal open and the
/// favorites / transmit presets appear around a stick pointer; release on one to
/// run it. The default trigger is the gamepad north (Y / Triangle) button.
/// </summary>
internal sealed class FavoritesRadial : MonoBehaviour
{
    /// <summary>
    /// Radius is the distance of slot centers from the ring's middle, and StatusSeconds is how long
    /// a status message stays up.
    /// </summary>
    private const int SortingOrder = 450;
    private const float Radius = 215f;
    private const float StatusSeconds = 3.5f;

    /// <summary>
    /// Indexed like _entries: slot i shows _entries[i].
    /// </summary>
    private readonly List<(Image box, TextMeshProUGUI text)> _slots = new();
    /// <summary>
    /// Cached once, so Update passes the same delegate each frame instead of converting the method
    /// group anew.
    /// </summary>
    private Action _tick;
    private Canvas _canvas;
    private RectTransform _root;
    private TextMeshProUGUI _center;
    private TextMeshProUGUI _status;
    private IReadOnlyList<Favorite> _entries = Array.Empty<Favorite>();
    /// <summary>
    /// _holding means the button has been down since a fresh press, and _open means the ring is
    /// built. _cancelled means B was pressed or there was nothing to show, and it lasts until
    /// release.
    /// </summary>
    private bool _holding;
    private bool _open;
    private bool _cancelled;
    private float _holdStart;
    /// <summary>
    /// Null when no slot is lit.
    /// </summary>
    private int? _selected;
    /// <summary>
    /// Zero means no status clear is pending.
    /// </summary>
    private float _statusUntil;
    private SignalTranslator _translator;
    /// <summary>
    /// Earliest unscaled time for the next translator search while none is cached.
    /// </summary>
    private float _nextTranslatorLookup;

    private static readonly Color SlotColor = new(0.16f, 0.09f, 0.05f, 0.95f);
    private static readonly Color DisabledColor = new(0.12f, 0.12f, 0.12f, 0.85f);

    private void Awake()
    {
        _tick = Tick;
    }

    private void Update()
    {
        ReflectionGuard.Run("Controls.Terminal.Radial", _tick);
    }

    private void OnDestroy()
    {
        // The canvas is a separate object and is not destroyed along with this component, so it is
        // removed here.
        if (_canvas != null)
        {
            Destroy(_canvas.gameObject);
        }
    }

    private void Tick()
    {
        // Clears the status message once its time has passed, in unscaled time so that time
        // scaling doesn't stretch it.
        if (_status != null && _statusUntil > 0f && Time.unscaledTime > _statusUntil)
        {
            _status.text = "";
            _statusUntil = 0f;
        }

        TerminalConfig cfg = Plugin.Cfg.Terminal;
        var player = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
        // Any of these conditions closes the ring and forgets the hold.
        if (!cfg.Enabled.Value || !cfg.Radial.Value || player == null || !player.inTerminalMenu
            || player.isTypingChat || (player.quickMenuManager != null && player.quickMenuManager.isMenuOpen))
        {
            ResetState();
            return;
        }

        var terminal = FavoritesFeature.Terminal;
        if (terminal == null || !terminal.terminalInUse)
        {
            ResetState();
            return;
        }

        Gamepad pad = PadHolding(cfg.RadialButton.Value, out bool pressedThisFrame);
        // Only a press in this frame starts a hold. A button still held after ResetState therefore
        // can't reopen the ring until it is released and pressed again.
        if (pad != null && !_holding && pressedThisFrame)
        {
            _holding = true;
            _cancelled = false;
            _holdStart = Time.unscaledTime;
            _selected = null;
        }

        if (!_holding)
        {
            return;
        }

        // No pad holding the button means it was released.
        if (pad == null)
        {
            // Released: run whatever the lit slot holds.
            if (_open && !_cancelled
                && _selected is int slot && slot < _entries.Count)
            {
                Run(terminal, _entries[slot]);
            }
            else if (_open && !_cancelled)
            {
                ShowStatus("Nothing picked.");
            }

            Close();
            _holding = false;
            return;
        }

        // After a cancel, input is ignored until release, so letting go doesn't run anything.
        if (_cancelled)
        {
            return;
        }

        // For example, with RadialHoldSeconds at 0.3 the ring opens on the first frame at least
        // 0.3 s after the press.
        if (!_open && Time.unscaledTime - _holdStart >= cfg.RadialHoldSeconds.Value)
        {
            Open(cfg);
        }

        if (!_open)
        {
            return;
        }

        // The east button (B / Circle) cancels for the rest of this hold.
        if (pad.buttonEast.wasPressedThisFrame)
        {
            _cancelled = true;
            Close();
            return;
        }

        Vector2 input = pad.rightStick.ReadValue();
        _selected = RadialLayout.SlotFromStick(input.x, input.y, _entries.Count, _selected, RadialLayout.DefaultDeadzone, RadialLayout.DefaultHysteresisDegrees);
        // The d-pad pass receives the stick's pick as the current selection.
        _selected = RadialLayout.SlotFromDpad(pad.dpad.up.isPressed, pad.dpad.down.isPressed,
            pad.dpad.left.isPressed, pad.dpad.right.isPressed, _entries.Count, _selected);
        Refresh();
    }

    /// <summary>
    /// The first gamepad holding the chosen radial button. Null when none is.
    /// </summary>
    private static Gamepad PadHolding(RadialButtonChoice choice, out bool pressedThisFrame)
    {
        // Returns the first pad in Gamepad.all order that holds the button, and pressedThisFrame
        // describes that pad only.
        pressedThisFrame = false;
        foreach (var pad in Gamepad.all)
        {
            // Any other choice falls back to the north button.
            ButtonControl control = choice switch
            {
                RadialButtonChoice.LeftStickPress => pad.leftStickButton,
                RadialButtonChoice.RightStickPress => pad.rightStickButton,
                _ => pad.buttonNorth,
            };
            if (control.isPressed)
            {
                pressedThisFrame = control.wasPressedThisFrame;
                return pad;
            }
        }

        return null;
    }

    private void Run(Terminal terminal, Favorite favorite)
    {
        // Transmit presets are checked against the translator first. Everything else goes straight
        // to TerminalCommandRunner, whose result text becomes the status.
        if (favorite.Kind == FavoriteKind.Transmit)
        {
            string problem = TranslatorProblem();
            if (problem != null)
            {
                ShowStatus($"Not sent: {problem}.");
                return;
            }
        }

        TerminalCommandRunner.Run(terminal, favorite.Command, out string done);
        ShowStatus(done);
    }

    /// <summary>
    /// Why a transmit preset can't be sent right now: no translator in the scene, or it is
    /// in its own 8 s cooldown.
    /// </summary>
    private string TranslatorProblem()
    {
        // Refresh calls this every frame, so while no translator is cached the scene search runs
        // at most once a second. A found translator is kept.
        if (_translator == null && Time.unscaledTime >= _nextTranslatorLookup)
        {
            _nextTranslatorLookup = Time.unscaledTime + 1f;
            _translator = FindObjectOfType<SignalTranslator>();
        }

        if (_translator == null)
        {
            return "the ship has no signal translator";
        }

        // Compared in realtimeSinceStartup, the clock the translator's last-use time is checked
        // against.
        return TransmitPreset.IsCoolingDown(Time.realtimeSinceStartup, _translator.timeLastUsingSignalTranslator)
            ? "the signal translator is busy (8 s between messages)"
            : null;
    }

    private Canvas EnsureCanvas()
    {
        if (_canvas != null)
        {
            return _canvas;
        }

        _canvas = UiFactory.Canvas("LethalControls.FavoritesRadial", SortingOrder, true);
        // Removing the raycaster means the overlay never takes pointer input away from the
        // terminal.
        var raycaster = _canvas.GetComponent<GraphicRaycaster>();
        if (raycaster != null)
        {
            Destroy(raycaster);
        }

        _status = UiFactory.Text(_canvas.transform, "", 26f, TextAlignmentOptions.Center, UiFactory.Theme.Text, "Status");
        // The status line sits at 12 % of the screen height and is centered horizontally.
        UiFactory.Place(_status.rectTransform, new Vector2(0.5f, 0.12f), Vector2.zero, new Vector2(1400f, 60f));
        return _canvas;
    }

    private void Open(TerminalConfig cfg)
    {
        // The entries are taken when the ring opens. An empty list marks the hold cancelled, so
        // the rest of it is ignored and only the hint is shown.
        _entries = cfg.Current.Radial;
        if (_entries.Count == 0)
        {
            _cancelled = true;
            ShowStatus("No favorites: set [Terminal] Favorites or TransmitPresets in the LethalControls config.");
            return;
        }

        var canvas = EnsureCanvas();
        // Every ring object sits under _root, so Close removes them all with one Destroy.
        _root = UiFactory.Place(UiFactory.Rect(canvas.transform, "Radial"), new Vector2(0.5f, 0.5f),
            Vector2.zero, new Vector2(740f, 580f));
        var back = UiFactory.Panel(_root, "Back", new Color(0.03f, 0.03f, 0.04f, 0.82f), true);
        back.raycastTarget = false;

        _slots.Clear();
        for (int i = 0; i < _entries.Count; i++)
        {
            (float x, float y) = RadialLayout.SlotPosition(i, _entries.Count, Radius);

            var holder = UiFactory.Place(UiFactory.Rect(_root, $"Slot{i}"), new Vector2(0.5f, 0.5f),
                new Vector2(x, y), new Vector2(240f, 60f));
            var box = holder.gameObject.AddComponent<Image>();
            box.sprite = TexGen.RoundedRect(UiFactory.Theme.CornerRadius);
            box.type = Image.Type.Sliced;
            box.raycastTarget = false;

            // Labels are escaped so that a '<' in a label isn't read as a rich-text tag.
            string prefix = _entries[i].Kind == FavoriteKind.Transmit ? "TX: " : "";
            var text = UiFactory.Text(holder, UiKit.Esc(prefix + _entries[i].Label), 22f, TextAlignmentOptions.Center, UiFactory.Theme.Text, "Label");
            UiFactory.Fill(text.rectTransform, 6f);
            text.enableWordWrapping = false;
            _slots.Add((box, text));
        }

        _center = UiFactory.Text(_root, "", 21f, TextAlignmentOptions.Center, UiFactory.Theme.TextDim, "Center");
        UiFactory.Place(_center.rectTransform, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(300f, 150f));

        // Set before Refresh, which does nothing while the ring is closed.
        _open = true;
        Refresh();
    }

    private void Refresh()
    {
        if (!_open || _center == null)
        {
            return;
        }

        // One translator check per frame serves every slot.
        string translatorProblem = TranslatorProblem();
        for (int i = 0; i < _slots.Count && i < _entries.Count; i++)
        {
            bool disabled = _entries[i].Kind == FavoriteKind.Transmit && translatorProblem != null;
            var (box, text) = _slots[i];
            // The highlight takes precedence over the disabled color.
            box.color = i == _selected ? UiFactory.Theme.ButtonHighlight : (disabled ? DisabledColor : SlotColor);
            text.color = disabled ? new Color(0.55f, 0.55f, 0.55f) : UiFactory.Theme.Text;
        }

        if (_selected is int slot && slot < _entries.Count)
        {
            Favorite entry = _entries[slot];
            string target = entry.Kind == FavoriteKind.Transmit ? "transmit " + entry.Label : entry.Command;
            string body = UiKit.Esc(target);
            if (entry.Kind == FavoriteKind.Transmit && translatorProblem != null)
            {
                body += $"\n<size=17>{UiKit.Esc(translatorProblem)}</size>";
            }

            _center.text = body + "\n<size=16>release to run, B cancels</size>";
        }
        else
        {
            _center.text = "Pick with the right stick or d-pad\n<size=16>release to run, B cancels</size>";
        }
    }

    /// <summary>
    /// Keeps the canvas and status line, so a message shown on release stays visible after the ring
    /// goes.
    /// </summary>
    private void Close()
    {
        _open = false;
        _selected = null;
        _center = null;
        _slots.Clear();
        if (_root != null)
        {
            Destroy(_root.gameObject);
        }

        _root = null;
    }

    private void ResetState()
    {
        if (_open)
        {
            Close();
        }

        _holding = false;
        _cancelled = false;
    }

    /// <summary>
    /// Builds the canvas if needed, so messages also appear when the ring never opened, as with an
    /// empty favorites list.
    /// </summary>
    private void ShowStatus(string message)
    {
        EnsureCanvas();
        if (_status == null)
        {
            return;
        }

        _status.text = UiKit.Esc(message);
        _statusUntil = Time.unscaledTime + StatusSeconds;
    }
}
