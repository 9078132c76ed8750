/*
 * Decides whether a favorite command may run and writes it into the terminal. RefusalReason runs
 * its checks in a fixed order and returns the first failure. Run calls it first, then submits
 * through ClickableTerminal or writes the screen text itself and calls OnSubmit. The modifyingText
 * field accessor is resolved once, on first use. If it cannot be found, the feature is disabled,
 * so later RefusalReason calls refuse at their first check.
 */
using System;
using HarmonyLib;
using LethalControls.Core.Favorites;
using Lc.Common;

namespace LethalControls.Favorites;

/// <summary>The run guard and the write that submits one command to the terminal.</summary>
internal static class TerminalCommandRunner
{
    internal const string Feature = "Controls.Terminal.Runner";

    private static bool _fieldResolved;
    private static AccessTools.FieldRef<Terminal, bool>? _modifyingText;

    // Null when a command can be run now; otherwise the reason, for messages and log lines.
    internal static string? RefusalReason(Terminal? terminal, out bool viaClickableTerminal)
    {
        // Stays false on every early refusal; only the final ClickableTerminal check can set it.
        viaClickableTerminal = false;
        if (!ReflectionGuard.IsEnabled(Feature)) return "the favorites runner is off after errors (see the log)";
        if (terminal == null) return "there is no terminal";
        if (!terminal.terminalInUse) return "the terminal is not in use";
        GameNetcodeStuff.PlayerControllerB? local =
            GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
        if (local == null || !local.inTerminalMenu) return "you are not at the terminal";
        if (terminal.screenText == null) return "the terminal has no input field";
        TerminalNode? node = terminal.currentNode;
        // Nodes with overrideOptions or acceptAnything set are refused, so a favorite is never
        // typed into them.
        if (node != null && (node.overrideOptions || node.acceptAnything))
            return "the terminal is waiting for an answer (CONFIRM / DENY): answer it first, favorites never confirm";
        if (InteractiveTerminalBridge.Check() is { } itapi) return itapi;
        return ClickableTerminalBridge.Check(out viaClickableTerminal);
    }

    // Writes one command: "Ran: x" means the terminal took it, anything else is a refusal reason.
    internal static bool Run(Terminal terminal, string command, out string message)
    {
        string? refusal = RefusalReason(terminal, out bool viaClickable);
        if (refusal is not null)
        {
            message = $"Not run: {refusal}.";
            Log.Info($"terminal: refused \"{command}\": {refusal}");
            return false;
        }
        if (viaClickable)
        {
            if (!ClickableTerminalBridge.Submit(terminal, command))
            {
                message = "Not run: ClickableTerminal could not submit it (see the log).";
                return false;
            }
            message = $"Ran: {command}";
            Log.Info($"terminal: ran \"{command}\" through ClickableTerminal (its page takes typed text)");
            return true;
        }
        AccessTools.FieldRef<Terminal, bool>? modifyingText = ModifyingText();
        if (modifyingText is null)
        {
            message = "Not run: the game's terminal changed (see the log).";
            return false;
        }
        // InjectPlan works out the new screen text and the new textAdded from the current text,
        // the current textAdded and the command.
        InjectResult result = InjectPlan.Plan(terminal.screenText.text, terminal.textAdded, command);
        // The flag is set only around the write, and finally clears it even if the setter throws.
        modifyingText(terminal) = true;
        try
        {
            terminal.screenText.text = result.Text;
        }
        finally
        {
            modifyingText(terminal) = false;
        }
        // currentText and textAdded are updated before OnSubmit, so the terminal's fields agree
        // with the new screen text when it is called.
        terminal.currentText = terminal.screenText.text;
        terminal.textAdded = result.TextAdded;
        terminal.OnSubmit();
        message = $"Ran: {command}";
        Log.Info($"terminal: ran \"{command}\"");
        return true;
    }

    private static AccessTools.FieldRef<Terminal, bool>? ModifyingText()
    {
        if (_fieldResolved) return _modifyingText;
        // Marked resolved before the attempt, so a failed lookup is not retried and null is
        // returned from then on.
        _fieldResolved = true;
        try
        {
            _modifyingText = AccessTools.FieldRefAccess<Terminal, bool>("modifyingText");
        }
        catch (Exception e)
        {
            ReflectionGuard.Disable(Feature, $"Terminal.modifyingText not found: {e.Message}");
        }
        return _modifyingText;
    }
}
