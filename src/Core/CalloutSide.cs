/*
 * Two sides, Left then Right, so Left has the value 0.
 */
namespace LethalControls.Core;

public enum CalloutSide { Left, Right }
