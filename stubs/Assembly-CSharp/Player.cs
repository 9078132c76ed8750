// Stand-in for Lethal Company's player, its generated PlayerActions and the game's managers (Assembly-CSharp).
// Methods that the plug-in patches are kept out of inlining so Harmony's patches are seen.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>The game's generated input class over the PlayerActions asset (one map, Movement).</summary>
public class PlayerActions
{
    public PlayerActions(InputActionAsset asset)
    {
        this.asset = asset;
        Movement = new MovementActions(asset.FindActionMap("Movement"));
    }

    public InputActionAsset asset { get; }
    public MovementActions Movement { get; }

    public sealed class MovementActions
    {
        private readonly InputActionMap _map;
        internal MovementActions(InputActionMap map) { _map = map; }
        /// <summary>
        /// Each get looks the action up by name and gives null if the map lacks it, whereas Unity's
        /// generated input classes find every action once in their constructor with throwIfNotFound
        /// set, so a missing action throws there.
        /// </summary>
        public InputAction Look => _map.FindAction("Look");
        public InputAction Move => _map.FindAction("Move");
        public InputAction Jump => _map.FindAction("Jump");
        public InputAction OpenMenu => _map.FindAction("OpenMenu");
        public void Enable() => _map.Enable();
    }

    /// <summary>The vanilla asset: every action and binding of the game's Movement map, in order.</summary>
    public static InputActionAsset CreateAsset()
    {
        var asset = ScriptableObject.CreateInstance<InputActionAsset>();
        asset.name = "PlayerActions";
        var m = asset.AddActionMap("Movement");
        m.AddAction("Look").AddBinding("<Mouse>/delta").AddBinding("<Gamepad>/rightStick", "ScaleVector2(x=70,y=70)");
        m.AddAction("Move")
            .AddCompositeBinding("2DVector", "Keyboard", ("up", "<Keyboard>/w"), ("down", "<Keyboard>/s"), ("left", "<Keyboard>/a"), ("right", "<Keyboard>/d"))
            .AddCompositeBinding("2DVector", "KeyboardArrows", ("up", "<Keyboard>/upArrow"), ("down", "<Keyboard>/downArrow"), ("left", "<Keyboard>/leftArrow"), ("right", "<Keyboard>/rightArrow"))
            .AddBinding("<Gamepad>/leftStick");
        Buttons(m, "Jump", "<Gamepad>/buttonSouth", "<Keyboard>/space");
        Buttons(m, "Sprint", "<Keyboard>/shift", "<Gamepad>/leftTrigger");
        Buttons(m, "OpenMenu", "<Keyboard>/escape", "<Gamepad>/start", "<Keyboard>/tab");
        Buttons(m, "Interact", "<Keyboard>/e", "<Gamepad>/buttonWest");
        Buttons(m, "Crouch", "<Gamepad>/rightStickPress", "<Keyboard>/ctrl");
        Buttons(m, "Use", "<Mouse>/leftButton", "<Gamepad>/rightTrigger");
        Buttons(m, "ActivateItem", "<Mouse>/leftButton", "<Gamepad>/rightTrigger");
        Buttons(m, "Discard", "<Keyboard>/g", "<Gamepad>/buttonEast");
        Buttons(m, "SwitchItem", "<Mouse>/scroll/y", "<Gamepad>/dpad/x");
        m.AddAction("QEItemInteract")
            .AddCompositeBinding("1DAxis", "1D Axis", ("negative", "<Keyboard>/q"), ("positive", "<Keyboard>/e"))
            .AddCompositeBinding("1DAxis", "1D Axis", ("negative", "<Gamepad>/dpad/down"), ("positive", "<Gamepad>/dpad/up"));
        Buttons(m, "EnableChat", "<Keyboard>/slash");
        Buttons(m, "SubmitChat", "<Keyboard>/enter");
        Buttons(m, "ReloadBatteries", "<Keyboard>/r");
        Buttons(m, "SetFreeCamera", "<Keyboard>/c", "<Gamepad>/select");
        Buttons(m, "InspectItem", "<Keyboard>/z", "<Gamepad>/leftShoulder");
        Buttons(m, "SpeedCheat", "<Keyboard>/h");
        Buttons(m, "PingScan", "<Mouse>/rightButton", "<Gamepad>/rightShoulder");
        Buttons(m, "VoiceButton", "<Keyboard>/t");
        Buttons(m, "Emote1", "<Keyboard>/1");
        Buttons(m, "Emote2", "<Keyboard>/2");
        Buttons(m, "BuildMode", "<Keyboard>/b", "<Gamepad>/buttonNorth");
        Buttons(m, "ConfirmBuildMode", "<Keyboard>/v");
        Buttons(m, "Delete", "<Keyboard>/x");
        return asset;
    }

