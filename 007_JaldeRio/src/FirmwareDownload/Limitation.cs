using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.ObjectModel;

using EvveNex;
using ValviRia;
using BaseWindowSystem;
using JaldeRio.FirmwareDownload.Printer;

namespace JaldeRio.FirmwareDownload
{
    internal class Limitation
    {
        // []----------------------------[]
        /// CONSTANT
        // []----------------------------[]
        private static List<string> gExtensionList = new List<string>() { ".ipl", ".mfw", ".sfn", ".dfn", ".tbl", ".cfg" };
        /// <summary>
        /// Position in this list gives the FirmwareFileType value and must line up with
        /// gExtensionList, which is compared against it in step 3.
        /// </summary>
        private static List<char> gFileTypeList = new List<char>() { 'B', 'M', 'S', 'D', 'C', 'P' };
        /// <summary>
        /// Header byte 0 is looked up here and the index plus one becomes PrinterType, so an
        /// unknown code gives -1 + 1 = 0, the first value.
        /// </summary>
        private static List<char> gPrinterTypeList = new List<char>() { 'C', 'A', 'v', 'P' };

        // []----------------------------[]
        /// MEMBER VARIABLE
        // []----------------------------[]
        private ClaraLimitation mLimitation_Clara;
        private AmyLimitation mLimitation_Amy;
        private VegasLimitation mLimitation_Vegas;
        private ZALDEFENLog mLog;


        // []----------------------------[]
        /// CONSTRUCTOR
        // []----------------------------[]
		public Limitation(ZALDEFENLog Log)
        {
            mLimitation_Clara = new ClaraLimitation(Log);
            mLimitation_Amy = new AmyLimitation(Log);
            mLimitation_Vegas = new VegasLimitation(Log);
            mLog = Log;
        }



        // []----------------------------[]
        /// PUBLIC METHOD
        // []----------------------------[]

        // []----------------------------[]
        /// Limitation Of FW File
        // []----------------------------[]
        public void InspectFirmwareFile(string[] FilePathList, ObservableCollection<FirmwareInformation> AllFileInfoList)
        {
            mLog.Trace(0, Sign.ExtFuncStart, string.Format("FileCount={0}, CurrentListCount={1}", FilePathList.Length, AllFileInfoList.Count));

            foreach (var path in FilePathList)
            {
                try
                {
                    mLog.Verbose(0, Sign.Other, "File: " + path);

                    // 0. Extension Inspection
                    if (gExtensionList.Contains(Path.GetExtension(path).ToLower()) == false)
                    {
                        mLog.Warning(0, Sign.Other, "Unsupport File Extension: " + path);
                        continue;
                    }
                    // The extension is checked first so this index is never -1.
                    FirmwareFileType AnalyzedExtType = (FirmwareFileType)Enum.ToObject(typeof(FirmwareFileType), gExtensionList.IndexOf(Path.GetExtension(path).ToLower()));

                    // 1. File Size Inspection
                    long FileSize = ZALDEFENFile.Size(path);
                    // The header check below reads 16 bytes, so shorter files are rejected first.
                    if (FileSize < 16)
                    {
                        mLog.Warning(0, Sign.Other, "Too Small File Size: " + FileSize);
                        continue;
                    }

                    // 2. FW Type Inspection
                    byte[] Header = ZALDEFENFile.ReadBinary(path, 0, 16);
                    if (gFileTypeList.Contains((char)Header[1]) == false)
                    {
                        mLog.Warning(0, Sign.Other, string.Format("Unsupport File Type: {0:X2}", Header[1]));
                        continue;
                    }
                    FirmwareFileType AnalyzedFWType = (FirmwareFileType)Enum.ToObject(typeof(FirmwareFileType), gFileTypeList.IndexOf((char)Header[1]));

                    // 3. FW Type Equal Inspection
                    if (AnalyzedFWType != AnalyzedExtType)
                    {
                        mLog.Warning(0, Sign.Other, string.Format("Extension({0}) and FWType({1}) is difference.", Path.GetExtension(path).ToLower(), AnalyzedFWType));
                        continue;
                    }

                    // 4. Printer Type Inspection
                    PrinterType TargetType = (PrinterType)Enum.ToObject(typeof(PrinterType), (gPrinterTypeList.IndexOf((char)Header[0]) + 1));
                    // Files for LOP_3X are stored as TRST_P2X, so such files follow the TRST_P2X
                    // path from here on.
                    TargetType = TargetType == PrinterType.Vegas ? PrinterType.Amy : TargetType;

                    // 5. Sector Size Inspection
                    int SectorSize = Header[2];
                    // Every type but the config file must be exactly header byte 2 times 64 KiB; a
                    // value of 4 requires 262144 bytes.
                    if ((AnalyzedFWType != FirmwareFileType.PRINTER_CONFIG) && (FileSize != (SectorSize * 64 * 1024)))
                    {
                        mLog.GenErr(0, Sign.Other, string.Format("Invalid File Size: {0}, sector({1})*64KB={2}", FileSize, SectorSize, (SectorSize * 64 * 1024)));
                        continue;
                    }

                    // 6. Get Informations
                    string Date = Encoding.GetEncoding(Encoding.ASCII.CodePage).GetString(Header, 3, 2) + '/' + Encoding.GetEncoding(Encoding.ASCII.CodePage).GetString(Header, 5, 2) + "/20" + Encoding.GetEncoding(Encoding.ASCII.CodePage).GetString(Header, 7, 2);
                    string Version = "V" + Encoding.GetEncoding(Encoding.ASCII.CodePage).GetString(Header, 9, 5);
                    byte CRC1 = Header[14];
                    byte CRC2 = Header[15];

                    // 7. Add File Info to List
                    FirmwareInformation Added = new FirmwareInformation(path, Version, AnalyzedFWType, TargetType, Date, SectorSize, CRC1, CRC2);
                    {
                        bool IsFound = false;
                        foreach (FirmwareInformation Current in AllFileInfoList)
                        {
                            // A file counts as a duplicate when target, type, version, date and
                            // both CRC bytes match; the path is not compared, so a copy under
                            // another name is not added.
                            if ((Added.TargetType == Current.TargetType) && (Added.FirmwareType == Current.FirmwareType) && (Added.Version.Equals(Current.Version)) && (Added.Date.Equals(Current.Date)) && (Added.CRC1 == Current.CRC1) && (Added.CRC2 == Current.CRC2))
                            {
                                mLog.Verbose(0, Sign.Other, "It has already registered.");
                                IsFound = true;
                                break;
                            }
                        }
                        if (IsFound == false)
                        {
                            AllFileInfoList.Add(Added);
                            mLog.Info(0, Sign.Other, string.Format("Add: Name={0}, Target={1}, FWType={2}, Version={3}({4}), ", Added.Name, Added.Target, Added.Type, Added.Version, Added.Date));
                        }
                    }
                }
                catch (Exception e)
                {
                    mLog.CrtErr(0, Sign.SignCrtError, "Exception: " + e.Message);
                }

                mLog.Verbose(0, Sign.Other, "End");
            }

            mLog.Trace(0, Sign.ExtFuncEnd, string.Format("CurrentListCount={0}", AllFileInfoList.Count));
        }

