/*
 * Four contexts in declaration order: on foot, vehicle, ladder and spectating.
 */
namespace LethalControls.Core.Aim;

public enum AimContext { OnFoot, Vehicle, Ladder, Spectating }
