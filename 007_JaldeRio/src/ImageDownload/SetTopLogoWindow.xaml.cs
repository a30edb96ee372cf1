using BaseWindowSystem;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace JaldeRio.ImageDownload
{
    /// <summary>
    /// settoplogowindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SetTopLogoWindow : Window
    {
        /// <summary>
        /// Both images are shared across instances; the check state is kept only as which of these
        /// two objects the Image shows.
        /// </summary>
        private static BitmapImage mCheckedImg = new BitmapImage(new Uri("pack://application:,,,/Pictures/Checked.png"));
        private static BitmapImage mUnCheckedImg = new BitmapImage(new Uri("pack://application:,,,/Pictures/UnChecked.png"));
        public TopLogoSettingParameter TopLogoParameter => mParameter;
        public MessageBoxResult Result { get; set; }
        private TopLogoSettingParameter mParameter { get; set; }
        private uint mLastNumberOfLineValue = 1;

        public SetTopLogoWindow(TopLogoSettingParameter TopLogoParameter)
        {
            InitializeComponent();
            mParameter = TopLogoParameter;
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
            RemoveLinesTextBox.Text = TopLogoParameter.RemovedLinesNumber.ToString();
            AlignmentComboBox.ItemsSource = new string[] { "Left", "Center", "Right" };
            AlignmentComboBox.SelectedIndex = (int)TopLogoParameter.Alignment;
            ImgBrushEnablePaperFeed.Source = (TopLogoParameter.IsPrintAtPaperFeed) ? mCheckedImg : mUnCheckedImg;
            ImgBrushEnablePowerOn.Source = (TopLogoParameter.IsPrintAtPowerOn) ? mCheckedImg : mUnCheckedImg;
            ImgBrushEnableFeedButtonPress.Source = (TopLogoParameter.IsPrintAtFeedButtonPressed) ? mCheckedImg : mUnCheckedImg;
            ImgBrushEnableCoverClose.Source = (TopLogoParameter.IsPrintAtCoverClose) ? mCheckedImg : mUnCheckedImg;
            ImgBrushEnableClearBuffer.Source = (TopLogoParameter.IsPrintAtClearBuffer) ? mCheckedImg : mUnCheckedImg;
        }

        private void Text_Changed(object sender, TextChangedEventArgs e)
        {
            if (!(sender is TextBox textBox))
            {
                return;
            }

            // An empty box skips the range check and falls to the parse below, where
            // Convert.ToUInt32 of "" throws and the fallback becomes 0.
            if (textBox.Equals(RemoveLinesTextBox))
            {
                // More than three characters can never be within 0 to 255, so the text is put back
                // to the last good value before any parsing.
                if (textBox.Text.Length > 3)
                {
                    textBox.Text = mLastNumberOfLineValue.ToString();
                    textBox.CaretIndex = textBox.Text.Length;
                    return;
                }

                if (!IsDigitsOnly(textBox.Text))
                {
                    textBox.Text = mLastNumberOfLineValue.ToString();
                }
                else if ((string.Empty != textBox.Text) && !ZALDEFENCommon.IsWithInRange(0, Convert.ToUInt32(textBox.Text), 255))
                {
                    // The value is unsigned, so this is never true; any value out of range here is
                    // above 255.
                    if (Convert.ToUInt32(textBox.Text) < 0)
                    {
                        mLastNumberOfLineValue = 0;
                    }
                    else
                    {
                        mLastNumberOfLineValue = 255;
                    }
                }
                else
                {
                    try
                    {
                        mLastNumberOfLineValue = Convert.ToUInt32(textBox.Text);
                    }
                    catch
                    {
                        mLastNumberOfLineValue = 0;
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

            // On leaving the box, any text that is not digits or lies outside 0 to 255 is replaced
            // with the last good value, e.g. "300" becomes "255".
            if (textBox.Equals(RemoveLinesTextBox))
            {
                if (!IsDigitsOnly(textBox.Text))
                {
                    textBox.Text = mLastNumberOfLineValue.ToString();
                }
                else if ((string.Empty != textBox.Text) && !ZALDEFENCommon.IsWithInRange(0, Convert.ToUInt32(textBox.Text), 255))
                {
                    textBox.Text = mLastNumberOfLineValue.ToString();
                }
                else
                {
                    try
                    {
                        mLastNumberOfLineValue = Convert.ToUInt32(textBox.Text);
                    }
                    catch
                    {
                        mLastNumberOfLineValue = 0;
                        textBox.Text = mLastNumberOfLineValue.ToString();
                    }
                }

                textBox.Text = textBox.Text.Replace(" ", "");
            }
        }

        private void CheckButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            // Each toggle swaps the icon between the two shared images; the chosen state is read
            // back later by comparing Source with mCheckedImg.
            if ((sender as Button).Equals(BtnEnablePaperFeed))
            {
                ImgBrushEnablePaperFeed.Source = (ImgBrushEnablePaperFeed.Source == mUnCheckedImg) ? mCheckedImg : mUnCheckedImg;
            }

            if (button.Equals(BtnEnablePowerOn))
            {
                ImgBrushEnablePowerOn.Source = (ImgBrushEnablePowerOn.Source == mUnCheckedImg) ? mCheckedImg : mUnCheckedImg;
            }

            if (button.Equals(BtnEnableFeedButtonPress))
            {
                ImgBrushEnableFeedButtonPress.Source = (ImgBrushEnableFeedButtonPress.Source == mUnCheckedImg) ? mCheckedImg : mUnCheckedImg;
            }

            if (button.Equals(BtnEnableCoverClose))
            {
                ImgBrushEnableCoverClose.Source = (ImgBrushEnableCoverClose.Source == mUnCheckedImg) ? mCheckedImg : mUnCheckedImg;
            }

            if (button.Equals(BtnEnableClearBuffer))
            {
                ImgBrushEnableClearBuffer.Source = (ImgBrushEnableClearBuffer.Source == mUnCheckedImg) ? mCheckedImg : mUnCheckedImg;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty or unparsable box makes Convert.ToUInt16 throw, so the error box is
                // shown and the window stays open with nothing after this line written.
                mParameter.RemovedLinesNumber = Convert.ToUInt16(RemoveLinesTextBox.Text);
                mParameter.Alignment = (PrintAlignment)AlignmentComboBox.SelectedIndex;
                mParameter.IsPrintAtClearBuffer = (ImgBrushEnableClearBuffer.Source == mCheckedImg) ? true : false;
                mParameter.IsPrintAtCoverClose = (ImgBrushEnableCoverClose.Source == mCheckedImg) ? true : false;
                mParameter.IsPrintAtFeedButtonPressed = (ImgBrushEnableFeedButtonPress.Source == mCheckedImg) ? true : false;
                mParameter.IsPrintAtPaperFeed = (ImgBrushEnablePaperFeed.Source == mCheckedImg) ? true : false;
                mParameter.IsPrintAtPowerOn = (ImgBrushEnablePowerOn.Source == mCheckedImg) ? true : false;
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