        public bool IsSupport(bool IsOnlineDownload, FirmwareInformation FileInfo, PrinterInformation PrinterInfo)
        {
            if (PrinterInfo.Type == PrinterType.Clara)
            {
                return mLimitation_Clara.IsSupport(IsOnlineDownload, FileInfo);
            }
            if (PrinterInfo.Type == PrinterType.Amy)
            {
                return mLimitation_Amy.IsSupport(IsOnlineDownload, FileInfo);
            }
            if (PrinterInfo.Type == PrinterType.Vegas)
            {
                return mLimitation_Vegas.IsSupport(IsOnlineDownload, FileInfo);
            }
            return false;
        }

        public bool IsSupport(PrinterInformation PrinterInfo)
        {
            if (PrinterInfo.Type == PrinterType.Clara)
            {
                return true;
            }
            if (PrinterInfo.Type == PrinterType.Amy)
            {
                return true;
            }
            if (PrinterInfo.Type == PrinterType.Vegas)
            {
                return true;
            }
            return false;
        }

        // []----------------------------[]
        /// Limitation Of Data Send
        // []----------------------------[]
        public int SendString(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, string DataString)
        {
            // Res stays 0 when the port fails to open or an exception occurs, so 0 means nothing
            // was sent.
            int Res = 0;
            byte[] Datas = Encoding.ASCII.GetBytes(DataString);

            try
            {
                // The initialisation result is ignored here; only an open failure or an exception
                // stops the send.
                PrinterInfo.InitAsXXXX(ZaldefenIf);

                if (ZaldefenIf.OpenPort(1000) < 0)
                {
                    ZaldefenIf.Fini();
                    return 0;
                }

                Res = ZaldefenIf.SendPort(Datas, (uint)Datas.Length, 10000);
                // The short pause after sending and the longer one after Fini leave a gap before
                // the port can be used again.
                Thread.Sleep(10);
            }
            catch
            {
                ZaldefenIf.Fini();
                return 0;
            }

            ZaldefenIf.Fini();
            Thread.Sleep(50);
            return Res;
        }

        public int SendData(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, byte[] Data)
        {
            int Res = 0;

            try
            {
                PrinterInfo.InitAsXXXX(ZaldefenIf);

                if (ZaldefenIf.OpenPort(1000) < 0)
                {
                    ZaldefenIf.Fini();
                    return 0;
                }

                Res = ZaldefenIf.SendPort(Data, (uint)Data.Length, 10000);
                Thread.Sleep(10);
            }
            catch
            {
                ZaldefenIf.Fini();
                return 0;
            }

            ZaldefenIf.Fini();
            Thread.Sleep(50);
            return Res;
        }

