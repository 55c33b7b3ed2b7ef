/*
 * Formats a global hotkey as readable text and compares two hotkeys by key and modifiers.
 */
using GlobalHotKey;
using Lepo.i18n;
using System.Collections.Generic;
using System.Windows.Input;

namespace ELRIBEX.Components.Scripts
{
    public static class HotkeyExtension
    {
        public static string ToText(this HotKey hotKey)
        {
            if (hotKey == null)
            {
                return Translator.String("settings.hotkeys.value.none", "< {0} >");
            }

            List<string> texts = new List<string>();

            // GetValues also returns None, but ANDing with zero never passes the test. Names
            // appear in ascending flag order, so Control+Shift with key S gives "Control + Shift +
            // S".
            foreach (ModifierKeys item in System.Enum.GetValues(typeof(ModifierKeys)))
            {
                if ((hotKey.Modifiers & item) != ModifierKeys.None)
                    texts.Add(item.ToString());
            }

            if (hotKey.Key != Key.None)
            {
                texts.Add(hotKey.Key.ToString());
            }

            return string.Join(" + ", texts);
        }

        /// <summary>
        /// Same key and same modifiers (hash codes alone can collide). Both arguments must be non-null.
        /// </summary>
        public static bool IsSame(this HotKey hotKey1, HotKey hotKey2)
        {
            return hotKey1.Key == hotKey2.Key && hotKey1.Modifiers == hotKey2.Modifiers;
        }
    }
}
