using System.Windows;

namespace CalriTec
{
    /// <summary>
    /// Sets how many of the latest operating hours the imminent error check looks at. Mode 1 is
    /// shown before the first read (its button starts it), mode 0 from the menu.
    /// </summary>
    public partial class SettingWindow : Window
    {
        /// <summary>Operating hours the imminent error check looks at</summary>
        public static int OperatingHour = 100;

        public SettingWindow(int Mode)
        {
            InitializeComponent();
            BtnOk.Content = (Mode == 1) ? "Start" : "OK";
            OperatingHourTB.Text = OperatingHour.ToString();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            int hours;
            if (!int.TryParse(OperatingHourTB.Text, out hours) || hours <= 0)
            {
                MessageBox.Show(this, "Enter a whole number of hours above 0", "Setting", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            OperatingHour = hours;
            Close();
        }
    }
}
