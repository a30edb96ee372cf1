using EvveNex;
using System;
using System.Collections.Generic;

namespace ValviRia
{
    /// <summary>
    /// Front end that holds one backend per connection type but routes calls to at most one of
    /// them, chosen by the last successful InitAs call and cleared by Fini.
    /// </summary>
    public class ZALDEFENInterface : IDisposable
    {
        /// <summary>
        /// Records which backend is active; None means no InitAs call has succeeded since
        /// construction or the last Fini.
        /// </summary>
        private enum InterfaceList
        {
            None = 0,
            Usb,
            Serial,
            Ethernet,
            File,
            WindowsDriver
        };

        private ZALDEFENInterfaceUsb         mIfUsb;
        private ZALDEFENInterfaceSerial      mIfSerial;
        private ZALDEFENInterfaceEthernet    mIfEthernet;
        private ZALDEFENInterfaceFile        mIfFile;
        private ZALDEFENInterfaceWindowsDriver mIfWpd;
        /// <summary>
        /// The HTTP backend is used only for the login check and never becomes the active
        /// interface.
        /// </summary>
        private ZALDEFENInterfaceHttp mIfHttp;
        private InterfaceList       mCurrentInterface;

        /// <summary>
        /// Every backend is built with no log folder, a zero file count and Level.AllEnable.
        /// </summary>
        public ZALDEFENInterface()
        {
            mCurrentInterface = InterfaceList.None;
            mIfUsb = new ZALDEFENInterfaceUsb(null, 0, Level.AllEnable);
            mIfSerial = new ZALDEFENInterfaceSerial(null, 0, Level.AllEnable);
            mIfEthernet = new ZALDEFENInterfaceEthernet(null, 0, Level.AllEnable);
            mIfFile = new ZALDEFENInterfaceFile(null, 0, Level.AllEnable);
            mIfWpd = new ZALDEFENInterfaceWindowsDriver(null, 0, Level.AllEnable);
            mIfHttp = new ZALDEFENInterfaceHttp(null, 0, Level.AllEnable);
        }

        /// <summary>
        /// All backends share the one log object passed in.
        /// </summary>
        public ZALDEFENInterface(ZALDEFENLog Log)
        {
            mCurrentInterface = InterfaceList.None;
            mIfUsb = new ZALDEFENInterfaceUsb(Log);
            mIfSerial = new ZALDEFENInterfaceSerial(Log);
            mIfEthernet = new ZALDEFENInterfaceEthernet(Log);
            mIfFile = new ZALDEFENInterfaceFile(Log);
            mIfWpd = new ZALDEFENInterfaceWindowsDriver(Log);
            mIfHttp = new ZALDEFENInterfaceHttp(Log);
        }

        /// <summary>
        /// Each backend gets its own copy of the log settings, so every one writes to the same
        /// folder with the same file limit and level.
        /// </summary>
        public ZALDEFENInterface(string FolderPath, int MaxLogFileCount, EvveNex.Level Level)
        {
            mCurrentInterface = InterfaceList.None;
            mIfUsb = new ZALDEFENInterfaceUsb(FolderPath, MaxLogFileCount, Level);
            mIfSerial = new ZALDEFENInterfaceSerial(FolderPath, MaxLogFileCount, Level);
            mIfEthernet = new ZALDEFENInterfaceEthernet(FolderPath, MaxLogFileCount, Level);
            mIfFile = new ZALDEFENInterfaceFile(FolderPath, MaxLogFileCount, Level);
            mIfWpd = new ZALDEFENInterfaceWindowsDriver(FolderPath, MaxLogFileCount, Level);
            mIfHttp = new ZALDEFENInterfaceHttp(FolderPath, MaxLogFileCount, Level);
        }

        /// <summary>
        /// Dispose only finalizes the active backend through Fini; the backends themselves are not
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
            Fini();
        }

        /// <summary>
        /// The VCOM queries are static and need no instance or active interface.
        /// </summary>
        public static bool IsRunningVCOMService()
        {
            return ZALDEFENInterfaceVCOM.IsRunningVCOMService();
        }

        public static bool IsVCOMInstalled()
        {
            return ZALDEFENInterfaceVCOM.IsVCOMInstalled();
        }

        public static bool IsAssignedVCOMPort(int VendorId, int ProductId)
        {
            return ZALDEFENInterfaceVCOM.IsAssignedVCOMPort(VendorId, ProductId);
        }

        public static string GetAssignedVCOMPort(int VendorId, int ProductId)
        {
            return ZALDEFENInterfaceVCOM.GetAssignedVCOMPort(VendorId, ProductId);
        }

