/*
 * Two import modes: Merge, with the value 0, and Replace.
 */
namespace LethalControls.Core;

public enum ImportMode { Merge, Replace }
