/*
 * Builds a neutral binding model from the game's input assets and from each registered mod's
 * asset, and maps edited rows back to live bindings. Read turns the vanilla asset and then every
 * mod asset into a BindSet through ReadAsset, which emits one BindRow per binding that is not a
 * composite header. It then builds a ContextTable over all sets and returns a BindingSnapshot that
 * keeps each set beside its live asset and owning mod. FindIndex and Matches go the other way,
 * locating the binding an edited row came from by its stored index, path, part name and group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using LethalControls.Core;
using Lc.Common;
using UnityEngine.InputSystem;

namespace LethalControls.Bindings;

/// <summary>One readable asset with its presentation and (for a mod) owner.</summary>
internal sealed class SourceSet
{
    internal SourceSet(BindSet set, InputActionAsset? asset, ModActions? mod)
    {
        Set = set;
        Asset = asset;
        Mod = mod;
    }

    internal BindSet Set { get; }
    // The asset these rows were read from, or null.
    internal InputActionAsset? Asset { get; }
    // The registered mod with actions in this set, or null for vanilla.
    internal ModActions? Mod { get; }
}

/// <summary>One read of every set, the combined context table, and the live assets.</summary>
internal sealed class BindingSnapshot
{
    internal BindingSnapshot(List<SourceSet> sources, ContextTable table)
    {
        Sources = sources;
        Table = table;
    }

    internal List<SourceSet> Sources { get; }
    internal ContextTable Table { get; }
    internal IEnumerable<BindSet> Sets => Sources.Select(s => s.Set);

    /// <summary>
    /// Returns the first source whose set has this id, or null when no set has it.
    /// </summary>
    internal SourceSet? Find(string setId) => Sources.FirstOrDefault(s => s.Set.Id == setId);
}

/// <summary>Reads InputActionAssets into the neutral model, and maps rows back to live bindings.</summary>
internal static class BindingSource
{
    internal static BindingSnapshot Read()
    {
        List<SourceSet> sources = new();
        InputActionAsset? vanillaAsset = VanillaBridge.Asset();
        // The vanilla set is added before any mod set, so it always comes first in Sources.
        if (vanillaAsset != null)
        {
            sources.Add(new SourceSet(ReadAsset(BindRow.VanillaSetId, "Lethal Company", vanillaAsset, vanilla: true, mod: null),
                vanillaAsset, null));
        }
        else Log.WarnOnce("Controls.NoVanilla", "Vanilla input actions are not available yet; only mod binds are listed.");
        List<ModActions> mods = InputUtilsBridge.Registry(vanillaAsset);
        // Counts registrations per plugin GUID, so a plugin that registered more than one action
        // asset gets a distinct name for each.
        Dictionary<string, int> actionsPerMod = mods.GroupBy(m => m.PluginGuid).ToDictionary(g => g.Key, g => g.Count());
        // Sorting by plugin name and then by id keeps the set order the same on every read.
        foreach (ModActions mod in mods.OrderBy(m => m.PluginName).ThenBy(m => m.Id))
        {
            string displayName = mod.PluginName;
            // Example: GUID "a.b" registered twice, once with id "a.b.Radio": the name becomes
            // "PluginName: " plus the humanized "Radio". Ids without the "GUID." prefix keep the
            // plain plugin name.
            if (actionsPerMod.TryGetValue(mod.PluginGuid, out int count) && count > 1 &&
                mod.Id.StartsWith(mod.PluginGuid + ".", StringComparison.Ordinal))
                displayName = $"{mod.PluginName}: {Humanize.Action(mod.Id[(mod.PluginGuid.Length + 1)..])}";
            // An empty GUID gives no ModInfo, so the set is read with no owner info.
            ModInfo? info = mod.PluginGuid.Length > 0
                ? new ModInfo(mod.PluginGuid, mod.PluginName, mod.PluginVersion) : null;
            sources.Add(new SourceSet(ReadAsset(mod.Id, displayName, mod.Asset, false, info), mod.Asset, mod));
        }
        // The context table comes from embedded vanilla data and the loaded plugin GUIDs, with no
        // overrides, and is then annotated with every set that was read.
        ContextTable table = ContextTable.Create(VanillaData.Embedded, Chainloader.PluginInfos.Keys, ContextOverrides.Empty);
        table.Annotate(sources.Select(s => s.Set));
        Log.Debug($"Read {sources.Count} binding sets, {sources.Sum(s => s.Set.Rows.Count)} bindings");
        return new BindingSnapshot(sources, table);
    }

    internal static BindSet ReadAsset(string setId, string displayName, InputActionAsset asset,
        bool vanilla, ModInfo? mod)
    {
        List<BindRow> rows = new();
        foreach (InputActionMap map in asset.actionMaps)
            foreach (InputAction action in map.actions)
            {
                var bindings = action.bindings;
                // Devices of this action's non-composite bindings, used to place composite parts.
                List<DeviceKind> accepted = new();
                for (int i = 0; i < bindings.Count; i++)
                {
                    InputBinding b = bindings[i];
                    if (b.isComposite) continue;
                    // The device comes from the binding's group when it names one, otherwise from
                    // its path.
                    DeviceKind? kind = BindingPaths.DeviceOfGroup(b.groups) ?? BindingPaths.DeviceOfPath(b.path);
                    if (kind is not null) accepted.Add(kind.Value);
                }
                // Second pass: i is the index into action.bindings that FindIndex tries first when
                // the row is mapped back.
                for (int i = 0; i < bindings.Count; i++)
                {
                    InputBinding b = bindings[i];
                    if (b.isComposite) continue;
                    // Only composite parts carry a part name; every other binding gets "".
                    string part = b.isPartOfComposite ? b.name ?? "" : "";
                    string path = b.path ?? "";
                    string effectivePath = b.effectivePath ?? "";
                    string groups = b.groups ?? "";
                    DeviceKind device = BindingPaths.InferDevice(groups, path, effectivePath, accepted);
                    // Vanilla rows use the context table's label. A mod row uses the binding's own
                    // name when it is a named non-part binding, otherwise the humanized action
                    // name.
                    string label = vanilla
                        ? ContextTable.VanillaLabel(action.name)
                        : !b.isPartOfComposite && !string.IsNullOrEmpty(b.name) ? b.name! : Humanize.Action(action.name);
                    rows.Add(new BindRow(setId, action.name, part, i, path, effectivePath, groups, label, device));
                }
            }
        return new BindSet(setId, displayName, rows, mod);
    }

    // Locates the InputBinding an edited row refers to. The stored index is checked first and
    // falls back to a search; -1 means the asset no longer has that binding.
    internal static int FindIndex(InputAction action, BindRow row)
    {
        var bindings = action.bindings;
        // The stored index is used only while it is in range and that binding still matches the
        // row.
        if (row.Index >= 0 && row.Index < bindings.Count && Matches(bindings[row.Index], row))
            return row.Index;
        // The search returns the first match, so bindings that share path, part and group resolve
        // to the lowest index.
        for (int i = 0; i < bindings.Count; i++)
            if (Matches(bindings[i], row)) return i;
        return -1;
    }

    private static bool Matches(InputBinding b, BindRow row)
    {
        if (b.isComposite) return false;
        string part = b.isPartOfComposite ? b.name ?? "" : "";
        // Compares the binding's authored path, not its effective path, so an override on the
        // binding does not stop the match.
        return (b.path ?? "") == row.OrigPath && part == row.Part && (b.groups ?? "") == row.Group;
    }
}

/// <summary>A registered mod and the asset that holds its actions.</summary>
internal sealed class ModActions
{
    /// <summary>
    /// Instance may be null. Id is the set id this asset's rows are read under.
    /// </summary>
    internal ModActions(string id, InputActionAsset asset, LethalCompanyInputUtils.Api.LcInputActions? instance,
        string pluginGuid, string pluginName, string pluginVersion)
    {
        Id = id;
        Asset = asset;
        Instance = instance;
        PluginGuid = pluginGuid;
        PluginName = pluginName;
        PluginVersion = pluginVersion;
    }

    internal string Id { get; }
    internal InputActionAsset Asset { get; }
    internal LethalCompanyInputUtils.Api.LcInputActions? Instance { get; }
    internal string PluginGuid { get; }
    internal string PluginName { get; }
    internal string PluginVersion { get; }
}