        public static string GetAssignedVCOMFlowControl(int VendorId, int ProductId)
        {
            return ZALDEFENInterfaceVCOM.GetAssignedVCOMFlowControl(VendorId, ProductId);
        }

        /// <summary>
        /// The listing and lookup helpers below go straight to their backend and work whether or
        /// not an interface is active.
        /// </summary>
        public List<UsbDeviceInformation> GetUsbDeviceList(int VendorId)
        {
            return mIfUsb.GetUsbDeviceList(VendorId);
        }

        public UsbDeviceInformation GetUsbDevice(int VendorId, int ProductId, string SerialNumber = null, string PrinterSerialNumber = null)
        {
            return mIfUsb.GetUsbDevice(VendorId, ProductId, SerialNumber, PrinterSerialNumber);
        }

        public List<EthernetDeviceInformation> GetEthernetDeviceListUsingBroadCast(uint WaitTime)
        {
            return mIfEthernet.GetEthernetDeviceListUsingBroadCast(WaitTime);
        }

        public EthernetDeviceInformation GetEthernetDevice(string IpAddress)
        {
            return mIfEthernet.GetEthernetDevice(IpAddress);
        }

        public static byte[] ConvertIPAddressToArray(string IpAddress)
        {
            return ZALDEFENInterfaceEthernet.ConvertIPAddressToArray(IpAddress);
        }

        public List<string> GetExistingSerialPortList()
        {
            return mIfSerial.GetExistingSerialPortList();
        }

        public List<string> GetInstalledPrinterNameList()
        {
            return mIfWpd.GetInstalledPrinterNameList();
        }

        /// <summary>
        /// Runs regardless of the active interface, since the HTTP backend is never selected by an
        /// InitAs call.
        /// </summary>
        public bool ConfirmHttpBasicAuthentication(string UrlAddress, string UserName, string Password, uint Timeout)
        {
            return mIfHttp.ConfirmHttpBasicAuthentication(UrlAddress, UserName, Password, Timeout);
        }
        
        /// <summary>
        /// Returns -1 without touching the backend if any interface is already active; call Fini
        /// before switching. The USB interface becomes active only when the backend returns 0, and
        /// any other result is passed back unchanged.
        /// </summary>
        public int InitAsUsb(int VendorId, int ProductId, string SerialNumber)
        {
            int Ret;

            if (mCurrentInterface != InterfaceList.None)
            {
                return -1;
            }

            Ret = mIfUsb.InitAsUsb(VendorId, ProductId, SerialNumber);
            if (Ret == 0)
            {
                mCurrentInterface = InterfaceList.Usb;
            }

            return Ret;
        }

        /// <summary>
        /// Same rule as the other USB overload: -1 while an interface is active, and the state
        /// changes only on a 0 result.
        /// </summary>
        public int InitAsUsb(string PortAddress)
        {
            int Ret;
            
            if (mCurrentInterface != InterfaceList.None)
            {
                return -1;
            }

            Ret = mIfUsb.InitAsUsb(PortAddress);
            if (Ret == 0)
            {
                mCurrentInterface = InterfaceList.Usb;
            }

            return Ret;
        }

        /// <summary>
        /// Returns -1 while an interface is active; only a 0 result from the serial backend makes
        /// serial the active interface.
        /// </summary>
        public int InitAsSerial(string PortNumber, BaudRate BaudRate,
                                DataBits DataBits, System.IO.Ports.Parity Parity,
                                System.IO.Ports.StopBits StopBits, System.IO.Ports.Handshake FlowControl)
        {
            int Ret;

            if (mCurrentInterface != InterfaceList.None)
            {
                return -1;
            }

            Ret = mIfSerial.InitAsSerial(PortNumber, BaudRate, DataBits, Parity, StopBits, FlowControl);
            if (Ret == 0)
            {
                mCurrentInterface = InterfaceList.Serial;
            }

            return Ret;
        }

        /// <summary>
        /// Returns -1 while an interface is active; only a 0 result makes Ethernet the active
        /// interface.
        /// </summary>
        public int InitAsEthernet(string IpAddress, int TCP, int UDP)
        {
            int Ret;

            if (mCurrentInterface != InterfaceList.None)
            {
                return -1;
            }

            Ret = mIfEthernet.InitAsEthernet(IpAddress, TCP, UDP);
            if (Ret == 0)
            {
                mCurrentInterface = InterfaceList.Ethernet;
            }

            return Ret;
        }

