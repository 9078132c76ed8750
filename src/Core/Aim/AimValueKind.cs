/*
 * Three value kinds in declaration order: Bool, Float and Enum.
 */
namespace LethalControls.Core.Aim;

public enum AimValueKind { Bool, Float, Enum }
