using System;
using System.Runtime.InteropServices;
using BaseWindowSystem;
using EvveNex;
using ValviRia;
using JaldeRio.FirmwareDownload;
using JaldeRio.ImageDownload;

namespace JaldeRio.CUI
{
    /// <summary>
    /// Execution Parameters
    /// </summary>
    public struct ExecutionParameter
    {
        /// <summary>
        /// Is Silent Mode
        /// </summary>
        public Boolean IsSilentMode { get; set; }
    }

    /// <summary>
    /// Console Mode of the Flash Utility: runs the firmware or logo job of a job file
    /// </summary>
    class ConsoleMode
    {
        ZALDEFENLog mLog;
        ZALDEFENInterface mZaldefenIf;
        string[] mArguments;
        bool mIsSilent;

        const uint mATTACH_PARENT_PROCESS = 0xffffffff;
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool AttachConsole(uint dwProcessId);

        public ConsoleMode(string[] Arguments, ZALDEFENLog Log, ZALDEFENInterface ZaldefenIf)
        {
            mLog = Log;
            mZaldefenIf = ZaldefenIf;
            mArguments = Arguments;
        }

        private void Show(string Message)
        {
            if (!mIsSilent)
                Console.WriteLine(Message);
        }

        /// <summary>
        /// Entry Point of Console Mode
        /// </summary>
        /// <returns>ExitCode</returns>
        public int Execute()
        {
            // The parent's console exists only on Windows.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                AttachConsole(mATTACH_PARENT_PROCESS);
            // The whole argument list is traced before anything is checked.
            mLog.Trace((uint)FuncNo.Execute, Sign.ExtFuncStart, string.Join(" ", mArguments));

            // Only the first argument is read, as the job file path.
            string FilePath = mArguments[0];
            if (!ZALDEFENFile.IsExist(FilePath))
            {
                Console.WriteLine("No File: " + FilePath);
                return (int)ExitCode.OperationNotPermitted;
            }

            FlashConsoleInformation ConsoleInformation = new FlashConsoleInformation(mZaldefenIf, mLog);
            ExecutionParameter ExecParam = new ExecutionParameter();
            try
            {
                // ExecParam is passed by ref, so the catch sees any silent flag Parse set before
                // it threw.
                ConsoleInformation.Parse(FilePath, ref ExecParam);
            }
            catch (Exception Exc)
            {
                mLog.GenErr((uint)FuncNo.Execute, Sign.SignGenError, Exc.Message);
                if (!ExecParam.IsSilentMode)
                    Console.WriteLine("Invalid job file: " + Exc.Message);
                return (int)ExitCode.InvalidSettingXML;
            }
            // Show prints until this line. Messages before it use Console directly.
            mIsSilent = ExecParam.IsSilentMode;

            if (ConsoleInformation.PrinterList.Count == 0)
            {
                Show("No printer found. It may due to undetected USB devices.");
                return (int)ExitCode.InvalidSettingXML;
            }

            int Result = (int)ExitCode.Success;
            // Printers run in list order. The first non-success result stops the remaining
            // printers and becomes the exit code.
            foreach (PrinterInformation Printer in ConsoleInformation.PrinterList)
            {
                Result = (ConsoleInformation.DLType == FlashConsoleInformation.DownloadType.Firmware)
                    ? ExecuteFirmwareDownload(ConsoleInformation, Printer)
                    : ExecuteLogoDownload(ConsoleInformation, Printer);
                if (Result != (int)ExitCode.Success)
                    break;
            }
            mLog.Trace((uint)FuncNo.Execute, Sign.ExtFuncEnd, "Result=" + Result);
            return Result;
        }

