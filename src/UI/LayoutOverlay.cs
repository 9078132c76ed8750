/*
 * Shows a read-only input-layout panel with Controller and Keyboard & mouse tabs, a left column of
 * context and InputUtils-map toggles, and a main area drawn from a bindings snapshot. Build reads
 * the snapshot, applies auto-detected contexts if enabled, creates the header, left column and
 * main area, then calls RebuildMain. RebuildMain clears the main area and regenerates either the
 * pad diagram or the key list, plus the status line, from a model that ConflictDetector builds
 * from the snapshot rows, the selected contexts and the map ids not hidden. The static selections
 * outlive each panel instance, while the widget fields are refilled on every Build. Toggle
 * callbacks change that shared state and then call RebuildMain, and _suppress stops programmatic
 * toggle changes from re-running those callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LethalControls.Bindings;
using LethalControls.Core;
using Lc.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LethalControls.UI
{
    /// <summary>Content/layout control panel: Controller / Keyboard & mouse tabs, a scrollable context
    /// checklist + InputUtils-map toggles on the left, and the read-only layout view on the right.</summary>
    internal sealed class LayoutOverlay : OverlayLayer
    {
        // Static memory: these persist for the session across rebuilt panels.
        private static readonly HashSet<string> Selected = new HashSet<string> { ContextIds.OnFoot };
        /// <summary>
        /// Ids of InputUtils maps the user has unticked; RebuildMain's filter passes
        /// ConflictDetector only ids not in this set.
        /// </summary>
        private static readonly HashSet<string> HiddenSets = new HashSet<string>();
        /// <summary>
        /// While true, every Build replaces Selected with the detector's result; a manual context
        /// edit or the config switch clears it.
        /// </summary>
        private static bool _auto = true;
        private static bool _kbmTab; // last-used tab, restored when the panel reopens (controller is the default)

        /// <summary>
        /// Explanation returned by ContextDetector, shown in the status line only while auto is on.
        /// </summary>
        private string _autoReason = string.Empty;
        private BindingSnapshot _snapshot;
        private RectTransform _main;
        private TextMeshProUGUI _status;
        private Toggle _autoToggle;
        private readonly List<Toggle> _contextToggles = new List<Toggle>();
        private readonly List<Selectable> _leftColumn = new List<Selectable>();
        private Button _tabPad;
        private Button _tabKbm;
        private Button _close;
        /// <summary>
        /// First key row of the keyboard list; null on the controller tab or when the list is
        /// empty, and used as a navigation and focus target.
        /// </summary>
        private Selectable _firstMainRow;
        private bool _suppress; // no re-entrancy while syncing programmatically-set toggles

        private const float PanelW = 1840f;
        private const float PanelH = 1000f;

        protected override Selectable Build(RectTransform root)
        {
            // Because _auto is static, once the config disables it, auto stays off for the session
            // even if the config is re-enabled, until the user ticks Auto.
            if (_auto && !Plugin.Cfg.AutoContext.Value) _auto = false; // auto-detect disabled in config
            // Refresh and ApplyAuto run before the widgets exist: the map toggles come from
            // _snapshot, and the context toggles take their initial state from Selected.
            Refresh();
            if (_auto) ApplyAuto();

            Image panel = UiFactory.Panel(root, "LayoutPanel", null, true);
            UiKit.PlaceTL(panel.rectTransform, 0, 0, PanelW, PanelH);
            // Re-anchors to the centre after PlaceTL, so the panel sits centred on the root.
            panel.rectTransform.anchorMin = panel.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            panel.rectTransform.anchoredPosition = Vector2.zero;
            RectTransform p = panel.rectTransform;

            var title = UiKit.Label(p, "CONTROLLER LAYOUT", 34, null, TextAlignmentOptions.MidlineLeft);
            UiKit.PlaceTL(title.rectTransform, 220, 42, 400, 50);

            _tabPad = UiFactory.Button(p, "Controller", () => SetTab(false), new Vector2(220, 50), "TabController");
            UiKit.PlaceTL((RectTransform)_tabPad.transform, 610, 42, 220, 50);

            _tabKbm = UiFactory.Button(p, "Keyboard & mouse", () => SetTab(true), new Vector2(260, 50), "TabKbm");
            UiKit.PlaceTL((RectTransform)_tabKbm.transform, 860, 42, 260, 50);

            _close = UiFactory.Button(p, "Close", Close, new Vector2(160, 50), "Close");
            UiKit.PlaceTL((RectTransform)_close.transform, 1730, 42, 160, 50);

            BuildLeftColumn(p);

            _main = UiFactory.Rect(p, "Main");
            UiKit.PlaceTL(_main, 1100, 510, 1440, 860);

            _status = UiKit.Label(p, "", 22, UiFactory.Theme.TextDim, TextAlignmentOptions.MidlineLeft, "Status");
            UiKit.PlaceTL(_status.rectTransform, 920, 970, 1800, 40);
            _status.enableAutoSizing = true;
            _status.fontSizeMin = 14;
            _status.fontSizeMax = 22;

            // Runs last because it uses _main, _status, both tab buttons and _leftColumn.
            RebuildMain();
            // The Auto toggle is always tracked first, so initial focus lands on it; Close is the
            // fallback.
            return _leftColumn.Count > 0 ? _leftColumn[0] : _close;
        }

        internal override Selectable OnRevealed()
        {
            // Rereads the bindings so the view matches their current state; the left column is not
            // rebuilt, so the map toggles keep the set list from Build.
            Refresh();
            RebuildMain();
            return _tabPad;
        }

        /// <summary>
        /// The last argument is null; a null _snapshot makes RebuildMain show the read-error text
        /// instead of a layout.
        /// </summary>
        private void Refresh() => _snapshot = ReflectionGuard.Run("Controls.Layout.Read", BindingSource.Read, null);

        private void ApplyAuto()
        {
            // The detected ids replace the whole selection instead of adding to it.
            var detected = ContextDetector.Detect(out _autoReason);
            Selected.Clear();
            foreach (string id in detected) Selected.Add(id);
        }

        private void BuildLeftColumn(RectTransform p)
        {
            RectTransform box = UiFactory.Rect(p, "LeftColumn");
            UiKit.PlaceTL(box, 190, 510, 340, 860);
            ScrollRect scroll = UiFactory.ScrollList(box, "Toggles", out RectTransform content, 4f);
            Header(content, "Contexts");

            // Ticking Auto re-runs detection and pushes the result into the context toggles;
            // unticking keeps the current selection as it is.
            _autoToggle = UiFactory.Toggle(content, "Auto (what I'm doing)", _auto, on =>
            {
                if (_suppress) return;
                _auto = on;
                if (on) ApplyAuto();
                SyncContextToggles();
                RebuildMain();
            }, 44);
            Track(_autoToggle, scroll);

            foreach (string id in ContextIds.All)
            {
                string cid = id;
                Toggle tg = UiFactory.Toggle(content, ContextIds.DisplayName(cid), Selected.Contains(cid), on =>
                {
                    if (_suppress) return;
                    if (on) Selected.Add(cid); else Selected.Remove(cid);
                    // A manual edit turns auto off; SetSilently keeps the Auto toggle's own
                    // callback from running ApplyAuto and overwriting this edit.
                    if (_auto) { _auto = false; SetSilently(_autoToggle, false); } // manual edit wins over auto
                    RebuildMain();
                }, 44);
                // Context-coloured label.
                TextMeshProUGUI txt = tg.GetComponentInChildren<TextMeshProUGUI>(true);
                if (txt != null) txt.color = UiKit.ContextColor(cid);
                tg.name = "Ctx_" + cid;
                _contextToggles.Add(tg);
                Track(tg, scroll);
            }

            // Only sources with a non-null Mod get a map toggle; a null snapshot yields an empty
            // list, so the section is skipped.
            List<BindSet> extensions = _snapshot?.Sources.Where(s => s.Mod != null).Select(s => s.Set).ToList()
                                       ?? new List<BindSet>();
            if (extensions.Count > 0)
            {
                Header(content, "InputUtils maps");
                foreach (BindSet set in extensions)
                {
                    string sid = set.Id;
                    Toggle tg = UiFactory.Toggle(content, UiKit.Esc(set.DisplayName), !HiddenSets.Contains(sid), on =>
                    {
                        // No _suppress check is needed here, since these toggles are never set
                        // programmatically.
                        if (on) HiddenSets.Remove(sid); else HiddenSets.Add(sid);
                        RebuildMain();
                    }, 38);
                    TextMeshProUGUI txt = tg.GetComponentInChildren<TextMeshProUGUI>(true);
                    if (txt != null) { txt.fontSize = 20; txt.enableWordWrapping = false; }
                    Track(tg, scroll);
                }
            }

            // Wires up/down navigation through every tracked entry in order, then links the first
            // entry to the Controller tab.
            UiFactory.LinkVertical(_leftColumn, false, null, null);
            UiKit.Nav(_leftColumn.FirstOrDefault(), _tabPad, null, null);
        }

        private void Track(Selectable s, ScrollRect scroll)
        {
            // Gives each entry a SelectScroll tied to this list's ScrollRect, and adds it to the
            // left-column navigation chain.
            s.gameObject.AddComponent<SelectScroll>().Scroll = scroll;
            _leftColumn.Add(s);
        }

        private static void Header(RectTransform content, string text)
        {
            TextMeshProUGUI t = UiKit.Label(content, "<b>" + text + "</b>", 22, UiFactory.Theme.TextDim, TextAlignmentOptions.BottomLeft);
            UiFactory.Size(t, -1f, 34f, 1f);
        }

        private void SyncContextToggles()
        {
            // Index i of _contextToggles matches ContextIds.All[i] only because BuildLeftColumn
            // adds the toggles in that same order.
            for (int i = 0; i < _contextToggles.Count; i++) SetSilently(_contextToggles[i], Selected.Contains(ContextIds.All[i]));
        }

        private void SetSilently(Toggle t, bool value)
        {
            if (t == null) return;
            // The finally block resets the flag even if a toggle listener throws; otherwise every
            // later user click would be ignored.
            _suppress = true;
            try { t.isOn = value; } finally { _suppress = false; }
        }

        private void SetTab(bool kbm)
        {
            _kbmTab = kbm;
            RebuildMain();
            // Move on so repeated tab presses toggle instead of just re-selecting the tab you're on.
            Selectable target = kbm ? _tabPad : _tabKbm;
            if (kbm && _firstMainRow != null) target = _firstMainRow;
            UiFactory.Select(target);
        }

        private void RebuildMain()
        {
            // Callbacks can still fire after the layer is closed; rebuilding then would touch
            // widgets that are being torn down.
            if (Closed) { return; }
            // Destroy is deferred, so the old children stay until the frame ends; iterating
            // backwards keeps the indices valid.
            for (int i = _main.childCount - 1; i >= 0; i--) UnityEngine.Object.Destroy(_main.GetChild(i).gameObject);
            _firstMainRow = null;
            // The active tab's button is made non-interactable, so only the other tab can be
            // pressed.
            _tabPad.interactable = _kbmTab;
            _tabKbm.interactable = !_kbmTab;

            if (_snapshot == null)
            {
                var err = UiKit.Label(_main, "Could not read the bindings (see the log).", 26, UiKit.Conflict, TextAlignmentOptions.Center);
                UiFactory.Fill(err.rectTransform, 0f);
                LinkHeader();
                return;
            }

            // Rows from every source go in; ConflictDetector gets the selected contexts and a
            // filter that drops hidden map ids.
            LayoutModel model = ConflictDetector.Build(
                _snapshot.Sources.SelectMany(s => s.Set.Rows),
                Selected.ToList(),
                _snapshot.Table,
                id => !HiddenSets.Contains(id));
            // Set ids must be unique across sources, since ToDictionary throws on a duplicate key.
            var names = _snapshot.Sources.ToDictionary(s => s.Set.Id, s => s.Set.DisplayName);
            // An id with no known display name falls back to the raw id.
            Func<string, string> setName = id => names.TryGetValue(id, out string n) ? n : id;
            GlyphStyle style = GlyphProvider.Style;

            if (_kbmTab)
                BuildKbmList(model, setName);
            else
                PadDiagram.Build(_main, model, style, setName);

            // Status line.
            var sb = new StringBuilder();
            // While the InputUtils remap menu is visible, a warning goes first, because the shown
            // binds may be unsaved edits.
            if (InputUtilsBridge.RemapVisible())
                sb.Append("<color=#").Append(UiKit.Hex(UiKit.Warning)).Append(">Keybind menu open: showing its current Global/Local tab with unsaved edits, not the binds in effect.</color>   |   ");
            List<ControlGroup> shown = _kbmTab ? model.Kbm : model.Pad;
            // Counts only the groups of the visible tab; for example, 1 gives "1 conflict (red)"
            // and 3 gives "3 conflicts (red)".
            int conflicts = shown.Count(g => g.HasConflict);
            int possible = shown.Count(g => g.HasPossibleOnly);
            sb.Append(conflicts > 0
                ? "<color=#" + UiKit.Hex(UiKit.Conflict) + ">" + conflicts + " conflict" + (conflicts == 1 ? "" : "s") + " (red)</color>"
                : "<color=#" + UiKit.Hex(UiKit.Good) + ">No conflicts</color>");
            if (possible > 0)
                sb.Append(", <color=#").Append(UiKit.Hex(UiKit.Possible)).Append('>').Append(possible)
                  .Append(" possible (amber: a mod map not sorted into a situation)</color>");
            // Contexts are listed in ContextIds.All order, not in the order they were ticked.
            sb.Append("   |   Contexts: ").Append(Selected.Count == 0 ? "none"
                : string.Join(", ", ContextIds.All.Where(Selected.Contains).Select(ContextIds.DisplayName)));
            if (_auto) sb.Append(" (auto: ").Append(_autoReason).Append(')');
            if (!_kbmTab) sb.Append("   |   Icons: ").Append(GlyphProvider.Describe());
            sb.Append("   |   Rebind in the InputUtils keybind menu.");
            _status.text = sb.ToString();
            LinkHeader();
        }

        private void BuildKbmList(LayoutModel model, Func<string, string> setName)
        {
            ScrollRect scroll = UiFactory.ScrollList(_main, "KbmList", out RectTransform content, 4f);
            // With no rows, _firstMainRow stays null from RebuildMain's reset, so LinkHeader falls
            // back to the left column.
            if (model.Kbm.Count == 0)
            {
                UiFactory.Size(UiKit.Label(content, "Nothing is bound to keyboard or mouse in the selected contexts.", 24, UiKit.Muted, TextAlignmentOptions.TopLeft), -1f, 40f, 1f);
                return;
            }
            var rows = new List<Selectable>();
            foreach (ControlGroup g in model.Kbm)
            {
                RectTransform line = UiFactory.Rect(content, "Row_" + g.Control);
                UiFactory.Size(line, -1f, 40f, 1f);
                // Conflict/possible rows get a tinted background, and the key label takes the same colour.
                Selectable rowStrip = UiKit.SelectableRow(line, scroll);
                Color? marker = PadDiagram.Marker(g);
                // The marker colour tints the row strip and is reused for the key label; without a
                // marker the strip keeps its default colour and the label is white.
                if (marker.HasValue) ((Image)rowStrip.targetGraphic).color = marker.Value;
                rows.Add(rowStrip);
                Sprite gs = GlyphProvider.Mouse(g.Control);
                if (gs != null)
                {
                    var icon = UiKit.Image(line, "Glyph", gs, Color.white, false);
                    UiKit.PlaceTL(icon.rectTransform, 22, 20, 30, 30);
                }
                // A conflict takes precedence over a possible-only mark: "! " then "? ", else no
                // prefix.
                TextMeshProUGUI k = UiKit.Label(line, (g.HasConflict ? "! " : g.HasPossibleOnly ? "? " : "") + UiKit.Esc(Humanize.Control(g.Control, GlyphStyle.Xbox)),
                    22, marker ?? Color.white, TextAlignmentOptions.MidlineLeft, "Key");
                UiKit.PlaceTL(k.rectTransform, 164, 20, 240, 36);
                TextMeshProUGUI actions = UiKit.Label(line, PadDiagram.ItemsText(g, setName, 6, false), 20, Color.white, TextAlignmentOptions.MidlineLeft, "Actions");
                actions.enableWordWrapping = false;
                // Stretches the actions label across the row, inset 300 from the left edge (past
                // the key label) and 10 from the right.
                actions.rectTransform.anchorMin = new Vector2(0, 0);
                actions.rectTransform.anchorMax = new Vector2(1, 1);
                actions.rectTransform.offsetMin = new Vector2(300, 0);
                actions.rectTransform.offsetMax = new Vector2(-10, 0);
            }
            UiFactory.LinkVertical(rows, false, _leftColumn.FirstOrDefault(), null);
            _firstMainRow = rows.FirstOrDefault();
            // Connects the first key row to the Keyboard tab button.
            UiKit.Nav(_firstMainRow, _tabKbm, null, null);
        }

        private void LinkHeader()
        {
            // The header row's down target is the first key row on the keyboard tab when one
            // exists, otherwise the first left-column entry.
            UiFactory.LinkHorizontal(new List<Selectable> { _tabPad, _tabKbm, _close }, false, null,
                _kbmTab && _firstMainRow != null ? _firstMainRow : _leftColumn.FirstOrDefault());
            // Right from the context list leads into the key rows (keyboard tab only).
            foreach (Selectable s in _leftColumn)
            {
                Navigation n = s.navigation;
                // On the controller tab the right link is cleared, so moving right from the list
                // does nothing.
                n.selectOnRight = _kbmTab ? _firstMainRow : null;
                s.navigation = n;
            }
        }
    }
}
