using System;
using System.Collections.Generic;
using System.Text;
using ValviRia;
using System.Windows.Media;
using BaseWindowSystem.WindowComponents;

namespace BaseWindowSystem
{
    /// <summary>
    /// One saved printer connection with the model and serial number read back from the device.
    /// Exactly one of the four interface objects is set, and Interface says which. The other
    /// members assume that.
    /// </summary>
    public class PrinterInformation
    {
        private static SolidColorBrush gNotSelected = new SolidColorBrush(Colors.LightGray);
        private static SolidColorBrush gSelected = new SolidColorBrush(Color.FromRgb(30, 136, 168));
        private bool mIsSelected;

        public int Id { get; set; }
        public PrinterType Type { get; set; }
        public PrinterInterface Interface { get; set; }
        /// <summary>
        /// The setter keeps Background in step with the selection, so the selection state must be
        /// set through this property.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.mIsSelected;
            }
            set
            {
                this.mIsSelected = value;
                this.Background = value ? gSelected : gNotSelected;
            }
        }
        public UsbInterfaceInformation UsbInterface { get; set; }
        public SerialInterfaceInformation SerialInterface { get; set; }
        public EthernetInterfaceInformation EthernetInterface { get; set; }
        public WindowsDriverInformation WindowsDriverInterface { get; set; }
        public string TotalInformation { get; set; }
        public SolidColorBrush Background { get; set; }
        public string SerialNumber { get; set; }

        public PrinterInformation(UsbInterfaceInformation UsbInterface, int Id, ZALDEFENInterface ZaldefenIf)
        {
            this.Id = Id;
            this.Interface = PrinterInterface.USB;
            // Unlike the other three constructors, a USB entry starts unselected.
            this.IsSelected = false;
            
            this.UsbInterface = UsbInterface;
            // The constructor already queries the device, so creating an instance opens and closes
            // the connection.
            this.UpdatePrinterInformation(ZaldefenIf);
        }

        public PrinterInformation(SerialInterfaceInformation SerialInterface, int Id, ZALDEFENInterface ZaldefenIf)
        {
            this.Id = Id;
            this.Interface = PrinterInterface.Serial;
            this.IsSelected = true;
            
            this.SerialInterface = SerialInterface;
            this.UpdatePrinterInformation(ZaldefenIf);
        }

        public PrinterInformation(EthernetInterfaceInformation EthernetInterface, int Id, ZALDEFENInterface ZaldefenIf)
        {
            this.Id = Id;
            this.Interface = PrinterInterface.Ethernet;
            this.IsSelected = true;

            this.EthernetInterface = EthernetInterface;
            this.UpdatePrinterInformation(ZaldefenIf);
        }

        public PrinterInformation(WindowsDriverInformation WindowsDriverInterface, int Id, ZALDEFENInterface ZaldefenIf)
        {
            this.Id = Id;
            this.Interface = PrinterInterface.WindowsDriver;
            this.IsSelected = true;

            this.WindowsDriverInterface = WindowsDriverInterface;
            this.UpdatePrinterInformation(ZaldefenIf);
        }

        public void UpdatePrinterInformation(ZALDEFENInterface ZaldefenIf)
        {
            this.Type = this.UpdatePrinterType(ZaldefenIf);

            // An unknown model skips the serial query, so its serial number stays empty.
            if (this.Type == PrinterType.UnknownPrinter) this.SerialNumber = "";
            else this.SerialNumber = this.UpdateSerialNumber(ZaldefenIf);

            this.TotalInformation = this.UpdateTotalInformation();
        }

        /// <summary>
        /// Opens the interface that matches Interface and returns its result code, where 0 or more
        /// means success. -7 is returned only when Interface holds none of the four values.
        /// </summary>
        public int InitAsXXXX(ZALDEFENInterface ZaldefenIf)
        {
            switch (this.Interface)
            {
                case PrinterInterface.USB:
                    return this.UsbInterface.InitAsUsb(ZaldefenIf, this.SerialNumber);
                case PrinterInterface.Serial:
                    return this.SerialInterface.InitAsSerial(ZaldefenIf);
                case PrinterInterface.Ethernet:
                    return this.EthernetInterface.InitAsEthernet(ZaldefenIf);
                case PrinterInterface.WindowsDriver:
                    return this.WindowsDriverInterface.InitAsWindowsDriver(ZaldefenIf);
            }

            return -7;
        }

        public void PrintConfigurationSheet(ZALDEFENInterface ZaldefenIf)
        {
            // The configuration sheet command is sent only when both init and open succeed. Fini
            // still runs every time, which releases a half-opened connection.
            if ((this.InitAsXXXX(ZaldefenIf) >= 0) && (ZaldefenIf.OpenPort(100) >= 0)) ZaldefenIf.SendPort(new byte[] { 0x1F, 0x74 }, 2, 500);
            ZaldefenIf.Fini();
        }

        /// <summary>
        /// Sends the TCP port password (1D 54 05 password 00)
        /// </summary>
        /// <returns>bytes sent; 0 or less on failure</returns>
        public int SendTcpAuthentication(ZALDEFENInterface ZaldefenIf, string Password)
        {
            List<byte> Command = new List<byte> { 0x1D, 0x54, 0x05 };
            Command.AddRange(Encoding.ASCII.GetBytes(Password ?? ""));
            Command.Add(0x00);
            int Sent = -1;
            if ((this.InitAsXXXX(ZaldefenIf) >= 0) && (ZaldefenIf.OpenPort(1000) >= 0)) Sent = ZaldefenIf.SendPort(Command.ToArray(), (uint)Command.Count, 1000);
            ZaldefenIf.Fini();
            return Sent;
        }

        private PrinterType UpdatePrinterType(ZALDEFENInterface ZaldefenIf)
        {
            // USB takes the model from the product ID with no query to the printer.
            if (this.Interface == PrinterInterface.USB)
            {
                return this.UsbInterface.UpdatePrinterType(ZaldefenIf);
            }

            else if (this.Interface == PrinterInterface.Ethernet)
            {
                ValviRia.EthernetDeviceInformation EthernetInformation = ZaldefenIf.GetEthernetDevice(this.EthernetInterface.EthernetInformation.IPAddress);
                // A device whose system object ID does not contain ZALDEFENSystemObjectId is reported
                // as unknown without being queried. The stored device information is refreshed
                // only for matching devices.
                if (EthernetInformation.SystemObjectId.IndexOf(BaseWindow.ZALDEFENSystemObjectId) == -1)
                {
                    return PrinterType.UnknownPrinter;
                }

                this.EthernetInterface.EthernetInformation = EthernetInformation;
            }

            // Only Ethernet, Serial or other are told apart here. WindowsDriver, and anything
            // else, uses the Windows transfer.
            TransferType TransferType = (this.Interface == PrinterInterface.Ethernet) ? TransferType.EthernetTcp : ((this.Interface == PrinterInterface.Serial) ? TransferType.SerialAll : TransferType.WindowsDriverForOneTime);
            byte[] PrinterTypeResult = new byte[1];
            // This needs an exact 0 from init, while other paths accept any result of 0 or more. A
            // failed init leaves the byte at 0, which maps to UnknownPrinter.
            if (this.InitAsXXXX(ZaldefenIf) == 0)
            {
                ZaldefenIf.Transfer(TransferType, new byte[] { 0x1D, 0x49, 0x01 }, 3, ref PrinterTypeResult, 500);
            }
            ZaldefenIf.Fini();

            // Only the first reply byte is read, because the buffer holds one byte.
            switch (PrinterTypeResult[0])
            {
                case 0x01: return PrinterType.GENT;
                case 0x02: return PrinterType.Pony;
                case 0x03: return PrinterType.Vegas;
                case 0x20: return PrinterType.Clara;
                case 0x64: return PrinterType.Amy;
                default: return PrinterType.UnknownPrinter;
            }
        }

        private string UpdateSerialNumber(ZALDEFENInterface ZaldefenIf)
        {
            // A good serial reply is exactly 13 bytes. Any other total length gives an empty
            // serial number.
            byte[] UsbSerialNumberResult = new byte[13];
            int Length = 0;

            if ((this.InitAsXXXX(ZaldefenIf) >= 0) && (ZaldefenIf.OpenPort(1000) >= 0))
            {
                // The firmware-mode check is sent on every interface, because it comes first in
                // the condition. Only USB needs it to pass.
                if (this.CheckIsMainFWMode(ZaldefenIf) || this.Interface != PrinterInterface.USB)
                {
                    if (this.Interface == PrinterInterface.WindowsDriver)
                    {
                        Length = ZaldefenIf.Transfer(TransferType.WindowsDriverForManual, new byte[] { 0x1D, 0x49, 0x40, 0x23 }, 4, ref UsbSerialNumberResult, 500);
                    }
                    else if (this.Interface == PrinterInterface.Serial)
                    {
                        if (ZaldefenIf.SendPort(new byte[] { 0x1D, 0x49, 0x40, 0x23 }, 4, 500) >= 0)
                        {
                            byte[] tempResult = new byte[13];
                            int ReceivedLength = 0, TotalReceivedLength = 0;
                            // A serial line can deliver the reply in pieces, so up to 10 reads of
                            // 500 ms each collect it. A total over 13 bytes makes Array.Copy
                            // throw, and the reply is then dropped: Fini still runs below and
                            // the method returns an empty string.
                            for (int cnt = 0; cnt < 10; cnt++)
                            {
                                ReceivedLength = ZaldefenIf.ReceivePort(ref tempResult, 500);
                                if (ReceivedLength > 0)
                                {
                                    try
                                    {
                                        Array.Copy(tempResult, 0, UsbSerialNumberResult, TotalReceivedLength, ReceivedLength);
                                    }
                                    catch
                                    {
                                        Length = 0;
                                        break;
                                    }
                                    TotalReceivedLength += ReceivedLength;
                                    Length = TotalReceivedLength;
                                    Array.Clear(tempResult, 0, tempResult.Length);
                                }

                                if (TotalReceivedLength == 13) break;
                            }
                        }
                    }
                    else
                    {
                        if (ZaldefenIf.SendPort(new byte[] { 0x1D, 0x49, 0x40, 0x23 }, 4, 500) >= 0)
                        {
                            Length = ZaldefenIf.ReceivePort(ref UsbSerialNumberResult, 500);
                        }
                    }

                }


            }
            ZaldefenIf.Fini();
            if (Length == 13)
            {
                // The first and last bytes of the 13 are skipped and the 11 bytes between them are
                // decoded. Padding NULs at the end are trimmed.
                return System.Text.Encoding.ASCII.GetString(UsbSerialNumberResult, 1, UsbSerialNumberResult.Length - 2).TrimEnd('\0');
            }
            else
            {
                return "";
            }
        }

        private string UpdateTotalInformation()
        {
            string Result = (this.Interface == PrinterInterface.USB) ? this.UsbInterface.GenerateTotalInformation() :
                            (this.Interface == PrinterInterface.Serial) ? this.SerialInterface.GenerateTotalInformation() :
                            (this.Interface == PrinterInterface.Ethernet) ? this.EthernetInterface.GenerateTotalInformation() :
                            this.WindowsDriverInterface.GenerateTotalInformation();

            // Adds a model line and a serial line after the interface line, so the text always has
            // at least three lines.
            switch (Type)
            {
                case BaseWindowSystem.PrinterType.Clara: Result += "\nPrinter: TRST-P1X\n"; break;
                case BaseWindowSystem.PrinterType.Amy: Result += "\nPrinter: TRST-P2X\n"; break;
                case BaseWindowSystem.PrinterType.Vegas: Result += "\nPrinter: LOP-3X\n"; break;
                case BaseWindowSystem.PrinterType.Pony: Result += "\nPrinter: KOP-3X\n"; break;
                case BaseWindowSystem.PrinterType.GENT: Result += "\nPrinter: TRST-Axx\n"; break;
                case BaseWindowSystem.PrinterType.UnknownPrinter: default: Result += "\nPrinter: Unknown\n"; break;
            }

            Result += "SerialNo: " + this.SerialNumber;
            return Result;
        }

        public bool CheckIsMainFWMode(ZALDEFENInterface ZaldefenIf)
        {
            // USB and Windows driver use a 5-byte status request, and other interfaces use a
            // 3-byte one. Only USB expects a 6-byte reply buffer.
            byte[] tempGSI = (this.Interface == PrinterInterface.USB || this.Interface == PrinterInterface.WindowsDriver) ? new byte[] { 0x17, 0x01, 0x01, 0x00, 0x00 } : new byte[] { 0x10, 0x04, 0x01 };
            byte[] dummyReceived = (this.Interface == PrinterInterface.USB) ? new byte[6] : new byte[1];

            // Any positive reply length counts as main firmware mode. The reply content is not
            // checked.
            return (ZaldefenIf.RealTimeCommandPort(tempGSI, (uint)tempGSI.Length, ref dummyReceived, 1000) > 0);
        }
    }

    public class UsbInterfaceInformation
    {
        public UsbDeviceInformation UsbInformation { get; set; }

        public UsbInterfaceInformation(UsbDeviceInformation UsbInformation)
        {
            this.UsbInformation = UsbInformation;
        }

        public string GenerateTotalInformation()
        {
            return String.Format("Product ID: 0x{0:X4}", this.UsbInformation.ProductId);
        }

        /// <summary>
        /// When the stored address fails with -2, this searches the vendor's USB devices for one
        /// with the same product ID and serial number. It then adopts that device's address, and
        /// the new address replaces the stored one.
        /// </summary>
        public int InitAsUsb(ZALDEFENInterface ZaldefenIf, string SerialNumber)
        {
            int InitResult = ZaldefenIf.InitAsUsb(this.UsbInformation.FullAddress);
            
            if (InitResult == 0)
            {
                return InitResult;
            }

            else if (InitResult == -2)
            {
                List<UsbDeviceInformation> UsbDevices = ZaldefenIf.GetUsbDeviceList(BaseWindow.ZALDEFENVendorId);
                foreach (UsbDeviceInformation DeviceInfo in UsbDevices)
                {
                    // Each candidate is opened to read its serial number, so this search can be
                    // slow. A null SerialNumber makes Equals throw.
                    if ((DeviceInfo.ProductId == this.UsbInformation.ProductId) && SerialNumber.Equals(this.GetSerialNumber(ZaldefenIf, DeviceInfo.FullAddress)))
                    {
                        this.UsbInformation = DeviceInfo;
                        return ZaldefenIf.InitAsUsb(this.UsbInformation.FullAddress);
                    }
                }

                return -2;
            }

            else
            {
                return InitResult;
            }
        }

        public PrinterType UpdatePrinterType(ZALDEFENInterface ZaldefenIf)
        {
            // A product that has a virtual COM port assigned is reported as unknown, so its model
            // must come through the serial interface instead.
            if (ZALDEFENInterface.IsAssignedVCOMPort(this.UsbInformation.VendorId, this.UsbInformation.ProductId)) return PrinterType.UnknownPrinter;
            
            else
            {
                switch (this.UsbInformation.ProductId)
                {
                    case 0x3D:  return PrinterType.GENT;
                    case 0xC054: return PrinterType.Vegas;
                    case 0xC049: return PrinterType.Pony;
                    case 0xA000: return PrinterType.Clara;
                    case 0xA001: return PrinterType.Amy;
                    default: return PrinterType.UnknownPrinter;
                }
            }
        }

        /// <summary>
        /// Unlike UpdateSerialNumber, this accepts a reply of any length, even 0. The 11 characters
        /// at offset 1 are always decoded, so a missing reply gives an empty string after NULs are
        /// trimmed.
        /// </summary>
        private string GetSerialNumber(ZALDEFENInterface ZaldefenIf, string UsbDevicePath)
        {
            byte[] UsbSerialNumberResult = new byte[16];
            int Length = 0;

            if ((ZaldefenIf.InitAsUsb(UsbDevicePath) >= 0) && (ZaldefenIf.OpenPort(1000) >= 0) && (ZaldefenIf.SendPort(new byte[] { 0x1D, 0x49, 0x40, 0x23 }, 4, 500) >= 0))
            {
                Length = ZaldefenIf.ReceivePort(ref UsbSerialNumberResult, 500);
            }
            ZaldefenIf.Fini();

            
            if (Length >= 0)
            {
                return System.Text.Encoding.ASCII.GetString(UsbSerialNumberResult, 1, 11).TrimEnd('\0');
            }
            else
            {
                return "";
            }

        }
    }

    public class SerialInterfaceInformation
    {
        public string PortNumber { get; set; }
        public BaudRate BaudRate { get; set; }
        public DataBits DataBits { get; set; }
        public System.IO.Ports.Parity Parity { get; set; }
        public System.IO.Ports.StopBits StopBits { get; set; }
        public System.IO.Ports.Handshake FlowControl { get; set; }
        public bool IsVCOMAssigned { get; set; }

        public SerialInterfaceInformation(string PortNumber, BaudRate BaudRate, DataBits DataBits,System.IO.Ports.Parity Parity, System.IO.Ports.StopBits StopBits, System.IO.Ports.Handshake FlowControl)
        {
            this.PortNumber = PortNumber;
            this.BaudRate = BaudRate;
            this.DataBits = DataBits;
            this.Parity = Parity;
            this.StopBits = StopBits;
            this.FlowControl = FlowControl;
            this.IsVCOMAssigned = false;
        }

        public SerialInterfaceInformation(string PortNumber, BaudRate BaudRate, DataBits DataBits, System.IO.Ports.Parity Parity, System.IO.Ports.StopBits StopBits, System.IO.Ports.Handshake FlowControl, bool IsVCOMAssigned)
        {
            this.PortNumber = PortNumber;
            this.BaudRate = BaudRate;
            this.DataBits = DataBits;
            this.Parity = Parity;
            this.StopBits = StopBits;
            this.FlowControl = FlowControl;
            this.IsVCOMAssigned = IsVCOMAssigned;
        }

        /// <summary>
        /// Also sets IsVCOMAssigned as a side effect. Its result depends on whether the VCOM
        /// service is running at call time. Only product IDs 0xA000 and 0xA001 of vendor 2214 are
        /// checked.
        /// </summary>
        public string GenerateTotalInformation()
        {
            this.IsVCOMAssigned = false;
            if (ZALDEFENInterface.IsRunningVCOMService())
            {
                string vcomAssignedPort_VID2214_PID40960 = ZALDEFENInterface.GetAssignedVCOMPort(2214, 0xA000);
                string vcomAssignedPort_VID2214_PID40961 = ZALDEFENInterface.GetAssignedVCOMPort(2214, 0xA001);

                // Port names are compared without regard to case, so "com3" matches "COM3".
                if(this.PortNumber.Equals(vcomAssignedPort_VID2214_PID40960, StringComparison.InvariantCultureIgnoreCase)
                   || this.PortNumber.Equals(vcomAssignedPort_VID2214_PID40961, StringComparison.InvariantCultureIgnoreCase))
                {
                    this.IsVCOMAssigned = true;
                }
            }

            if (!this.IsVCOMAssigned) return String.Format("Port: {0}({1}bps)", this.PortNumber, (int)this.BaudRate);
            else return String.Format("VCOM Assigned Port: {0}", this.PortNumber);
        }

        public int InitAsSerial(ZALDEFENInterface ZaldefenIf)
        {
            return ZaldefenIf.InitAsSerial(this.PortNumber, this.BaudRate, this.DataBits, this.Parity, this.StopBits, this.FlowControl);
        }
    }

    public class EthernetInterfaceInformation
    {
        public EthernetDeviceInformation EthernetInformation { get; set; }
        public int TCPNumber { get; set; }
        public int UDPNumber { get; set; }
        public string TCPAuthentificationPassword { get; set; }

        /// <summary>
        /// UDPNumber -1 stands for a udp attribute that could not be parsed.
        /// </summary>
        public EthernetInterfaceInformation(EthernetDeviceInformation EthernetInformation, int TCPNumber, int UDPNumber, string TCPAuthentificationPassword = "")
        {
            this.EthernetInformation = EthernetInformation;
            this.TCPNumber = TCPNumber;
            this.UDPNumber = UDPNumber;
            this.TCPAuthentificationPassword = TCPAuthentificationPassword;
        }

        public string GenerateTotalInformation()
        {
            return String.Format("IP: {0}", this.EthernetInformation.IPAddress);
        }

        /// <summary>
        /// Looks the device up again by its stored IP address and replaces the stored information.
        /// </summary>
        public void UpdateInformation(ZALDEFENInterface ZaldefenIf)
        {
            this.EthernetInformation = ZaldefenIf.GetEthernetDevice(this.EthernetInformation.IPAddress);
        }

        public int InitAsEthernet(ZALDEFENInterface ZaldefenIf)
        {
            return ZaldefenIf.InitAsEthernet(this.EthernetInformation.IPAddress, this.TCPNumber, this.UDPNumber);
        }
    }

    public class WindowsDriverInformation
    {
        public string PrinterName { get; set; }

        public WindowsDriverInformation(string PrinterName)
        {
            this.PrinterName = PrinterName;
        }

        public string GenerateTotalInformation()
        {
            return "PrinterName: " + this.PrinterName;
        }

        public int InitAsWindowsDriver(ZALDEFENInterface ZaldefenIf)
        {
            return ZaldefenIf.InitAsWindowsDriver(this.PrinterName);
        }
    }
}
