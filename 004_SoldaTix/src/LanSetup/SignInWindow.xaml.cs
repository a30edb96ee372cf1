/*
 * A WPF sign-in dialog that collects a username and password and reports the outcome through
 * DialogResult. Both fields are emptied when the window is built and again in the closed handler.
 * After loading, the window's system menu style bit is removed through Win32 calls. Pressing Enter
 * in either field moves focus to an empty field, checking the current field first, and clicks
 * sign-in only when both are filled.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;

namespace SoldaTix.LanSetup
{
    public partial class SignInWindow
    {
        public SignInWindow()
        {
            InitializeComponent();
            usernameText.Text = "";
            passwordText.Password = "";
        }

        private void signInButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        public void SignInWindowClosed(object sender, EventArgs e)
        {
            // The typed values must be read from the controls before this runs, because it empties
            // both fields.
            usernameText.Text = "";
            passwordText.Password = "";
        }

        #region " IME Input handler "

        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private void AfterLoadedUi(object sender, RoutedEventArgs e)
        {
            var winSource = new WindowInteropHelper(this as Window).Handle;

            // Only the WS_SYSMENU bit is cleared; the other style bits are kept. The window handle
            // must already exist, which is why this runs after load.
            SetWindowLong(winSource, GWL_STYLE, GetWindowLong(winSource, GWL_STYLE) & ~WS_SYSMENU);
        }

        private void TextBox_Keyup(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            // Enter is consumed even when it only moves focus to an empty field.
            e.Handled = true;
            if (usernameText.Text == "")
            {
                usernameText.Focus();
                return;
            }
            if (passwordText.Password == "")
            {
                passwordText.Focus();
                return;
            }

            // Raising ClickEvent runs the same handler as a mouse click, so DialogResult becomes
            // true and the window closes.
            signInButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        /// <summary>
        /// 「IME」入力による「改行」入力処理
        /// (IMEオンの状態で、Enterキーを押下すると「改行」が入力されていまう不具合の対応)
        /// </summary>
        /// <param name="sender">この関数を呼び出したオブジェクトへの参照</param>
        /// <param name="e">キー入力時のイベントデータ</param>
        private void PassBox_Keyup(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            e.Handled = true;
            // The password is checked before the username here, the reverse of TextBox_Keyup, so
            // focus stays in the password box while it is empty.
            if (passwordText.Password == "")
            {
                passwordText.Focus();
                return;
            }
            if (usernameText.Text == "")
            {
                usernameText.Focus();
                return;
            }

            signInButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        #endregion " IME Input handler "

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
