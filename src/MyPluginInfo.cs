/*
 * Constant identity strings for the plugin: a unique id, a display name and a version.
 */
namespace LethalControls;

public static class MyPluginInfo
{
    public const string PLUGIN_GUID = "dev.valronex.LethalControls";

    public const string PLUGIN_NAME = "LethalControls";

    public const string PLUGIN_VERSION = "0.2.8";
}
