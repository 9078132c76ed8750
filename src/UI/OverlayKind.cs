using System;
using BepInEx;
using Lc.Common;
using LethalControls.Aim;
using LethalControls.Core;
using LethalControls.Core.Aim;
using LethalControls.Favorites;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace LethalControls.UI;

/// <summary>
/// Kinds of overlay the UI can show.
/// </summary>
internal enum OverlayKind { Layout }
