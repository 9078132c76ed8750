/*
 * Reads GeneralImprovements' DropShipItemLimit config entry through reflection on its plugin
 * instance. It returns null when that plugin is not loaded, has no instance, or the entry cannot
 * be read.
 */
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Lc.Common;

namespace LethalControls.Favorites;

/// <summary>GeneralImprovements' vanilla buy-limit setting, read by reflection only. Null when it is not installed.</summary>
internal static class GeneralImprovementsBridge
{
    internal const string Guid = "ShaosilGaming.GeneralImprovements";
    private const string Feature = "Controls.Terminal.GI";

    internal static int? DropShipLimit()
    {
        if (!Chainloader.PluginInfos.TryGetValue(Guid, out BepInEx.PluginInfo? info) ||
            info?.Instance == null) return null;
        if (!ReflectionGuard.TryGet<ConfigEntry<int>>(
                ReflectionGuard.Property(info.Instance.GetType(), "DropShipItemLimit", Feature),
                null, out ConfigEntry<int>? limit, Feature) || limit is null) return null;
        return limit.Value;
    }
}
