using System;

using System.Collections.Generic;
using EvveNex;

namespace ValviRia
{
    /// <summary>
    /// Wraps one serial port with stored line settings. The port object exists only between a
    /// successful OpenPort and ClosePort, so a null mSerialPort means closed.
    /// </summary>
    internal class ZALDEFENInterfaceSerial : IDisposable
    {
        private readonly EvveNex.ZALDEFENLog mLog;

        private System.IO.Ports.SerialPort mSerialPort;
        private string mPortNumber;
        private BaudRate mBaudRate;
        private DataBits mDataBits;
        private System.IO.Ports.Parity mParity;
        private System.IO.Ports.StopBits mStopBits;
        private System.IO.Ports.Handshake mFlowControl;

        #region Constructor

        /// <summary>
        /// Creates its own rotating log in FolderPath. The line settings start at 115200 bps, 8
        /// data bits, no parity, one stop bit and no flow control until InitAsSerial changes them.
        /// </summary>
        public ZALDEFENInterfaceSerial(string FolderPath, int MaxLogFileCount, EvveNex.Level Level)
        {
            this.mLog = new EvveNex.ZALDEFENLog("ZALDEFENInterface_Serial", FolderPath, MaxLogFileCount, Level);

            this.mSerialPort = (System.IO.Ports.SerialPort)null;
            this.mPortNumber = "";
            this.mBaudRate = BaudRate.B115200;
            this.mDataBits = DataBits.Bit8;
            this.mParity = System.IO.Ports.Parity.None;
            this.mStopBits = System.IO.Ports.StopBits.One;
            this.mFlowControl = System.IO.Ports.Handshake.None;
        }

        /// <summary>
        /// Shares a log the caller already owns. Dispose does not close that log.
        /// </summary>
        public ZALDEFENInterfaceSerial(EvveNex.ZALDEFENLog Log)
        {
            this.mLog = Log;

            this.mSerialPort = (System.IO.Ports.SerialPort)null;
            this.mPortNumber = "";
            this.mBaudRate = BaudRate.B115200;
            this.mDataBits = DataBits.Bit8;
            this.mParity = System.IO.Ports.Parity.None;
            this.mStopBits = System.IO.Ports.StopBits.One;
            this.mFlowControl = System.IO.Ports.Handshake.None;
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            // Closes any open port and clears the port name, so the object needs InitAsSerial
            // before another OpenPort.
            this.Fini();
        }

        #endregion

        #region Public Method

        #region Get Existing Serial Port

        /// <summary>
        /// Returns an empty list rather than null when the system reports no ports.
        /// </summary>
        public List<string> GetExistingSerialPortList()
        {
            this.mLog.Trace(906, Sign.ExtFuncStart, "Start");

            string[] PortNames = System.IO.Ports.SerialPort.GetPortNames();
            if (PortNames == null || PortNames.Length == 0)
            {
                this.mLog.Trace(906, Sign.ExtFuncEnd, string.Format("Found: 0"));
                return (new List<string>());
            }
            else
            {
                this.mLog.Trace(906, Sign.ExtFuncStart, string.Format("Fount: {0}", PortNames.Length));

                List<string> Ports = new List<string>();

                for (int idx = 0; idx < PortNames.Length; idx++)
                {
                    // Keeps only names that start with COM in any letter case and have at least
                    // one character after it. Other device names are dropped, so the count logged
                    // above can exceed the number returned.
                    if (System.Text.RegularExpressions.Regex.IsMatch(PortNames[idx], "^[Cc][Oo][Mm].+$"))
                    {
                        Ports.Add(PortNames[idx]);
                    }
                }

                return Ports;
            }
        }

        #endregion

        #region Initialize As Serial

        /// <summary>
        /// Only stores the settings and always returns 0. Nothing is checked here, so a bad port
        /// name or setting first fails in OpenPort. Changes take effect on the next open, not on a
        /// port that is already open.
        /// </summary>
        public int InitAsSerial(string PortNumber, BaudRate BaudRate, DataBits DataBits, System.IO.Ports.Parity Parity, System.IO.Ports.StopBits StopBits, System.IO.Ports.Handshake FlowControl)
        {
            this.mLog.Trace(911, Sign.ExtFuncStart, string.Format("Port({0} - {1}bps), DataBit={2}, Parity={3}, StopBit={4}, Flow={5}", PortNumber, BaudRate, DataBits, Parity, StopBits, FlowControl));

            this.mPortNumber = PortNumber;
            this.mBaudRate = BaudRate;
            this.mDataBits = DataBits;
            this.mParity = Parity;
            this.mStopBits = StopBits;
            this.mFlowControl = FlowControl;

            this.mLog.Trace(911, Sign.ExtFuncEnd, string.Format("Ret={0}", ZaldefenIfRet.NoError));
            return 0;
        }

