namespace BaseWindowSystem.WindowComponents
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;

    using EvveNex;
    using ValviRia;

    /// <summary>
    /// Interaction logic for InputEthernetWindow.xaml
    /// </summary>
    public partial class InputEthernetWindow : Window
    {
        /// <summary>
        /// Log
        /// </summary>
        private ZALDEFENLog mLog;

        /// <summary>
        /// ZALDEFEN Interface
        /// </summary>
        private ZALDEFENInterface mZaldefenIf;

        /// <summary>
        /// Printer ID
        /// </summary>
        private int mId;

        /// <summary>
        /// printer information
        /// </summary>
        private PrinterInformation mPrtInfo = null;

        /// <summary>
        /// Determine if add clicked
        /// </summary>
        private bool mIsAddClicked = false;

        /// <summary>
        /// Getting printer information
        /// </summary>
        public PrinterInformation PrinterInformation
        {
            get
            {
                return this.mPrtInfo;
            }
        }

        /// <summary>
        /// device id
        /// </summary>
        public ObservableCollection<EthernetDeviceInformation> ScanedDeviceList { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InputEthernetWindow" /> class.
        /// </summary>
        /// <param name="Log">File Log</param>
        /// <param name="ZaldefenIf">Zaldefen Interface</param>
        /// <param name="PrtInfo">Printer Infromation</param>
        /// <param name="Id">Id</param>
        public InputEthernetWindow(ZALDEFENLog Log, ZALDEFENInterface ZaldefenIf, PrinterInformation PrtInfo, int Id = -1)
        {
            this.InitializeComponent();
            
            this.mLog = Log;
            this.mZaldefenIf = ZaldefenIf;
            // When an existing Ethernet printer is given, its own Id is kept. Otherwise the
            // caller's Id is used, which defaults to -1.
            this.mId = PrtInfo == null || PrtInfo.EthernetInterface == null ? Id : PrtInfo.Id;
            this.ScanedDeviceList = new ObservableCollection<EthernetDeviceInformation>();

            if (PrtInfo != null && PrtInfo.EthernetInterface != null)
            {
                this.TxtBoxIPAddress.Text = PrtInfo.EthernetInterface.EthernetInformation.IPAddress;
                this.TxtBoxTCPNumber.Text = PrtInfo.EthernetInterface.TCPNumber.ToString();
                this.TxtBoxUDPNumber.Text = PrtInfo.EthernetInterface.UDPNumber.ToString();

                this.Title = "Edit Ethernet Printer";
                this.BtnAddPrinter.Content = "Edit";
            }
            else
            {
                // With no printer to edit, the fields start empty, so Add stays disabled until
                // TextBoxes_TextChanged finds all three fields valid.
                this.BtnAddPrinter.IsEnabled = false;
                this.BtnAddPrinter.Foreground = this.BtnAddPrinter.IsEnabled ? ZALDEFENCommon.WhiteBrush : ZALDEFENCommon.BlackBrush;
            }

            // The broadcast probe runs while the dialog is being built, so the window appears only
            // after it returns.
            List<EthernetDeviceInformation> TmpLst = this.mZaldefenIf.GetEthernetDeviceListUsingBroadCast(800);
            this.ScanedDeviceList = new ObservableCollection<EthernetDeviceInformation>();

            for (int i = 0; i < TmpLst.Count; i++)
            {
                // Only devices reporting the ZALDEFEN system object id are listed.
                if (TmpLst[i].SystemObjectId.Contains(BaseWindow.ZALDEFENSystemObjectId))
                {
                    // A device that answers the broadcast more than once is listed once per IP
                    // address.
                    bool IsInList = false;
                    foreach (EthernetDeviceInformation Item in this.ScanedDeviceList)
                    {
                        IsInList = (Item.IPAddress.Equals(TmpLst[i].IPAddress));
                        if (IsInList == true)
                        {
                            break; 
                        }
                    }

                    if (!IsInList)
                    {
                        this.ScanedDeviceList.Add(TmpLst[i]);                                                
                    }
                }
            }

            // Setting null first forces the grid to rebind even if the same collection is
            // assigned.
            this.DataGridPrinterList.DataContext = null;
            this.DataGridPrinterList.DataContext = this.ScanedDeviceList;
        }

        /// <summary>
        /// Button Click
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Buttons_Click(object sender, RoutedEventArgs e)
        {
            // The assignment inside the condition records whether Add was the button pressed, and
            // Window_Closed reads that flag. Any other button closes the dialog without building a
            // result.
            if (!(this.mIsAddClicked = (sender as Button).Equals(this.BtnAddPrinter)))
            {
                this.Close();
                return;
            }

            // An invalid address leaves the dialog open with nothing changed.
            if (!ZALDEFENCommon.IsIpAddress(this.TxtBoxIPAddress.Text))
            {
                return;
            }

            EthernetDeviceInformation InputDevice = this.mZaldefenIf.GetEthernetDevice(this.TxtBoxIPAddress.Text);
            if (this.mPrtInfo != null)
            {
                this.mPrtInfo.IsSelected = true;
                this.mPrtInfo.EthernetInterface.EthernetInformation = InputDevice;
                this.mPrtInfo.UpdatePrinterInformation(this.mZaldefenIf);
            }
            else
            {
                EthernetInterfaceInformation EtherNet = new EthernetInterfaceInformation(
                            InputDevice,
                            int.Parse(this.TxtBoxTCPNumber.Text),
                            int.Parse(this.TxtBoxUDPNumber.Text),
                            string.Empty);
                this.mPrtInfo = new PrinterInformation(EtherNet, this.mId, this.mZaldefenIf);
            }

            // Ports are written on both paths, so an edited printer also takes the ports typed in.
            this.mPrtInfo.EthernetInterface.TCPNumber = int.Parse(this.TxtBoxTCPNumber.Text);
            this.mPrtInfo.EthernetInterface.UDPNumber = int.Parse(this.TxtBoxUDPNumber.Text);
            this.Close();
        }

        /// <summary>
        /// Scan Button Click
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void ScanButton_Click(object sender, RoutedEventArgs e)
        {
            // With both ends empty there is nothing to scan.
            if (this.TxtBoxFromIPAddress.Text.Equals(string.Empty) &&
                this.TxtBoxToIPAddress.Text.Equals(string.Empty))
            {
                return;
            }

            // If one end is left empty, the other end is used for both, so only that single
            // address is scanned.
            string TmpFromIp = this.TxtBoxFromIPAddress.Text.Equals(string.Empty) ? this.TxtBoxToIPAddress.Text : this.TxtBoxFromIPAddress.Text;
            string TmpToIp = this.TxtBoxToIPAddress.Text.Equals(string.Empty) ? this.TxtBoxFromIPAddress.Text : this.TxtBoxToIPAddress.Text;
            if (!ZALDEFENCommon.IsIpAddress(TmpFromIp) ||
                !ZALDEFENCommon.IsIpAddress(TmpToIp))
            {
                return;
            }

            byte[] FromIp = ZALDEFENInterface.ConvertIPAddressToArray(TmpFromIp);
            byte[] ToIp = ZALDEFENInterface.ConvertIPAddressToArray(TmpToIp);
            // Only the last octet may differ between the two ends, which keeps a scan to at most
            // 256 addresses inside one /24 range.
            if (FromIp[0] != ToIp[0] || FromIp[1] != ToIp[1] || FromIp[2] != ToIp[2])
            {
                MessageBox.Show("Too many IP address is selected.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning); 
                return;
            }

            List<string> IpList = new List<string>();
            // This walks from the lower last octet to the higher one inclusive, whichever box
            // holds which. For example, ends .12 and .10 give .10, .11 and .12, three addresses.
            for (int i = Math.Min(FromIp[3], ToIp[3]); i <= Math.Min(FromIp[3], ToIp[3]) + Math.Abs(ToIp[3] - FromIp[3]); i++)
            {
                IpList.Add(string.Format("{0}.{1}.{2}.{3}", FromIp[0], FromIp[1], FromIp[2], i));
            }

            // Addresses are grouped by index into chunks of 10. For example, 25 addresses give
            // chunks of 10, 10 and 5. Each chunk is probed in order, and the chunks run in
            // parallel.
            var chunkList = IpList.Select((v, i) => new
                       {
                           v = v,
                           i = i
                       }).GroupBy(x => x.i / 10).Select(g => g.Select(x => x.v));

            // The grid is unbound before worker threads start adding devices, so the bound
            // collection is never changed off the UI thread. It is bound again on the dispatcher
            // once every chunk is done.
            this.DataGridPrinterList.DataContext = null;
            this.ScanedDeviceList = new ObservableCollection<EthernetDeviceInformation>();
            this.ProgBarScanPrinter.Value = 0;
            this.ProgBarScanPrinter.Maximum = IpList.Count;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Parallel.ForEach(chunkList, (item) =>
                    {
                        foreach (string IpAddress in item)
                        {
                            EthernetDeviceInformation Info = this.mZaldefenIf.GetEthernetDevice(IpAddress);

                            if (Info.SystemObjectId.Contains(BaseWindow.ZALDEFENSystemObjectId))
                            {
                                // Several chunks can add at once, and ObservableCollection does
                                // not synchronise its own writes.
                                lock (this.ScanedDeviceList)
                                {
                                    this.ScanedDeviceList.Add(Info);
                                }
                            }

                            // The progress bar belongs to the UI thread, so each probed address
                            // bumps it through the dispatcher. Maximum was set to IpList.Count, so
                            // the bar fills when every address has been probed.
                            this.Dispatcher.Invoke(new Action(() => { this.ProgBarScanPrinter.Value += 1; }));
                        }
                    });

                    this.Dispatcher.Invoke(new Action(() => { this.DataGridPrinterList.DataContext = this.ScanedDeviceList; }));
                }
                catch (Exception Ex)
                {
                    // Any failure during the scan ends it with only a debug trace. The user sees
                    // no message.
                    Debug.WriteLine(Ex);
                }
            });
        }

        /// <summary>
        /// Data Grid Selection changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void DataGridPrinterList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(this.DataGridPrinterList.SelectedItem != null)
            {
                this.TxtBoxIPAddress.Text = (this.DataGridPrinterList.SelectedItem as EthernetDeviceInformation).IPAddress;
                // Clearing the selection lets the same row be picked again. It raises this event
                // once more with no selected item, which the null check ignores.
                this.DataGridPrinterList.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// TextBoxs Text Changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">TextChangedEventArgs</param>
        private void TextBoxes_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox Tb = sender as TextBox;
            
            // The name pattern matches the From, To and main IP address boxes.
            if (new Regex("^TxtBox.*IPAddress$").IsMatch(Tb.Name))
            {
                TextBox TxtBoxFields = (TextBox)sender;
                int TmpSelectionStart = TxtBoxFields.SelectionStart;
                // Rewriting Text raises TextChanged again. That second pass finds nothing to
                // strip, so it stops there. The caret is put back because setting Text moves it.
                TxtBoxFields.Text = Regex.Replace(TxtBoxFields.Text, "[^0-9. ]", string.Empty);
                TxtBoxFields.SelectionStart = TmpSelectionStart;

                Tb.Foreground = ZALDEFENCommon.IsIpAddress(Tb.Text) ? ZALDEFENCommon.BlackBrush : ZALDEFENCommon.RedBrush;
            }

            // The name pattern matches the TCP and UDP port boxes only.
            if (new Regex("^TxtBox(TCP|UDP)Number$").IsMatch(Tb.Name))
            {
                TextBox TxtBoxFields = (TextBox)sender;
                int TmpSelectionStart = TxtBoxFields.SelectionStart;
                TxtBoxFields.Text = Regex.Replace(TxtBoxFields.Text, "[^0-9]", string.Empty);
                TxtBoxFields.SelectionStart = TmpSelectionStart;

                // Red marks a port outside the range checked by IsWithInRange, and it also blocks
                // Add.
                Tb.Foreground = ZALDEFENCommon.IsWithInRange(-1, Tb.Text, 65535) ? ZALDEFENCommon.BlackBrush : ZALDEFENCommon.RedBrush;
            }

            try
            {
                // Add is enabled only while all three fields are black. This compares brush
                // references, so the fields must be coloured with these exact ZALDEFENCommon brushes.
                this.BtnAddPrinter.IsEnabled =
                    this.TxtBoxIPAddress.Foreground == ZALDEFENCommon.BlackBrush &&
                    this.TxtBoxTCPNumber.Foreground == ZALDEFENCommon.BlackBrush &&
                    this.TxtBoxUDPNumber.Foreground == ZALDEFENCommon.BlackBrush;
                this.BtnAddPrinter.Foreground = this.BtnAddPrinter.IsEnabled ? ZALDEFENCommon.WhiteBrush : ZALDEFENCommon.BlackBrush;
            }
            catch(Exception Ex)
            {
                Debug.WriteLine(Ex);
            }
        }

        /// <summary>
        /// Window Closed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Unless Add was pressed, PrinterInformation reads null after the dialog closes, so
            // callers can treat null as cancelled. This also covers closing from the title bar.
            this.mPrtInfo = this.mIsAddClicked ? this.mPrtInfo : null;
        }
    }
}
