using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using LethalControls.Core.Aim;
using Lc.Common;

namespace LethalControls.Aim
{
    // The stick-aim profile bound into the "Aim" config section, live-editable. One ConfigEntry per AimSetting, generated
    // from the core catalog, so every tunable is present with its default; a change re-snapshots the immutable profile
    // StickLook reads. A hand-edited value goes through the core's Clamp, so a bad value never reaches it.
    internal sealed class AimConfig
    {
        internal const string Section = "Aim";

        internal AimConfig(ConfigFile cfg)
        {
            _file = cfg;
            Enabled = cfg.Bind(Section, "Enabled", true,
                "Stick aim tuning on or off; applies live. Off = vanilla pad look. The mouse is never changed.");
            PatchLookInput = cfg.Bind(Section, "PatchLookInput", true,
                "Install the look hook (one transpiler on PlayerLookInput) at startup. Restart to apply. Off = LethalControls does not touch look at all.");
            foreach (var s in AimProfile.Settings)
            {
                // Every catalog setting is bound here, so each tunable exists in the file with its
                // default even when the user never set it.
                _entries.Add((s, Bind(cfg, s)));
            }
            IncludeInExport = cfg.Bind("Export", "IncludeAim", true,
                "Put the stick aim profile (the [Aim] settings except Enabled and PatchLookInput) into binds exports and share codes, so a shared code carries the stick feel too.");
            // The handler is hooked up before the first Rebuild, and Rebuild runs here so Profile
            // reflects the file from the start, not the built-in defaults.
            cfg.SettingChanged += OnSettingChanged;
            Rebuild();
        }

        internal ConfigEntry<bool> Enabled { get; }
        internal ConfigEntry<bool> PatchLookInput { get; }
        internal ConfigEntry<bool> IncludeInExport { get; }

        // Set when another frame-time-scaling mod (SensitivityFix) is present, so aim does not scale look twice.
        internal static bool ForceFrameDependent { get; set; }

        // Immutable snapshot the look hook reads.
        internal static AimProfile Profile { get; private set; } = new AimProfile();
        internal static bool LiveEnabled { get; private set; } = true;

        /// <summary>
        /// Builds a clamped copy from the entries without publishing it or logging any adjustment.
        /// </summary>
        internal AimProfile Current()
        {
            var p = new AimProfile();
            foreach (var pair in _entries)
            {
                pair.Setting.Set(p, pair.Entry.BoxedValue);
            }
            p.Clamp();
            return p;
        }

        // Write the profile into the config ([Aim] only). SaveOnConfigSet is suppressed while doing it, so a
        // share-code or import does not write the config file once per value; one save at the end.
        internal void Apply(AimProfile profile)
        {
            // The previous SaveOnConfigSet is restored in finally, so a throw cannot leave
            // autosave turned off.
            var saved = _file.SaveOnConfigSet;
            // While set, OnSettingChanged ignores these writes, so one import does not rebuild
            // once per value. A single Rebuild runs at the end.
            _applying = true;
            try
            {
                _file.SaveOnConfigSet = false;
                foreach (var pair in _entries)
                {
                    pair.Entry.BoxedValue = pair.Setting.Get(profile);
                }
            }
            finally
            {
                _applying = false;
                _file.SaveOnConfigSet = saved;
            }
            _file.Save();
            Rebuild();
        }

        // Re-read the entries into the snapshot (clamped: a hand-edit outside the allowed range is snapped, and logged
        // when the adjustments change). Split from Apply for the config handler.
        internal void Rebuild()
        {
            var p = new AimProfile();
            foreach (var pair in _entries)
            {
                pair.Setting.Set(p, pair.Entry.BoxedValue);
            }
            // The warning is logged only when the set of adjustments changes, so repeated edits
            // with the same out-of-range value warn once. Going back to valid values resets this.
            var fixes = string.Join(" ", p.Clamp());
            if (fixes.Length > 0 && fixes != _lastFixes)
            {
                Log.Warn("aim: config adjusted for this session: " + fixes);
            }
            _lastFixes = fixes;
            // Applied after clamping and on every rebuild, so neither the config nor an import can
            // turn frame-rate independence back on while SensitivityFix is present.
            if (ForceFrameDependent)
            {
                p.FrameRateIndependent = false;
            }
            // The snapshot is replaced whole, so the look hook never reads a half-updated profile.
            Profile = p;
            LiveEnabled = Enabled.Value;
        }

        private void OnSettingChanged(object sender, SettingChangedEventArgs e)
        {
            ReflectionGuard.Run("Controls.Aim.Config", () =>
            {
                // Changes in other sections, and writes made by Apply, do not rebuild here.
                if (_applying || e.ChangedSetting.Definition.Section != Section)
                {
                    return;
                }
                Rebuild();
            });
        }

        private static ConfigEntryBase Bind(ConfigFile cfg, AimSetting s)
        {
            switch (s.Kind)
            {
                case AimValueKind.Bool:
                    return cfg.Bind(Section, s.Key, (bool)s.Default, s.Description);
                case AimValueKind.Float:
                    return cfg.Bind(Section, s.Key, (float)s.Default,
                        new ConfigDescription(s.Description, new AcceptableValueRange<float>(s.Min, s.Max)));
                default:
                    if (s.EnumType == typeof(DeadzoneShape))
                    {
                        return cfg.Bind(Section, s.Key, (DeadzoneShape)s.Default, s.Description);
                    }
                    if (s.EnumType == typeof(CurveKind))
                    {
                        return cfg.Bind(Section, s.Key, (CurveKind)s.Default, s.Description);
                    }
                    // Only the two enum types above are supported; any other type fails at
                    // startup, while the entries are being bound.
                    throw new NotSupportedException("aim setting " + s.Key + " has an unsupported enum type");
            }
        }

        private readonly ConfigFile _file;
        private bool _applying;

        private readonly List<(AimSetting Setting, ConfigEntryBase Entry)> _entries =
            new List<(AimSetting, ConfigEntryBase)>();
        private string _lastFixes = "";
    }
}