        #endregion

        #region Finalize

        public void Fini()
        {
            this.ClosePort();
            this.mPortNumber = "";
        }

        #endregion

        #region Open or Close Port

        /// <summary>
        /// Timeout is only logged and is not applied to the open. A second open without a close is
        /// refused rather than reopening.
        /// </summary>
        public int OpenPort(uint Timeout)
        {
            this.mLog.Trace(916, Sign.ExtFuncStart, string.Format("Timeout={0}[msec]", Timeout));

            if (this.mSerialPort != null)
            {
                this.mLog.GenErr(916, Sign.SignGenError, string.Format("Ret={0}, Already Opened", ZaldefenIfRet.AlreadyOpenPort));
                return (int)ZaldefenIfRet.AlreadyOpenPort;
            }

            try
            {
                this.mSerialPort = new System.IO.Ports.SerialPort(this.mPortNumber, (int)this.mBaudRate, this.mParity);
                this.mSerialPort.DataBits = (int)this.mDataBits;
                this.mSerialPort.StopBits = this.mStopBits;
                this.mSerialPort.Handshake = this.mFlowControl;
                // Raises DTR once the port opens.
                this.mSerialPort.DtrEnable = true;

                this.mSerialPort.Open();

                this.mLog.Trace(916, Sign.ExtFuncEnd, string.Format("Ret={0}", ZaldefenIfRet.NoError));
                return 0;
            }
            catch (Exception e)
            {
                this.mLog.CrtErr(916, Sign.SignCrtError, string.Format("OpenPort Error: {0}", e.Message));
                // Clears the half-built port object so a later OpenPort is not refused as already
                // opened.
                this.ClosePort();
                return (int)ZaldefenIfRet.InternalError;
            }
        }

        public void ClosePort()
        {
            if (this.mSerialPort != null)
            {
                this.mSerialPort.Close();
                this.mSerialPort = null;

                this.mLog.Trace(917, Sign.Other, "Close Port");
            }
        }

        #endregion

        #region ZALDEFEN Interface Level

        /// <summary>
        /// Returns the byte count on success and a negative-style error code otherwise. A null
        /// array or zero size counts as success with 0 bytes sent.
        /// </summary>
        public int SendPort(byte[] SendData, uint SendSize, uint Timeout)
        {
            this.mLog.Trace(918, Sign.ExtFuncStart, string.Format("SendSize={0}, Timeout={1}[msec]", SendSize, Timeout));

            if (this.mSerialPort == null)
            {
                this.mLog.GenErr(918, Sign.SignGenError, string.Format("Ret={0}, Not Opened Yet", ZaldefenIfRet.NotOpenPort));
                return (int)ZaldefenIfRet.NotOpenPort;
            }

            if (SendData == null || SendSize == 0)
            {
                this.mLog.Trace(918, Sign.ExtFuncEnd, string.Format("Ret={0}, SentDataSize=0", ZaldefenIfRet.NoError));
                return 0;
            }

            try
            {
                this.mSerialPort.WriteTimeout = (int)Timeout;
                uint wUnitSize = 4096;
                // Rounds up to whole 4096-byte blocks. For example, 10000 bytes gives 2 + 1 = 3
                // blocks.
                uint wLoopCntMax = SendSize / wUnitSize + (uint)((0 < (SendSize % wUnitSize)) ? 1 : 0);
                for (uint wLoopCnt = 0; wLoopCnt < wLoopCntMax; wLoopCnt++)
                {
                    // Each block is full size except the last. With 10000 bytes the sizes are
                    // 4096, 4096 and 1808.
                    uint wSize = ((SendSize - (wLoopCnt * wUnitSize)) > wUnitSize) ? wUnitSize : (SendSize - (wLoopCnt * wUnitSize));
                    this.mLog.Info(918, Sign.Other, string.Format("<{0:D4}>: Sending {1} / {2}", wLoopCnt, (wLoopCnt * wUnitSize) + wSize, SendSize));
                    // SendSize must not exceed SendData.Length. Otherwise Write throws on the last
                    // block and the call reports ConnectExceptionError after the earlier blocks
                    // have already gone out.
                    this.mSerialPort.Write(SendData, (int)(wLoopCnt * wUnitSize), (int)wSize);
                }
                // The bytes still queued in the output buffer after the last Write go out first.
                this.WaitUntilSent(Timeout);

                this.mLog.Trace(918, Sign.ExtFuncEnd, string.Format("Ret={0}", SendSize));
                // A SendSize above int.MaxValue would be cast to a negative value here and read as
                // a failure by callers that test for 0 or more.
                return (int)SendSize;
            }
            catch (Exception e)
            {
                this.mLog.CrtErr(918, Sign.SignCrtError, string.Format("SendPort Error: {0}", e.Message));
                return (int)ZaldefenIfRet.InternalError;
            }
        }

