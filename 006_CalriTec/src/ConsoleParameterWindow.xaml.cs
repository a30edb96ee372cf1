using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Microsoft.Win32;

namespace CalriTec
{
    /// <summary>
    /// The screens a console job can run; the names stand in the job file
    /// </summary>
    public enum SubApplication
    {
        /// <summary>
        /// Members are written by name with ToString and read back with Enum.Parse, so renaming one
        /// breaks job files already written.
        /// </summary>
        Information,
        HistoricalLog,
        HealthAnalysis,
        ThermalHeadAnalyzer
    }

    /// <summary>
    /// Writes a job file for the launcher's SmartMaintenance tool: the screen, the target printer
    /// and the .bin file the console mode writes
    /// </summary>
    public partial class ConsoleParameterWindow : Window
    {
        /// <summary>
        /// The selected string is written into the template's model attribute unchanged.
        /// </summary>
        private string[] mTargetPrinter = new string[] { "TRST-P1X", "TRST-P2X" };
        private SubApplication mSubApplication;

        public ConsoleParameterWindow(SubApplication SubApplication)
        {
            InitializeComponent();
            mSubApplication = SubApplication;
            TargetPrinterCB.ItemsSource = mTargetPrinter;
            TargetPrinterCB.SelectedIndex = 0;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Browse only fills the output path. Every other button writes the job.
            if ((sender as Button).Equals(BtnBrowse))
            {
                SaveFileDialog binDialog = new SaveFileDialog();
                binDialog.Filter = "Binary files (*.bin)|*.bin";
                if (binDialog.ShowDialog() == true)
                    OutputTB.Text = binDialog.FileName;
                return;
            }

            // No job file is written without an output path.
            if (OutputTB.Text == "")
                return;
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "XML files (*.xml)|*.xml";
            if (saveFileDialog.ShowDialog() != true)
                return;

            try
            {
                // The job is the bundled template with three attributes replaced. If any of them
                // is missing, the assignment throws before Save, so no file is written and the
                // warning shows.
                XDocument job = XDocument.Load(Application.GetResourceStream(new Uri("/Resource/SmartMaintenanceCLI.xml", UriKind.RelativeOrAbsolute)).Stream);
                job.Root.Attribute("model").Value = TargetPrinterCB.SelectedItem as string;
                XElement smartMaintenance = job.Root.Element("SmartMaintenance");
                smartMaintenance.Attribute("subApplication").Value = mSubApplication.ToString();
                smartMaintenance.Attribute("output").Value = OutputTB.Text;
                job.Save(saveFileDialog.FileName);
            }
            catch
            {
                MessageBox.Show("Invalid operation", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            MessageBox.Show("Export completed", "Successfull", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            Close();
        }
    }
}
