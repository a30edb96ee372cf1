using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

using Microsoft.Win32;



namespace JaldeRio.FirmwareDownload
{
    /// <summary>
    /// ConsoleParameterWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ConsoleParameterWindow : Window
    {
        // []----------------------------[]
        /// CONSTANT
        // []----------------------------[]
        private string[] mTargetPrinter = new string[] { "TRST-P1X", "TRST-P2X" };


        // []----------------------------[]
        /// PROPERTY
        // []----------------------------[]
        private ObservableCollection<FirmwareInformation> mBrowsedFirmwares { get; set; }

        // []----------------------------[]
        /// CONSTRUCTOR
        // []----------------------------[]
        public ConsoleParameterWindow(ObservableCollection<FirmwareInformation> BrosedFirmwares)
        {
            InitializeComponent();
            mBrowsedFirmwares = BrosedFirmwares;            
            TargetPrinterCB.ItemsSource = mTargetPrinter;
            TargetPrinterCB.SelectedIndex = 0;
        }



        // []----------------------------[]
        /// CONTROLS EVENT METHOD
        // []----------------------------[]
        private void CheckButton_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Exports the bundled command-line settings template with the chosen model, the two check
        /// box flags and one Firmware element per browsed file.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as Button).Equals(BtnOutput))
            {
                if(TargetPrinterCB.SelectedItem == null)
                {
                    return;
                }
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "XML files (*.xml)|*.xml";

                if (saveFileDialog.ShowDialog() == true)
                {
                    Stream xmlStream = null;
                    try
                    {
                        // A missing resource ends the export with no message.
                        xmlStream = Application.GetResourceStream(new Uri("/FirmwareDownload/Resource/FWDownloadCLI.xml", UriKind.RelativeOrAbsolute)).Stream;
                    }
                    catch
                    {
                        return;
                    }

                    XDocument doc1 = new XDocument();
                    try
                    {
                        doc1 = XDocument.Load(xmlStream);
                       
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    try
                    {
                        XElement appElem = doc1.Element("Application");
                        // This line dereferences appElem before the null check that follows it,
                        // and it needs a "model" attribute; any failure here lands in the catch
                        // below and shows "Invalid operation".
                        appElem.Attribute("model").Value = (TargetPrinterCB.SelectedItem as string);
                        if (appElem == null)
                        {
                            return;
                        }

                        XElement fileElem = appElem.Element("Firmwares");
                        if (fileElem == null)
                        {
                            return;
                        }

                        // Both attributes must already exist in the template; only their values
                        // are replaced.
                        fileElem.Attribute("isForceSameFWDownloadEnabled").Value = ((ForceDownloadCB.IsChecked == true) ? "true" : "false");
                        fileElem.Attribute("isShowFWFileVersionEnabled").Value = ((PrintMessageCB.IsChecked == true) ? "true" : "false");

                        // Files are appended after any Firmware elements already in the template,
                        // in the order of the browsed list.
                        foreach (FirmwareInformation i in mBrowsedFirmwares)
                        {
                            XElement node = new XElement("Firmware");
                            node.Add(new XAttribute("path", i.FilePath));
                            fileElem.Add(node);
                        }


                        doc1.Save(saveFileDialog.FileName);
                    }
                    catch
                    {
                        MessageBox.Show("Invalid operation", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                    MessageBox.Show("Export completed", "Successfull", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        public static string ByteArrayToString(byte[] ba)
        {
            return BitConverter.ToString(ba).Replace("-", "");
        }
    }
}
