/*
 * Finds USB printer-class devices through the SetupAPI device-interface list, opens one by its
 * device path, and exchanges data with it using overlapped Win32 I/O. A caller first picks a
 * device with GetUsbDevice or GetUsbDeviceList, then calls InitAsUsb, which stores the path and
 * the device kind in shared fields. It then calls OpenPort, moves data through SendPort,
 * ReceivePort, RealTimeCommandPort or Transfer, and ends with ClosePort, Fini or Dispose. Every
 * I/O method checks the open handle in mUsbPort, and only the Printer kind actually moves data.
 * Each transfer pins its buffer, waits on an event through WaitForOverlapped, and frees both
 * resources in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using EvveNex;
using System.Text;
using System.Threading;

namespace ValviRia
{
    using IntPtr = System.IntPtr;

    /// <summary>
    ///  USBインタフェースとの通信を制御するクラスです。
    /// </summary>
    internal class ZALDEFENInterfaceUsb : IDisposable
    {
        //----------------------------------------------------------
        //  Win32 API
        //----------------------------------------------------------
        [DllImport("kernel32", SetLastError = true)]
        private static extern IntPtr CreateFile(
            string FileName,
            uint DesiredAccess,
            uint ShareMode,
            uint SecurityAttributes,
            uint CreationDisposition,
            uint FlagsAndAttributes,
            int hTemplateFile);

        [DllImport("Kernel32", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("Kernel32", SetLastError = true)]
        private static extern bool ReadFile(IntPtr hFile, byte[] pBuffer, uint NumberOfBytesToRead, ref uint pNumberOfBytesRead, IntPtr Overlapped);

        /// <summary>
        /// Overload with a NativeOverlapped, used by ReceivePort. The call returns before the read
        /// ends, and completion is signalled on the event in the structure.
        /// </summary>
        [DllImport("Kernel32", SetLastError = true)]
        private static extern bool ReadFile(IntPtr hFile, byte[] pBuffer, uint NumberOfBytesToRead, ref uint pNumberOfBytesRead, ref NativeOverlapped lpOverlapped);

        [DllImport("Kernel32", SetLastError = true)]
        private static extern bool WriteFile(IntPtr hFile, byte[] pBuffer, uint NumberOfBytesToWrite, ref uint pNumberOfBytesWrite, IntPtr Overlapped);

        [DllImport("Kernel32", SetLastError = true)]
        private static extern bool WriteFile(IntPtr hFile, byte[] pBuffer, uint NumberOfBytesToWrite, ref uint pNumberOfBytesWrite, ref NativeOverlapped lpOverlapped);

        /// <summary>
        /// Overload with byte-array input and an overlapped structure, used by RealTimeCommandPort
        /// for the vendor get/set requests.
        /// </summary>
        [DllImport("Kernel32", SetLastError = true)]
        private static extern bool DeviceIoControl(IntPtr hFile, uint IoControlCode, byte[] pInBuffer, int InBufferSize, byte[] pOutBuffer, int OutBufferSize, ref uint pBytesReturned, ref NativeOverlapped lpOverlapped);

        /// <summary>
        /// Overload with no input buffer and no overlapped structure, used by OpenPort for the 1284
        /// ID and LPT status queries.
        /// </summary>
        [DllImport("Kernel32", SetLastError = true)]
        private static extern bool DeviceIoControl(IntPtr hFile, uint IoControlCode, IntPtr pInBuffer, int InBufferSize, byte[] pOutBuffer, int OutBufferSize, ref uint pBytesReturned, IntPtr Overlapped);

        [StructLayout(LayoutKind.Sequential)]
        private struct SP_DEVICE_INTERFACE_DATA
        {
            /// <summary>
            /// Must be set to Marshal.SizeOf of this struct before SetupDiEnumDeviceInterfaces
            /// fills it; GetUsbDeviceList and GetUsbDeviceInformation both do this before their
            /// loops.
            /// </summary>
            public int Size;
            public Guid InterfaceClassGuid;
            public int Flgas;
            private IntPtr reserved;
        }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SP_DEVICE_INTERFACE_DETAIL_DATA
        {
            public int Size;
            /// <summary>
            /// The path is marshaled from a fixed inline buffer of 256 Unicode characters placed
            /// right after Size, in the spot where the native structure holds its variable-length
            /// path.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String DevicePath;
        };

        [StructLayout(LayoutKind.Sequential)]
        private struct SP_DEVINFO_DATA
        {
            public int Size;
            public Guid ClassGuid;
            public int devInst;
            public IntPtr reserved;
        }

        [DllImport("setupapi", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr SetupDiGetClassDevs(
            ref Guid ClassGuid,
            IntPtr Enumerator,
            IntPtr pEnumerator,
            uint Flags);

        [DllImport("setupapi", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetupDiEnumDeviceInterfaces(
            IntPtr hDevInfo,
            IntPtr pDevInfoData,
            ref Guid pInterfaceClassGuid,
            uint MemberIndex,
            ref SP_DEVICE_INTERFACE_DATA pDeviceInterfaceData);

        [DllImport("setupapi", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetupDiGetDeviceInterfaceDetail(
            IntPtr hDevInfo,
            ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData,
            IntPtr deviceInterfaceDetailData,
            uint deviceInterfaceDetailDataSize,
            ref uint requiredSize,
            IntPtr deviceInfoData);
        /// <summary>
        /// Second-call overload: it writes the detail straight into the managed struct once the
        /// first call has reported the required size.
        /// </summary>
        [DllImport("setupapi", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetupDiGetDeviceInterfaceDetail(
            IntPtr hDevInfo,
            ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData,
            ref SP_DEVICE_INTERFACE_DETAIL_DATA deviceInterfaceDetailData,
            uint deviceInterfaceDetailDataSize,
            ref uint requiredSize,
            IntPtr deviceInfoData);
        [DllImport("setupapi", SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr hDevInfo);

        [DllImport("Kernel32", SetLastError = true)]
        private static extern UInt32 WaitForSingleObject(IntPtr hHandle, UInt32 dwMilliseconds);
        
        [DllImport("Kernel32", SetLastError = true)]
        private static extern bool GetOverlappedResult(IntPtr hFile, [In] ref NativeOverlapped lpOverlapped, out uint lpNumberOfBytesTransferred, bool bWait);
        
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        [DllImport("Kernel32", SetLastError = true)]
        private static extern bool CancelIo(IntPtr hFile);

        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        /// <summary>
        /// Same bit value as GENERIC_WRITE, but it goes in the attributes argument. It makes
        /// ReadFile, WriteFile and DeviceIoControl calls that carry a NativeOverlapped return at
        /// once, and they finish later through the event.
        /// </summary>
        private const uint FILE_FLAG_OVERLAPPED = 0x40000000;

        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint FILE_SHARE_WRITE = 0x00000002;

        private const uint OPEN_EXISTING = 3;

        private const uint DIGCF_PRESENT = 0x00000002;
        private const uint DIGCF_DEVICEINTERFACE = 0x00000010;
        //WinBase.h
        private const long INVALID_HANDLE_VALUE = -1;
        //WinError.h
        private const int ERROR_SUCCESS = 0;
        /// <summary>
        /// Last Win32 error after an overlapped call that has started and not yet finished;
        /// WaitForOverlapped treats it as success.
        /// </summary>
        private const int ERROR_IO_PENDING = 997;

        //WinBase.h
        private const int WAIT_TIMEOUT = 0x00000102; // 258

        /// <summary>
        /// Interface class GUID passed to every SetupDiGetClassDevs and SetupDiEnumDeviceInterfaces
        /// call here, so only interfaces of this one class are ever listed.
        /// </summary>
        private Guid g_USBPrinterGUID = new Guid(0x28D78FAD, 0x5A12, 0x11D1, 0xAE, 0x5B, 0x00, 0x00, 0xF8, 0x03, 0xA8, 0xC2);

        private ZALDEFENLog mLog;
        /// <summary>
        /// The first two codes are sent by OpenPort, the vendor get and set codes by
        /// RealTimeCommandPort.
        /// </summary>
        private const uint IOCTL_USBPRINT_GET_1284_ID = 0x220034; //IOCTL_USBPRINT_GET_1284_ID
        private const uint IOCTL_USBPRINT_GET_LPT_STATUS = 0x220030;  //IOCTL_USBPRINT_GET_LPT_STATUS
        private const uint IOCTL_USBPRINT_VENDOR_GET_COMMAND = 0x22003C; //IOCTL_USBPRINT_VENDOR_GET_COMMAND
        private const uint IOCTL_USBPRINT_VENDOR_SET_COMMAND = 0x220038; //IOCTL_USBPRINT_VENDOR_SET_COMMAND

        /// <summary>
        /// Set only by GetUsbDeviceInformation, reset to NoDevice by the constructors and Fini.
        /// Send, receive and control transfers do I/O only when it is Printer.
        /// </summary>
        private UsbType mUsbType;
        /// <summary>
        /// IntPtr.Zero means closed. OpenPort refuses to run when it is non-zero, and every
        /// transfer method refuses when it is zero.
        /// </summary>
        private IntPtr mUsbPort;
        /// <summary>
        /// Path that OpenPort hands to CreateFile. It is filled by InitAsUsb and cleared by Fini.
        /// </summary>
        private string mUsbFullPath;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="Log">ログ出力</param>
        public ZALDEFENInterfaceUsb(ZALDEFENLog Log)
        {
            // Uses the caller's log object, so several interfaces can write to one log.
            mLog = Log;
            mUsbType = UsbType.NoDevice;
            mUsbFullPath = "";
            mUsbPort = IntPtr.Zero;
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="FolderPath">ログ出力フォルダ名</param>
        /// <param name="MaxLogFileCount">ログファイルの最大数</param>
        /// <param name="Level">記録するログレベル</param>
        public ZALDEFENInterfaceUsb(string FolderPath, int MaxLogFileCount, Level Level)
        {
            // Creates a log of its own under the given folder, with the given file count and
            // level.
            mLog = new ZALDEFENLog("ZALDEFENInterface_USB", FolderPath, MaxLogFileCount, Level);
            mUsbType = UsbType.NoDevice;
            mUsbFullPath = "";
            mUsbPort = IntPtr.Zero;
        }
        /// <summary>
        /// USB通信を終えたとき、接続しているポートを全てクローズする処理。
        /// using句と併用する。
        /// </summary>
        public void Dispose()
        {
            // Fini closes the handle and clears the path and type, so a using block leaves no open
            // port.
            Fini();
        }

        /// <summary>
        /// 接続されているUSBデバイスを一覧で表示する
        /// </summary>
        /// <param name="VendorId">Vendor ID</param>
        /// <returns>接続されているUSBデバイスのベンダーID、プロダクトID、フルパスを格納した集合版</returns>
        public List<UsbDeviceInformation> GetUsbDeviceList(int VendorId)
        {
            List<UsbDeviceInformation> Ret = new List<UsbDeviceInformation>();

            // Example: VendorId 0x1234 gives "vid_1234&pid_". Each path holding that text is
            // taken, whatever its product ID.
            string DevicePartName = String.Format("vid_{0:x4}&pid_", VendorId).ToLower();
            mLog.Verbose((uint)FuncNo.GetUsbDeviceList, Sign.Other, String.Format("DevicePartName: {0}", DevicePartName));

            // Runs once, with ClassId 0, so only the printer-class GUID is searched.
            for (int ClassId = 0; ClassId < 1; ClassId++)
            {
                Guid guid = g_USBPrinterGUID;

                // DIGCF_PRESENT limits the list to devices attached now, and DIGCF_DEVICEINTERFACE
                // makes the GUID an interface class rather than a setup class.
                IntPtr DevInfo = SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, (uint)(DIGCF_PRESENT | DIGCF_DEVICEINTERFACE));
                UInt32 idx = 0;
                SP_DEVICE_INTERFACE_DATA did = new SP_DEVICE_INTERFACE_DATA();
                did.Size = Marshal.SizeOf(did);
                // idx walks the interface list from 0 until the enumeration call returns false
                // past the last entry. did is reused and overwritten on each pass.
                for (; SetupDiEnumDeviceInterfaces(DevInfo, IntPtr.Zero, ref guid, idx, ref did); ++idx)
                {
                    uint required = 0;

                    //1回目はバッファーを取得しサイズを返して貰うだけ.エラーは無視.
                    SetupDiGetDeviceInterfaceDetail(DevInfo, ref did, IntPtr.Zero, 0, ref required, IntPtr.Zero);
                    uint ReqSize = required;
                    SP_DEVICE_INTERFACE_DETAIL_DATA ddd = new SP_DEVICE_INTERFACE_DETAIL_DATA();
                    // cbSize must equal the native fixed header size, 8 on 64-bit and 6 on 32-bit,
                    // not the size of this managed struct.
                    ddd.Size = (IntPtr.Size == 8) ? 8 : 6;
                    if (SetupDiGetDeviceInterfaceDetail(DevInfo, ref did, ref ddd, ReqSize, ref required, IntPtr.Zero))
                    {
                        // The pattern was lower-cased, and IndexOf here is case-sensitive, so the
                        // path text must carry the IDs in lower case to match.
                        if (ddd.DevicePath.IndexOf(DevicePartName) > 0)
                        {
                            UsbDeviceInformation BufUsbInfo = new UsbDeviceInformation();
                            BufUsbInfo.VendorId = VendorId;
                            // Takes the four hex digits after "pid_": a path holding "pid_00ab#"
                            // gives ProductId 0x00AB, which is 171.
                            BufUsbInfo.ProductId = int.Parse(ddd.DevicePath.Substring(ddd.DevicePath.IndexOf("pid_") + 4, 4), System.Globalization.NumberStyles.HexNumber);
                            BufUsbInfo.FullAddress = ddd.DevicePath;
                            mLog.Info((uint)FuncNo.GetUsbDeviceList, Sign.Other, String.Format("Found. VID=0x{0:X4}, PID={1:X4}, FullPath={2}", BufUsbInfo.VendorId, BufUsbInfo.ProductId, BufUsbInfo.FullAddress));
                            Ret.Add(BufUsbInfo);
                        }
                    }
                }
                // The list handle is released after the loop, whether or not anything matched.
                SetupDiDestroyDeviceInfoList(DevInfo);
            }

            mLog.Trace((uint)FuncNo.GetUsbDeviceList, Sign.ExtFuncEnd, String.Format("Ret={0}", Ret.Count));
            return Ret;
        }

        /// <summary>
        /// 接続したいUSBデバイスのベンダーIDやプロダクトIDから、
        /// 該当するUSBデバイスだけを一つ取り出して取得する
        /// </summary>
        /// <param name="VendorId">Vendor ID</param>
        /// <param name="ProductId">Product ID</param>
        /// <returns>該当のUSBデバイスの情報</returns>
        public UsbDeviceInformation GetUsbDevice(int VendorId, int ProductId, string SerialNumber = null, string PrinterSerialNumber = "")
        {
            // Lists every device of the vendor first, then narrows the list by product, optional
            // serial and optional printer serial.
            List<UsbDeviceInformation> UsbDeviceList = GetUsbDeviceList(VendorId);

            string DevicePartName;
            if (SerialNumber == null || SerialNumber.Length == 0)
            {
                // Example: VendorId 0x1234 and ProductId 0xAB give "vid_1234&pid_00ab#". The
                // trailing '#' requires the ID segment to end right after the product ID, so a
                // path with more text in that segment does not match.
                DevicePartName = String.Format("vid_{0:x4}&pid_{1:x4}#", VendorId, ProductId).ToLower();
            }
            else
            {
                DevicePartName = String.Format("vid_{0:x4}&pid_{1:x4}&{2}#", VendorId, ProductId, SerialNumber).ToLower();
            }
            mLog.Verbose((uint)FuncNo.GetUsbDevice, Sign.Other, String.Format("DevicePartName: {0}", DevicePartName));

            foreach (UsbDeviceInformation usbDevice in UsbDeviceList)
            {
                // The first device in list order that passes both checks is returned.
                if (usbDevice.FullAddress.IndexOf(DevicePartName) > -1)
                {
                    // With a PrinterSerialNumber, each candidate is opened and queried through
                    // GetSerialNumber, which ends with Fini and so clears any device set on this
                    // object earlier.
                    if( PrinterSerialNumber == null || PrinterSerialNumber == "" || GetSerialNumber(usbDevice.FullAddress).Equals(PrinterSerialNumber))
                    {
                        mLog.Trace((uint)FuncNo.GetUsbDevice, Sign.Other, String.Format("Found. VID=0x{0:X4}, PID={1:X4}, FullPath={2}", usbDevice.VendorId, usbDevice.ProductId, usbDevice.FullAddress));
                        return usbDevice;
                    }
                }
            }

            mLog.Trace((uint)FuncNo.GetUsbDevice, Sign.Other, "Not Found");
            // When nothing is found, the caller gets the IDs back with an empty FullAddress
            // instead of null.
            return new UsbDeviceInformation { VendorId = VendorId, ProductId = ProductId, FullAddress = "" };
        }

        /// <summary>
        /// USBチャネルに接続する情報をセットする
        /// </summary>
        /// <param name="VendorId">Vendor ID</param>
        /// <param name="ProductId">Product ID</param>
        /// <param name="SerialNumber">Serial Number</param>
        /// <returns>0x00000000：正常終了, 0x80000000以下：終了(戻りが負数の場合)、0x80000001以上：警告(戻りが正数の場合)　　</returns>
        public int InitAsUsb(int VendorId, int ProductId, string SerialNumber)
        {
            mLog.Trace((uint)FuncNo.InitAsUsb, Sign.ExtFuncStart, String.Format("VID=0x{0:X4}, PID=0x{1:D4}, SerialNumber={2}", VendorId, ProductId, SerialNumber));
            // Searches for a path matching the IDs and, on success, stores the path and device
            // type for OpenPort.
            int Ret = GetUsbDeviceInformation(VendorId, ProductId, SerialNumber);
            mLog.Trace((uint)FuncNo.InitAsUsb, Sign.ExtFuncEnd, String.Format("Ret={0}", Ret));
            return Ret;
        }
        /// <summary>
        /// USBチャネルに接続する情報をセットする
        /// </summary> 
        /// <param name="PortAddress">USBデバイスのフルパス</param>
        /// <returns>0x00000000：正常終了, 0x80000000以下：終了(戻りが負数の場合)、0x80000001以上：警告(戻りが正数の場合)　　</returns>
        public int InitAsUsb(string PortAddress)
        {
            mLog.Trace((uint)FuncNo.InitAsUsb, Sign.ExtFuncStart, String.Format("FullPath={0}", PortAddress));
            mUsbFullPath = PortAddress;
            // Reads the four hex digits after "vid_": a path holding "vid_1234&pid_5678" gives
            // VendorId 0x1234, which is 4660.
            int VendorId = int.Parse(mUsbFullPath.Substring(mUsbFullPath.IndexOf("vid_") + 4, 4), System.Globalization.NumberStyles.HexNumber);
            // The whole path is the match string, so ProductId 0 and the null serial are not used
            // in the search.
            int Ret = GetUsbDeviceInformation(VendorId, 0, null, PortAddress);
            mLog.Trace((uint)FuncNo.InitAsUsb, Sign.ExtFuncEnd, String.Format("Ret={0}", Ret));
            return Ret;
        }
        /// <summary>
        /// USB通信を終えたとき、接続しているポートをクローズする処理
        /// </summary>
        public void Fini()
        {
            // The handle is closed before the path and type are cleared, so the handle is released
            // first.
            ClosePort();
            mUsbFullPath = "";
            mUsbType = UsbType.NoDevice;
        }

        //----------------------------------------------------------
        //  I/Oポート制御関連
        //----------------------------------------------------------
        /// <summary>
        /// 他クラスからオープンを呼び出す処理
        /// </summary>
        /// <param name="Timeout">タイムアウト時間</param>
        /// <returns>0x00000000：正常終了, 0x80000000以下：終了(戻りが負数の場合)、0x80000001以上：警告(戻りが正数の場合)　　</returns>
        public int OpenPort(uint Timeout)
        {
            mLog.Trace((uint)FuncNo.Open, Sign.ExtFuncStart, String.Format("Timeout={0}[msec]", Timeout));
            //すでにオープンしている、オープンしている姿勢でオープンしようとした時 
            if (mUsbPort != IntPtr.Zero)
            {
                mLog.GenErr((uint)FuncNo.Open, Sign.SignGenError, String.Format("Ret={0}, Already Opened", ZaldefenIfRet.AlreadyOpenPort));
                return (int)ZaldefenIfRet.AlreadyOpenPort;
            }

            uint Access = GENERIC_READ | GENERIC_WRITE;
            uint Share = FILE_SHARE_READ | FILE_SHARE_WRITE;
            uint CreateMode = OPEN_EXISTING;
            uint Attr = FILE_FLAG_OVERLAPPED;            

            //CreateFile に失敗したとき
            mUsbPort = CreateFile(mUsbFullPath, Access, Share, 0, CreateMode, Attr, 0);
            // CreateFile reports failure with the all-ones handle (-1), not with zero.
            if (mUsbPort.ToInt64() == INVALID_HANDLE_VALUE)
            {
                mLog.CrtErr((uint)FuncNo.Open, Sign.SignCrtError, String.Format("Ret=0x{0:X8}, CreateFile Error", Marshal.GetLastWin32Error()));
                // Back to the zero handle that means closed.
                mUsbPort = IntPtr.Zero;
                return (int)ZaldefenIfRet.InternalError;
            }

            // Only the Printer kind is checked with the two queries. Other kinds get an open
            // handle with no query.
            if( mUsbType == UsbType.Printer )
            {
                byte[] Bufdata = new byte[256];
                UInt32 BytesReturned = 0;
                // The 1284 ID and the one status byte are not kept; both calls must succeed for
                // the open to succeed.
                if (!DeviceIoControl(mUsbPort, IOCTL_USBPRINT_GET_1284_ID, IntPtr.Zero, 0, Bufdata, 256, ref BytesReturned, IntPtr.Zero))
                {
                    mLog.CrtErr((uint)FuncNo.Open, Sign.SignCrtError, String.Format("Ret=0x{0:X8}, ioctl(1284ID) Error", Marshal.GetLastWin32Error()));
                    // ClosePort resets mUsbPort to zero, so a later OpenPort can try again.
                    ClosePort();
                    return (int)ZaldefenIfRet.InternalError;
                }
                byte[] Buflpt = new byte[1];
                if (!DeviceIoControl(mUsbPort, IOCTL_USBPRINT_GET_LPT_STATUS, IntPtr.Zero, 0, Buflpt, 1, ref BytesReturned, IntPtr.Zero))
                {
                    mLog.CrtErr((uint)FuncNo.Open, Sign.SignCrtError, String.Format("Ret=0x{0:X8}, ioctl(LPTStatus) Error", Marshal.GetLastWin32Error()));
                    ClosePort();
                    return (int)ZaldefenIfRet.InternalError;
                }
            }
            mLog.Trace((uint)FuncNo.Open, Sign.ExtFuncEnd, String.Format("Ret={0}", ZaldefenIfRet.NoError));
            return (int)ZaldefenIfRet.NoError;
        }

        /// <summary>
        /// 他クラスからクローズを呼び出す処理
        /// </summary>
        public void ClosePort()
        {
            if (mUsbPort != IntPtr.Zero)
            {
                CloseHandle(mUsbPort);
                mUsbPort = IntPtr.Zero;
                mLog.Trace((uint)FuncNo.Close, Sign.Other, "Close Port");
            }
        }

        /// <summary>
        /// 他クラスからポートを送出する
        /// </summary>
        /// <param name="SendData">送信データ</param>
        /// <param name="SendSize">送信データサイズ</param>
        /// <param name="Timeout">タイムアウト時間（ミリ秒）</param>
        /// <returns>
        /// 0x00000000：正常終了(送信済みデータサイズ)、…送信データサイズ
        /// 0x80000000以下：終了(戻りが負数の場合)　　　、…各種エラーコード
        ///   => 詳細はTecIfRetを参照してください。
        /// </returns>
        public int SendPort(byte[] SendData, uint SendSize, uint Timeout)
        {
            mLog.Trace((uint)FuncNo.Send, Sign.ExtFuncStart, String.Format("SendSize={0}, Timeout={1}[msec]", SendSize, Timeout));
            //オープンしていないとき
            if (mUsbPort == IntPtr.Zero)
            {
                mLog.GenErr((uint)FuncNo.Send, Sign.SignGenError, String.Format("Ret={0}, Not Opened Yet", ZaldefenIfRet.NotOpenPort));
                return (int)ZaldefenIfRet.NotOpenPort;
            }
            //データが無かったり,サイズが無かったりした時
            if (SendData == null || SendSize == 0)
            {
                mLog.Trace((uint)FuncNo.Send, Sign.ExtFuncEnd, String.Format("Ret={0}, SentDataSize=0", ZaldefenIfRet.NoError));
                return 0;
            }
            if( mUsbType == UsbType.Printer )
            {
                UInt32 wBytesTransffered = 0;

                //非同期IO用の設定をおこなう
                NativeOverlapped wOverlapped = new NativeOverlapped();

                // Pinned until the I/O has ended, so that no garbage collection moves the array.
                GCHandle wPinned = GCHandle.Alloc(SendData, GCHandleType.Pinned);
                // Manual-reset event, created unsignalled; the system signals it when the write
                // ends, and WaitForOverlapped waits on it.
                wOverlapped.EventHandle = CreateEvent(IntPtr.Zero, true, false, null);
                try
                {
                    // The return value is not read here; WaitForOverlapped judges the start of the
                    // write from the last Win32 error.
                    WriteFile(mUsbPort, SendData, SendSize, ref wBytesTransffered, ref wOverlapped);
                    return WaitForOverlapped(FuncNo.Send, "WriteFile", ref wOverlapped, Timeout);
                }
                finally
                {
                    // Runs only after WaitForOverlapped returns, which after a timeout is once the
                    // cancelled write has ended, so the event and the pinned array are released
                    // after the system is done with them.
                    CloseHandle(wOverlapped.EventHandle);
                    wPinned.Free();
                }
            }

            // Any kind other than Printer reaches this point and sends nothing.
            mLog.Warning((uint)FuncNo.Send, Sign.Other, "Currently, Printer Class supported");
            return (int)ZaldefenIfRet.UnsupportMethod;
        }

        /// <summary>
        /// 他クラスからに送信部分を指定して, ポートを送出する
        /// </summary>
        /// <param name="SendIndex">送信データの開始インデックス</param>
        /// <param name="SendData">送信データ</param>
        /// <param name="SendSize">送信データサイズ</param>
        /// <param name="Timeout">タイムアウト時間（ミリ秒）</param>
        /// <returns>
        /// 0x00000000：正常終了(送信済みデータサイズ)、…送信データサイズ
        /// 0x80000000以下：終了(戻りが負数の場合)　　　、…各種エラーコード
        ///   => 詳細はTecIfRetを参照してください。
        /// </returns>
        public int SendPort(byte[] SendData, uint SendIndex, uint SendSize, uint Timeout)
        {
            mLog.Trace((uint)FuncNo.Send, Sign.ExtFuncStart, String.Format("SendIndex={0}, SendSize={1}, Timeout={2}[msec]", SendIndex, SendSize, Timeout));
            //オープンしていないとき
            if (mUsbPort == IntPtr.Zero)
            {
                mLog.GenErr((uint)FuncNo.Send, Sign.SignGenError, String.Format("Ret={0}, Not Opened Yet", ZaldefenIfRet.NotOpenPort));
                return (int)ZaldefenIfRet.NotOpenPort;
            }
            //データが無かったり,サイズが無かったりした時
            if (SendData == null || SendSize == 0)
            {
                mLog.Trace((uint)FuncNo.Send, Sign.ExtFuncEnd, String.Format("Ret={0}, SentDataSize=0", ZaldefenIfRet.NoError));
                return 0;
            }

            // The slice is copied into a new array. Example: SendIndex 2 and SendSize 3 copy
            // SendData[2..4].
            byte[] SendDataOffset = new byte[SendSize];
            try
            {
                // When SendIndex plus SendSize runs past the end of SendData, Array.Copy throws,
                // and the method returns InternalError without sending.
                Array.Copy(SendData, SendIndex, SendDataOffset, 0, SendSize);
            }
            catch (Exception ex)
            {
                mLog.CrtErr((uint)FuncNo.Send, Sign.SignCrtError, String.Format("Array Exception: {0}(0x{1:X8}" , ex.Message, ex.HResult));
                return (int)ZaldefenIfRet.InternalError;
            }

            // The copied slice goes out through the other SendPort, so both overloads share one
            // overlapped write.
            return SendPort(SendDataOffset, SendSize, Timeout);
        }
        
        /// <summary>
        /// ポートを受信する
        /// </summary>
        /// <param name="ReceiveData">受信データ</param>
        /// <param name="Timeout">タイムアウト時間（ミリ秒）</param>
        /// <returns>
        /// 0x00000000：正常終了(受信済みデータサイズ)、…受信データサイズ
        /// 0x80000000以下：終了(戻りが負数の場合)　　　、…各種エラーコード
        ///   => 詳細はTecIfRetを参照してください。
        /// </returns>
        public int ReceivePort(ref byte[] ReceiveData, uint Timeout)
        {
            // The whole array is the read buffer, so its length is the most that can be read in
            // one call.
            int ReceiveSize = (ReceiveData == null ) ? 0 : ReceiveData.Length;
            mLog.Trace((uint)FuncNo.Receive, Sign.ExtFuncStart, String.Format("ReceiveSize={0}, Timeout={1}[msec]", ReceiveSize, Timeout));
            //オープンしていないとき
            if (mUsbPort == IntPtr.Zero)
            {
                mLog.GenErr((uint)FuncNo.Receive, Sign.SignGenError, String.Format("Ret={0}, Not Opened Yet", ZaldefenIfRet.NotOpenPort));
                return (int)ZaldefenIfRet.NotOpenPort;
            }
            //データが無かったり,サイズが無かったりした時
            if (ReceiveSize == 0)
            {
                mLog.Trace((uint)FuncNo.Receive, Sign.ExtFuncEnd, String.Format("Ret={0}, ReceivedDataSize=0", ZaldefenIfRet.NoError));
                return 0;
            }
            if( mUsbType == UsbType.Printer )
            {
                UInt32 wBytesTransffered = 0;

                //非同期IO用の設定をおこなう
                NativeOverlapped wOverlapped = new NativeOverlapped();

                // Pinned until the I/O has ended, so that no garbage collection moves the array.
                GCHandle wPinned = GCHandle.Alloc(ReceiveData, GCHandleType.Pinned);
                wOverlapped.EventHandle = CreateEvent(IntPtr.Zero, true, false, null);
                try
                {
                    // Reads up to the array length. The count returned by WaitForOverlapped can be
                    // smaller, and bytes past it keep their old contents.
                    ReadFile(mUsbPort, ReceiveData, (UInt32)ReceiveSize, ref wBytesTransffered, ref wOverlapped);
                    return WaitForOverlapped(FuncNo.Receive, "ReadFile", ref wOverlapped, Timeout);
                }
                finally
                {
                    CloseHandle(wOverlapped.EventHandle);
                    wPinned.Free();
                }
            }
            
            mLog.Warning((uint)FuncNo.Receive, Sign.Other, "Currently, Printer Class supported");
            return (int)ZaldefenIfRet.UnsupportMethod;
        }

        /// <summary>
        /// USBコントロール送受信処理
        /// </summary>
        /// <param name="RequestData">送信データ</param>
        /// <param name="RequestSize">送信データサイズ</param>
        /// <param name="ReturnData">結果</param>
        /// <param name="Timeout">タイムアウト</param>
        /// <returns>戻り値(転送データサイズ、またはエラーコード)</returns>
        public int RealTimeCommandPort(byte[] RequestData, uint RequestSize, ref byte[] ReturnData, uint Timeout)
        {
            // The length of ReturnData, not an explicit size, chooses between the get and set
            // requests below.
            int ReturnSize = (ReturnData == null ) ? 0 : ReturnData.Length;
            mLog.Trace((uint)FuncNo.RealTimeCommand, Sign.ExtFuncStart, String.Format("RequestSize={0}, ReturnSize={1}, Timeout={2}[msec]", RequestSize, ReturnSize, Timeout));
            //オープンしていないとき
            if (mUsbPort == IntPtr.Zero)
            {
                mLog.GenErr((uint)FuncNo.RealTimeCommand, Sign.SignGenError, String.Format("Ret={0}, Not Opened Yet", ZaldefenIfRet.NotOpenPort));
                return (int)ZaldefenIfRet.NotOpenPort;
            }
            //データが無かったり,サイズが無かったりした時
            if (RequestData == null || RequestSize == 0)
            {
                mLog.Trace((uint)FuncNo.RealTimeCommand, Sign.ExtFuncEnd, String.Format("Ret={0}, SentDataSize=0", ZaldefenIfRet.NoError));
                return 0;
            }
            if( mUsbType == UsbType.Printer )
            {
                UInt32 wBytesTransffered = 0;

                //非同期IO用の設定をおこなう
                NativeOverlapped wOverlapped = new NativeOverlapped();

                // Pinned until the I/O has ended, so that no garbage collection moves the array.
                GCHandle wPinned = GCHandle.Alloc(ReturnData, GCHandleType.Pinned);
                wOverlapped.EventHandle = CreateEvent(IntPtr.Zero, true, false, null);
                try
                {
                    // A non-empty ReturnData sends a vendor GET request with its reply written
                    // into ReturnData. An empty or null one sends a SET request with no output
                    // buffer.
                    if (ReturnSize > 0)
                    {
                        DeviceIoControl(mUsbPort, IOCTL_USBPRINT_VENDOR_GET_COMMAND, RequestData, (int)RequestSize, ReturnData, (int)ReturnSize, ref wBytesTransffered, ref wOverlapped);
                    }
                    else
                    {
                        DeviceIoControl(mUsbPort, IOCTL_USBPRINT_VENDOR_SET_COMMAND, RequestData, (int)RequestSize, null, 0, ref wBytesTransffered, ref wOverlapped);
                    }
                    return WaitForOverlapped(FuncNo.RealTimeCommand, "DeviceIoControl", ref wOverlapped, Timeout);
                }
                finally
                {
                    CloseHandle(wOverlapped.EventHandle);
                    wPinned.Free();
                }
            }

            mLog.Warning((uint)FuncNo.RealTimeCommand, Sign.Other, "Currently, Printer Class supported");
            return (int)ZaldefenIfRet.UnsupportMethod;
        }

        /// <summary>
        /// USBバルク送受信処理
        /// </summary>
        /// <param name="Transfer">TransferType:送信オンリー, TransferType:受信あり</param>
        /// <param name="SendData">送信データ</param>
        /// <param name="SendSize">送信データサイズ</param>
        /// <param name="ReceiveData">受信データ</param>
        /// <param name="Timeout">応答受信最大待ち時間（ミリ秒）</param>
        ///  <returns>　
        /// 0x00000000：正常終了(送信済みデータサイズ)、…送信データサイズ
        /// 0x80000000以下：終了(戻りが負数の場合)　　　、…各種エラーコード
        ///   => 詳細はTecIfRetを参照してください。
        /// </returns>
        public int Transfer(TransferType Transfer, byte[] SendData, uint SendSize, ref byte[] ReceiveData, uint Timeout)
        {
            // A null ReceiveData counts as size 0. ReceivePort then returns 0 without reading.
            int ReceiveSize = (ReceiveData == null ) ? 0 : ReceiveData.Length;
            mLog.Trace((uint)FuncNo.Transfer, Sign.ExtFuncStart, String.Format("TransferType={0}, SendSize={1}, ReceiveSize={2}, Timeout={3}[msec]",Transfer,SendSize,ReceiveSize,Timeout));
            // 通信種別不正の場合は、何もしない。
            if ((TransferType.UsbBulk != Transfer) && (TransferType.UsbControl != Transfer))
            {
                mLog.GenErr((uint)FuncNo.Transfer, Sign.SignGenError, String.Format("Ret={0}, Invalid TransferType={1}", ZaldefenIfRet.UnsupportMethod, Transfer));
                return (int)ZaldefenIfRet.UnsupportMethod;
            }
            int SendRet = 0;
            int RcvRet = 0;
            //--------------------------------------
            // オープン
            //--------------------------------------
            int Ret = OpenPort(Timeout);
            //--------------------------------------
            // 送信
            //--------------------------------------
            if (Ret == (int)ZaldefenIfRet.NoError)
            {
                // Bulk: send, then read only when the send returned a count rather than a negative
                // error.
                if (TransferType.UsbBulk == Transfer)
                {
                    SendRet = SendPort(SendData, SendSize, Timeout);
                    //--------------------------------------
                    // 受信
                    //--------------------------------------
                    if (SendRet >= (int)ZaldefenIfRet.NoError)
                    {
                        RcvRet = ReceivePort(ref ReceiveData, Timeout);
                    }
                }
                else
                {
                    // Control: Ret is overwritten with RealTimeCommandPort's byte count or error
                    // code.
                    Ret = RealTimeCommandPort(SendData, SendSize, ref ReceiveData, Timeout);
                }
            }
            //--------------------------------------
            // クローズ
            //--------------------------------------
            // A port the caller opened, which made OpenPort fail, stays open.
            if (Ret != (int)ZaldefenIfRet.AlreadyOpenPort)
            {
                ClosePort();
            }
            //--------------------------------------
            // 戻り値を返却する。
            //--------------------------------------
            string LogMessage = (TransferType.UsbBulk == Transfer)
                ? String.Format("Ret={0}, SentSize={1}, ReceivedSize={2}", Ret, SendRet, RcvRet)
                : String.Format("Ret={0}", Ret);
            mLog.Trace((uint)FuncNo.Transfer, Sign.ExtFuncEnd, LogMessage);
            // A failed send returns its error code. Otherwise, when either the send or the receive
            // count is non-zero, the receive count is returned and Ret is dropped. Example:
            // SendRet=10, RcvRet=0 returns 0. Otherwise Ret is returned, which in the control path
            // is RealTimeCommandPort's byte count or error code.
            if (SendRet != 0 || RcvRet != 0)
            {
                return (SendRet < 0) ? SendRet : RcvRet;
            }
            return Ret;
        }

        //----------------------------------------------------------
        // ここから下はプライベートメソッド
        //----------------------------------------------------------
        /// <summary>
        /// Waits out the overlapped I/O that ApiName (WriteFile, ReadFile or DeviceIoControl) has
        /// just started, and returns the bytes transferred or an error code. Called right after
        /// that call, before any other P/Invoke can overwrite the last error. On a timeout the I/O
        /// is cancelled and waited out before the caller frees the buffer and the event.
        /// </summary>
        private int WaitForOverlapped(FuncNo Func, string ApiName, ref NativeOverlapped Overlapped, uint Timeout)
        {
            // Receives the byte count from GetOverlappedResult below.
            UInt32 wBytesTransffered = 0;
            // ERROR_IO_PENDING means the I/O is still in flight, and ERROR_SUCCESS is accepted as
            // well. Any other code is a failure.
            int ResultCode = Marshal.GetLastWin32Error();
            if (ResultCode != ERROR_IO_PENDING && ResultCode != ERROR_SUCCESS)
            {
                mLog.CrtErr((uint)Func, Sign.SignCrtError, String.Format("Ret=0x{0:X8}, {1} Error", ResultCode, ApiName));
                return (int)ZaldefenIfRet.InternalError;
            }
            // Blocks for up to Timeout milliseconds. The value is passed straight to the API, so
            // 0xFFFFFFFF waits without limit.
            UInt32 r = WaitForSingleObject(Overlapped.EventHandle, Timeout);

            //通信が終わらなく指定した時間が経過した時
            if (r == WAIT_TIMEOUT)
            {
                // Whatever was moved before the cancel is discarded, and the caller gets only
                // TimeoutError.
                CancelIo(mUsbPort);
                GetOverlappedResult(mUsbPort, ref Overlapped, out wBytesTransffered, true);
                mLog.GenErr((uint)Func, Sign.SignGenError, ApiName + " Timeout");
                return (int)ZaldefenIfRet.TimeoutError;
            }
            // Any wait result other than a timeout reaches this point. With bWait false, an I/O
            // still running makes the call fail, and that failure becomes InternalError.
            if (GetOverlappedResult(mUsbPort, ref Overlapped, out wBytesTransffered, false) == false)
            {
                ResultCode = Marshal.GetLastWin32Error();
                mLog.CrtErr((uint)Func, Sign.SignCrtError, String.Format("Ret=0x{0:X8}, GetOverlappedResult Error", ResultCode));
                return (int)ZaldefenIfRet.InternalError;
            }
            mLog.Trace((uint)Func, Sign.ExtFuncEnd, String.Format("Ret={0}", wBytesTransffered));
            // The transfer count is the success result, so 0 is success with no bytes and negative
            // values are error codes.
            return (int)wBytesTransffered;
        }

        /// <summary>
        /// USBデバイスに関する情報を取得する
        /// </summary>
        /// <param name="VendorId">Vendor ID</param>
        /// <param name="ProductId">Product ID</param>
        /// <param name="SerialNumber">Serial Number</param>
        /// <param name="FullPath">デバイスのフルスパス</param> 
        /// <returns>0x00000000：正常終了, 0x80000000以下：終了(戻りが負数の場合)、0x80000001以上：警告(戻りが正数の場合)　　</returns>
        private int GetUsbDeviceInformation(int VendorId, int ProductId, string SerialNumber, string FullPath = null)
        {
            // With a full path, the path itself is the match string, and the ID-based pattern is
            // skipped.
            string DevicePartName = FullPath;
            if (FullPath == null)
            {
                if (SerialNumber == null || SerialNumber.Length == 0)
                {
                    DevicePartName = String.Format("vid_{0:x4}&pid_{1:x4}#", VendorId, ProductId).ToLower();
                }
                else
                {
                    DevicePartName = String.Format("vid_{0:x4}&pid_{1:x4}&{2}#", VendorId, ProductId, SerialNumber).ToLower();
                }
                mLog.Verbose((uint)FuncNo.GetUsbDeviceInfo, Sign.Other, String.Format("DevicePartName: {0}", DevicePartName));
            }

            for (int ClassId = 0; ClassId < 1; ClassId++)
            {
                Guid guid;
                guid = g_USBPrinterGUID;

                // Same enumeration as GetUsbDeviceList, but it stops at the first match and
                // records it instead of collecting all.
                IntPtr DevInfo = SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, (uint)(DIGCF_PRESENT | DIGCF_DEVICEINTERFACE));
                UInt32 idx = 0;
                SP_DEVICE_INTERFACE_DATA did = new SP_DEVICE_INTERFACE_DATA();
                did.Size = Marshal.SizeOf(did);
                for (; SetupDiEnumDeviceInterfaces(DevInfo, IntPtr.Zero, ref guid, idx, ref did); ++idx)
                {
                    uint required = 0;

                    //1回目はバッファーを取得しサイズを返して貰うだけ.エラーは無視.
                    SetupDiGetDeviceInterfaceDetail(DevInfo, ref did, IntPtr.Zero, 0, ref required, IntPtr.Zero);
                    uint ReqSize = required;
                    SP_DEVICE_INTERFACE_DETAIL_DATA ddd = new SP_DEVICE_INTERFACE_DETAIL_DATA();
                    ddd.Size = (IntPtr.Size == 8) ? 8 : 6;
                    if (SetupDiGetDeviceInterfaceDetail(DevInfo, ref did, ref ddd, ReqSize, ref required, IntPtr.Zero))
                    {
                        if (ddd.DevicePath.IndexOf(DevicePartName) > -1)
                        {
                            // ClassId is 0 on the only pass, so a match always sets Printer.
                            mUsbType = ClassId == 0 ? UsbType.Printer : 
                                            VendorId ==0x404 ? UsbType.NCRHID:
                                            VendorId ==0x4b3 ? UsbType.TGCSHID : UsbType.UnknwonHID;
                            // The path found by the system replaces whatever InitAsUsb stored
                            // before.
                            mUsbFullPath = ddd.DevicePath;
                            mLog.Trace((uint)FuncNo.GetUsbDeviceInfo, Sign.Other, String.Format("Found. UsbClass={0}, FullPath={1}", mUsbType, mUsbFullPath));
                            // The list is destroyed here, because the early return skips the call
                            // after the inner loop.
                            SetupDiDestroyDeviceInfoList(DevInfo);
                            return (int)ZaldefenIfRet.NoError;
                        }
                    }
                }
                SetupDiDestroyDeviceInfoList(DevInfo);
            }
            // When nothing matches, mUsbType keeps its previous value, and so does the path set by
            // InitAsUsb(string).
            mLog.GenErr((uint)FuncNo.GetUsbDeviceInfo, Sign.SignGenError, String.Format("Ret={0}, Not Connected", ZaldefenIfRet.NoConnectionDevice));
            return (int)ZaldefenIfRet.NoConnectionDevice;
        }

        private string GetSerialNumber(string UsbDevicePath)
        {
            // The reply is read into this 16-byte array, so at most 16 bytes come back.
            byte[] ReceivedData = new byte[16];
            int Result = 0;

            // InitAsUsb overwrites mUsbFullPath and mUsbType with this device's values.
            if (InitAsUsb(UsbDevicePath) >= 0)
            {
                if (OpenPort(1000) >= 0)
                {
                    // Four-byte request sent to the device; its reply is read into ReceivedData
                    // below.
                    byte[] ReadSerialNumber = new byte[] { 0x1D, 0x49, 0x40, 0x23 };
                    if(SendPort(ReadSerialNumber, 4 ,500) >= 0)
                    {
                        // Pause between the write and the read, giving the device time to prepare
                        // its reply.
                        Thread.Sleep(100);
                        Result = ReceivePort(ref ReceivedData, 500);
                    }
                }
            }
            // Runs on every path, including failures, so the port is closed and the path and type
            // are cleared before returning.
            Fini();
            Thread.Sleep(100);
            // Result stays 0 when InitAsUsb, OpenPort or SendPort fails, so this branch still runs
            // on the untouched buffer.
            if (Result >= 0)
            {
                // Byte 0 is skipped and bytes 1 to 11 are decoded as ASCII, with trailing NUL
                // characters trimmed. Example: a reply with 8 characters at bytes 1 to 8 and zeros
                // after them yields those 8 characters.
                return Encoding.ASCII.GetString(ReceivedData, 1, 11).TrimEnd('\0');
            }

            return "";
        }

        /// <summary>
        /// The device kind held in mUsbType; only Printer allows data transfer.
        /// </summary>
        private enum UsbType
        {
            NoDevice = 0x00,//なし
            Printer = 0x01,          //プリンタクラス。LPT経由。
            NCRHID,                 //NCRデバイスHIDクラス(0x0404のベンダー)
            TGCSHID,                //TGCSデバイスHIDクラス(0x04B3のベンダー)
            UnknwonHID              //その他HIDクラス
        };
    }
}
