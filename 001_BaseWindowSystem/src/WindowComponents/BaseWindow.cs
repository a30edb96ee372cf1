using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Xml.Linq;
using ValviRia;
using EvveNex;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;

namespace BaseWindowSystem.WindowComponents
{
    public partial class BaseWindow : Window
    {
        private static string gInterfaceFilePath = @".\BaseWindowSystem_InterfaceList.xml";

        private TotalPrintersType mTotalPrintersType = TotalPrintersType.NoSelection;
        private bool mIsCommunicating = false;
        private bool mIsSupportWindowsDriver = false;
        private bool mIsUpdateUsb = false;

        public TotalPrintersType PrintersType
        {
            get { return mTotalPrintersType; }
        }

        public static int ZALDEFENVendorId { get; } = 2214;
        public static string ZALDEFENSystemObjectId { get; } = "1.3.6.1.4.1.1129";
        public ObservableCollection<PrinterInformation> AllPrinterList { get; set; }
        public ZALDEFENLog ZALDEFENLog { get; set; }
        public ZALDEFENInterface ZALDEFENInterface { get; set; }

        public event PrinterListEventHandler OnPrinterListSelectionChanged;

        public BaseWindow(string Title, string Version, ZALDEFENLog Log, ZALDEFENInterface ZaldefenIf, bool IsSupportWindowsDriver, UserControl MainUserControl = null)
        {
            InitializeComponent();

            ZALDEFENLog = Log;
            ZALDEFENInterface = ZaldefenIf;

            AllPrinterList = new ObservableCollection<PrinterInformation>();
            mTotalPrintersType = TotalPrintersType.NoSelection;
            mIsSupportWindowsDriver = IsSupportWindowsDriver;
            // The driver menu item is disabled rather than hidden when drivers are not supported.
            AddWPDPrinter.IsEnabled = IsSupportWindowsDriver;
            this.Title = Title + " V" + Version;

            if (MainUserControl != null)
            {
                // Tool panels go into column 1, beside the printer list in column 0.
                Grid.SetRow(MainUserControl, 0);
                Grid.SetColumn(MainUserControl, 1);
                GridMain.Children.Add(MainUserControl);
            }

            // Order matters: saved entries are loaded first, then queried and numbered, and USB
            // devices are appended last.
            ImportInterfaceList();
            ReloadPrinterList();
            ReloadUsbPrinterList();
        }

        // メソッド
        public void ShowUserControl(UserControl UserControl)
        {
            if (UserControl == null)
            {
                return;
            }

            Grid.SetRow(UserControl, 0);
            Grid.SetColumn(UserControl, 1);
            GridMain.Children.Add(UserControl);
        }

        public void CloseUserControl(UserControl UserControl)
        {
            if (UserControl != null)
            {
                GridMain.Children.Remove(UserControl);
            }
            LockCommunicationMode(false);
        }

        public List<PrinterInformation> GetSelectedPrinterList()
        {
            List<PrinterInformation> SelectList = new List<PrinterInformation>();
            foreach (PrinterInformation PrinterInfo in AllPrinterList)
            {
                if (PrinterInfo.IsSelected == true)
                {
                    SelectList.Add(PrinterInfo);
                }
            }
            return SelectList;
        }

        /// <summary>
        /// Releasing the lock runs any USB rescan that was deferred while it was held. Passing true
        /// also triggers that rescan, and the rescan then returns early and stays pending because
        /// the lock is already set.
        /// </summary>
        public void LockCommunicationMode(bool IsCommunicating)
        {
            mIsCommunicating = IsCommunicating;

            if (mIsUpdateUsb == true)
            {
                ReloadUsbPrinterList();
            }
        }

        public void UpdatePrinterListSelection()
        {
            // While communicating, renumbering is skipped so that Ids in use by an ongoing
            // operation stay stable.
            if (mIsCommunicating == true)
            {
                return;
            }

            for (int index = 0; index < AllPrinterList.Count; index++)
            {
                AllPrinterList[index].Id = index;
            }
            ListBoxPrinters.DataContext = null;
            ListBoxPrinters.DataContext = AllPrinterList;
            ChangeTotalPrintersTypeLabel();
        }

