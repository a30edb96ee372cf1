using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Drawing.Printing;

using EvveNex;

namespace ValviRia
{
    /// <summary>
    /// Class for supporting the original printer driver library
    /// </summary>
    class ZALDEFENInterfaceWindowsDriver
    {
        // Return value from VCOM API
        private enum WpdApiReturns
        {
            DRV_SUCCESS = 0,
            DRV_ERR_INVALID_DRIVER_VERSION,
            DRV_ERR_INVALID_FIRMWARE_VERSION,
            DRV_ERR_CONNECTION_ALREADY_OPENED,
            DRV_ERR_PRINTER_OFFLINE,
            DRV_ERR_CANNOT_SEND_DATA,
            DRV_ERR_INVALID_RESPONSE,
            DRV_ERR_CONNECTION_TIMEOUT,
            DRV_ERR_CONNECTION_NOT_OPENED,
            DRV_ERR_INVALID_PARAMETER,
            DRV_ERR_NO_CALLBACK_FUNCTION,
            DRV_ERR_PRINTING_ALREADY_IN_PROGRESS,
            DRV_ERR_NO_PAPER,
            DRV_ERR_FILE_NOT_FOUND,
            DRV_ERR_INVALID_FILE_FORMAT,
            DRV_ERR_NO_DATA_TO_PURGE,
            DRV_ERR_INTERNAL,
            DRV_ERR_PRINTING_NOT_START,
            DRV_ERR_PRINTING_NOT_FINISH,
            DRV_ERR_TRANSPORTING_NOT_START,
            DRV_ERR_TRANSPORTING_NOT_FINISH,
            DRV_ERR_CUT_NOT_START,
            DRV_ERR_CUT_NOT_FINISH,
            DRV_FAILURE,
            DRV_ERR_NOT_INSTALLED,
            DRV_ERR_SPOOL_SUSPEND,
            DRV_ERR_COVER_OPEN,
            DRV_ERR_UNDER_PAPER_FEEDING,
            DRV_ERR_PRINTING_STOPPED,
            DRV_ERR_UNDER_SELFTEST,
            DRV_ERR_PAPER_END,
            DRV_ERR_CG_BROKEN,
            DRV_ERR_CUTTER_ERROR,
            DRV_ERR_UNRECOVERABLE_ERROR,
            DRV_ERR_PAPER_JAM_TRANSPORT,
            DRV_ERR_PAPER_JAM_TOF,
            DRV_ERR_PAPER_JAM_EXIT,
            DRV_ERR_RETRACT_BIN_FULL,
            DRV_ERR_HARDWARE_ERROR,
            DRV_ERR_THERMAL_HEAD_TEMPERATURE,
            DRV_ERR_PRINTER_CANNOT_OPEN,
            DRV_ERR_EMPTY_FW_TRACE,
            DRV_ERR_CANNOT_LOAD_DLL,
            DRV_ERR_FEEDER_NOT_INSTALLED,
            DRV_ERR_FEEDER_CANNOT_SELECT,
            DRV_ERR_FEEDERCHANGE_NOT_START,
            DRV_ERR_FEEDERCHANGE_NOT_FINISH,
            DRV_ERR_PAPER_JAM_DUALFEEDER,
            DRV_ERR_UNABLE_LOAD_FEEDER1,
            DRV_ERR_UNABLE_LOAD_FEEDER2,
            DRV_ERR_FEEDER_ALREADY_SELECTED
        }

        // API Definition
        [DllImport("TPPIComm.dll", EntryPoint = "TPPIOpen")]
        private static extern int TPPIOpen(
            [MarshalAs(UnmanagedType.LPWStr)] string PrinterName,
            ref IntPtr Handle);

        [DllImport("TPPIComm.dll", EntryPoint = "TPPIClose")]
        private static extern int TPPIClose(
            IntPtr hHandle);

        [DllImport("TPPIComm.dll", EntryPoint = "TPPITxRx")]
        private static extern int TPPITxRx(
            IntPtr hHandle,
            UInt32 dwTxLen,
            byte[] lpbTxBuff,
            ref UInt32 lpdwRxLen,
            byte[] lpbRxBuff,
            UInt32 dwTimeout);

