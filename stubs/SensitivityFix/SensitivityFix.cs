// Stand-in for the SensitivityFix mod: a plugin that is present under its GUID. The real mod scales look input by
// frame time; nothing here reads look input, so the stand-in only announces itself.
using BepInEx;

namespace SensitivityFix
{
    [BepInPlugin("TinyResort.SensitivityFix", "SensitivityFix", "1.0.0")]
    public class SensitivityFixPlugin : BaseUnityPlugin
    {
        private void Awake() => Logger.LogInfo("look input is scaled by frame time");
    }
}
