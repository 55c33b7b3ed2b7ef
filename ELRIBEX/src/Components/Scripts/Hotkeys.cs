/*
 * Keeps a single global hotkey manager with two hotkeys, one for desktop audio and one for the
 * microphone. It loads both from settings when the singleton is first touched. Registering a new
 * key unregisters the old one and writes it back to settings. A press of either key starts a
 * listen for the matching device type, unless a listen is already running.
 */
using GlobalHotKey;
using JadShazamAPI.Components.Enums;
using ELRIBEX.Components.Data;
using ELRIBEX.Components.Helpers;
using ELRIBEX.New;
using ELRIBEX.Views.Windows;
using System.Windows;

namespace ELRIBEX.Components.Scripts
{
    public class Hotkeys : IDisposable
    {
        static Hotkeys _instance;
        /// <summary>
        /// Lazily created on first access. The constructor registers both hotkeys at that moment.
        /// </summary>
        public static Hotkeys Instance => _instance ??= new();

        public HotKeyManager hotKeyManager;


        HotKey ListenDesktop;
        HotKey ListenMicrophone;

        /// <summary>
        /// Keeps the constructor's own registrations from saving settings again. It is cleared once
        /// both keys are loaded.
        /// </summary>
        bool isInitialLoad = true;

        private Hotkeys()
        {
            hotKeyManager = new HotKeyManager();

            RegisterDesktop(Settings.Instance.ListenDektopHotkey);
            RegisterMicrophone(Settings.Instance.ListenMicrophoneHotkey);

            isInitialLoad = false;

            // Subscribed only after both keys are registered.
            hotKeyManager.KeyPressed += HotKeyManager_KeyPressed;
        }

        /// <summary>
        /// Unregisters the previous key first so the same combination can be registered again.
        /// Either argument may be null. Errors are swallowed, so callers go on to store the new key
        /// even if registration failed.
        /// </summary>
        void Register(HotKey prev, HotKey next) {
            try
            {
                if (prev != null)
                    hotKeyManager.Unregister(prev);

                if (next != null)
                    hotKeyManager.Register(next);
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Passing null unregisters the microphone key and stores null in settings.
        /// </summary>
        internal void RegisterMicrophone(HotKey e)
        {
            try
            {
                Register(ListenMicrophone, e);
                ListenMicrophone = e;
                Settings.Instance.ListenMicrophoneHotkey = ListenMicrophone;

                if (!isInitialLoad)
                    Settings.Instance.Save();
            }
            catch (Exception) { }
        }

        internal void RegisterDesktop(HotKey e)
        {
            try
            {
                Register(ListenDesktop, e);
                ListenDesktop = e;
                Settings.Instance.ListenDektopHotkey = ListenDesktop;

                if (!isInitialLoad)
                    Settings.Instance.Save();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The desktop key is checked first, so if both fields hold the same combination a press
        /// always listens on the desktop device.
        /// </summary>
        private void HotKeyManager_KeyPressed(object? sender, KeyPressedEventArgs e)
        {
            DeviceType deviceType = DeviceType.Desktop;
            bool isValid = false;

            if (ListenDesktop != null && e.HotKey.IsSame(ListenDesktop)) {
                isValid = true;
            }
            else if (ListenMicrophone != null && e.HotKey.IsSame(ListenMicrophone)) {
                isValid = true;
                deviceType = DeviceType.Microphone;
            }

            if (isValid && !ListenerNew.IsListening) {
                // If the main window is not in tray mode it is brought to front. In tray mode the
                // tray page is created on the UI thread only when none exists.
                if (!MainWindow.Instance.IsTray())
                    MainWindow.Instance.BringToFront();
                else if (TrayPageNew.Instance is null)
                    MainWindow.Instance.Dispatcher.Invoke(() => TrayPageNew.ShowInstance());

                ListenerNew.Listen(deviceType);
            }
        }

        public void Dispose()
        {
            hotKeyManager?.Dispose();
        }
    }
}
