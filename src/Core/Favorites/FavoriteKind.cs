/*
 * Two favorite kinds in declaration order: Command, then Transmit.
 */
#nullable enable

namespace LethalControls.Core.Favorites;

public enum FavoriteKind { Command, Transmit }
