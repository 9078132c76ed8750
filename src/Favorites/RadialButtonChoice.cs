/*
 * Three button choices: North, the left stick press or the right stick press.
 */
namespace LethalControls.Favorites;

internal enum RadialButtonChoice { North, LeftStickPress, RightStickPress }