        /// <summary>
        /// Returns -1 while an interface is active; only a 0 result makes the file backend the
        /// active interface.
        /// </summary>
        public int InitAsFile(string FilePath, FileFormat Format)
        {
            int Ret;

            if (mCurrentInterface != InterfaceList.None)
            {
                return -1;
            }

            Ret = mIfFile.InitAsFile(FilePath, Format);
            if (Ret == 0)
            {
                mCurrentInterface = InterfaceList.File;
            }

            return Ret;
        }

        /// <summary>
        /// Returns -1 while an interface is active; only a 0 result makes the Windows driver
        /// backend the active interface.
        /// </summary>
        public int InitAsWindowsDriver(string PrinterName)
        {
            int Ret;
            
            if (mCurrentInterface != InterfaceList.None)
            {
                return -1;
            }

            Ret = mIfWpd.InitAsWindowsDriver(PrinterName);
            if (Ret == 0)
            {
                mCurrentInterface = InterfaceList.WindowsDriver;
            }

            return Ret;
        }

        /// <summary>
        /// Finalizes only the active backend, then always goes back to None, so calling it twice or
        /// with nothing active is harmless and a new InitAs call can follow.
        /// </summary>
        public void Fini()
        {
            switch(mCurrentInterface)
            {
                case InterfaceList.Usb:
                    mIfUsb.Fini();
                    break;

                case InterfaceList.Serial:
                    mIfSerial.Fini();
                    break;

                case InterfaceList.Ethernet:
                    mIfEthernet.Fini();
                    break;

                case InterfaceList.File:
                    mIfFile.Fini();
                    break;

                case InterfaceList.WindowsDriver:
                    mIfWpd.Fini();
                    break;
            }
            // The reset happens even if the active backend's Fini throws nothing back, which lets
            // the next InitAs call go through.
            mCurrentInterface = InterfaceList.None;
        }

        /// <summary>
        /// Every call below returns -3 when no interface is active, which is different from the -1
        /// that InitAs returns when one is already active.
        /// </summary>
        public int OpenPort(uint Timeout)
        {
            int Ret;

            switch(mCurrentInterface)
            {
                case InterfaceList.Usb:
                    Ret = mIfUsb.OpenPort(Timeout);
                    break;

                case InterfaceList.Serial:
                    Ret = mIfSerial.OpenPort(Timeout);
                    break;

                case InterfaceList.Ethernet:
                    Ret = mIfEthernet.OpenPort(Timeout);
                    break;

                case InterfaceList.File:
                    Ret = mIfFile.OpenPort(Timeout);
                    break;

                case InterfaceList.WindowsDriver:
                    Ret = mIfWpd.OpenPort(Timeout);
                    break;

                default:
                    Ret = -3;
                    break;
            }

            return Ret;
        }

        /// <summary>
        /// With no active interface this does nothing and reports nothing.
        /// </summary>
        public void ClosePort()
        {
            switch (mCurrentInterface)
            {
                case InterfaceList.Usb:
                    mIfUsb.ClosePort();
                    break;

                case InterfaceList.Serial:
                    mIfSerial.ClosePort();
                    break;

                case InterfaceList.Ethernet:
                    mIfEthernet.ClosePort();
                    break;

                case InterfaceList.File:
                    mIfFile.ClosePort();
                    break;

                case InterfaceList.WindowsDriver:
                    mIfWpd.ClosePort();
                    break;
            }
        }

        /// <summary>
        /// The buffer, size and timeout go to the active backend unchanged; no check is made here.
        /// </summary>
        public int SendPort(byte[] SendData, uint SendSize, uint Timeout)
        {
            int Ret;

            switch (mCurrentInterface)
            {
                case InterfaceList.Usb:
                    Ret = mIfUsb.SendPort(SendData, SendSize, Timeout);
                    break;

                case InterfaceList.Serial:
                    Ret = mIfSerial.SendPort(SendData, SendSize, Timeout);
                    break;

                case InterfaceList.Ethernet:
                    Ret = mIfEthernet.SendPort(SendData, SendSize, Timeout);
                    break;

                case InterfaceList.File:
                    Ret = mIfFile.SendPort(SendData, SendSize, Timeout);
                    break;

                case InterfaceList.WindowsDriver:
                    Ret = mIfWpd.SendPort(SendData, SendSize, Timeout);
                    break;

                default:
                    Ret = -3;
                    break;
            }

            return Ret;
        }