        [DllImport("TPPIComm.dll", EntryPoint = "TPPICtrlTxRx")]
        private static extern int TPPICtrlTxRx(
            IntPtr hHandle,
            UInt32 dwTxLen,
            byte[] lpbTxBuff,
            ref UInt32 lpdwRxLen,
            byte[] lpbRxBuff,
            UInt32 dwTimeout);

        #region Private
        private ZALDEFENLog mLog;

        /// <summary>
        /// Printer handle.
        /// </summary>
        private IntPtr mWpdHandle;

        /// <summary>
        /// Printer name.
        /// </summary>
        private string mPrinterName;

        /// <summary>
        /// Convert API result to string.
        /// </summary>
        private string ConvertApiResultToString(int Result)
        {
            // Enum.ToObject does not validate, so a result outside the declared range becomes an
            // unnamed value and ToString prints the bare number, e.g. "99(99)".
            WpdApiReturns ConvertResult = (WpdApiReturns)Enum.ToObject(typeof(WpdApiReturns), Result);

            // Logged as "NAME(code)", for example "DRV_ERR_NO_PAPER(12)".
            return string.Format("{0}({1})", ConvertResult.ToString(), Result);
        }

        #endregion

        /// <summary>
        /// Writes a trace log when you call the constructor.
        /// </summary>
        /// <param name="FolderPath">Log file folder path</param>
        /// <param name="MaxLogFileCount">Specify max log file count</param>
        /// <param name="Level">Log level</param>
        public ZALDEFENInterfaceWindowsDriver(string FolderPath, int MaxLogFileCount, Level Level)
        {
            // This instance creates its own log, while the other constructor shares the caller's
            // log.
            mLog = new ZALDEFENLog("ZALDEFENInterface_PrinterDriver", FolderPath, MaxLogFileCount, Level);
            // A zero handle is the "not open" marker used by OpenPort, ClosePort, SendPort and
            // Transfer.
            mWpdHandle = IntPtr.Zero;
            mPrinterName = "";
        }

        /// <summary>
        /// Writes a trace log when you call the constructor.
        /// </summary>
        /// <param name="Log">Instance of log controller class</param>
        public ZALDEFENInterfaceWindowsDriver(ZALDEFENLog Log)
        {
            // The log instance is shared with the caller and is not created here.
            mLog = Log;
            mWpdHandle = IntPtr.Zero;
            mPrinterName = "";
        }

        /// <summary>
        /// Writes a trace log when you call the destructor.
        /// Call Fini method.
        /// </summary>
        public void Dispose()
        {
            // Closes any open handle and clears the printer name, so the instance must be
            // initialized again before reuse.
            Fini();
        }

        /// <summary>
        /// Get installed printer name list. 
        /// </summary>
        public List<string> GetInstalledPrinterNameList()
        {
            List<string> PrinterNameList = new List<string>();
            // The list comes from the Windows spooler's installed printers; pass one of these
            // names to InitAsWindowsDriver.
            foreach (string PrinterName in PrinterSettings.InstalledPrinters)
            {
                PrinterNameList.Add(PrinterName);
            }
            return PrinterNameList;
        }

        /// <summary>
        /// Initialize as Windows driver.
        /// Call GetInstalledPrinterNameList method to get printer name.
        /// You are required to specify printer name.
        /// </summary>
        /// <param name="PrinterName">Printer name</param>
        public int InitAsWindowsDriver(string PrinterName)
        {
            // The printer name is stored even if the DLL check below fails.
            mLog.Trace((uint)FuncNo.InitAsWindowsDriver, Sign.ExtFuncStart, $"Start: {PrinterName}");

            // Set printer name.
            mPrinterName = PrinterName;

            // Calling TPPIClose with a zero handle only probes that TPPIComm.dll can be loaded and
            // the entry point resolved; its return value is ignored. A missing DLL surfaces here
            // as an exception instead of failing later in OpenPort.
            try
            {
                // Port open check
                TPPIClose(IntPtr.Zero);
            }
            catch (Exception Ex)
            {
                mLog.Trace((uint)FuncNo.InitAsWindowsDriver, Sign.SignGenError, $"DLL File is not exist. ErrorMessage: {Ex.Message}");
                // A missing DLL is reported as UnsupportMethod, not ServiceProblem.
                return (int)ZaldefenIfRet.UnsupportMethod;
            }

            mLog.Trace((uint)FuncNo.InitAsWindowsDriver, Sign.SignGenError, $"Ret={ZaldefenIfRet.NoError}");

            return (int)ZaldefenIfRet.NoError;
        }

