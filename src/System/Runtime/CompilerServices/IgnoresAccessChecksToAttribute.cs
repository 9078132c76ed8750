/*
 * Declares the repeatable assembly-level attribute that names another assembly whose access checks
 * the runtime skips. The constructor keeps nothing because the name lives in the attribute data.
 */
#nullable enable
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
internal sealed class IgnoresAccessChecksToAttribute : Attribute
{
    public IgnoresAccessChecksToAttribute(string assemblyName) { }
}