    private static void Buttons(InputActionMap map, string name, params string[] paths)
    {
        var action = map.AddAction(name, InputActionType.Button);
        foreach (var p in paths) action.AddBinding(p);
    }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public bool isPlayerDead;
        public bool inTerminalMenu;
        public bool isTypingChat;
        public bool inSpecialMenu;
        public bool isClimbingLadder;
        public bool inVehicleAnimation;
        public QuickMenuManager quickMenuManager;
        public PlayerActions playerActions;

        /// <summary>The camera turn (yaw, pitch) of the last look update, in degrees.</summary>
        public Vector2 lastLookTurn;
        public float cameraYaw;
        public float cameraPitch;

        private void Awake()
        {
            playerActions = new PlayerActions(IngamePlayerSettings.Instance.playerInput.actions);
            playerActions.Movement.OpenMenu.performed += OpenMenu_performed;
            playerActions.Movement.Jump.performed += Jump_performed;
            playerActions.Movement.Enable();
        }

        private void OnDestroy()
        {
            playerActions.Movement.OpenMenu.performed -= OpenMenu_performed;
            playerActions.Movement.Jump.performed -= Jump_performed;
        }

        private void Update()
        {
            lastLookTurn = Vector2.zero;
            if (!inTerminalMenu && !isTypingChat && (quickMenuManager == null || !quickMenuManager.isMenuOpen)) PlayerLookInput();
        }

        /// <summary>Turns the camera by the look action: one ReadValue&lt;Vector2&gt;() per frame.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlayerLookInput()
        {
            Vector2 look = playerActions.Movement.Look.ReadValue<Vector2>() * 0.008f * IngamePlayerSettings.Instance.settings.lookSensitivity;
            lastLookTurn = look;
            cameraYaw = (cameraYaw + look.x) % 360f;
            cameraPitch = Mathf.Clamp(cameraPitch - look.y, -85f, 85f);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OpenMenu_performed(InputAction.CallbackContext context)
        {
            if (!context.performed) return;
            if (inTerminalMenu) { Object.FindObjectOfType<Terminal>()?.QuitTerminal(); return; }
            if (quickMenuManager.isMenuOpen) quickMenuManager.CloseQuickMenu();
            else quickMenuManager.OpenQuickMenu();
        }

        private void Jump_performed(InputAction.CallbackContext context)
        {
            if (!isPlayerDead && !inTerminalMenu && !isTypingChat) Debug.Log("[Game] the player jumps");
        }
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; }
    public PlayerControllerB localPlayerController;
    private void Awake() => Instance = this;
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance { get; private set; }
    public bool localPlayerUsingController;
    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}

public class QuickMenuManager : MonoBehaviour
{
    public bool isMenuOpen;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenQuickMenu()
    {
        isMenuOpen = true;
        Debug.Log("[Game] quick menu opened");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CloseQuickMenu()
    {
        isMenuOpen = false;
        Debug.Log("[Game] quick menu closed");
    }
}

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance { get; private set; }
    public TMPro.TextMeshProUGUI chatText;
    private void Awake() => Instance = this;

    /// <summary>Rewrites the key hints of the utility slots from the current binds; nothing is drawn here.</summary>
    public void SetUtilitySlotKeyText() { }
}

public class IngamePlayerSettings : MonoBehaviour
{
    public static IngamePlayerSettings Instance { get; private set; }
    public PlayerInput playerInput;
    public Settings settings = new Settings();
    public Settings unsavedSettings = new Settings();
    public bool changesNotApplied;

    /// <summary>What the game keeps in its preferences between sessions.</summary>
    public static string SavedKeyBindings = "";

    private void Awake()
    {
        Instance = this;
        playerInput = gameObject.AddComponent<PlayerInput>();
        playerInput.actions = PlayerActions.CreateAsset();
        settings.keyBindings = SavedKeyBindings;
        UpdateGameToMatchSettings();
    }

    public void SaveSettingsToPrefs() => SavedKeyBindings = settings.keyBindings;

    public void UpdateGameToMatchSettings()
    {
        playerInput.actions.RemoveAllBindingOverrides();
        if (!string.IsNullOrEmpty(settings.keyBindings)) playerInput.actions.LoadBindingOverridesFromJson(settings.keyBindings);
    }

    public class Settings
    {
        public string keyBindings = "";
        public float lookSensitivity = 10f;
    }
}

public class ShipBuildModeManager : MonoBehaviour
{
    public static ShipBuildModeManager Instance { get; private set; }
    public bool InBuildMode;
    private void Awake() => Instance = this;
}

public enum CarGearShift { Park = 1, Reverse = 2, Drive = 3 }

public class VehicleController : MonoBehaviour
{
    public bool localPlayerInControl;
    public CarGearShift gear = CarGearShift.Park;
}

/// <summary>The game's keybind panel in the settings menu.</summary>
public class KepRemapPanel : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnEnable() => Debug.Log("[Game] keybind menu opened");
}

/// <summary>A settings-menu control that plays the menu sounds and tracks its index.</summary>
public class SettingsOption : MonoBehaviour { }
