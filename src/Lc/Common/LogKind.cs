using System.Diagnostics;
using BepInEx;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Lc.Common;

/// <summary>
/// Ordered from least to most severe.
/// </summary>
internal enum LogKind { Debug, Info, Warning, Error }