        /// <summary>
        /// Sends every listed firmware file to one printer. Skipped files leave the result at
        /// Success.
        /// </summary>
        private int ExecuteFirmwareDownload(FlashConsoleInformation ConsoleInformation, PrinterInformation Printer)
        {
            // Files that are missing or fail the inspection are left out of the list.
            if (ConsoleInformation.FirmwareDownloadList.Count == 0)
            {
                Show("No valid firmware file");
                return (int)ExitCode.IncorrectPathFormat;
            }

            FirmwareDownload.Limitation Limit = new FirmwareDownload.Limitation(mLog);
            if (Printer.Interface == PrinterInterface.Ethernet)
                Limit.TCPAuthentification(Printer, mZaldefenIf, Printer.EthernetInterface.TCPAuthentificationPassword);
            // A printer in error state is refused before any file is sent.
            if (Limit.CheckIsInErrorState(Printer, mZaldefenIf))
            {
                Show("Printer is in error state");
                return (int)ExitCode.OperationNotPermitted;
            }

            foreach (FirmwareInformation File in ConsoleInformation.FirmwareDownloadList)
            {
                // Unsupported files and versions already present are skipped, so a job that skips
                // every file still returns Success.
                if (!Limit.IsSupport(File.IsOnlineDownload, File, Printer))
                {
                    Show("Not supported for this printer: " + File.Name);
                    continue;
                }
                // IsForceSameFWDownload sends a file even when the printer reports the same
                // version.
                if (!File.IsForceSameFWDownload && Limit.GetCurrentFWVersion(Printer, mZaldefenIf, File.FirmwareType).Equals(File.Version))
                {
                    Show("Same firmware already in the printer: " + File.Name + " " + File.Version);
                    continue;
                }

                Show("Download: " + File.Name + " " + File.Version);
                try
                {
                    // The download runs in Count steps numbered from 0. A throw in any step ends
                    // the whole job, and later files and printers are not sent.
                    int Count = Limit.GetOneTimeCount(File.IsOnlineDownload, File, Printer);
                    for (int Step = 0; Step < Count; Step++)
                        Limit.DownloadProcedure(File.IsOnlineDownload, File, Printer, mZaldefenIf, Step);
                }
                catch (Exception Exc)
                {
                    mLog.CrtErr((uint)FuncNo.ExecuteFirmwareDownload, Sign.SignCrtError, Exc.Message);
                    Show(Exc.Message);
                    return (int)ExitCode.CommunicationError;
                }

                // The message is sent only after every step of that file succeeded.
                if (File.IsPrintDownloadMessage)
                    Limit.SendString(Printer, mZaldefenIf, File.Type + " " + File.Version + " (" + File.Date + ") downloaded\n\n\n");
            }
            return (int)ExitCode.Success;
        }

        /// <summary>
        /// Logo jobs: download (a ready command, or an image converted as the job says), print,
        /// delete and watermark
        /// </summary>
        private int ExecuteLogoDownload(FlashConsoleInformation ConsoleInformation, PrinterInformation Printer)
        {
            ImageDownload.Limitation Limit = new ImageDownload.Limitation(mLog);
            foreach (ParameterOption Option in ConsoleInformation.LogoDownloadList)
            {
                ZALDEFENImageConvertor Convertor = null;
                // Only a logo download with no ready command converts an image. All other options
                // pass a null convertor.
                if (Option.Method == MethodType.DownloadLogo && Option.DownloadLogoParameters.DownloadCommand == null)
                {
                    if (!ZALDEFENFile.IsExist(Option.FilePath))
                    {
                        Show("No File: " + Option.FilePath);
                        // A missing image ends the whole job rather than skipping that option.
                        return (int)ExitCode.IncorrectPathFormat;
                    }
                    try
                    {
                        // The image is converted no wider than the printer's MaxWidth.
                        Convertor = new ZALDEFENImageConvertor(Option.FilePath, Limit.MaxWidth);
                        Convertor.GetConvertImage(Option.DownloadLogoParameters.Conversion, Option.DownloadLogoParameters.MonoConvTHValue);
                    }
                    catch (Exception Exc)
                    {
                        Show("Image conversion failed: " + Exc.Message);
                        return (int)ExitCode.ImageConvertError;
                    }
                }

                if (!Limit.IsSupport(Option.Method, Printer, Convertor, Option))
                {
                    Show("Not supported for this printer: " + Option.Method);
                    return (int)ExitCode.OperationNotPermitted;
                }
                try
                {
                    // Neither call takes the option. They run on the Limitation that IsSupport
                    // just received it with, so that order must be kept.
                    int Count = Limit.GetPredictedSendingCount(Printer);
                    for (int Step = 0; Step < Count; Step++)
                        Limit.SendProcedure(Printer, mZaldefenIf, Step);
                }
                catch (Exception Exc)
                {
                    // Fini is called on the shared interface before the failure is logged and
                    // returned.
                    mZaldefenIf.Fini();
                    mLog.CrtErr((uint)FuncNo.ExecuteLogoDownload, Sign.SignCrtError, Exc.Message);
                    Show("Communication failed: " + Exc.Message);
                    return (int)ExitCode.CommunicationError;
                }
            }
            return (int)ExitCode.Success;
        }
    }
}
