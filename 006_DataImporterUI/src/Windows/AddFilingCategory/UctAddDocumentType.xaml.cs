/*
 * Keyboard filtering for the folder-naming and document-naming boxes. Each key-down handler turns
 * the pressed WPF key into the character it would type, using the current keyboard layout and
 * modifier state through user32 calls. The handler blocks the key if that character matches the
 * illegal-character pattern. The folder box also rejects a leading slash and a slash right after
 * another slash.
 */
using DataImporterUI.Properties;
using DICommon;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Text;


namespace DataImporterUI.Windows.AddFilingCategory
{
    /// <summary>
    /// Interaction logic for UctAddDocumentType.xaml
    /// </summary>
    public partial class UctAddDocumentType : UserControl
    {
        /// <summary>
        /// Characters blocked in both name boxes: double quote, backslash, colon, asterisk,
        /// question mark, angle brackets and pipe. The backslash is doubled, because a single one
        /// would escape the colon and not be matched itself.
        /// </summary>
        const string illegalCarcters = @"[""\\:*?<>|]";

        public UctAddDocumentType()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Key down event TextBox Folder naming
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBoxFolderNaming_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // The character is worked out from the key and the live keyboard state, so
                // Shift+digit or a layout-specific key gives the real symbol; keys that type
                // nothing come back as a space, which the pattern lets through.
                string illegalString = GetCharFromKey(e.Key).ToString();

                // illegal carcter
                if (Regex.IsMatch(illegalString, illegalCarcters))
                {
                    e.Handled = true;
                }

                // Text holds the box content before this keystroke is applied, so its last
                // character is the one typed before the key now being checked.
                string text = ((TextBox)sender).Text;

                if (!string.IsNullOrEmpty(text))
                {
                    // The final character is compared with the slash, so two slashes in a row are
                    // refused: with text "docs/", pressing "/" is blocked, while with "docs" it is
                    // allowed.
                    if (text.Substring(text.Length - 1) == @"/" && illegalString == @"/")
                        e.Handled = true;
                }
                else
                {
                    // An empty box refuses a slash, so a folder name cannot start with one.
                    if (illegalString == @"/")
                        e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and the key is left unhandled, so it is typed normally.
                LogManager.Error(string.Empty, this.GetType(), ex);
            }
        }

        /// <summary>
        /// Key down event TextBox Document naming
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBoxDocumentNaming_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                string illegalString = GetCharFromKey(e.Key).ToString();

                // illegal carcters
                if (Regex.IsMatch(illegalString, illegalCarcters))
                {
                    e.Handled = true;
                }

            }
            catch (Exception ex)
            {
                LogManager.Error(string.Empty, this.GetType(), ex);
            }
        }

        [DllImport("user32.dll")]
        public static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff, int cchBuff, uint wFlags);

        /// <summary>
        /// Reads the keyboard state, maps the virtual key to a scan code and asks ToUnicode for the
        /// character in a two-char buffer; returns a space if no character is produced.
        /// </summary>
        public static char GetCharFromKey(Key key)
        {
            char ch = ' ';

            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            byte[] keyboardState = new byte[256];
            // Capturing all 256 key states lets ToUnicode take Shift, Caps Lock and AltGr into
            // account.
            GetKeyboardState(keyboardState);

            uint scanCode = MapVirtualKey((uint)virtualKey, MapType.MAPVK_VK_TO_VSC);
            StringBuilder stringBuilder = new StringBuilder(2);

            // Passing 0 as the flags argument asks for the default translation.
            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
            switch (result)
            {
                // A negative result means a dead key, such as an accent that waits for the next
                // key; the space default is kept.
                case -1:
                    break;
                // Zero means the key produces no character, so the space default is kept.
                case 0:
                    break;
                case 1:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
                // Two or more characters can come back when a stored dead key is combined with
                // this key; only the first is kept.
                default:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
            }
            return ch;
        }

        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        /// <summary>
        /// Mapping modes from the Win32 MapVirtualKey call; only virtual-key to scan-code
        /// conversion is used here.
        /// </summary>
        public enum MapType : uint
        {
            MAPVK_VK_TO_VSC = 0x0,
            MAPVK_VSC_TO_VK = 0x1,
            MAPVK_VK_TO_CHAR = 0x2,
            MAPVK_VSC_TO_VK_EX = 0x3,
        }

    }
}
