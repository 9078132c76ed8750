/*
 * Kbm is 0 and Pad is 1, and DeviceSet shifts by these values.
 */
namespace LethalControls.Core;

public enum DeviceKind { Kbm, Pad }
