using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using BaseWindowSystem;
using EvveNex;
using ValviRia;

namespace JaldeRio.FirmwareDownload.Printer
{
    /// <summary>
    /// Firmware download to one printer model: the files it takes and the steps that send an
    /// inspected file through the interface (start, one block a step, end)
    /// </summary>
    internal class FirmwareLimitation
    {
        // GS ( U pL pH fn ...: fn 30 start online, 33 start in IPL mode (file type, sectors),
        // 31 one block of the file, 32 end (CRC1, CRC2), after which the printer reboots.
        public static readonly byte[] DownloadStartCommand = { 0x1D, 0x28, 0x55, 0x03, 0x00, 0x30 };
        public static readonly byte[] DownloadIPLStartCommand = { 0x1D, 0x28, 0x55, 0x03, 0x00, 0x33 };
        public static readonly byte[] DownloadBlockHeader = { 0x1D, 0x28, 0x55 };
        public static readonly byte[] DownloadEndCommand = { 0x1D, 0x28, 0x55, 0x03, 0x00, 0x32 };
        /// <summary>GS I @ V type: "_" and the firmware's 5 version characters, then NUL</summary>
        public static readonly byte[] FirmwareVersionCommand = { 0x1D, 0x49, 0x40, 0x56 };
        public static readonly byte[] SerialNumberCommand = { 0x1D, 0x49, 0x40, 0x23 };
        /// <summary>DLE EOT 2: error status, bits 5 and 6 an error that stops printing</summary>
        public static readonly byte[] ErrorStatusCommand = { 0x10, 0x04, 0x02 };
        private const byte gErrorBits = 0x60;
        public const int BlockSize = 4096;
        /// <summary>How long the printer may take to answer again after a file's end command (ms)</summary>
        public static int RebootTimeout = 60000;
        private const int gRebootPollInterval = 1000;

        private readonly PrinterType mType;
        protected ZALDEFENLog mLog;

        public FirmwareLimitation(ZALDEFENLog Log, PrinterType Type)
        {
            mLog = Log;
            mType = Type;
        }

        /// <summary>
        /// Files for this model; an IPL file only in IPL mode (not online)
        /// </summary>
        public bool IsSupport(bool IsOnlineDownload, FirmwareInformation FileInfo)
        {
            return (FileInfo.TargetType == mType) && !(IsOnlineDownload && FileInfo.FirmwareType == FirmwareFileType.IPL);
        }

        /// <summary>
        /// Steps of DownloadProcedure: the start, one a block, the end
        /// </summary>
        public int GetOneTimeCount(bool IsOnlineDownload, FirmwareInformation FileInfo, PrinterInformation PrinterInfo)
        {
            return 2 + (int)((ZALDEFENFile.Size(FileInfo.FilePath) + BlockSize - 1) / BlockSize);
        }

        /// <summary>
        /// The last step waits for the printer to come back from the reboot that follows the end
        /// command, so the next file reaches it
        /// </summary>
        public void DownloadProcedure(bool IsOnlineDownload, FirmwareInformation FileInfo, PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, int Step)
        {
            mLog.Trace((uint)FuncNo.DownloadProcedure, Sign.ExtFuncStart, FileInfo.Name + " Step=" + Step);
            byte[] command;
            long size = ZALDEFENFile.Size(FileInfo.FilePath);
            bool isLastStep = (Step == GetOneTimeCount(IsOnlineDownload, FileInfo, PrinterInfo) - 1);
            if (Step == 0)
            {
                command = (IsOnlineDownload ? DownloadStartCommand : DownloadIPLStartCommand).Concat(new[] { (byte)FileInfo.FirmwareType, (byte)FileInfo.Sector }).ToArray();
            }
            else if (!isLastStep)
            {
                int index = (Step - 1) * BlockSize;
                int length = (int)Math.Min(BlockSize, size - index);
                int parameters = length + 1;
                command = DownloadBlockHeader.Concat(new[] { (byte)parameters, (byte)(parameters >> 8), (byte)0x31 })
                    .Concat(ZALDEFENFile.ReadBinary(FileInfo.FilePath, index, length)).ToArray();
            }
            else
            {
                command = DownloadEndCommand.Concat(new[] { FileInfo.CRC1, FileInfo.CRC2 }).ToArray();
            }

            int sent = -1;
            if (InitAsXXXOpenPort(PrinterInfo, ZaldefenIf))
                sent = ZaldefenIf.SendPort(command, (uint)command.Length, 10000);
            ZaldefenIf.Fini();
            if (sent != command.Length)
            {
                mLog.CrtErr((uint)FuncNo.DownloadProcedure, Sign.SignCrtError, "Send failed at step " + Step);
                throw new Exception("Download failed: " + FileInfo.Name);
            }
            if (isLastStep)
                WaitToRebootPrinter(PrinterInfo, ZaldefenIf);
            mLog.Trace((uint)FuncNo.DownloadProcedure, Sign.ExtFuncEnd, "Sent=" + sent);
        }

