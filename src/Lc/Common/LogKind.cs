/*
 * Four log levels in ascending order: Debug, Info, Warning, Error.
 */
namespace Lc.Common;

internal enum LogKind { Debug, Info, Warning, Error }
