/*
 * Maps a device kind to its DeviceSet flag and tests a set for it; every kind other than Kbm
 * counts as Pad.
 */
namespace LethalControls.Core;

public static class DeviceSets
{
    public static bool Contains(this DeviceSet set, DeviceKind device)
        => (set & (device == DeviceKind.Kbm ? DeviceSet.Kbm : DeviceSet.Pad)) != 0;

    public static DeviceSet Of(DeviceKind device)
        => device == DeviceKind.Kbm ? DeviceSet.Kbm : DeviceSet.Pad;
}
