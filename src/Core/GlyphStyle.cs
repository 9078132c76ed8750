/*
 * Two glyph styles, Xbox and PlayStation, without the Auto or Text choices.
 */
namespace LethalControls.Core;

public enum GlyphStyle { Xbox, PlayStation }
