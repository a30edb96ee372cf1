using System.Windows;
using System.Windows.Controls;

namespace JaldeRio.ImageDownload
{
    /// <summary>
    /// setbottomlogowindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SetBottomLogoWindow : Window
    {
        public BottomLogoSettingParameter BottomLogoParameter => mParameter;
        public MessageBoxResult Result { get; set; }
        private BottomLogoSettingParameter mParameter { get; set; }

        /// <summary>
        /// The dialog edits the passed parameter object in place; callers read it back through
        /// BottomLogoParameter and check Result for OK.
        /// </summary>
        public SetBottomLogoWindow(BottomLogoSettingParameter BottomLogoParameter)
        {
            InitializeComponent();
            mParameter = BottomLogoParameter;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AlignmentComboBox.ItemsSource = new string[] { "Left", "Center", "Right" };
            AlignmentComboBox.SelectedIndex = (int)BottomLogoParameter.Alignment;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The combo items are in the same order as PrintAlignment, so the selected index
                // casts straight to the enum value.
                mParameter.Alignment = (PrintAlignment)AlignmentComboBox.SelectedIndex;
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