        private void WaitToRebootPrinter(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf)
        {
            mLog.Trace((uint)FuncNo.WaitToRebootPrinter, Sign.ExtFuncStart, "Timeout=" + RebootTimeout);
            Stopwatch watch = Stopwatch.StartNew();
            bool isAnswered = false;
            while (!isAnswered && watch.ElapsedMilliseconds < RebootTimeout)
            {
                Thread.Sleep(gRebootPollInterval);
                isAnswered = InitAsXXXOpenPort(PrinterInfo, ZaldefenIf) && CheckIsMainFWMode(PrinterInfo, ZaldefenIf);
                ZaldefenIf.Fini();
            }
            if (!isAnswered)
            {
                mLog.CrtErr((uint)FuncNo.WaitToRebootPrinter, Sign.SignCrtError, "No answer after the reboot");
                throw new Exception("The printer did not answer after the reboot");
            }
            mLog.Trace((uint)FuncNo.WaitToRebootPrinter, Sign.ExtFuncEnd, "Waited=" + watch.ElapsedMilliseconds + "[msec]");
        }

        public bool InitAsXXXOpenPort(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf)
        {
            return (PrinterInfo.InitAsXXXX(ZaldefenIf) >= 0) && (ZaldefenIf.OpenPort(1000) >= 0);
        }

        /// <summary>
        /// Any answer to the printer's status request means the main firmware runs
        /// </summary>
        public bool CheckIsMainFWMode(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf)
        {
            return PrinterInfo.CheckIsMainFWMode(ZaldefenIf);
        }

        public bool CheckIsInErrorState(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf)
        {
            byte[] status = new byte[1];
            int size = -1;
            if (InitAsXXXOpenPort(PrinterInfo, ZaldefenIf))
                size = ZaldefenIf.RealTimeCommandPort(ErrorStatusCommand, (uint)ErrorStatusCommand.Length, ref status, 1000);
            ZaldefenIf.Fini();
            return (size > 0) && ((status[0] & gErrorBits) != 0);
        }

        /// <summary>
        /// Sends the TCP port password (1D 54 05 password 00)
        /// </summary>
        /// <returns>bytes sent; 0 or less on failure</returns>
        public int TCPAuthentification(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, string AuthPassword)
        {
            return PrinterInfo.SendTcpAuthentication(ZaldefenIf, AuthPassword);
        }

        private string Query(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, byte[] Command, int Length)
        {
            byte[] reply = new byte[Length + 2];
            int size = -1;
            if (InitAsXXXOpenPort(PrinterInfo, ZaldefenIf) && ZaldefenIf.SendPort(Command, (uint)Command.Length, 1000) >= 0)
                size = ZaldefenIf.ReceivePort(ref reply, 1000);
            ZaldefenIf.Fini();
            return (size == reply.Length) ? Encoding.ASCII.GetString(reply, 1, Length) : "";
        }

        /// <summary>
        /// "V" and the 5 version characters, in the form InspectFirmwareFile gives a file;
        /// empty when the printer doesn't answer
        /// </summary>
        public string GetCurrentFWVersion(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, FirmwareFileType FWType)
        {
            string version = Query(PrinterInfo, ZaldefenIf, FirmwareVersionCommand.Concat(new[] { (byte)FWType }).ToArray(), 5);
            return (version == "") ? "" : "V" + version;
        }

        public string GetPrinterSerialNumber(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf)
        {
            return Query(PrinterInfo, ZaldefenIf, SerialNumberCommand, 11);
        }
    }

    /// <summary>
    /// TRST-P1X
    /// </summary>
    internal class ClaraLimitation : FirmwareLimitation
    {
        public ClaraLimitation(ZALDEFENLog Log) : base(Log, PrinterType.Clara)
        {
        }
    }

    /// <summary>
    /// TRST-P2X
    /// </summary>
    internal class AmyLimitation : FirmwareLimitation
    {
        public AmyLimitation(ZALDEFENLog Log) : base(Log, PrinterType.Amy)
        {
        }
    }

    /// <summary>
    /// LOP-3X; its files are inspected as TRST-P2X files
    /// </summary>
    internal class VegasLimitation : FirmwareLimitation
    {
        public VegasLimitation(ZALDEFENLog Log) : base(Log, PrinterType.Vegas)
        {
        }
    }
}
