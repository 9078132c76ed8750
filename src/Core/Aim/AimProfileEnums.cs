/*
 * Declares two option sets: a radial or axial deadzone shape, and linear, power or dual-zone
 * curves.
 */
namespace LethalControls.Core.Aim;

public enum DeadzoneShape { Radial, Axial }
public enum CurveKind { Linear, Power, DualZone }
