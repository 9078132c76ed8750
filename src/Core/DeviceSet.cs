/*
 * Flags built by shifting one bit per DeviceKind value: Kbm is 1, Pad is 2 and Both is 3.
 */
using System;

namespace LethalControls.Core;

[Flags]
public enum DeviceSet
{
    None = 0,
    Kbm = 1 << (int)DeviceKind.Kbm,
    Pad = 1 << (int)DeviceKind.Pad,
    Both = Kbm | Pad,
}
