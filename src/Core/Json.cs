#nullable enable
using System;
using System.Diagnostics.CodeAnalysis;
using Lc.Common;
using UnityEngine;

namespace LethalControls.Core;

public enum JsonKind { Null, Bool, Number, String, Array, Object }

/// <summary>
/// Why an imported binding could not be applied.
/// </summary>
public enum MissingReason { SetHasNoSuchAction, NoMatchingBinding, AmbiguousBinding }
