/*
 * Three export choices: both device kinds, the controller only, or the keyboard and mouse only.
 */
namespace LethalControls;

internal enum ExportDevices { Both, Controller, KeyboardMouse }
