// ControlsActions.cs
//
// The mod's own rebindable input actions.

using System;
using System.Collections.Generic;
using System.Linq;
using LethalCompanyInputUtils.Api;
using LethalControls.Core;
using UnityEngine.InputSystem;

namespace LethalControls
{
    internal sealed class ControlsActions : LcInputActions
    {
        internal const string DefaultLayoutKey = "F5";

        [InputAction("<Keyboard>/f5", Name = "Open controller layout")]
        public InputAction OpenLayout { get; set; }

        /// <summary>
        /// The readable key(s) currently bound to the layout hotkey, or a
        /// generic phrase when none can be read.
        /// </summary>
        internal static string LayoutHotkeyText()
        {
            var labels = new List<string>();
            try
            {
                InputAction action = LethalControls.Plugin.Actions?.OpenLayout;
                if (action != null)
                {
                    foreach (InputBinding binding in action.bindings)
                    {
                        // Composite parents have no real key path of their own; their parts are
                        // listed as separate bindings.
                        if (!binding.isComposite && !BindingPaths.IsUnbound(binding.effectivePath))
                        {
                            labels.Add(Humanize.Control(binding.effectivePath, GlyphStyle.Xbox));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Best effort: fall back to the generic phrase below.
            }

            // This covers the hotkey being unbound and the actions not having loaded yet.
            if (labels.Count <= 0)
            {
                return "the \"Open controller layout\" hotkey";
            }
            // Distinct removes duplicate labels when several bindings map to the same readable
            // key.
            return string.Join(" / ", labels.Distinct());
        }
    }
}