        /// <summary>
        /// Waits until the bytes still queued in the output buffer have gone out. Past the timeout
        /// it throws, as a Write does, so the send is reported as failed.
        /// </summary>
        private void WaitUntilSent(uint Timeout)
        {
            System.Diagnostics.Stopwatch wWatch = System.Diagnostics.Stopwatch.StartNew();
            while (0 < this.mSerialPort.BytesToWrite)
            {
                if (Timeout < wWatch.ElapsedMilliseconds)
                {
                    throw new TimeoutException("The output buffer was not sent in time");
                }
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Same as the other SendPort, but starts at SendIndex in the array. SendIndex + SendSize
        /// must stay within SendData.
        /// </summary>
        public int SendPort(byte[] SendData, uint SendIndex, uint SendSize, uint Timeout)
        {
            this.mLog.Trace(918, Sign.ExtFuncStart, string.Format("SendIndex={0}, SendSize={1}, Timeout={2}[msec]", SendIndex, SendSize, Timeout));

            if (this.mSerialPort == null)
            {
                this.mLog.GenErr(918, Sign.SignGenError, string.Format("Ret={0}, Not Opened Yet", ZaldefenIfRet.NotOpenPort));
                return (int)ZaldefenIfRet.NotOpenPort;
            }

            if (SendData == null || SendSize == 0)
            {
                this.mLog.Trace(918, Sign.ExtFuncEnd, string.Format("Ret={0}, SentDataSize=0", ZaldefenIfRet.NoError));
                return 0;
            }

            try
            {
                this.mSerialPort.WriteTimeout = (int)Timeout;
                uint wUnitSize = 4096;
                uint wLoopCntMax = SendSize / wUnitSize + (uint)((0 < (SendSize % wUnitSize)) ? 1 : 0);
                for (uint wLoopCnt = 0; wLoopCnt < wLoopCntMax; wLoopCnt++)
                {
                    uint wSize = ((SendSize - (wLoopCnt * wUnitSize)) > wUnitSize) ? wUnitSize : (SendSize - (wLoopCnt * wUnitSize));
                    this.mLog.Info(918, Sign.Other, string.Format("<{0:D4}>: Sending {1} / {2}", wLoopCnt, (wLoopCnt * wUnitSize) + wSize, SendSize));
                    this.mSerialPort.Write(SendData, (int)(SendIndex + (wLoopCnt * wUnitSize)), (int)wSize);
                }
                this.WaitUntilSent(Timeout);

                this.mLog.Trace(918, Sign.ExtFuncEnd, string.Format("Ret={0}", SendSize));
                return (int)SendSize;
            }
            catch (Exception e)
            {
                this.mLog.CrtErr(918, Sign.SignCrtError, string.Format("SendPort Error: {0}", e.Message));
                return (int)ZaldefenIfRet.InternalError;
            }
        }

        /// <summary>
        /// Reads into the caller's existing array and never resizes it. The array length is the
        /// most bytes that can be read.
        /// </summary>
        public int ReceivePort(ref byte[] ReceiveData, uint Timeout)
        {
            int wReceiveSize = (ReceiveData == null) ? 0 : ReceiveData.Length;
            this.mLog.Trace(919, Sign.ExtFuncStart, string.Format("ReceiveSize={0}, Timeout={1}[msec]", wReceiveSize, Timeout));

            if (this.mSerialPort == null)
            {
                this.mLog.GenErr(919, Sign.SignGenError, string.Format("Ret={0}, Not Opened Yet", ZaldefenIfRet.NotOpenPort));
                return (int)ZaldefenIfRet.NotOpenPort;
            }

            if (wReceiveSize == 0)
            {
                this.mLog.Trace(919, Sign.ExtFuncEnd, string.Format("Ret={0}, ReceivedDataSize=0", ZaldefenIfRet.NoError));
                return 0;
            }

            try
            {
                this.mSerialPort.ReadTimeout = (int)Timeout;
                // One Read can return fewer bytes than requested, as soon as any arrive. A timeout
                // with no data raises an exception, so it comes back as ConnectExceptionError, not
                // 0.
                int wReadSize = this.mSerialPort.Read(ReceiveData, 0, wReceiveSize);
                this.mLog.Trace(919, Sign.ExtFuncEnd, string.Format("Ret={0}", wReadSize));

                return wReadSize;
            }
            catch (Exception e)
            {
                this.mLog.CrtErr(919, Sign.SignCrtError, string.Format("ReadPort Error: {0}", e.Message));
                return (int)ZaldefenIfRet.InternalError;
            }
        }

        /// <summary>
        /// Expects the port to be open already. The receive runs only if the send did not fail, and
        /// the same timeout is used for each step. The result is the bytes read, or the first error
        /// code.
        /// </summary>
        public int RealTimeCommandPort(byte[] RequestData, uint RequestSize, ref byte[] ReturnData, uint Timeout)
        {
            int wReturnSize = (ReturnData == null) ? 0 : ReturnData.Length;
            this.mLog.Trace(920, Sign.ExtFuncStart, string.Format("RequestSize={0}, ReturnSize={1}, Timeout={2}[msec]", RequestSize, wReturnSize, Timeout));

            int wRet = 0;

            wRet = this.SendPort(RequestData, RequestSize, Timeout);
            if (0 <= wRet)
            {
                wRet = this.ReceivePort(ref ReturnData, Timeout);
            }

            this.mLog.Trace(920, Sign.ExtFuncEnd, string.Format("Ret={0}", wRet));

            return wRet;
        }

        #endregion

        #endregion

        #region Transfer

        #region ZALDEFEN Interface Level

        /// <summary>
        /// Opens, sends, receives once and then closes, even if opening failed, but leaves a port
        /// the caller opened. Only SerialAll is accepted. If the open or send fails, its error code
        /// is returned.
        /// </summary>
        public int Transfer(TransferType Transfer, byte[] SendData, uint SendSize, ref byte[] ReceiveData, uint Timeout)
        {
            int wReceiveSize = (ReceiveData == null) ? 0 : ReceiveData.Length;
            this.mLog.Trace(915, Sign.ExtFuncStart, string.Format("TransferType={0}, SendSize={1}, ReceiveSize={2}, Timeout={3}[msec]", Transfer, SendSize, wReceiveSize, Timeout));

            if (Transfer != TransferType.SerialAll)
            {
                this.mLog.GenErr(915, Sign.SignGenError, string.Format("Ret={0}, Invalid TransferType={1}", ZaldefenIfRet.UnsupportMethod, Transfer));
                return (int)ZaldefenIfRet.UnsupportMethod;
            }

            int wSentSize = 0;
            int wReceivedSize = 0;

            // An already open port makes OpenPort fail, so the exchange is skipped and that port,
            // the caller's, is left open.
            int wOpenRet = this.OpenPort(Timeout);
            if (wOpenRet == (int)ZaldefenIfRet.NoError)
            {
                wSentSize = this.SendPort(SendData, SendSize, Timeout);
                if (0 <= wSentSize)
                {
                    wReceivedSize = this.ReceivePort(ref ReceiveData, Timeout);
                }
            }
            if (wOpenRet != (int)ZaldefenIfRet.AlreadyOpenPort)
            {
                this.ClosePort();
            }

            this.mLog.Trace(915, Sign.ExtFuncEnd, string.Format("SentSize={0}, ReceivedSize={1}", wSentSize, wReceivedSize));
            return (wOpenRet != (int)ZaldefenIfRet.NoError) ? wOpenRet : ((wSentSize < 0) ? wSentSize : wReceivedSize);
        }
        #endregion

        #endregion
    }
}
