// Stand-in for the GeneralImprovements mod: a plugin with its drop-ship item limit setting, a static config entry.
using BepInEx;
using BepInEx.Configuration;

namespace GeneralImprovements
{
    [BepInPlugin("ShaosilGaming.GeneralImprovements", "GeneralImprovements", "1.4.0")]
    public class Plugin : BaseUnityPlugin
    {
        public static ConfigEntry<int> DropShipItemLimit { get; private set; }

        private void Awake()
        {
            DropShipItemLimit = Config.Bind("Mechanics", "DropShipItemLimit", 24,
                "How many items the drop ship carries in one delivery (and so how many one order may buy).");
        }
    }
}