        // イベント
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The hook must be added after the window is loaded, because the handle used here is
            // not available from the constructor.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Saving on close persists all edits made in this session.
            ExportInterfaceList();
        }

        private void Buttons_Click(object sender, RoutedEventArgs e)
        {
            if (mIsCommunicating == true)
            {
                return;
            }

            // Refresh first updates the saved entries from the printers, then rescans USB devices.
            if ((sender as Button).Equals(BtnReload))
            {
                ReloadPrinterList();
                ReloadUsbPrinterList();
            }
        }

        private void PrinterItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (mIsCommunicating == true)
            {
                return;
            }

            // The Border's Tag is bound to Id, which doubles as the index into AllPrinterList.
            // This holds only while Ids are renumbered after every insert or removal.
            PrinterInformation TargetPrinter = AllPrinterList[int.Parse((sender as Border).Tag.ToString())];

            // 右クリックによってメニューを表示する場合
            if (e.ChangedButton == MouseButton.Right)
            {
                ContextMenu Menu = new ContextMenu();
                if (TargetPrinter.Type != PrinterType.UnknownPrinter)
                {
                    // The menu is rebuilt on each right click, so its items match the printer's
                    // current type and interface. Each item carries the same Tag so the click
                    // handler finds the same list slot.
                    Menu.Items.Add(GenerateMenuItem("PrintConfiguration", "Print Configuration Sheet", (sender as Border).Tag, PrinterItem_MenuClick));
                }
                // Edit and Delete are offered only for saved entries. USB-direct entries have an
                // Unknown interface and come and go with the device.
                if (TargetPrinter.Interface != PrinterInterface.USB)
                {
                    Menu.Items.Add(GenerateMenuItem("EditItem", "Edit Item", (sender as Border).Tag, PrinterItem_MenuClick));
                    Menu.Items.Add(GenerateMenuItem("DeleteItem", "Delete Item", (sender as Border).Tag, PrinterItem_MenuClick));
                }

                (sender as Border).ContextMenu = Menu;
            }

