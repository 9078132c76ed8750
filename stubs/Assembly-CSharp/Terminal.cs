// Stand-in for Lethal Company's ship terminal and signal translator (Assembly-CSharp): the screen text, typed input
// and its submit, a store order that waits for CONFIRM/DENY, and transmit through a bought signal translator.
using System.Linq;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;

public class TerminalNode : ScriptableObject
{
    public string displayText = "";
    public bool overrideOptions;
    public bool acceptAnything;
    internal string orderItem;
    internal int orderAmount;
}

public class SignalTranslator : MonoBehaviour
{
    public float timeLastUsingSignalTranslator = -100f;
}

public class Terminal : MonoBehaviour
{
    public bool terminalInUse;
    public TMP_InputField screenText;
    public string currentText = "";
    public int textAdded;
    public TerminalNode currentNode;
    private bool modifyingText;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        var field = new GameObject("ScreenText");
        field.transform.SetParent(transform, false);
        screenText = field.AddComponent<TMP_InputField>();
        screenText.onValueChanged.AddListener(TextChanged);
    }

    /// <summary>Typed text moves textAdded; text the terminal writes itself does not.</summary>
    private void TextChanged(string newText)
    {
        if (modifyingText) return;
        textAdded += newText.Length - currentText.Length;
        currentText = newText;
    }

    public void BeginUsingTerminal(PlayerControllerB player)
    {
        terminalInUse = true;
        player.inTerminalMenu = true;
        LoadNode(Node("Welcome to the terminal. Type a command."));
    }

    public void QuitTerminal()
    {
        terminalInUse = false;
        var player = GameNetworkManager.Instance?.localPlayerController;
        if (player != null) player.inTerminalMenu = false;
        Debug.Log("[Terminal] left the terminal");
    }

    /// <summary>Runs the typed part of the screen (its last textAdded characters) and shows the answer.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSubmit()
    {
        if (!terminalInUse) return;
        var typed = textAdded > 0 && textAdded <= currentText.Length ? currentText.Substring(currentText.Length - textAdded) : "";
        var words = new string(typed.Where(c => !char.IsPunctuation(c)).ToArray()).ToLowerInvariant()
            .Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
        Debug.Log("[Terminal] > " + typed);
        if (words.Length == 0) return;
        LoadNode(Parse(words, typed));
    }

    private TerminalNode Parse(string[] words, string typed)
    {
        if (currentNode != null && currentNode.overrideOptions)
        {
            if ("confirm".StartsWith(words[0]))
            {
                if (currentNode.orderItem == "signal translator" && FindObjectOfType<SignalTranslator>() == null)
                    new GameObject("SignalTranslator").AddComponent<SignalTranslator>();
                return Node("Ordered " + currentNode.orderAmount + " " + currentNode.orderItem + ".");
            }
            if ("deny".StartsWith(words[0])) return Node("Cancelled order.");
            return currentNode;
        }
        if (words[0] == "buy" && words.Length > 1)
        {
            var amount = words.Select(w => int.TryParse(w, out var n) ? n : 0).FirstOrDefault(n => n > 0);
            var item = string.Join(" ", words.Skip(1).Where(w => !w.All(char.IsDigit)));
            var order = Node("You have requested to order " + System.Math.Max(1, amount) + " " + item + ". Please CONFIRM or DENY.");
            order.overrideOptions = true;
            order.orderItem = item;
            order.orderAmount = System.Math.Max(1, amount);
            return order;
        }
        if (words[0] == "transmit" && words.Length > 1)
        {
            var translator = FindObjectOfType<SignalTranslator>();
            if (translator == null) return Node("You need a signal translator to transmit.");
            translator.timeLastUsingSignalTranslator = Time.realtimeSinceStartup;
            var message = typed.Trim().Substring("transmit".Length).Trim();
            Debug.Log("[SignalTranslator] " + message.Substring(0, System.Math.Min(9, message.Length)));
            return Node("Transmitted.");
        }
        return Node("Ran \"" + string.Join(" ", words) + "\".");
    }

    private static TerminalNode Node(string text)
    {
        var node = ScriptableObject.CreateInstance<TerminalNode>();
        node.displayText = text;
        return node;
    }

    private void LoadNode(TerminalNode node)
    {
        currentNode = node;
        modifyingText = true;
        screenText.text = "\n\n" + node.displayText + "\n\n>";
        modifyingText = false;
        currentText = screenText.text;
        textAdded = 0;
        Debug.Log("[Terminal] " + node.displayText);
    }
}
