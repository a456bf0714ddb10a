/*
 * Holds the data for one menu entry: its label, an optional icon id, an optional shortcut getter
 * and its callback, plus optional hooks and navigation settings that callers set after
 * construction.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace GameCore
{
    public class MenuOption
    {
        public string iconId;
        public string text;
        /// <summary>
        /// The shortcut is fetched through a delegate, so the InputAction is looked up each time it
        /// is called rather than stored.
        /// </summary>
        public System.Func<InputAction> getShortcut;
        public System.Action action;
        public System.Action<UIButton> initButton;
        public System.Func<bool> checkActive;
        public System.Func<bool> checkInteractable;
        public Navigation navigation = new() { mode = Navigation.Mode.Automatic };
        public int rowOrder;
        /// <summary>
        /// The shorter constructors pass null for the icon id, the shortcut, or both, into the
        /// four-argument constructor.
        /// </summary>
        public MenuOption(string text, System.Action action) : this(null, text, null, action) { }
        public MenuOption(string text, System.Func<InputAction> getShortcut, System.Action action) : this(null, text, getShortcut, action) { }
        public MenuOption(string iconId, string text, System.Action action) : this(iconId, text, null, action) { }
        public MenuOption(string iconId, string text, System.Func<InputAction> getShortcut, System.Action action)
        {
            this.iconId = iconId;
            this.text = text;
            this.getShortcut = getShortcut;
            this.action = action;
        }

    }
}
