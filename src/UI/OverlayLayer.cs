using UnityEngine;
using UnityEngine.UI;

namespace LethalControls.UI
{
    /// <summary>One screen of an overlay stack. Subclasses build their UI imperatively under the
    /// holder root and return the element that should take focus.</summary>
    internal abstract class OverlayLayer
    {
        internal RectTransform Root { get; private set; }
        internal bool Closed { get; private set; }

        internal Selectable Create(RectTransform root)
        {
            Root = root;
            // Root is set before Build, so subclasses can already rely on it during construction.
            return Build(root);
        }

        protected abstract Selectable Build(RectTransform root);

        /// <summary>Runs when a layer above this one closes and this one becomes topmost again.
        /// Returns the element to focus, or null to keep the current focus.</summary>
        internal virtual Selectable OnRevealed() => null;

        internal virtual void OnClosed() { }
        /// <summary>
        /// This is set when the layer is popped. After that, pending callbacks check Closed and
        /// stop touching the UI.
        /// </summary>
        internal void MarkClosed() { Closed = true; }
        protected void Close() => OverlayHost.Pop(this);
    }
}
