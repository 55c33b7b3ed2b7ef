// Stand-in for GlobalHotKey: system-wide hotkeys through Win32 RegisterHotKey on Windows; elsewhere only the registered set is kept.
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;

namespace GlobalHotKey
{
    /// <summary>A key with its modifiers; equal when both are equal. Settable so settings files can fill it in.</summary>
    public class HotKey
    {
        public HotKey(Key key, ModifierKeys modifiers)
        {
            Key = key;
            Modifiers = modifiers;
        }

        public Key Key { get; set; }
        public ModifierKeys Modifiers { get; set; }

        public override bool Equals(object obj) => obj is HotKey other && other.Key == Key && other.Modifiers == Modifiers;
        public override int GetHashCode() => HashCode.Combine(Key, Modifiers);
    }

    public class KeyPressedEventArgs : EventArgs
    {
        public KeyPressedEventArgs(HotKey hotKey) => HotKey = hotKey;
        public HotKey HotKey { get; }
    }

    /// <summary>
    /// Must be created on a thread with a WPF dispatcher (the UI thread): the presses arrive there
    /// through a message-only window.
    /// </summary>
    public class HotKeyManager : IDisposable
    {
        private const int WM_HOTKEY = 0x0312;
        private const uint MOD_NOREPEAT = 0x4000;

        private readonly Dictionary<HotKey, int> ids = [];
        private readonly HwndSource window;
        private int nextId;

        public HotKeyManager()
        {
            if (!OperatingSystem.IsWindows())
                return;

            // HWND_MESSAGE (-3) as the parent makes a window that only receives messages.
            window = new HwndSource(new HwndSourceParameters("GlobalHotKey") { ParentWindow = new IntPtr(-3), WindowStyle = 0 });
            window.AddHook(WndProc);
        }

        public event EventHandler<KeyPressedEventArgs> KeyPressed;

        /// <summary>Throws when the key is already registered here or taken by another program.</summary>
        public HotKey Register(HotKey hotKey)
        {
            if (ids.ContainsKey(hotKey))
                throw new InvalidOperationException($"{hotKey.Modifiers}+{hotKey.Key} is already registered");

            var id = ++nextId;
            // WPF's ModifierKeys values (Alt 1, Control 2, Shift 4, Windows 8) are Win32's MOD_* flags.
            if (window is not null && !RegisterHotKey(window.Handle, id, (uint)hotKey.Modifiers | MOD_NOREPEAT, (uint)KeyInterop.VirtualKeyFromKey(hotKey.Key)))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            ids[hotKey] = id;
            return hotKey;
        }

        public void Unregister(HotKey hotKey)
        {
            if (!ids.Remove(hotKey, out var id))
                return;

            if (window is not null)
                UnregisterHotKey(window.Handle, id);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg != WM_HOTKEY)
                return IntPtr.Zero;

            var id = wParam.ToInt32();
            var hotKey = ids.FirstOrDefault(pair => pair.Value == id).Key;
            if (hotKey is not null)
            {
                handled = true;
                KeyPressed?.Invoke(this, new KeyPressedEventArgs(hotKey));
            }

            return IntPtr.Zero;
        }

        public void Dispose()
        {
            foreach (var hotKey in ids.Keys.ToList())
                Unregister(hotKey);

            window?.Dispose();
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}
