using System.Windows;

namespace CalriTec
{
    /// <summary>
    /// User name and password for a LAN printer
    /// </summary>
    public class SignInInformation
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Asks for the sign-in of the LAN printer with the given MAC address; SignInInfo is raised
    /// only on Sign In, so a cancel raises nothing
    /// </summary>
    public partial class SignInWindow : Window
    {
        public delegate void SignInInfoHandler(SignInInformation Value);
        public event SignInInfoHandler SignInInfo;

        public SignInWindow(string Mac)
        {
            InitializeComponent();
            MacText.Text = "Printer MAC Address: " + Mac;
        }

        private void SignIn_Click(object sender, RoutedEventArgs e)
        {
            SignInInfo?.Invoke(new SignInInformation { UserName = UserNameTB.Text, Password = PasswordPB.Password });
            Close();
        }
    }
}