        /// <summary>
        /// Same as the overload above, but sending starts at SendIndex within SendData.
        /// </summary>
        public int SendPort(byte[] SendData, uint SendIndex, uint SendSize, uint Timeout)
        {
            int Ret;

            switch (mCurrentInterface)
            {
                case InterfaceList.Usb:
                    Ret = mIfUsb.SendPort(SendData, SendIndex, SendSize, Timeout);
                    break;

                case InterfaceList.Serial:
                    Ret = mIfSerial.SendPort(SendData, SendIndex, SendSize, Timeout);
                    break;

                case InterfaceList.Ethernet:
                    Ret = mIfEthernet.SendPort(SendData, SendIndex, SendSize, Timeout);
                    break;

                case InterfaceList.File:
                    Ret = mIfFile.SendPort(SendData, SendIndex, SendSize, Timeout);
                    break;

                case InterfaceList.WindowsDriver:
                    Ret = mIfWpd.SendPort(SendData, SendIndex, SendSize, Timeout);
                    break;

                default:
                    Ret = -3;
                    break;
            }

            return Ret;
        }

        /// <summary>
        /// The backend may replace ReceiveData through the ref parameter.
        /// </summary>
        public int ReceivePort(ref byte[] ReceiveData, uint Timeout)
        {
            int Ret;

            switch (mCurrentInterface)
            {
                case InterfaceList.Usb:
                    Ret = mIfUsb.ReceivePort(ref ReceiveData, Timeout);
                    break;

                case InterfaceList.Serial:
                    Ret = mIfSerial.ReceivePort(ref ReceiveData, Timeout);
                    break;

                case InterfaceList.Ethernet:
                    Ret = mIfEthernet.ReceivePort(ref ReceiveData, Timeout);
                    break;

                case InterfaceList.File:
                    Ret = mIfFile.ReceivePort(ref ReceiveData, Timeout);
                    break;

                case InterfaceList.WindowsDriver:
                    Ret = mIfWpd.ReceivePort(ref ReceiveData, Timeout);
                    break;

                default:
                    Ret = -3;
                    break;
            }

            return Ret;
        }

        /// <summary>
        /// Sends the request and hands the reply back in ReturnData in one call; this returns -3
        /// when no interface is active.
        /// </summary>
        public int RealTimeCommandPort(byte[] RequestData, uint RequestSize, ref byte[] ReturnData, uint Timeout)
        {
            int Ret;

            switch (mCurrentInterface)
            {
                case InterfaceList.Usb:
                    Ret = mIfUsb.RealTimeCommandPort(RequestData, RequestSize, ref ReturnData, Timeout);
                    break;

                case InterfaceList.Serial:
                    Ret = mIfSerial.RealTimeCommandPort(RequestData, RequestSize, ref ReturnData, Timeout);
                    break;

                case InterfaceList.Ethernet:
                    Ret = mIfEthernet.RealTimeCommandPort(RequestData, RequestSize, ref ReturnData, Timeout);
                    break;

                case InterfaceList.File:
                    Ret = mIfFile.RealTimeCommandPort(RequestData, RequestSize, ref ReturnData, Timeout);
                    break;

                case InterfaceList.WindowsDriver:
                    Ret = mIfWpd.RealTimeCommandPort(RequestData, RequestSize, ref ReturnData, Timeout);
                    break;

                default:
                    Ret = -3;
                    break;
            }

            return Ret;
        }
        
        /// <summary>
        /// The Transfer argument is passed to the backend unchanged, to pick the kind of exchange;
        /// it returns -3 when no interface is active.
        /// </summary>
        public int Transfer (TransferType Transfer, byte[] SendData, uint SendSize, ref byte[] ReceiveData, uint Timeout)
        {
            int Ret;

            switch (mCurrentInterface)
            {
                case InterfaceList.Usb:
                    Ret = mIfUsb.Transfer(Transfer, SendData, SendSize, ref ReceiveData, Timeout);
                    break;

                case InterfaceList.Serial:
                    Ret = mIfSerial.Transfer(Transfer, SendData, SendSize, ref ReceiveData, Timeout);
                    break;

                case InterfaceList.Ethernet:
                    Ret = mIfEthernet.Transfer(Transfer, SendData, SendSize, ref ReceiveData, Timeout);
                    break;

                case InterfaceList.File:
                    Ret = mIfFile.Transfer(Transfer, SendData, SendSize, ref ReceiveData, Timeout);
                    break;

                case InterfaceList.WindowsDriver:
                    Ret = mIfWpd.Transfer(Transfer, SendData, SendSize, ref ReceiveData, Timeout);
                    break;

                default:
                    Ret = -3;
                    break;
            }

            return Ret;
        }
    }
}
