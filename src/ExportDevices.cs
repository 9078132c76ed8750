using BepInEx;
using BepInEx.Configuration;
using Lc.Common;
using LethalControls.Core;
using UnityEngine.InputSystem;

namespace LethalControls;

/// <summary>
/// Which devices' bindings go into an export.
/// </summary>
internal enum ExportDevices { Both, Controller, KeyboardMouse }
