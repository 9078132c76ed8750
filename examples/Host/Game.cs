// The game's part for the host: the main menu and a lobby with a local player, the terminal, the Cruiser, build
// mode, the keybind menu and the quick menu, built from the stand-in game classes.
using System;
using System.Linq;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Builds the objects the plug-in looks for: managers for the session, the menu and lobby
    /// scenes, and the things game commands act on.
    /// </summary>
    public sealed class Game
    {
        /// <summary>
        /// Null outside a lobby, since menu and leave clear it.
        /// </summary>
        public PlayerControllerB Player => GameNetworkManager.Instance.localPlayerController;

        /// <summary>What runs before any mod: the managers that live for the whole session, then the main menu.</summary>
        public void Boot()
        {
            var managers = new GameObject("GameManagers");
            // Kept across scene loads, unlike everything Lobby builds.
            UnityEngine.Object.DontDestroyOnLoad(managers);
            managers.AddComponent<IngamePlayerSettings>();
            managers.AddComponent<GameNetworkManager>();
            MainMenu();
        }

        public void MainMenu()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
            SceneBasics();
        }

        public void Lobby()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("SampleSceneRelay");
            SceneBasics();
            // Each of these is created fresh in every lobby, and Do finds the terminal and Cruiser
            // by type.
            new GameObject("StartOfRound").AddComponent<StartOfRound>();
            var hud = new GameObject("HUDManager").AddComponent<HUDManager>();
            hud.chatText = new GameObject("ChatText", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            hud.chatText.font = TMP_Settings.defaultFontAsset;
            new GameObject("ShipBuildModeManager").AddComponent<ShipBuildModeManager>();
            new GameObject("Terminal").AddComponent<Terminal>();
            new GameObject("CompanyCruiser").AddComponent<VehicleController>();
            var player = new GameObject("Player");
            var quickMenu = player.AddComponent<QuickMenuManager>();
            var controller = player.AddComponent<PlayerControllerB>();
            controller.quickMenuManager = quickMenu;
            // Do reads this player, so a lobby enables all the game steps that need one.
            GameNetworkManager.Instance.localPlayerController = controller;
        }

        /// <summary>An event system and the settings menu's keybind panel (closed), in every scene.</summary>
        private static void SceneBasics()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var panel = new GameObject("KeybindsPanel", typeof(RectTransform));
            // Deactivated before the panel component is added, so that component does not wake
            // until remap opens the panel.
            panel.SetActive(false);
            panel.AddComponent<KepRemapPanel>();
            var back = new GameObject("Back", typeof(RectTransform));
            back.transform.SetParent(panel.transform, false);
            back.AddComponent<SettingsOption>();
            // Back only closes the panel.
            back.AddComponent<Button>().onClick.AddListener(() => panel.SetActive(false));
            var caption = new GameObject("Text", typeof(RectTransform));
            caption.transform.SetParent(back.transform, false);
            caption.AddComponent<TextMeshProUGUI>().text = "< Back";
        }

        public void Do(string what)
        {
            var player = GameNetworkManager.Instance.localPlayerController;
            // Only lobby and menu work without a local player.
            if (what != "lobby" && what != "menu" && player == null) { Console.WriteLine("game: not in a lobby"); return; }
            var vehicle = UnityEngine.Object.FindObjectOfType<VehicleController>();
            switch (what)
            {
                case "lobby": Lobby(); break;
                case "menu":
                case "leave":
                    // Leave also removes the round object before going back to the menu.
                    if (what == "leave") UnityEngine.Object.DestroyImmediate(StartOfRound.Instance?.gameObject);
                    MainMenu();
                    // Cleared after the menu loads, so later game steps report that there is no
                    // lobby.
                    GameNetworkManager.Instance.localPlayerController = null;
                    break;
                case "terminal": UnityEngine.Object.FindObjectOfType<Terminal>().BeginUsingTerminal(player); break;
                case "drive":
                case "park":
                    vehicle.localPlayerInControl = true;
                    player.inVehicleAnimation = true;
                    vehicle.gear = what == "drive" ? CarGearShift.Drive : CarGearShift.Park;
                    break;
                case "dead": player.isPlayerDead = true; break;
                case "build": ShipBuildModeManager.Instance.InBuildMode = true; break;
                case "remap":
                    // FindObjectsOfTypeAll also finds the closed, inactive panel.
                    var panel = UnityEngine.Resources.FindObjectsOfTypeAll<KepRemapPanel>().First().gameObject;
                    panel.SetActive(!panel.activeSelf);
                    break;
                case "quickmenu":
                    if (player.quickMenuManager.isMenuOpen) player.quickMenuManager.CloseQuickMenu();
                    else player.quickMenuManager.OpenQuickMenu();
                    break;
                default: Console.WriteLine("game: unknown " + what); break;
            }
        }
    }
}
