/*
 * Turns global key combinations into events. HotKeyCollection registers each HotKey with Win32
 * against its owner's window, using the key's position in the list as its id. HotKeyController is
 * that owner form: it receives the WM_HOTKEY message, maps the id in WParam back through the
 * collection and raises HotKeyPressed. Ids stay equal to list indexes because a key is appended
 * only after its registration succeeds, and keys are removed only all together by RemoveAll.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace HotKeyController
{
    public delegate void HotKeyPressedEventHandler(object sender, HotKeyPressedEventArgs e);

    public class HotKeyPressedEventArgs : EventArgs
    {
        private HotKey _pressedHotKey;

        public HotKeyPressedEventArgs(HotKey pressedHotKey)
        {
            _pressedHotKey = pressedHotKey;
        }

        public HotKey PressedHotKey
        {
            get
            {
                return _pressedHotKey;
            }
        }
    }

    public class HotKeyController : Form
    {
        private const int WM_HOTKEY = 0x0312;
        private HotKeyCollection _hotKeys;

        public event HotKeyPressedEventHandler HotKeyPressed;

        public HotKeyController()
        {
            _hotKeys = new HotKeyCollection(this);
        }

        public HotKeyCollection HotKeys
        {
            get
            {
                return _hotKeys;
            }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_HOTKEY)
            {
                // The id comes back as WParam; an id with no list entry gives null and raises
                // nothing, and so does having no subscriber.
                HotKey hotKey = _hotKeys[m.WParam.ToInt32()];
                if (hotKey != null && HotKeyPressed != null)
                    HotKeyPressed(this, new HotKeyPressedEventArgs(hotKey));
            }
            // Every message, hot key or not, still reaches the base form's handling.
            base.WndProc(ref m);
        }
    }

    public class HotKeyCollection
    {
        private Control _owner;
        private IntPtr _handle;
        private ArrayList _hotKeys = new ArrayList();

        [DllImport("User32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, HotKey.HotKeyModifiers fsModifiers, Keys vk);

        [DllImport("User32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        internal HotKeyCollection(Control owner)
        {
            _owner = owner;
        }

        // the id of a hot key is its index
        internal HotKey this[int id]
        {
            get
            {
                if (id < 0 || id >= _hotKeys.Count)
                    return null;
                return (HotKey)_hotKeys[id];
            }
        }

        public void Add(HotKey hotKey)
        {
            // Reading Handle creates the window handle when it does not exist yet; the handle is
            // kept so RemoveAll can use it.
            _handle = _owner.Handle;
            // The id is the current count, so the third key gets 2; on failure the key is not
            // appended, and the next Add reuses that id.
            if (!RegisterHotKey(_handle, _hotKeys.Count, hotKey.Modifiers, hotKey.KeyCode))
                throw new InvalidOperationException("RegisterHotKey failed: " + hotKey.KeyCode);
            _hotKeys.Add(hotKey);
        }

        public void RemoveAll()
        {
            for (int i = 0; i < _hotKeys.Count; i++)
            {
                UnregisterHotKey(_handle, i);
            }
            // With the count back at zero, the next Add registers id 0 again.
            _hotKeys.Clear();
        }
    }
}
