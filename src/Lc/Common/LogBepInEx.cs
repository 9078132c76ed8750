/*
 * Installs a Log sink that forwards each LogKind to the matching ManualLogSource method; until
 * Init runs, Log writes to Console.
 */
using BepInEx.Logging;

namespace Lc.Common
{
    /// <summary>BepInEx sink for Log.</summary>
    internal static class LogBepInEx
    {
        internal static void Init(ManualLogSource source)
        {
            Log.SetSink((kind, message) =>
            {
                switch (kind)
                {
                    case LogKind.Debug: source.LogDebug(message); break;
                    case LogKind.Info: source.LogInfo(message); break;
                    case LogKind.Warning: source.LogWarning(message); break;
                    // Error and any other kind go to LogError.
                    default: source.LogError(message); break;
                }
            });
        }
    }
}
