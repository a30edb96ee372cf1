using BaseWindowSystem;
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;

namespace SoldaTix.PrinterConfiguration
{
    /// <summary>
    /// Interaction logic for SetLogoPrintingWindow.xaml
    /// </summary>
    public partial class SetLogoPrintingWindow : Window
    {
        string mErrMsg;
        /// <summary>
        /// Eleven-byte command sent by the save step: bytes 0 to 6 are a fixed header set per logo
        /// type, 7 and 8 the key codes, 9 the justification, 10 the removed lines.
        /// </summary>
        public byte[] Data = new byte[11];
        public string JustificationValue = "";
        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public SetLogoPrintingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The constructor that passing the type of logo window purpose (0: Top Logo, otherwise Bottom Logo)
        /// </summary>
        /// <param name="Type"></param>
        public SetLogoPrintingWindow(int Type)
        {
            InitializeComponent();
            SetErrorMessage("");

            Data[0] = 0x1C;
            Data[1] = 0x28;
            Data[2] = 0x45;
            Data[3] = 0x06;
            Data[4] = 0x00;
            Data[5] = 0x3E;
            Data[6] = 0x02;
            Data[7] = 0x00;
            Data[8] = 0x00;
            Data[9] = 0x00;
            Data[10] = 0x00;

            // Type 0 is the top logo; every other value, negative ones too, opens the bottom logo
            // form.
            if (Type == 0)
            { //Top Logo
                Title = "Set Top Logo Printing";
            }
            else
            { //Bottom Logo
                // Bottom logo has one byte fewer in its length field and a different function
                // byte, and no removed-lines entry.
                Data[3] = 0x05;
                Data[5] = 0x3F;
                // Disabling the box makes the empty check skip it and byte 10 stay zero.
                TxtRemovedLines.IsEnabled = false;
                Title = "Set Bottom Logo Printing";
                RemovedLinesLabel.Visibility = Visibility.Hidden;
                TxtRemovedLines.Visibility = Visibility.Hidden;
                ornament3.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Function to Remove the CLOSE Button Function
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AfterLoadedUi(object sender, RoutedEventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            // Clearing the system menu style hides the title bar close button, so the dialog
            // closes only through OK or Cancel.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }

        /// <summary>
        /// Called when the Ok Button was pressed. It will keep the data in the byte array and the save button function will then
        /// use the the data in it. If not all values inputted is correct, a error message is prompt
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            if (!TextFieldChecking())
            {
                return;
            }

            // Safe to parse only because the checks above limited both keys to 32 to 126.
            Data[7] = Byte.Parse(TxtKey1.Text);
            Data[8] = Byte.Parse(TxtKey2.Text);

            if (LeftRadio.IsChecked == true)
            {
                // Justification goes out as ASCII digits: 0x30 left, 0x31 center, 0x32 right; the
                // text form keeps the same two hex digits.
                Data[9] = 0x30;
                JustificationValue = "30";
            }
            else if (CenterRadio.IsChecked == true)
            {
                Data[9] = 0x31;
                JustificationValue = "31";
            }
            else
            {
                Data[9] = 0x32;
                JustificationValue = "32";
            }
            // Removed lines is parsed only when the box is enabled, so the bottom logo always
            // sends zero.
            Data[10] = TxtRemovedLines.IsEnabled ? Byte.Parse(TxtRemovedLines.Text) : (byte)0x00;

            // Setting the dialog result closes the window and tells the caller to read Data.
            DialogResult = true;
        }

        /// <summary>
        /// Called when the cancel button was pressed. set dialog result to false
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// This is called each time the textbox allow the System to determine whether the user input is correct or wrong
        /// Only key with numeric value can be used. Each key is only accept 3 digit value with maximum of 126 and minimum
        /// of 32
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Textbox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            (sender as System.Windows.Controls.TextBox).Foreground = ZALDEFENCommon.BlackBrush;
            SetErrorMessage("");

            if (((sender as System.Windows.Controls.TextBox) == TxtKey1) || ((sender as System.Windows.Controls.TextBox) == TxtKey2) || ((sender as System.Windows.Controls.TextBox) == TxtRemovedLines))
            {
                // Any character outside 0 to 9 empties the box, since pasted text can hold more
                // than one bad character.
                if (Regex.IsMatch((sender as System.Windows.Controls.TextBox).Text, "[^0-9]"))
                {
                    SetErrorMessage("Please enter numeric character.");
                    System.Windows.MessageBox.Show(GetErrorMessage(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                    (sender as System.Windows.Controls.TextBox).Text = "";
                    (sender as System.Windows.Controls.TextBox).Focus();

                    return;
                }
                else
                {
                    if (((sender as System.Windows.Controls.TextBox) == TxtKey1) || ((sender as System.Windows.Controls.TextBox) == TxtKey2))
                    {
                        // Key range is judged only once three digits are typed, as 32 to 126 needs
                        // three digits from 100 upward and shorter entries are held for the final
                        // check.
                        if ((sender as System.Windows.Controls.TextBox).Text.Length == 3)
                        {
                            (sender as System.Windows.Controls.TextBox).Foreground = (ZALDEFENCommon.IsWithInRange(32, int.Parse((sender as System.Windows.Controls.TextBox).Text), 126)) ? ZALDEFENCommon.BlackBrush : ZALDEFENCommon.RedBrush;
                            if ((sender as System.Windows.Controls.TextBox).Foreground == ZALDEFENCommon.RedBrush)
                            {
                                SetErrorMessage("The Key Value is 32 - 126");
                                System.Windows.MessageBox.Show(GetErrorMessage(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                                (sender as System.Windows.Controls.TextBox).Text = "";
                                (sender as System.Windows.Controls.TextBox).Focus();

                                return;
                            }
                        }
                        else
                        {
                            SetErrorMessage("The Key Value is 32 - 126");
                        }
                    }

                    // Removed lines is judged on every key, because any one to three digits fall
                    // in 0 to 255 or above it.
                    if (((sender as System.Windows.Controls.TextBox) == TxtRemovedLines) && ((sender as System.Windows.Controls.TextBox).Text.Length > 0))
                    {
                        (sender as System.Windows.Controls.TextBox).Foreground = (ZALDEFENCommon.IsWithInRange(0, int.Parse((sender as System.Windows.Controls.TextBox).Text), 255)) ? ZALDEFENCommon.BlackBrush : ZALDEFENCommon.RedBrush;
                        if ((sender as System.Windows.Controls.TextBox).Foreground == ZALDEFENCommon.RedBrush)
                        {
                            SetErrorMessage("The Removed Lines Value is 0 - 255");
                            System.Windows.MessageBox.Show(GetErrorMessage(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                            (sender as System.Windows.Controls.TextBox).Text = "";
                            (sender as System.Windows.Controls.TextBox).Focus();

                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks if there is any missing field and if the input is valid
        /// </summary>
        /// <returns></returns>
        private bool TextFieldChecking()
        {
            // One digit can never reach 32, so short entries fail at once; two-digit entries still
            // go to the range check.
            if (TxtKey1.Text.Length < 2)
            {
                SetErrorMessage("The Key Value is 32 - 126");
                System.Windows.MessageBox.Show(GetErrorMessage(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                TxtKey1.Text = "";
                TxtKey1.Focus();

                return false;
            }
            else if (!ZALDEFENCommon.IsWithInRange(32, int.Parse(TxtKey1.Text), 126))
            {
                SetErrorMessage("The Key Value is 32 - 126");
                System.Windows.MessageBox.Show(GetErrorMessage(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                TxtKey1.Text = "";
                TxtKey1.Focus();

                return false;
            }

            if (TxtKey2.Text.Length < 2)
            {
                SetErrorMessage("The Key Value is 32 - 126");
                System.Windows.MessageBox.Show(GetErrorMessage(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                TxtKey2.Text = "";
                TxtKey2.Focus();

                return false;
            }
            else if (!ZALDEFENCommon.IsWithInRange(32, int.Parse(TxtKey2.Text), 126))
            {
                SetErrorMessage("The Key Value is 32 - 126");
                System.Windows.MessageBox.Show(GetErrorMessage(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                TxtKey2.Text = "";
                TxtKey2.Focus();

                return false;
            }

            // Emptiness and the 0 to 255 range are both tested here, since pasted text skips the
            // key-up check.
            if ((TxtRemovedLines.Text == "") && TxtRemovedLines.IsEnabled)
            {
                SetErrorMessage("Please fill the empty field");
                System.Windows.MessageBox.Show(GetErrorMessage(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                TxtRemovedLines.Focus();

                return false;
            }
            else if (TxtRemovedLines.IsEnabled && !Byte.TryParse(TxtRemovedLines.Text, out _))
            {
                SetErrorMessage("The Removed Lines Value is 0 - 255");
                System.Windows.MessageBox.Show(GetErrorMessage(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                TxtRemovedLines.Text = "";
                TxtRemovedLines.Focus();

                return false;
            }

            return true;
        }

        /// <summary>
        /// retrieve the error message that been set earlier on
        /// </summary>
        /// <returns></returns>
        private string GetErrorMessage()
        {
            return mErrMsg;
        }

        /// <summary>
        /// set an error message to this class or delete the error message that have been set earlier on through parameter passing
        /// if "" then that means to delete the error message. To avoid deletion to continue prompt the same message over and over
        /// again even after the input is correct
        /// </summary>
        /// <param name="ErrMsg"></param>
        private void SetErrorMessage(string ErrMsg)
        {
            mErrMsg = ErrMsg;
        }
    }
}
