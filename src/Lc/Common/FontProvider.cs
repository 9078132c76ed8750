using System.Linq;
using TMPro;
using UnityEngine;

namespace Lc.Common
{
    /// <summary>
    /// Gives Lc.Common a font asset for TMP text created at runtime, so such text does not
    /// depend on TMP's render-time fallback. The HUD chat font is preferred and cached once found.
    /// </summary>
    internal static class FontProvider
    {
        private static TMP_FontAsset _hudFont;

        /// <summary>The HUD chat font, else TMP's default font, else any loaded font; null if none is loaded yet.</summary>
        internal static TMP_FontAsset Get()
        {
            // Only the HUD font is cached; the default and last-resort results are looked up again
            // on every call, so a later call can still pick up the HUD font once it exists.
            if (_hudFont != null) return _hudFont;

            // First preference: the game HUD's own chat text font.
            var f = ReflectionGuard.Run<TMP_FontAsset>("FontProvider.HUD",
                () =>
                {
                    var h = HUDManager.Instance;
                    return (h != null && h.chatText != null) ? h.chatText.font : null;
                }, null);
            // A null HUD or chat text falls through to the next choice, and so does a throw, since
            // Run returns null for it.
            if (f != null) { _hudFont = f; return f; }

            // Second preference: TMP's configured default font.
            var d = ReflectionGuard.Run<TMP_FontAsset>("FontProvider.Default",
                () => TMP_Settings.defaultFontAsset, null);
            if (d != null) return d;

            // Last resort: any loaded TMP font asset.
            var any = ReflectionGuard.Run<TMP_FontAsset>("FontProvider.Any",
                () => Resources.FindObjectsOfTypeAll<TMP_FontAsset>().FirstOrDefault(), null);
            if (any == null)
                Log.WarnOnce("FontProvider.none", "FontProvider: no TMP font available yet; text will use TMP defaults");
            return any;
        }

        /// <summary>
        /// Clears the cached HUD font so the next Get resolves it again.
        /// </summary>
        internal static void Invalidate() { _hudFont = null; }
    }
}
