using BepInEx;
using LethalCompanyInputUtils.Api;
using UnityEngine.InputSystem;

namespace LethalControls.Tests;

/// <summary>Another InputUtils mod for the host to load (--with this assembly): one action on vanilla keys.</summary>
[BepInPlugin("test.OtherMod", "OtherMod", "1.0.0")]
[BepInDependency("com.rune580.LethalCompanyInputUtils")]
public class OtherModPlugin : BaseUnityPlugin
{
    internal static OtherActions Actions;

    private void Awake()
    {
        Actions = new OtherActions();
        Actions.Shout.performed += _ => Logger.LogInfo("shout");
    }
}

public class OtherActions : LcInputActions
{
    [InputAction("<Keyboard>/space", GamepadPath = "<Gamepad>/buttonSouth", Name = "Shout")]
    public InputAction Shout { get; set; }
}