        // []----------------------------[]
        /// Get Information From Printer
        // []----------------------------[]
        // Check Printer State
        public bool CheckIsInErrorState(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf)
        {
            if (PrinterInfo.Type == PrinterType.Clara)
            {
                // Only TRST_P1X and TRST_P2X are checked; every other type reports no error.
                return mLimitation_Clara.CheckIsInErrorState(PrinterInfo, ZaldefenIf);
            }
            else if (PrinterInfo.Type == PrinterType.Amy)
            {
                return mLimitation_Amy.CheckIsInErrorState(PrinterInfo, ZaldefenIf);
            }
            return false;
        }

        // TCP Authentification
        public int TCPAuthentification(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, string AuthPassword)
        {
            if (PrinterInfo.Type == PrinterType.Clara)
            {
                return mLimitation_Clara.TCPAuthentification(PrinterInfo, ZaldefenIf, AuthPassword);
            }
            else if (PrinterInfo.Type == PrinterType.Amy)
            {
                return mLimitation_Amy.TCPAuthentification(PrinterInfo, ZaldefenIf, AuthPassword);
            }
            // -1 is the result for printer types with no authentication path.
            return -1;
        }

        // Get FW Version Of Printer
        public string GetCurrentFWVersion(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, FirmwareFileType FWType)
        {
            if (PrinterInfo.Type == PrinterType.Clara)
            {
                return mLimitation_Clara.GetCurrentFWVersion(PrinterInfo, ZaldefenIf, FWType);
            }
            else if (PrinterInfo.Type == PrinterType.Amy)
            {
                return mLimitation_Amy.GetCurrentFWVersion(PrinterInfo, ZaldefenIf, FWType);
            }
            return "";
        }

        // Get Serial Number Of Printer 
        public string GetPrinterSerialNumber(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf)
        {
            if (PrinterInfo.Type == PrinterType.Clara)
            {
                return mLimitation_Clara.GetPrinterSerialNumber(PrinterInfo, ZaldefenIf);
            }
            else if (PrinterInfo.Type == PrinterType.Amy)
            {
                return mLimitation_Amy.GetPrinterSerialNumber(PrinterInfo, ZaldefenIf);
            }
            return "";
        }

        // []----------------------------[]
        /// Execute Download
        // []----------------------------[]
        public int GetOneTimeCount(bool IsOnlineDownload, FirmwareInformation FileInfo, PrinterInformation PrinterInfo)
        {
            if (PrinterInfo.Type == PrinterType.Clara)
            {
                return mLimitation_Clara.GetOneTimeCount(IsOnlineDownload, FileInfo, PrinterInfo);
            }
            else if (PrinterInfo.Type == PrinterType.Amy)
            {
                return mLimitation_Amy.GetOneTimeCount(IsOnlineDownload, FileInfo, PrinterInfo);
            }
            else if (PrinterInfo.Type == PrinterType.Vegas)
            {
                return mLimitation_Vegas.GetOneTimeCount(IsOnlineDownload, FileInfo, PrinterInfo);
            }
            return 0;
        }

        public void DownloadProcedure(bool IsOnlineDownload, FirmwareInformation FileInfo, PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, int Step)
        {
            if (PrinterInfo.Type == PrinterType.Clara)
            {
                mLimitation_Clara.DownloadProcedure(IsOnlineDownload, FileInfo, PrinterInfo, ZaldefenIf, Step);
            }
            else if (PrinterInfo.Type == PrinterType.Amy)
            {
                mLimitation_Amy.DownloadProcedure(IsOnlineDownload, FileInfo, PrinterInfo, ZaldefenIf, Step);
            }
            else if (PrinterInfo.Type == PrinterType.Vegas)
            {
                mLimitation_Vegas.DownloadProcedure(IsOnlineDownload, FileInfo, PrinterInfo, ZaldefenIf, Step);
            }
        }

        // []----------------------------[]
        /// Other Function
        // []----------------------------[]
        
        public bool IsOnlineMode(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf)
        {
            bool IsOnline = false;

            // The port is opened here and always closed with Fini after the check; LOP_3X is never
            // asked and always reports offline.
            if (PrinterInfo.Type == PrinterType.Clara)
            {
                mLimitation_Clara.InitAsXXXOpenPort(PrinterInfo, ZaldefenIf);
                IsOnline = mLimitation_Clara.CheckIsMainFWMode(PrinterInfo, ZaldefenIf);
                ZaldefenIf.Fini();
            }
            else if (PrinterInfo.Type == PrinterType.Amy)
            {
                mLimitation_Amy.InitAsXXXOpenPort(PrinterInfo, ZaldefenIf);
                IsOnline = mLimitation_Amy.CheckIsMainFWMode(PrinterInfo, ZaldefenIf);
                ZaldefenIf.Fini();
            }
            else if (PrinterInfo.Type == PrinterType.Vegas)
            {
                IsOnline = false;
            }
            return IsOnline;
        }
    }
}
