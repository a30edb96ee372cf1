using BaseWindowSystem;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace JaldeRio.ImageDownload
{
    /// <summary>
    /// setwatermarkwindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SetWatermarkWindow : Window
    {
        private static BitmapImage mCheckedImg = new BitmapImage(new Uri("pack://application:,,,/Pictures/Checked.png"));
        private static BitmapImage mUnCheckedImg = new BitmapImage(new Uri("pack://application:,,,/Pictures/UnChecked.png"));
        public WatermarkSettingParameter WatermarkParameter => mParameter;
        public MessageBoxResult Result { get; set; }
        private WatermarkSettingParameter mParameter { get; set; }
        private string mFileName { get; set; }

        private uint mLastOffsetValue = 1;

        public SetWatermarkWindow(WatermarkSettingParameter WatermarkParameter)
        {
            InitializeComponent();
            mParameter = WatermarkParameter;
        }

        private bool IsDigitsOnly(string Str)
        {
            foreach (var item in Str)
            {
                if (item < '0' || item > '9')
                {
                    return false;
                }
            }

            return true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WatermarkOffsetTextBox.Text = WatermarkParameter.Offset.ToString();
            // The six items must follow the order of PrintAlignment, since the index is cast to it
            // on OK.
            AlignmentComboBox.ItemsSource = new string[] { "Left", "Center", "Right", "Roll 1", "Roll 2", "Twist"};
            AlignmentComboBox.SelectedIndex = (int)WatermarkParameter.Alignment;
            ImgBrushDoubleWidth.Source = (WatermarkParameter.IsDoubleWidth) ? mCheckedImg : mUnCheckedImg;
            ImgBrushDoubleHeight.Source = (WatermarkParameter.IsDoubleHeight) ? mCheckedImg : mUnCheckedImg;
        }

        private void Text_Changed(object sender, TextChangedEventArgs e)
        {
            if (!(sender is TextBox textBox))
            {
                return;
            }

            if (textBox.Equals(WatermarkOffsetTextBox))
            {
                // More than four characters can never be within 1 to 2304, so the text is put back
                // at once.
                if (textBox.Text.Length > 4)
                {
                    textBox.Text = mLastOffsetValue.ToString();
                    textBox.CaretIndex = textBox.Text.Length;
                    return;
                }

                if (!IsDigitsOnly(textBox.Text))
                {
                    textBox.Text = mLastOffsetValue.ToString();
                }
                else if ((string.Empty != textBox.Text) && !ZALDEFENCommon.IsWithInRange(1, Convert.ToUInt32(textBox.Text), 2304))
                {
                    // The value is unsigned, so only 0 lands here; it sets the fallback to 1.
                    if (Convert.ToUInt32(textBox.Text) < 1)
                    {
                        mLastOffsetValue = 1;
                    }
                    else
                    {
                        mLastOffsetValue = 2304;
                    }
                }
                else
                {
                    try
                    {
                        mLastOffsetValue = Convert.ToUInt32(textBox.Text);
                    }
                    catch
                    {
                        mLastOffsetValue = 1;
                    }
                }

                textBox.Text = textBox.Text.Replace(" ", "");
                textBox.CaretIndex = textBox.Text.Length;
            }
        }

        private void Control_Lost_Focus(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox textBox))
            {
                return;
            }

            if (textBox.Equals(WatermarkOffsetTextBox))
            {
                if (!IsDigitsOnly(textBox.Text))
                {
                    textBox.Text = mLastOffsetValue.ToString();
                }
                else if ((string.Empty != textBox.Text) && !ZALDEFENCommon.IsWithInRange(1, Convert.ToUInt32(textBox.Text), 2304))
                {
                    // Text out of 1 to 2304, e.g. "0" or "3000", goes back to the last good value.
                    textBox.Text = mLastOffsetValue.ToString();
                }
                else
                {
                    try
                    {
                        mLastOffsetValue = Convert.ToUInt32(textBox.Text);
                    }
                    catch
                    {
                        mLastOffsetValue = 1;
                        textBox.Text = mLastOffsetValue.ToString();
                    }
                }

                textBox.Text = textBox.Text.Replace(" ", "");
            }
        }

        private void CheckButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            if (button.Equals(BtnDoubleWidth))
            {
                ImgBrushDoubleWidth.Source = (ImgBrushDoubleWidth.Source == mUnCheckedImg) ? mCheckedImg : mUnCheckedImg;
            }
            else if (button.Equals(BtnDoubleHeight))
            {
                ImgBrushDoubleHeight.Source = (ImgBrushDoubleHeight.Source == mUnCheckedImg) ? mCheckedImg : mUnCheckedImg;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This runs before any other field is set, so a failed parse leaves the parameter
                // unchanged and shows the error box.
                mParameter.Offset = Convert.ToUInt16(WatermarkOffsetTextBox.Text);
                mParameter.Alignment = (PrintAlignment)AlignmentComboBox.SelectedIndex;
                mParameter.IsDoubleHeight = (ImgBrushDoubleHeight.Source == mCheckedImg) ? true : false;
                mParameter.IsDoubleWidth = (ImgBrushDoubleWidth.Source == mCheckedImg) ? true : false;
                Result = MessageBoxResult.OK;

                Close();
            }
            catch
            {
                MessageBox.Show("Invalid parameter", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
