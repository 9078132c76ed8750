/*
 * An enum with only one member, Layout, at the value 0.
 */
namespace LethalControls.UI;

internal enum OverlayKind { Layout }
