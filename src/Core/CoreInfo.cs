namespace LethalControls.Core;

/// <summary>What the engine-free core brings, for the loaded line.</summary>
public static class CoreInfo
{
    public static string Describe() =>
        BindsDocument.FormatName + " v" + BindsDocument.CurrentVersion + ", " + VanillaData.Embedded.Actions.Count + " vanilla actions";
}
