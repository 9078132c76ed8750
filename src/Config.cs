/*
 * Declares two option sets: a glyph choice, where Auto sits beside three fixed styles, and a
 * Global or Local scope.
 */
namespace LethalControls;

internal enum GlyphChoice { Auto, Xbox, PlayStation, Text }

internal enum ScopeChoice { Global, Local }