        /// <summary>
        /// Reject parameter settings. 
        /// </summary>
        public void Fini()
        {
            // The handle is closed before the name is cleared; the port is not reopened
            // afterwards.
            ClosePort();
            mPrinterName = "";
        }

        /// <summary>
        /// Open printer port.
        /// </summary>
        public int OpenPort(uint Timeout)
        {
            mLog.Trace((uint)FuncNo.Open, Sign.ExtFuncStart, $"Timeout={Timeout}[msec]");

            // A second open without a close is refused, so the existing handle is never
            // overwritten and leaked.
            if (mWpdHandle != IntPtr.Zero)
            {
                mLog.GenErr((uint)FuncNo.Open, Sign.SignGenError, $"Ret={ZaldefenIfRet.AlreadyOpenPort}, Already Opened");
                return (int)ZaldefenIfRet.AlreadyOpenPort;
            }

            // The handle is passed by reference, so the DLL writes the new handle straight into
            // mWpdHandle.
            int iRet = TPPIOpen(mPrinterName, ref mWpdHandle);
            mLog.Trace((uint)FuncNo.Open, Sign.SignGenError, $"TPPIOpen: {ConvertApiResultToString(iRet)}");

            if (iRet == (int)WpdApiReturns.DRV_SUCCESS)
            {
                mLog.Trace((uint)FuncNo.Open, Sign.SignGenError, $"Ret={ZaldefenIfRet.NoError}");
                return (int)ZaldefenIfRet.NoError;
            }

            mLog.Trace((uint)FuncNo.Open, Sign.SignGenError, $"Ret={ZaldefenIfRet.ServiceProblem}");
            // Every nonzero driver result collapses to ServiceProblem; the specific code appears
            // only in the log line above.
            return (int)ZaldefenIfRet.ServiceProblem;
        }

        /// <summary>
        /// Close printer port.
        /// </summary>
        public void ClosePort()
        {
            if (mWpdHandle != IntPtr.Zero)
            {
                // Port closing
                int iRet = TPPIClose(mWpdHandle);
                // The result is only logged; the handle is cleared whether or not the close
                // succeeded.
                mLog.Trace((uint)FuncNo.Close, Sign.Other, $"TPPIClose: {ConvertApiResultToString(iRet)}");

                // Reject port handle.
                mWpdHandle = IntPtr.Zero;
                mLog.Trace((uint)FuncNo.Close, Sign.Other, "Close Port");
            }
        }

        /// <summary>
        /// Transmission.
        /// Transmit maximum buffer size is 4096 bytes.
        /// </summary>
        public int SendPort(byte[] SendData, uint SendSize, uint Timeout)
        {
            mLog.Trace((uint)FuncNo.Send, Sign.ExtFuncStart, $"SendSize={SendSize}, Timeout={Timeout}[msec]");

            // This check runs before the empty-data check, so an empty send on a closed port
            // returns NotOpenPort, not success.
            if (mWpdHandle == IntPtr.Zero)
            {
                mLog.GenErr((uint)FuncNo.Send, Sign.SignGenError, $"Ret={ZaldefenIfRet.NotOpenPort}, Not Opened Yet");
                return (int)ZaldefenIfRet.NotOpenPort;
            }

            if (SendData == null || SendSize == 0)
            {
                // This is a successful return because transmission is 0 byte.
                mLog.Trace((uint)FuncNo.Send, Sign.SignGenError, $"Ret={ZaldefenIfRet.NoError}, SentDataSize=0");
                return (int)ZaldefenIfRet.NoError;
            }

            UInt32 iRecvLen = 0;

            // With no receive buffer and a receive length of 0, this call transmits only.
            int iRet = TPPITxRx(
                mWpdHandle,
                SendSize,
                SendData,
                ref iRecvLen,
                null,
                Timeout);
            mLog.Trace((uint)FuncNo.Send, Sign.Other, $"TPPITxRx: {ConvertApiResultToString(iRet)}");

            if (iRet == (int)WpdApiReturns.DRV_SUCCESS)
            {
                mLog.Trace((uint)FuncNo.Send, Sign.SignGenError, $"Ret={SendSize}");
                // On success the requested size is returned, not a count reported by the driver,
                // so positive results are byte counts and negative results are ZaldefenIfRet codes.
                return (int)SendSize;
            }

            mLog.Trace((uint)FuncNo.Send, Sign.SignGenError, $"Ret={ZaldefenIfRet.ServiceProblem}");
            return (int)ZaldefenIfRet.ServiceProblem;
        }

