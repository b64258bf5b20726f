/*
 * Holds one hot-key combination: a Windows Forms key code and a set of modifier flags, both fixed
 * at construction and later passed unchanged by HotKeyCollection to the Win32 RegisterHotKey call.
 */
using System;
using System.Windows.Forms;

namespace HotKeyController
{
    public class HotKey
    {
        // the Win32 MOD_ values, as the settings give them
        [Flags]
        public enum HotKeyModifiers
        {
            Alt = 1,
            Control = 2,
            Shift = 4,
            Windows = 8
        }

        private Keys _keyCode;
        private HotKeyModifiers _modifiers;

        public HotKey(string name, Keys keyCode, HotKeyModifiers modifiers)
        {
            _keyCode = keyCode;
            _modifiers = modifiers;
        }

        public Keys KeyCode
        {
            get
            {
                return _keyCode;
            }
        }

        /// <summary>
        /// Internal, so only code in this assembly reads the flags.
        /// </summary>
        internal HotKeyModifiers Modifiers
        {
            get
            {
                return _modifiers;
            }
        }
    }
}