            // マウスの左クリックによってメニューを表示しない場合
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            TargetPrinter.IsSelected = !TargetPrinter.IsSelected; // 選択状態を反転する
            ListBoxPrinters.DataContext = null;     // 画面を更新
            ListBoxPrinters.DataContext = AllPrinterList; // 画面を更新
            ChangeTotalPrintersTypeLabel();
            // The handler receives the Id, which is the printer's current list index.
            OnPrinterListSelectionChanged?.Invoke(TargetPrinter.Id);
        }

        private void PrinterItem_MenuClick(object sender, RoutedEventArgs e)
        {
            if (mIsCommunicating == true)
            {
                return;
            }

            PrinterInformation TargetPrinter = AllPrinterList[int.Parse((sender as MenuItem).Tag.ToString())];

            if ((sender as MenuItem).Name.Equals("PrintConfiguration"))
            {
                TargetPrinter.PrintConfigurationSheet(ZALDEFENInterface);
                return;
            }

            // There is no return after SendBinaryFile. The name checks below are mutually
            // exclusive, so nothing further runs for this item.
            if ((sender as MenuItem).Name.Equals("SendBinaryFile"))
            {
                SendBinaryFile(TargetPrinter);
            }

            if ((sender as MenuItem).Name.Equals("DeleteItem"))
            {
                // Removing an item shifts the positions of later items. ReloadPrinterList(false)
                // renumbers Ids without talking to any printer.
                AllPrinterList.Remove(TargetPrinter);
                ReloadPrinterList(false);
            }
            else if ((sender as MenuItem).Name.Equals("EditItem"))
            {
                PrinterInformation NewPrinterInformation = ShowDialogInputWindow(TargetPrinter, TargetPrinter.Interface);
                if (NewPrinterInformation != null)
                {
                    // 既存インターフェースとの重複チェック
                    foreach (PrinterInformation PrtInfo in AllPrinterList)
                    {
                        // The entry being edited is skipped so that saving it unchanged does not
                        // report a duplicate of itself.
                        if (PrtInfo.Interface != NewPrinterInformation.Interface || TargetPrinter == PrtInfo)
                        {
                            continue;
                        }

                        if ((NewPrinterInformation.Interface == PrinterInterface.Ethernet) && (PrtInfo.EthernetInterface.EthernetInformation.IPAddress.Equals(NewPrinterInformation.EthernetInterface.EthernetInformation.IPAddress) == true))
                        {
                            MessageBox.Show("Same IP Address has been existed.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        if ((NewPrinterInformation.Interface == PrinterInterface.Serial) && (PrtInfo.SerialInterface.PortNumber.Equals(NewPrinterInformation.SerialInterface.PortNumber) == true))
                        {
                            MessageBox.Show("Same Serial Port has been existed.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        if ((NewPrinterInformation.Interface == PrinterInterface.WindowsDriver) && (PrtInfo.WindowsDriverInterface.PrinterName.Equals(NewPrinterInformation.WindowsDriverInterface.PrinterName) == true))
                        {
                            MessageBox.Show("Same Printer Name has been existed.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }

                    // The edited entry replaces the old object in the same slot. The slot is found
                    // by the menu item's Tag, not by TargetPrinter.
                    AllPrinterList[int.Parse((sender as MenuItem).Tag.ToString())] = NewPrinterInformation;
                    ReloadPrinterList(false);
                    // TargetPrinter is the replaced object, but its Id still equals the slot index
                    // because the slot did not move.
                    OnPrinterListSelectionChanged?.Invoke(TargetPrinter.Id);
                }
            }

        }

        private void ContextMenu_MouseUp(object sender, MouseButtonEventArgs e)
        {
            (sender as Border).ContextMenu.Visibility = (mIsCommunicating == true) ? Visibility.Collapsed : Visibility.Visible;

            if (mIsCommunicating == true)
            {
                return;
            }

            if (e.ChangedButton == MouseButton.Left)
            {
                ContextMenu Menu = (sender as Border).ContextMenu;
                Menu.PlacementTarget = (sender as Border);
                Menu.IsOpen = true;
            }
        }

        private void MenuItems_Click(object sender, RoutedEventArgs e)
        {
            if (mIsCommunicating == true)
            {
                return;
            }

            // Only the three add items are handled. The printer interface is derived from the item
            // name, with AddWPDPrinter mapping to WindowsDriver.
            if (Regex.IsMatch((sender as MenuItem).Name, "^Add(Serial|Ethernet|WPD)Printer$"))
            {
                PrinterInformation NewPrinterInformation = ShowDialogInputWindow(null, (sender as MenuItem).Name.Equals("AddSerialPrinter") ? PrinterInterface.Serial : ((sender as MenuItem).Name.Equals("AddEthernetPrinter") ? PrinterInterface.Ethernet : PrinterInterface.WindowsDriver));
                if (NewPrinterInformation != null)
                {
                    // 既存インターフェースとの重複チェック
                    foreach (PrinterInformation PrtInfo in AllPrinterList)
                    {
                        // Duplicates are checked only within the same interface. An IP address, a
                        // port and a driver name never conflict with each other.
                        if (PrtInfo.Interface != NewPrinterInformation.Interface)
                        {
                            continue;
                        }

                        if ((NewPrinterInformation.Interface == PrinterInterface.Ethernet) && (PrtInfo.EthernetInterface.EthernetInformation.IPAddress.Equals(NewPrinterInformation.EthernetInterface.EthernetInformation.IPAddress) == true))
                        {
                            MessageBox.Show("Same IP Address has been existed.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        if ((NewPrinterInformation.Interface == PrinterInterface.Serial) && (PrtInfo.SerialInterface.PortNumber.Equals(NewPrinterInformation.SerialInterface.PortNumber) == true))
                        {
                            MessageBox.Show("Same Serial Port has been existed.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        if ((NewPrinterInformation.Interface == PrinterInterface.WindowsDriver) && (PrtInfo.WindowsDriverInterface.PrinterName.Equals(NewPrinterInformation.WindowsDriverInterface.PrinterName) == true))
                        {
                            MessageBox.Show("Same Printer Name has been existed.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }

                    // 新規インターフェースを追加する
                    AllPrinterList.Add(NewPrinterInformation);
                    ChangeTotalPrintersTypeLabel();
                    OnPrinterListSelectionChanged?.Invoke(NewPrinterInformation.Id);
                }
            }
        }

        /// <summary>
        /// Scrolls by the raw wheel delta, one pixel per unit, and marks the event handled so the
        /// inner ListBox does not consume it.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            (sender as ScrollViewer).ScrollToVerticalOffset((sender as ScrollViewer).VerticalOffset - e.Delta);
            e.Handled = true;
        }

        /// <summary>
        /// This hook is installed on load because a window handle exists only then. Every device
        /// change triggers a USB rescan. Returning zero without setting handled leaves the message
        /// for default processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // デバイスが変更されたとき
            if (msg == 0x0219) // WM_DEVICECHANGE
            {
                ReloadUsbPrinterList();
            }

            return IntPtr.Zero;
        }

        // プライベート
        private void ImportInterfaceList()
        {            
            // With no saved file the list starts empty apart from USB entries. A load failure is
            // logged and the same empty start results.
            if (ZALDEFENFile.IsExist(gInterfaceFilePath) == false)
            {
                return;
            }

            XDocument XmlObj;
            try
            {
                XmlObj = XDocument.Load(gInterfaceFilePath);
            }
            catch (Exception Ex)
            {
                ZALDEFENLog.GenErr(150, Sign.SignGenError, "XML Load Error: " + Ex.Message); return;
            }

            XElement RootElement = XmlObj.Element("BaseWindowsystem");
            int ListCount = 0;

            // Elements without a recognised type attribute are skipped and not counted. ListCount
            // gives each loaded entry its position as a starting Id.
            foreach (XElement InterfaceElement in RootElement.Elements("Interface"))
            {
                XElement ParameterElement = InterfaceElement.Element("Parameters");

                if (InterfaceElement.Attribute("type") != null && Regex.IsMatch(InterfaceElement.Attribute("type").Value, "^(Ethernet|RS232C|WindowsDriver)$"))
                {
                    if (InterfaceElement.Attribute("type").Value.Equals("Ethernet"))
                    {
                        PrinterInformation NewPrintInformation = new PrinterInformation(new EthernetInterfaceInformation(ZALDEFENInterface.GetEthernetDevice(ParameterElement.Attribute("ip").Value), int.Parse(ParameterElement.Attribute("tcp").Value), int.Parse(ParameterElement.Attribute("udp").Value), ""), ListCount, ZALDEFENInterface);
                        NewPrintInformation.IsSelected = false;
                        AllPrinterList.Add(NewPrintInformation);
                    }
                    else if (InterfaceElement.Attribute("type").Value.Equals("RS232C"))
                    {
                        PrinterInformation NewPrintInformation = new PrinterInformation(new SerialInterfaceInformation(ParameterElement.Attribute("port").Value, (BaudRate)Enum.ToObject(typeof(BaudRate), int.Parse(ParameterElement.Attribute("baudrate").Value)), (DataBits)Enum.ToObject(typeof(DataBits), int.Parse(ParameterElement.Attribute("databit").Value)), (Parity)Enum.ToObject(typeof(Parity), int.Parse(ParameterElement.Attribute("parity").Value)), (StopBits)Enum.ToObject(typeof(StopBits), int.Parse(ParameterElement.Attribute("stopbit").Value)), (Handshake)Enum.ToObject(typeof(Handshake), int.Parse(ParameterElement.Attribute("flow").Value))), ListCount, ZALDEFENInterface);
                        NewPrintInformation.IsSelected = false;
                        AllPrinterList.Add(NewPrintInformation);
                    }
                    else if (InterfaceElement.Attribute("type").Value.Equals("WindowsDriver") && mIsSupportWindowsDriver == true)
                    {
                        PrinterInformation NewPrintInformation = new PrinterInformation(new WindowsDriverInformation(ParameterElement.Attribute("printer").Value), ListCount, ZALDEFENInterface);
                        NewPrintInformation.IsSelected = false;
                        AllPrinterList.Add(NewPrintInformation);
                    }
                    ListCount++;
                }
            }
        }

        private void ExportInterfaceList()
        {
            // The XML is built as text rather than through XDocument. The element and attribute
            // names must stay in step with ImportInterfaceList, including the root spelling
            // "BaseWindowsystem".
            string InterfaceString = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<BaseWindowsystem>\n";

            foreach (PrinterInformation PrtInfo in AllPrinterList)
            {
                // USB-direct entries are not saved, since they are rediscovered on each start.
                if (PrtInfo.Interface != PrinterInterface.USB)
                {
                    InterfaceString += "  <Interface type=\"" + ((PrtInfo.Interface == PrinterInterface.Ethernet) ? "Ethernet" : ((PrtInfo.Interface == PrinterInterface.Serial) ? "RS232C" : "WindowsDriver")) + "\">\n";
                    if (PrtInfo.Interface == PrinterInterface.Ethernet)
                    {
                        InterfaceString += "    <Parameters ip=\"" + PrtInfo.EthernetInterface.EthernetInformation.IPAddress + "\" tcp=\"" + PrtInfo.EthernetInterface.TCPNumber.ToString() + "\" udp=\"" + PrtInfo.EthernetInterface.UDPNumber.ToString() + "\"/>\n";

                    }
                    else if (PrtInfo.Interface == PrinterInterface.Serial)
                    {
                        // Serial settings are saved as the integer values of their enums and read
                        // back with Enum.ToObject, so the enum numbering must not change.
                        InterfaceString += "    <Parameters port=\"" + PrtInfo.SerialInterface.PortNumber + "\" baudrate=\"" + (int)PrtInfo.SerialInterface.BaudRate + "\" databit=\"" + (int)PrtInfo.SerialInterface.DataBits + "\" parity=\"" + (int)PrtInfo.SerialInterface.Parity + "\" stopbit=\"" + (int)PrtInfo.SerialInterface.StopBits + "\" flow=\"" + (int)PrtInfo.SerialInterface.FlowControl + "\"/>\n";
                    }
                    else
                    {
                        // Only the printer name is escaped, because it is free text. IP addresses,
                        // port names and numbers are written as they are.
                        InterfaceString += "    <Parameters printer=\"" + System.Security.SecurityElement.Escape(PrtInfo.WindowsDriverInterface.PrinterName) + "\"/>\n";
                    }
                    InterfaceString += "  </Interface>\n";
                }
            }

            InterfaceString += "</BaseWindowsystem>\n";

            // The file is written when the window closes. The list is therefore saved only on a
            // normal close.
            ZALDEFENFile.WriteString(gInterfaceFilePath, InterfaceString, false);
        }

        /// <summary>
        /// Pass false to renumber and redraw without querying each printer, which is used after
        /// local list edits.
        /// </summary>
        private void ReloadPrinterList(bool IsCommunicate = true)
        {
            if (mIsCommunicating == true)
            {
                return;
            }

            for (int index = 0; index < AllPrinterList.Count; index++)
            {
                if (IsCommunicate == true)
                {
                    AllPrinterList[index].UpdatePrinterInformation(ZALDEFENInterface);
                }
                AllPrinterList[index].Id = index;
            }

            ListBoxPrinters.DataContext = null;
            ListBoxPrinters.DataContext = AllPrinterList;
            ChangeTotalPrintersTypeLabel();
        }

        /// <summary>
        /// Rescans attached USB devices and folds them into AllPrinterList. If another operation
        /// holds the communication lock, the rescan is only recorded in mIsUpdateUsb, and
        /// LockCommunicationMode replays it when the lock is released. Device-change messages
        /// arriving during a transfer are therefore deferred, not lost.
        /// </summary>
        private void ReloadUsbPrinterList()
        {
            if (mIsCommunicating == true)
            {
                mIsUpdateUsb = true;
                return;
            }

            // The lock is taken for the whole rescan so that clicks and nested reloads return
            // early while the list is being rebuilt.
            mIsCommunicating = true;
            mIsUpdateUsb = false;
            // Only devices carrying ZALDEFENVendorId are listed. Entries removed from this list below
            // are treated as already shown.
            List<UsbDeviceInformation> UsbInformationList = ZALDEFENInterface.GetUsbDeviceList(ZALDEFENVendorId);

            // USB-USBが削除された場合、古い情報を削除する
            for (int index = 0; index < AllPrinterList.Count; index++)
            {
                // Entries with an Unknown interface are the USB-direct ones added further down.
                // Serial, Ethernet and driver entries are never dropped here.
                if (AllPrinterList[index].Interface == PrinterInterface.USB)
                {
                    if (UsbInformationList.FindIndex(p => p.FullAddress.Equals(AllPrinterList[index].UsbInterface.UsbInformation.FullAddress)) < 0)
                    {
                        // The index is decremented after RemoveAt so the loop revisits the slot
                        // that the next item shifted into. For example, removing index 2 of 5
                        // leaves the old index 3 at 2.
                        AllPrinterList.RemoveAt(index--);
                    }
                    else
                    {
                        // The device is already shown, so it is removed from the scan result to
                        // keep it from being added a second time below.
                        UsbInformationList.RemoveAll(p => p.FullAddress.Equals(AllPrinterList[index].UsbInterface.UsbInformation.FullAddress));
                    }
                }
            }

            // VCOMポートを探す
            LblVCOMMessage.Text = (ZALDEFENInterface.IsVCOMInstalled() == true) ? "VCOM driver is installed.\nUSB interface will be switched to VCOM.\nClick refresh if assigned port(s) are not shown." : "";
            foreach (UsbDeviceInformation UsbInformation in UsbInformationList)
            {
                // VCOMドライバが有効な場合
                if (ZALDEFENInterface.IsRunningVCOMService() == true)
                {
                    // VCOMポートが割り当てられている場合
                    if (ZALDEFENInterface.IsAssignedVCOMPort(UsbInformation.VendorId, UsbInformation.ProductId) == true)
                    {
                        string VComPort = ZALDEFENInterface.GetAssignedVCOMPort(UsbInformation.VendorId, UsbInformation.ProductId);
                        string AssignedProtocol = ZALDEFENInterface.GetAssignedVCOMFlowControl(UsbInformation.VendorId, UsbInformation.ProductId);
                        bool IsPrinterListRegistered = false;
                        // The port match ignores case, so a saved "com5" and an assigned "COM5"
                        // count as one printer and no duplicate entry is created.
                        for (int index = 0; index < AllPrinterList.Count; index++)
                        {
                            if (AllPrinterList[index].Interface != PrinterInterface.Serial)
                            {
                                continue;
                            }
                            if (AllPrinterList[index].SerialInterface.PortNumber.Equals(VComPort, StringComparison.InvariantCultureIgnoreCase))
                            {
                                IsPrinterListRegistered = true;
                                break;
                            }
                        }

                        LblVCOMMessage.Text = "VCOM driver is installed.\nUSB interface will be switched to VCOM.\nClick refresh if assigned port(s) are not shown.";

                        // リストが未登録の場合
                        if (IsPrinterListRegistered == false)
                        {
                            // A new VCOM entry always starts at 19200 baud, 8 data bits, no parity
                            // and 1 stop bit. Only the flow control follows the assigned protocol:
                            // "DTR/DSR" maps to RequestToSend, "XON/XOFF" to XOnXOff, and anything
                            // else to None.
                            PrinterInformation NewPrinterInformation = new PrinterInformation(new SerialInterfaceInformation(VComPort, BaudRate.B19200, DataBits.Bit8, Parity.None, StopBits.One, (AssignedProtocol == "DTR/DSR") ? Handshake.RequestToSend : ((AssignedProtocol == "XON/XOFF") ? Handshake.XOnXOff : Handshake.None), true), AllPrinterList.Count, ZALDEFENInterface);
                            AllPrinterList.Add(NewPrinterInformation);
                        }
                        continue;
                    }
                    else
                    {
                        LblVCOMMessage.Text = "VCOM driver is installed but not assigned.\nUSB interface will be switched to VCOM.\nPlease assigned it to a specific comport.";
                        continue;
                    }
                }

                // VCOMドライバがインストールされていない場合
                else if (ZALDEFENInterface.IsVCOMInstalled() == false)
                {
                    LblVCOMMessage.Text = "";

                    // USB-USBを追加する
                    AllPrinterList.Add(new PrinterInformation(new UsbInterfaceInformation(UsbInformation), AllPrinterList.Count, ZALDEFENInterface));
                }
            }

            // ID順に番号を振り分ける
            for (int index = 0; index < AllPrinterList.Count; index++)
            {
                AllPrinterList[index].Id = index;
            }

            // Setting DataContext to null first forces the ListBox to rebind. Without it,
            // assigning the same collection instance would not refresh changed items.
            ListBoxPrinters.DataContext = null;
            ListBoxPrinters.DataContext = AllPrinterList;
            ChangeTotalPrintersTypeLabel();
            // The lock is released without going through LockCommunicationMode, so a rescan
            // requested during this run is not replayed here.
            mIsCommunicating = false;
        }

        private PrinterInformation ShowDialogInputWindow(PrinterInformation PrtInfo, PrinterInterface PrtIf)
        {
            if (PrtIf == PrinterInterface.Serial)
            {
                // A new entry receives the next index as its Id. An edit passes -1 and the
                // existing record instead.
                InputSerialWindow NewWin = new InputSerialWindow(ZALDEFENLog, ZALDEFENInterface, PrtInfo, (PrtInfo == null) ? AllPrinterList.Count : -1)
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                NewWin.ShowDialog();
                // A null result means the dialog was cancelled, and the callers then leave the
                // list unchanged.
                return NewWin.PrinterInformation;
            }
            else if (PrtIf == PrinterInterface.Ethernet)
            {
                InputEthernetWindow NewWin = new InputEthernetWindow(ZALDEFENLog, ZALDEFENInterface, PrtInfo, (PrtInfo == null) ? AllPrinterList.Count : -1)
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                NewWin.ShowDialog();
                return NewWin.PrinterInformation;
            }
            else if (PrtIf == PrinterInterface.WindowsDriver)
            {
                InputWindowsDriverWindow NewWin = new InputWindowsDriverWindow(ZALDEFENLog, ZALDEFENInterface, PrtInfo, (PrtInfo == null) ? AllPrinterList.Count : -1)
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                NewWin.ShowDialog();
                return NewWin.PrinterInformation;
            }
            return null;
        }

        /// <summary>
        /// Works out one label for the whole selection. Every selected printer of the same type
        /// keeps that type, and any mix of types gives MultiselectedPrinters.
        /// </summary>
        private void ChangeTotalPrintersTypeLabel()
        {
            // The array is indexed by the integer value of TotalPrintersType, so its order must
            // match that enum's order.
            string[] Str = { "No Selected", "Multiple Printers are selected", "Unknown Printer(s)", "TRST-P1X Printer(s)", "TRST-P2X Printer(s)", "LOP-3X Printer(s)", "KOP-3X Printer(s)", "TRST-Axx Printer(s)" };

            mTotalPrintersType = TotalPrintersType.NoSelection;
            foreach (PrinterInformation PrinterInfo in AllPrinterList)
            {
                if (PrinterInfo.IsSelected == true)
                {
                    // Selected printers whose type has no case here leave the running result
                    // unchanged.
                    switch (PrinterInfo.Type)
                    {
                        case PrinterType.UnknownPrinter:
                            mTotalPrintersType = (mTotalPrintersType == TotalPrintersType.NoSelection || mTotalPrintersType == TotalPrintersType.UnknownPrinter) ? TotalPrintersType.UnknownPrinter : TotalPrintersType.MultipleSelection;
                            break;
                        case PrinterType.Clara:
                            mTotalPrintersType = (mTotalPrintersType == TotalPrintersType.NoSelection || mTotalPrintersType == TotalPrintersType.Clara) ? TotalPrintersType.Clara : TotalPrintersType.MultipleSelection;
                            break;
                        case PrinterType.Amy:
                            mTotalPrintersType = (mTotalPrintersType == TotalPrintersType.NoSelection || mTotalPrintersType == TotalPrintersType.Amy) ? TotalPrintersType.Amy : TotalPrintersType.MultipleSelection;
                            break;
                        case PrinterType.Vegas:
                            mTotalPrintersType = (mTotalPrintersType == TotalPrintersType.NoSelection || mTotalPrintersType == TotalPrintersType.Vegas) ? TotalPrintersType.Vegas : TotalPrintersType.MultipleSelection;
                            break;
                        case PrinterType.Pony:
                            mTotalPrintersType = (mTotalPrintersType == TotalPrintersType.NoSelection || mTotalPrintersType == TotalPrintersType.Pony) ? TotalPrintersType.Pony : TotalPrintersType.MultipleSelection;
                            break;
                        case PrinterType.GENT:
                            mTotalPrintersType = (mTotalPrintersType == TotalPrintersType.NoSelection || mTotalPrintersType == TotalPrintersType.GENT) ? TotalPrintersType.GENT : TotalPrintersType.MultipleSelection;
                            break;
                    }
                }
            }
            LblTotalPrintersType.Content = Str[(int)mTotalPrintersType];
        }

        /// <summary>
        /// The Name is what PrinterItem_MenuClick dispatches on, and the Tag is the list index of
        /// the target printer.
        /// </summary>
        private MenuItem GenerateMenuItem(string Name, string Header, object Tag, RoutedEventHandler ClickEvent)
        {
            MenuItem Item = new MenuItem();
            Item.Name = Name;
            Item.Header = Header;
            Item.Tag = Tag;
            Item.Click += ClickEvent;

            return Item;
        }

        /// <summary>
        /// Sends the chosen file in chunks of at most 1024 bytes, each with a 10000 timeout. For
        /// example, 2500 bytes gives (2500+1023)/1024 = 3 chunks of 1024, 1024 and 452 bytes.
        /// </summary>
        private void SendBinaryFile(PrinterInformation PrtInfo)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Open Binary File";
            dlg.Filter = "Binary File|*.bin;*.dat;|All Files|*.*;";

            if (dlg.ShowDialog() == false)
            {
                return;
            }

            // ファイル読み込み
            byte[] Buf = ZALDEFENFile.ReadBinary(dlg.FileName);
            // An empty or unreadable file sends nothing and shows no message.
            if (Buf == null || Buf.Length == 0)
            {
                return;
            }

            // ファイル送信
            bool IsSent = false;
            // The lock keeps clicks and USB rescans out during the transfer. A rescan requested
            // meanwhile runs when the lock is released below.
            LockCommunicationMode(true);
            if (PrtInfo.InitAsXXXX(ZALDEFENInterface) == 0 && ZALDEFENInterface.OpenPort(1000) == 0)
            {
                IsSent = true;
                for (int index = 0; index < (Buf.Length + 1023) / 1024; index++)
                {
                    uint Offset = (uint)(index * 1024);
                    uint Length = (uint)Math.Min(1024, Buf.Length - index * 1024);
                    if (Length != ZALDEFENInterface.SendPort(Buf, Offset, Length, 10000))
                    {
                        IsSent = false;
                        break;
                    }
                }
            }
            // Fini and the unlock run whether or not the port opened, so the lock is always
            // released.
            ZALDEFENInterface.Fini();
            LockCommunicationMode(false);

            if (IsSent == false)
            {
                MessageBox.Show("Failed to send Binary File Data.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

    }
}