        /// <summary>
        /// Transmission.
        /// Transmit maximum buffer size is 4096 bytes.
        /// </summary>
        public int SendPort(byte[] SendData, uint SendIndex, uint SendSize, uint Timeout)
        {
            // The bytes are copied into a new array starting at SendIndex. SendIndex + SendSize
            // must not exceed SendData.Length, and SendData must not be null when SendSize is
            // greater than 0.
            byte[] Send = new byte[SendSize];

            for(int i = 0; i < SendSize; ++i)
            {
                Send[i] = SendData[i + SendIndex];
            }
            return SendPort(Send, SendSize, Timeout);
        }

        /// <summary>
        /// Receive is not supported.
        /// Please use Transfer method.
        /// </summary>
        public int ReceivePort(ref byte[] ReceiveData, uint Timeout)
        {
            mLog.GenErr((uint)FuncNo.Receive, Sign.SignGenError, $"Please use Transfer method instead of Receive");
            return (int)ZaldefenIfRet.UnsupportMethod;
        }

        /// <summary>
        /// Control transmission (Send/Receive).
        /// Transmit maximum buffer size is 4096 bytes.
        /// </summary>
        public int RealTimeCommandPort(
            byte[] RequestData,
            uint RequestSize,
            ref byte[] ReturnData,
            uint Timeout)
        {
            // The driver receives the capacity of ReturnData and overwrites it with the number of
            // bytes actually returned.
            uint iReturnLength = (uint)(ReturnData == null ? 0 : ReturnData.Length);

            mLog.Trace((uint)FuncNo.RealTimeCommand, Sign.ExtFuncStart, $"RequestSize={RequestSize}, ReturnSize={iReturnLength}, Timeout={Timeout}[msec]");

            if (mWpdHandle == IntPtr.Zero)
            {
                mLog.GenErr((uint)FuncNo.RealTimeCommand, Sign.SignGenError, $"Ret={ZaldefenIfRet.NotOpenPort}, Not Opened Yet");
                return (int)ZaldefenIfRet.NotOpenPort;
            }

            // This check runs before the control call, so an empty request never reaches the
            // driver.
            if (RequestData == null || RequestSize == 0)
            {
                // This is a successful return because transmission is 0 byte.
                mLog.Trace((uint)FuncNo.RealTimeCommand, Sign.SignGenError, $"Ret={ZaldefenIfRet.NoError}, SentDataSize=0");
                return (int)ZaldefenIfRet.NoError;
            }

            int iRet = TPPICtrlTxRx(
                mWpdHandle,
                RequestSize,
                RequestData,
                ref iReturnLength,
                ReturnData,
                Timeout);
            mLog.Trace((uint)FuncNo.RealTimeCommand, Sign.Other, $"TPPICtrlTxRx: {ConvertApiResultToString(iRet)}");

            if (iRet == (int)WpdApiReturns.DRV_SUCCESS)
            {
                mLog.Trace((uint)FuncNo.RealTimeCommand, Sign.SignGenError, $"Ret={iReturnLength}");
                // Returns the received byte count, which can be 0, so a 0 here means success with
                // no reply.
                return (int)iReturnLength;
            }

            mLog.Trace((uint)FuncNo.RealTimeCommand, Sign.SignGenError, $"Ret={ZaldefenIfRet.ServiceProblem}");
            return (int)ZaldefenIfRet.ServiceProblem;
        }

