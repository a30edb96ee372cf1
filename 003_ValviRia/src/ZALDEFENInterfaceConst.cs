namespace ValviRia
{
    /// <summary>
    /// Specify return value type in ZALDEFEN_IF library.
    /// </summary>
    public enum ZaldefenIfRet
    {
        /// <summary>
        /// No error.
        /// </summary>
        NoError = 0,

        /// <summary>
        /// Please use another interface.
        /// </summary>
        UseOtherInterface = -1,

        /// <summary>
        /// No connection device.
        /// </summary>
        NoConnectionDevice = -2,

        /// <summary>
        /// Not initialization.
        /// </summary>
        NotInitialization = -3,

        /// <summary>
        /// Not open port.
        /// </summary>
        NotOpenPort = -4,

        /// <summary>
        /// Already open port.
        /// </summary>
        AlreadyOpenPort = -5,

        /// <summary>
        /// Timeout error.
        /// </summary>
        TimeoutError = -6,

        /// <summary>
        /// UnsupportMethod.
        /// </summary>
        UnsupportMethod = -7,

        /// <summary>
        /// Service problem.
        /// </summary>
        ServiceProblem = -8,

        /// <summary>
        /// Internal error.
        /// </summary>
        InternalError = -9
    }

    /// <summary>
    /// Specify interface type in ZALDEFEN_IF library.
    /// </summary>
    public enum TransferType
    {
        /// <summary>
        /// Bulk In/Out transfer type of USB communication
        /// </summary>
        UsbBulk = 0,

        /// <summary>
        /// Control IN/OUT transfer type of USB communication
        /// </summary>
        UsbControl = 1,

        /// <summary>
        /// Simultaneous transmission either by receive or transmission type of the serial communication
        /// </summary>
        SerialAll = 2,

        /// <summary>
        /// TCP transmission type of the ethernet communication
        /// </summary>
        EthernetTcp = 3,

        /// <summary>
        /// UDP transmission type of the ethernet communication
        /// </summary>
        EthernetUdp = 4,

        /// <summary>
        /// Transmition type of the file output
        /// </summary>
        /// <remarks>It support only Transfer method.</remarks>
        FileAll = 5,

        /// <summary>
        /// Transmission type one time only of the Windows driver communication
        /// </summary>
        WindowsDriverForOneTime = 6,

        /// <summary>
        /// Control transmission type one time only of the Windows driver communication
        /// </summary>
        WindowsDriverForOneTimeCtrl = 7,

        /// <summary>
        /// Transmission type manually specify of the Windows driver communication
        /// </summary>
        WindowsDriverForManual = 8,

        /// <summary>
        /// Control transmission type manually specify of the Windows driver communication
        /// </summary>
        WindowsDriverForManualCtrl = 9
    }

    /// <summary>
    /// Specify serial communication parameter BaudRate
    /// </summary>
    public enum BaudRate
    {
        /// <summary>
        /// Baud rate 115200bps
        /// </summary>
        B115200 = 115200,

        /// <summary>
        /// Baud rate 57600bps
        /// </summary>
        B57600 = 57600,

        /// <summary>
        /// Baud rate 38400bps
        /// </summary>
        B38400 = 38400,

        /// <summary>
        /// Baud rate 19200bps
        /// </summary>
        B19200 = 19200,

        /// <summary>
        /// Baud rate 9600bps
        /// </summary>
        B9600 = 9600
    }

    /// <summary>
    /// Specify serial communication parameter DataBits.
    /// </summary>
    public enum DataBits
    {
        /// <summary>
        /// DataBits 8 bit
        /// </summary>
        Bit8 = 8,

        /// <summary>
        /// DataBits 7 bit
        /// </summary>
        Bit7 = 7
    }

    /// <summary>
    /// Specify write file format
    /// </summary>
    public enum FileFormat
    {
        /// <summary>
        /// Text file format
        /// </summary>
        Text = 0,

        /// <summary>
        /// Binary file format
        /// </summary>
        Binary = 1
    }

    /// <summary>
    /// Specify function number
    /// </summary>
    enum FuncNo
    {
        /// <summary>
        /// ZALDEFENInterface
        /// </summary>
        Constructor = 900,

        /// <summary>
        /// ~ZALDEFENInterface
        /// </summary>
        Destructor,

        /// <summary>
        /// GetUsbDevice
        /// </summary>
        GetUsbDevice,

        /// <summary>
        /// GetUsbDeviceList
        /// </summary>
        GetUsbDeviceList,

        /// <summary>
        /// GetEthernetDevice
        /// </summary>
        GetEthernetDevice,

        /// <summary>
        /// GetEthernetDeviceList
        /// </summary>
        GetEthernetDeviceList,

        /// <summary>
        /// GetExistingSerialPort
        /// </summary>
        GetExistingSerialPort,

        /// <summary>
        /// ConfirmHttpBasicAuthentication
        /// </summary>
        ConfirmHttpBasicAuthentication,

        /// <summary>
        /// InitAsUsb
        /// </summary>
        InitAsUsb,

        /// <summary>
        /// InitAsEthernet
        /// </summary>
        InitAsEthernet,

        /// <summary>
        /// InitAsParallel
        /// </summary>
        InitAsParallel,

        /// <summary>
        /// InitAsSerial
        /// </summary>
        InitAsSerial,

        /// <summary>
        /// InitAsFile
        /// </summary>
        InitAsFile,

        /// <summary>
        /// InitAsWindowsDriver
        /// </summary>
        InitAsWindowsDriver,

        /// <summary>
        /// Fini
        /// </summary>
        Fini,

        /// <summary>
        /// Transfer
        /// </summary>
        Transfer,

        /// <summary>
        /// Open
        /// </summary>
        Open,

        /// <summary>
        /// Close
        /// </summary>
        Close,

        /// <summary>
        /// Send
        /// </summary>
        Send,

        /// <summary>
        /// Receive
        /// </summary>
        Receive,

        /// <summary>
        /// RealTimeCommand
        /// </summary>
        RealTimeCommand,

        /// <summary>
        /// GetUsbDeviceInfo
        /// </summary>
        GetUsbDeviceInfo = 950
    }
}