        /// <summary>
        /// Transfer method.
        /// Transmit maximum buffer size is 4096 bytes.
        /// </summary>
        public int Transfer(
            TransferType Transfer,
            byte[] SendData,
            uint SendSize,
            ref byte[] ReceiveData,
            uint Timeout)
        {
            int iReceiveLength = (ReceiveData == null) ? 0 : ReceiveData.Length;

            mLog.Trace((uint)FuncNo.Transfer, Sign.ExtFuncStart, $"TransferType={Transfer}, SendSize={SendSize}, ReceiveSize={iReceiveLength}, Timeout={Timeout}[msec]");

            // Only the four Windows driver transfer types are accepted; any other type is rejected
            // without touching the port.
            if (Transfer != TransferType.WindowsDriverForManual &&
                Transfer != TransferType.WindowsDriverForManualCtrl &&
                Transfer != TransferType.WindowsDriverForOneTime &&
                Transfer != TransferType.WindowsDriverForOneTimeCtrl)
            {
                mLog.GenErr((uint)FuncNo.Transfer, Sign.SignGenError, $"Ret={ZaldefenIfRet.UnsupportMethod}, Invalid TransferType={Transfer}");
                return (int)ZaldefenIfRet.UnsupportMethod;
            }

            int iRet = (int)ZaldefenIfRet.NoError;
            int iOpenRet = (int)ZaldefenIfRet.NoError;
            UInt32 iRecvLen = (UInt32)iReceiveLength;

            // One-time types open and close the port around the call, so they fail with
            // AlreadyOpenPort if a manual open is still active, and leave that handle open.
            if ((Transfer == TransferType.WindowsDriverForOneTime) ||
                (Transfer == TransferType.WindowsDriverForOneTimeCtrl))
            {
                // Port open
                iRet = iOpenRet = OpenPort(Timeout);
            }
            else
            {
                // Manual types need the port to have been opened with OpenPort beforehand.
                if (mWpdHandle == IntPtr.Zero)
                {
                    iRet = (int)ZaldefenIfRet.NotOpenPort;
                }
            }

            if (iRet == (int)ZaldefenIfRet.NoError)
            {
                // Only the non-Ctrl types use TPPITxRx. A driver error becomes ServiceProblem, as
                // in SendPort, so that it can't be read as a received byte count.
                if ((Transfer == TransferType.WindowsDriverForManual) ||
                    (Transfer == TransferType.WindowsDriverForOneTime))
                {
                    iRet = TPPITxRx(
                        mWpdHandle, 
                        SendSize, 
                        SendData, 
                        ref iRecvLen,
                        ReceiveData, 
                        Timeout);
                    mLog.Trace((uint)FuncNo.Transfer, Sign.Other, $"TPPITxRx: {ConvertApiResultToString(iRet)}");
                    if (iRet != (int)WpdApiReturns.DRV_SUCCESS)
                    {
                        iRet = (int)ZaldefenIfRet.ServiceProblem;
                    }
                }
            }

            // Ctrl types go through RealTimeCommandPort, which returns a byte count on success.
            // iRecvLen is cleared first, so that count (0 included) is what is returned.
            if (iRet == (int)ZaldefenIfRet.NoError)
            {
                if ((Transfer == TransferType.WindowsDriverForManualCtrl) ||
                    (Transfer == TransferType.WindowsDriverForOneTimeCtrl))
                {
                    // After this call, iRet can be a positive length, so the return expression
                    // below passes that length through unchanged.
                    iRecvLen = 0;
                    iRet = RealTimeCommandPort(SendData, SendSize, ref ReceiveData, Timeout);
                }
            }

            // For one-time types the port is closed even when the open or the transfer failed;
            // ClosePort does nothing if no handle was obtained. A handle the caller opened stays.
            if (((Transfer == TransferType.WindowsDriverForOneTime) ||
                (Transfer == TransferType.WindowsDriverForOneTimeCtrl)) &&
                (iOpenRet != (int)ZaldefenIfRet.AlreadyOpenPort))
            {
                // Port close
                ClosePort();
            }

            mLog.Trace((uint)FuncNo.Transfer, Sign.SignGenError, $"Ret={iRet}, transfered={iRecvLen}");

            // For TPPITxRx, iRecvLen starts as the buffer capacity. If the driver does not
            // overwrite it, success returns the capacity; with a null ReceiveData, success returns
            // 0.
            return (iRet == 0 && iRecvLen != 0) ? (int)iRecvLen : iRet;
        }
    }
}
