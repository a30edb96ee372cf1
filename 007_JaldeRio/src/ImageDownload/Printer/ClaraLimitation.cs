using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using System.Collections.ObjectModel;

using EvveNex;
using ValviRia;
using BaseWindowSystem;

namespace JaldeRio.ImageDownload.Printer
{
    partial class ClaraLimitation
    {
        private ZALDEFENLog mLog;
        private byte[] mCommand;

        /// <summary>
        /// Two steps of every send are not data: step 0 opens the port and the last step closes it.
        /// </summary>
        static int gFixedJob = 2;

        public ClaraLimitation(ZALDEFENLog Log)
        {
            this.mLog = Log;
        }

        /// <summary>
        /// Builds and caches the command for Method. Any method not listed in the chain falls
        /// through to GetPrintImageCommand. The result is null when the option cannot be encoded.
        /// </summary>
        public bool IsSupport(MethodType Method, ZALDEFENImageConvertor ZaldefenImgConv, ParameterOption Option)
        {
            mCommand = Method == MethodType.BottomLogoSetting ? GetEnableDisableBottomLogoCommand(Option) :
                       Method == MethodType.TopLogoSetting ? GetEnableDisableTopLogoCommand(Option) :
                       Method == MethodType.WatermarkOption ? GetEnableDisableWatermarkCommand(Option) :
                       Method == MethodType.DeleteLogo ? GetDeleteLogoCommand(Option) :
                       Method == MethodType.PrintLogo ? GetPrintLogoCommand(Option) :
                       Method == MethodType.DownloadLogo ? GetDownloadLogoCommand(Option, ZaldefenImgConv) :
                                                           GetPrintImageCommand(Option, ZaldefenImgConv);

            return this.mCommand != null;
        }

        public bool IsExecutable()
        {
            return this.mCommand != null;
        }

        public byte[] GetOutputCommand(MethodType Method, ZALDEFENImageConvertor ZaldefenImgConv, ParameterOption Option)
        {
            return Method == MethodType.BottomLogoSetting ? GetEnableDisableBottomLogoCommand(Option) :
                   Method == MethodType.TopLogoSetting ? GetEnableDisableTopLogoCommand(Option) :
                   Method == MethodType.WatermarkOption ? GetEnableDisableWatermarkCommand(Option) :
                   Method == MethodType.DeleteLogo ? GetDeleteLogoCommand(Option) :
                   Method == MethodType.PrintLogo ? GetPrintLogoCommand(Option) :
                   Method == MethodType.DownloadLogo ? GetDownloadLogoCommand(Option, ZaldefenImgConv) :
                                                       GetPrintImageCommand(Option, ZaldefenImgConv);
        }

        /// <summary>
        /// Total steps = 2 fixed + ceil(length/1024) chunks. Example: 2621 bytes gives 2 + 3 = 5
        /// steps.
        /// </summary>
        public int GetPredictedSendingCount(byte[] Commands)
        {
            return gFixedJob +
                   Commands.Length / (1024) + (Commands.Length % (1024) == 0 ? 0 : 1);
        }

        /// <summary>
        /// Uses the command cached by IsSupport, which must have been called first and returned
        /// true.
        /// </summary>
        public int GetPredictedSendingCount()
        {
            return gFixedJob +
                   this.mCommand.Length / (1024) + (this.mCommand.Length % (1024) == 0 ? 0 : 1);
        }

        /// <summary>
        /// Call this once per step from 0 to GetPredictedSendingCount()-1 in order. Steps 1..n-2
        /// each send one 1024-byte chunk, and the last chunk may be shorter.
        /// </summary>
        public void SendProcedure(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, int Step)
        {
            this.mLog.Verbose((uint)552, Sign.Other, $"Step: {Step}");

            if (Step == 0)
            {
                if (PrinterInfo.InitAsXXXX(ZaldefenIf) != 0)
                {
                    throw new Exception("Can't Initialize Port");
                }
                if (ZaldefenIf.OpenPort(1000) != 0)
                {
                    throw new Exception("Can't Open the Port");
                }
            }
            else if (ZALDEFENCommon.IsWithInRange(1, Step, GetPredictedSendingCount() - 2))
            {
                uint Offset = (uint)((Step - 1) * (1024));
                // Example: the last step for 2621 bytes is step 3, at offset 2048, sending 573
                // bytes.
                uint ReadingSize = (uint)Math.Min(1024, this.mCommand.Length - ((Step - 1) * (1024)));

                // A short write is treated as a failure. The port is left open for the caller to
                // close.
                if (ZaldefenIf.SendPort(this.mCommand, Offset, ReadingSize, 10000) != (long)ReadingSize)
                {
                    throw new Exception("Can't Send a part of Command");
                }
            }
            else if (Step == (GetPredictedSendingCount() - 1))
            {
                ZaldefenIf.ClosePort();
                ZaldefenIf.Fini();
            }
        }

        /// <summary>
        /// Same step protocol as the overload above, but uses the given bytes instead of the cached
        /// command.
        /// </summary>
        public void SendProcedure(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, int Step, byte[] Commands)
        {
            this.mLog.Verbose((uint)552, Sign.Other, $"Step: {Step}");

            if (Step == 0)
            {
                if (PrinterInfo.InitAsXXXX(ZaldefenIf) != 0)
                {
                    throw new Exception("Can't Initialize Port");
                }
                if (ZaldefenIf.OpenPort(1000) != 0)
                {
                    throw new Exception("Can't Open the Port");
                }
            }
            else if (ZALDEFENCommon.IsWithInRange(1, Step, GetPredictedSendingCount(Commands) - 2))
            {
                uint Offset = (uint)((Step - 1) * (1024));
                uint ReadingSize = (uint)Math.Min(1024, Commands.Length - ((Step - 1) * (1024)));

                if (ZaldefenIf.SendPort(Commands, Offset, ReadingSize, 10000) != (long)ReadingSize)
                {
                    throw new Exception("Can't Send a part of Command");
                }
            }
            else if (Step == (GetPredictedSendingCount(Commands) - 1))
            {
                ZaldefenIf.ClosePort();
                ZaldefenIf.Fini();
            }
        }

        private byte[] GetDownloadLogoCommand(ParameterOption Option, ZALDEFENImageConvertor Convertor)
        {
            try
            {
                if (Option.DownloadLogoParameters.DownloadCommand != null)
                {
                    return Option.DownloadLogoParameters.DownloadCommand;
                }
                else
                {
                    // A caller-supplied DownloadCommand is returned unchanged and skips this
                    // format check. Otherwise only Gray4 and BlackWhite images can be encoded, and
                    // any other format gives null, which IsSupport reports as unsupported.
                    if (!Convertor.New.Format.Equals(System.Windows.Media.PixelFormats.Gray4) &&
                        !Convertor.New.Format.Equals(System.Windows.Media.PixelFormats.BlackWhite))
                    {
                        return null;
                    }
                }

                byte[] ImageArray = Convertor.GetConvertImageArray();
                
                // Every byte is inverted because the converter's bit sense is the opposite of what
                // the printer expects. The array is edited in place through its index.
                var Target = ImageArray.Select((v, i) => new { v, i });
                foreach (var x in Target)
                {
                    ImageArray[x.i] = (byte)~x.v;
                }

                // A transformed size of zero means no transform, so the original size is used. The
                // cast to ushort keeps only the low 16 bits of larger sizes.
                ushort LineWidth = Convertor.TransformedWidth == 0 ? (ushort)Convertor.OrigWidth : (ushort)Convertor.TransformedWidth;
                ushort LineHeight = Convertor.TransformedHeight == 0 ? (ushort)Convertor.OrigHeight : (ushort)Convertor.TransformedHeight;
                bool   IsGray4 = (Convertor.New.Format == System.Windows.Media.PixelFormats.Gray4);

                // Size of the image block: each plane holds ceil(width/8) bytes per row times the
                // height, plus one leading plane-tag byte per plane. Gray4 sends 4 planes,
                // black-and-white sends 1. Example: 100x50 Gray4 gives (13*50)*4 + 4 = 2604 bytes.
                int    PlaneSize = ((LineWidth + 7) / 8 * LineHeight) * (IsGray4 ? 4 : 1) + (IsGray4 ? 4 : 1);
                // The 10 extra bytes are the fields after the length and before the planes: m, fn,
                // a, kc1, kc2, b, xL, xH, yL, yH.
                uint   DataSize = (uint)(10 + PlaneSize);
                // The 7 header bytes (GS 8 L plus the four length bytes) are not counted in
                // DataSize.
                byte[] Command = new byte[7 + (int)DataSize];

                //Logo command
                //GS   8   L   p1 p2 p3 p4 m  fn  a  kc1 kc2 b  xL xH yL yH c  img
                Command[0] = 0x1d;
                Command[1] = 0x38;
                Command[2] = 0x4c;
                // DataSize is written as a 4-byte little-endian length. Example: 2614 gives 0x36,
                // 0x0A, 0x00, 0x00.
                Command[3] = (byte)(DataSize % 256);
                Command[4] = (byte)(DataSize / 256);
                Command[5] = (byte)(DataSize / 65536);
                Command[6] = (byte)(DataSize / 16777216);

                Command[7] = 0x30;
                Command[8] = (byte)(Option.DownloadLogoParameters.Memory == MemoryDestination.FlashMemory ? 0x43 : 0x53);
                Command[9] = (byte)(IsGray4 ? 0x34 : 0x30);
                Command[10] = (byte)Option.DownloadLogoParameters.Key1;
                Command[11] = (byte)Option.DownloadLogoParameters.Key2;
                Command[12] = (byte)(IsGray4 ? 0x04 : 0x01);
                Command[13] = (byte)(LineWidth % 256);
                Command[14] = (byte)(LineWidth / 256);
                Command[15] = (byte)(LineHeight % 256);
                Command[16] = (byte)(LineHeight / 256);

                if (this.mLog != null)
                {
                    this.mLog.Verbose(550, Sign.IntFuncStart, $"Convert Start: Image({Convertor.OrigWidth}x{Convertor.OrigHeight}:{Convertor.New.Format.BitsPerPixel}bpp), Destination={Option.DownloadLogoParameters.Memory}, Key({Option.DownloadLogoParameters.Key1}:{Option.DownloadLogoParameters.Key2})");
                }

                if (!IsGray4)
                {
                    Command[17] = 0x31;
                    Array.Copy(ImageArray, 0, Command, 18, ImageArray.Length);
                }
                else
                {
                    // Each plane is tag byte + ceil(width/8)*height data bytes. The plane tags
                    // 0x31 to 0x34 mark where each plane starts.
                    int H_PSize = (LineWidth + 7) / 8;
                    int point_0 = 17;
                    int point_1 = point_0 + H_PSize * LineHeight + 1;
                    int point_2 = point_1 + H_PSize * LineHeight + 1;
                    int point_3 = point_2 + H_PSize * LineHeight + 1;

                    Command[point_0] = 0x31;
                    Command[point_1] = 0x32;
                    Command[point_2] = 0x33;
                    Command[point_3] = 0x34;

                    // The pointers move past the tag bytes to the first data byte of each plane.
                    // Command starts zeroed, so the |= below only needs to set bits.
                    point_0++;
                    point_1++;
                    point_2++;
                    point_3++;

                    // planeIdx counts pixels in the source, two 4-bit pixels per byte, with the
                    // high nibble first.
                    int planeIdx = 0;
                    for (int y = 0; y < LineHeight; y++)
                    {
                        for (int x = 0; x < LineWidth; x++)
                        {
                            // Each source row starts on a whole byte. After an odd-width row the
                            // index is pushed past the unused low nibble.
                            if (x == 0)
                            {
                                if ((planeIdx % 2) == 1)
                                {
                                    planeIdx++;
                                }
                            }
                            byte bl = (byte)((ImageArray[planeIdx * Convertor.New.Format.BitsPerPixel / 8] >> (planeIdx % 2 == 0 ? 4 : 0)) & 0x0f);
                            // Bit 3 of the pixel goes to plane 1 and bit 0 goes to plane 4, so
                            // each plane carries one bit of the 4-bit gray level.
                            byte bl0 = (byte)((bl & 0x8) >> 3);
                            byte bl1 = (byte)((bl & 0x4) >> 2);
                            byte bl2 = (byte)((bl & 0x2) >> 1);
                            byte bl3 = (byte)((bl & 0x1));

                            // Pixels are packed MSB-first. Pixel x lands at bit 7-(x%8) of the
                            // current byte.
                            Command[point_0] |= (byte)(bl0 << (7 - (x % 8)));
                            Command[point_1] |= (byte)(bl1 << (7 - (x % 8)));
                            Command[point_2] |= (byte)(bl2 << (7 - (x % 8)));
                            Command[point_3] |= (byte)(bl3 << (7 - (x % 8)));

                            if ((x % 8) == 7)
                            {
                                point_0++;
                                point_1++;
                                point_2++;
                                point_3++;
                            }

                            // If the width is not a multiple of 8, the partly filled last byte of
                            // the row still has to be skipped. A multiple-of-8 width is already
                            // covered by the x%8==7 step.
                            if (((x % LineWidth) == (LineWidth - 1)) && ((LineWidth % 8) != 0))
                            {
                                point_0++;
                                point_1++;
                                point_2++;
                                point_3++;
                            }

                            planeIdx++;
                        }
                    }
                }

                if (this.mLog != null)
                {
                    this.mLog.Verbose(550, Sign.Other, $"Convert End");
                }

                return Command;
            }
            catch (Exception ex)
            {
                if (this.mLog != null)
                {
                    this.mLog.CrtErr(550, Sign.Other, $"Exception: {ex.Message}");
                }
                return null;
            }
        }
        /// <summary>
        /// Prints the converted image without keeping it
        /// </summary>
        private byte[] GetPrintImageCommand(ParameterOption Option, ZALDEFENImageConvertor Convertor)
        {
            return PrintImage.GetCommand(Option, Temporary => GetDownloadLogoCommand(Temporary, Convertor));
        }


        private byte[] GetDeleteLogoCommand(ParameterOption Option)
        {
            //GS   (    L   pL  pH  m   fn  kc1 kc2
            byte[] Command = new byte[] { 0x1d, 0x28, 0x4c, 04, 00, 0x30, 0x00, 0x00, 0x00 };

            // Logos in the print buffer cannot be deleted by key, so no command is built.
            if (Option.DeleteDownloadedLogoParameters.Memory == MemoryDestination.PrintBuffer)
            {
                return null;
            }

            Command[6] = (byte)(Option.DeleteDownloadedLogoParameters.Memory == MemoryDestination.RAM ? 0x52 : 0x42);
            Command[7] = (byte)Option.DeleteDownloadedLogoParameters.Key1;
            Command[8] = (byte)Option.DeleteDownloadedLogoParameters.Key2;

            return Command;
        }

        private byte[] GetPrintLogoCommand(ParameterOption Option)
        {
            //GS    (   L   pL  pH  m   fn  kc1 kc2 x   y
            byte[] Command = new byte[] { 0x1d, 0x28, 0x4c, 06, 00, 0x30, 0x00, 0x00, 0x00, 0x00, 0x00 };

            // Only logos stored in RAM or flash can be printed by key.
            if (Option.PrintDownloadedLogoParameters.Memory == MemoryDestination.PrintBuffer)
            {
                return null;
            }

            Command[6] = (byte)(Option.PrintDownloadedLogoParameters.Memory == MemoryDestination.RAM ? 0x55 : 0x45);
            Command[7] = (byte)Option.PrintDownloadedLogoParameters.Key1;
            Command[8] = (byte)Option.PrintDownloadedLogoParameters.Key2;
            Command[9] = Option.PrintDownloadedLogoParameters.IsDoubleWidth ? (byte)2 : (byte)1;
            Command[10] = Option.PrintDownloadedLogoParameters.IsDoubleHeight ? (byte)2 : (byte)1;

            return Command;
        }

        private byte[] GetEnableDisableWatermarkCommand(ParameterOption Option)
        {
            // The defaults, used when disabled, keep the key bytes at 0x19 0x19. The enabled
            // settings replace them.
            byte[] Command = new byte[] { 0x1d, 0x28, 0x4c, 9, 00, 0x30, 0x63, 0x19, 0x19, 0x01, 0x01, 0x00, 0x01, 0x01 };

            if (Option.WatermarkSettingParameters.IsEnable)
            {
                Command[7] = (byte)Option.WatermarkSettingParameters.Key1;
                Command[8] = (byte)Option.WatermarkSettingParameters.Key2;
                Command[9] = Option.WatermarkSettingParameters.IsDoubleWidth ? (byte)2 : (byte)1;
                Command[10] = Option.WatermarkSettingParameters.IsDoubleHeight ? (byte)2 : (byte)1;
                Command[11] = (byte)Option.WatermarkSettingParameters.Alignment;
                // The offset is two bytes, low then high. Values above 65535 are truncated.
                Command[12] = (byte)(Option.WatermarkSettingParameters.Offset % 256);
                Command[13] = (byte)(Option.WatermarkSettingParameters.Offset / 256);
            }

            return Command;
        }

        private byte[] GetEnableDisableTopLogoCommand(ParameterOption Option)
        {
            // Command1 switches the top logo on (0x30) or off (0x31). It is always sent first,
            // followed by either the logo settings or the Disable block.
            byte[] Command1 = new byte[] { 0x1c, 0x28, 0x45, 04,  00,  0x41,  02,  0x30, (byte)(Option.TopLogoSettingParameters.IsEnable ? 0x30 : 0x31) };
            byte[] Disable  = new byte[] { 0x1c, 0x28, 0x45, 06,  00,  0x3c,  02,  0x30,  0x43,  0x4C,  0x52 };

            byte[] Enable   = new byte[] { 0x1c, 0x28, 0x45, 06,  00,  0x3e,  02,  0x00, 0x00, 0x00, 0x00 };
            Enable[7] = (byte)Option.TopLogoSettingParameters.Key1;
            Enable[8] = (byte)Option.TopLogoSettingParameters.Key2;
            // Alignment is sent as an ASCII digit, so enum value 1 becomes 0x31.
            Enable[9] = (byte)((int)Option.TopLogoSettingParameters.Alignment + 0x30);
            Enable[10] = (byte)Option.TopLogoSettingParameters.RemovedLinesNumber;

            // The selectors 0x40 to 0x43 are paired with their on (0x31) or off (0x30) flags at
            // the even indexes that follow.
            byte[] Command2 = new byte[] { 0x1c, 0x28, 0x45, 12,  00,  0x40,  02,  0x30,  0x00,  0x40,  0x00,  0x41,  0x00,  0x42,  0x00,  0x43,  0x00 };
            Command2[8] = (byte)(Option.TopLogoSettingParameters.IsPrintAtPaperFeed ? 0x31 : 0x30);
            Command2[10] = (byte)(Option.TopLogoSettingParameters.IsPrintAtPowerOn ? 0x31 : 0x30);
            Command2[12] = (byte)(Option.TopLogoSettingParameters.IsPrintAtCoverClose ? 0x31 : 0x30);
            Command2[14] = (byte)(Option.TopLogoSettingParameters.IsPrintAtClearBuffer ? 0x31 : 0x30);
            Command2[16] = (byte)(Option.TopLogoSettingParameters.IsPrintAtFeedButtonPressed ? 0x31 : 0x30);

            List<byte> Command = new List<byte>();

            Command.AddRange(Command1);
            if (Option.TopLogoSettingParameters.IsEnable)
            {
                Command.AddRange(Enable);
                Command.AddRange(Command2);
            }
            else
            {
                Command.AddRange(Disable);
            }

            return Command.ToArray();
        }

        private byte[] GetEnableDisableBottomLogoCommand(ParameterOption Option)
        {
            // Same layout as the top logo command, with selector 0x31 for the bottom logo. The
            // bottom Enable block has no removed-lines byte, so its length is 5.
            byte[] Command1 = new byte[] { 0x1c, 0x28, 0x45, 04, 00, 0x41, 02, 0x31, (byte)(Option.BottomLogoSettingParameters.IsEnable ? 0x30 : 0x31) };
            byte[] Disable  = new byte[] { 0x1c, 0x28, 0x45, 06, 00, 0x3c, 02, 0x31,  0x43,  0x4C,  0x52 };

            byte[] Enable   = new byte[] { 0x1c, 0x28, 0x45, 05, 00, 0x3f, 02, 0x00, 0x00, 0x00 };
            Enable[7] = (byte)Option.BottomLogoSettingParameters.Key1;
            Enable[8] = (byte)Option.BottomLogoSettingParameters.Key2;
            Enable[9] = (byte)((int)Option.BottomLogoSettingParameters.Alignment + 0x30);

            List<byte> Command = new List<byte>();

            Command.AddRange(Command1);
            if (Option.BottomLogoSettingParameters.IsEnable)
            {
                Command.AddRange(Enable);
            }
            else
            {
                Command.AddRange(Disable);
            }

            return Command.ToArray();
        }

        /// <summary>
        /// Returns one reply ending in a 0x00 byte, or null on failure after calling Fini. Over USB
        /// the reply must fit in 25 bytes.
        /// </summary>
        public List<byte> RetrieveLogoData(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, byte[] Command)
        {
            List<byte> Ret = new List<byte>();
            bool Terminated = false;

            if (PrinterInfo.Interface == PrinterInterface.USB)
            {
                byte[] ReceiveBuf = new byte[25];
                // Transfer opens and closes the port itself, so the port the caller opened is
                // closed first.
                ZaldefenIf.ClosePort();
                ZaldefenIf.Transfer(TransferType.UsbBulk, Command, (uint)Command.Length, ref ReceiveBuf, 300);
                // With no 0x00 in the buffer FindIndex gives -1, so one byte is copied. A zero at
                // the last index fits exactly.
                int DataSize = ReceiveBuf.ToList().FindIndex(x => x == 0x00);
                byte[] ReadBuf = new byte[DataSize + 1];

                try
                {
                    Array.Copy(ReceiveBuf, 0, ReadBuf, 0, DataSize + 1);
                    Ret = ReadBuf.ToList();
                }
                catch
                {
                    ZaldefenIf.Fini();
                    return null;
                }
            }
            else
            {
                // For other interfaces the reply is read in 1024-byte reads until a read ends with
                // 0x00. An earlier 0x00 inside a read does not end the loop.
                ZaldefenIf.SendPort(Command, (uint)Command.Length, 10000);

                while (!Terminated)
                {
                    byte[] Buf = new byte[1024];
                    int ReadSize = ZaldefenIf.ReceivePort(ref Buf, 10000);
                    if (ReadSize <= 0)
                    {
                        ZaldefenIf.Fini();
                        return null;
                    }

                    try
                    {
                        byte[] ReadBuf = null;
                        if ((ReadSize == 1024) && (Buf[1023] == 0x00))
                        {
                            Terminated = true;
                            ReadBuf = new byte[1024];
                        }
                        else if ((ReadSize < 1024) && (Buf[ReadSize - 1] == 0x00))
                        {
                            Terminated = true;
                            ReadBuf = new byte[ReadSize];
                        }
                        else
                        {
                            ReadBuf = new byte[ReadSize];
                        }

                        Array.Copy(Buf, 0, ReadBuf, 0, ReadSize);
                        Ret.AddRange(ReadBuf);
                    }
                    catch
                    {
                        ZaldefenIf.Fini();
                        return null;
                    }
                }
            }
            return Ret;
        }

        /// <summary>
        /// Returns 1 once all replies are read, even if no logos were parsed. It returns 0 on any
        /// interface or read failure. Items added before an exception stay in the list.
        /// </summary>
        public int RetrieveDownloadedImageInformation(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, ObservableCollection<ImageInformation> AllFileInfoList)
        {
            byte[] EnumerateFlash                = new byte[] { 0x1d, 0x28, 0x4c, 04, 00, 0x30, 0x40, 0x4b, 0x43 };
            byte[] EnumerateRAM                  = new byte[] { 0x1d, 0x28, 0x4c, 04, 00, 0x30, 0x50, 0x4b, 0x43 };
            byte[] EnumerateLogoTop              = new byte[] { 0x1c, 0x28, 0x45, 03, 00, 0x3d, 02, 0x30 };
            byte[] EnumerateLogoBottom           = new byte[] { 0x1c, 0x28, 0x45, 03, 00, 0x3d, 02, 0x31 };
            byte[] EnumerateLogoState            = new byte[] { 0x1c, 0x28, 0x45, 03, 00, 0x3d, 02, 0x32 };
            byte[] ReadMemoryCapacity            = new byte[] { 0x1f, 0x12, 0xa8 };
            byte[] ReadMemoryRemainingCapacity   = new byte[] { 0x1f, 0x12, 0xa9 };

            List<byte> RetListFlash = new List<byte>();
            List<byte> RetListRAM   = new List<byte>();
            List<byte> TopLogo      = new List<byte>();
            List<byte> BottomLogo   = new List<byte>();
            List<byte> LogoState    = new List<byte>();

            try
            {
                PrinterInfo.InitAsXXXX(ZaldefenIf);
                if (ZaldefenIf.OpenPort(1000) < 0)
                {
                    ZaldefenIf.Fini();
                    return 0;
                }
            }
            catch
            {
                return 0;
            }

            RetListFlash = RetrieveLogoData(PrinterInfo, ZaldefenIf, EnumerateFlash);
            if (RetListFlash == null)
            {
                ZaldefenIf.Fini();
                return 0;
            }

            RetListRAM = RetrieveLogoData(PrinterInfo, ZaldefenIf, EnumerateRAM);
            if (RetListRAM == null)
            {
                ZaldefenIf.Fini();
                return 0;
            }

            TopLogo = RetrieveLogoData(PrinterInfo, ZaldefenIf, EnumerateLogoTop);

            if (TopLogo == null)
            {
                ZaldefenIf.Fini();
                return 0;
            }

            BottomLogo = RetrieveLogoData(PrinterInfo, ZaldefenIf, EnumerateLogoBottom);
            if (BottomLogo == null)
            {
                ZaldefenIf.Fini();
                return 0;
            }

            LogoState = RetrieveLogoData(PrinterInfo, ZaldefenIf, EnumerateLogoState);
            if (LogoState == null)
            {
                ZaldefenIf.Fini();
                return 0;
            }

            List<byte> RetMemory = new List<byte>();

            if (PrinterInfo.Interface == PrinterInterface.USB)
            {
                byte[] RetBuf = new byte[2];
                // Over USB both memory queries go out in one transfer, and each answers with one
                // byte into RetBuf.
                byte[] Command = new byte[ReadMemoryCapacity.Length + ReadMemoryRemainingCapacity.Length];
                Array.Copy(ReadMemoryCapacity, 0, Command, 0, ReadMemoryCapacity.Length);
                Array.Copy(ReadMemoryRemainingCapacity, 0, Command, ReadMemoryCapacity.Length, ReadMemoryRemainingCapacity.Length);

                if (ZaldefenIf.Transfer(TransferType.UsbBulk, Command, (uint)Command.Length, ref RetBuf, 10000) <= 0)
                {
                    ZaldefenIf.Fini();
                    return 0;
                }

                RetMemory = RetBuf.ToList();
            }
            else
            {
                ZaldefenIf.SendPort(ReadMemoryCapacity, (uint)ReadMemoryCapacity.Length, 10000);
                ZaldefenIf.SendPort(ReadMemoryRemainingCapacity, (uint)ReadMemoryRemainingCapacity.Length, 10000);

                int ReceivedSize = 0;

                while (ReceivedSize < 2)
                {
                    byte[] Buf = new byte[1024];
                    int ReadSize = ZaldefenIf.ReceivePort(ref Buf, 10000);
                    if (ReadSize <= 0)
                    {
                        ZaldefenIf.Fini();
                        return 0;
                    }

                    byte[] ReadBuf = new byte[ReadSize];
                    Array.Copy(Buf, 0, ReadBuf, 0, ReadSize);
                    RetMemory.AddRange(ReadBuf);
                    ReceivedSize += ReadSize;
                }
            }

            // The port is closed before parsing, so the parsing below does no I/O.
            ZaldefenIf.Fini();

            int ImageCounter = 0;

            // Key pairs start at index 3, and the last reply byte is the terminator. A reply of 4
            // bytes or fewer holds no keys.
            if (RetListFlash.Count > 4)
            {
                try
                {
                    for (int i = 3; i < (RetListFlash.Count - 1); i += 2)
                    {
                        ImageInformation Work = new ImageInformation($@"Downloaded Logo Flash #{RetListFlash[i]}/{RetListFlash[i + 1]}", 0, 0, 0, "", RegisterColor.Grayscale);
                        Work.Destination = 0;
                        Work.Memory = $"Flash";
                        Work.KeyCode1 = RetListFlash[i];
                        Work.KeyCode2 = RetListFlash[i + 1];

                        Work.DownloadLogoParameters.Memory = MemoryDestination.FlashMemory;
                        Work.DownloadLogoParameters.Key1 = RetListFlash[i];
                        Work.DownloadLogoParameters.Key2 = RetListFlash[i + 1];

                        Work.PrintDownloadedLogoParameters.Memory = MemoryDestination.FlashMemory;
                        Work.PrintDownloadedLogoParameters.Key1 = RetListFlash[i];
                        Work.PrintDownloadedLogoParameters.Key2 = RetListFlash[i + 1];

                        // A stored logo is marked as the top logo only when its key pair matches
                        // the reported top logo key.
                        if ((TopLogo.Count > 5) && (TopLogo[5] == Work.DownloadLogoParameters.Key1) && (TopLogo[6] == Work.DownloadLogoParameters.Key2))
                        {
                            // Per the query order, RetMemory[0] holds the reply to the first
                            // memory query and RetMemory[1] the second. Those bytes are read here
                            // as the top and bottom enable flags.
                            Work.TopLogoSettingParameters.IsEnable               = RetMemory[0] == 0x01;
                            Work.TopLogoSettingParameters.Key1                   = TopLogo[5];
                            Work.TopLogoSettingParameters.Key2                   = TopLogo[6];
                            Work.TopLogoSettingParameters.Alignment              = (PrintAlignment)(TopLogo[7] - 0x30);
                            Work.TopLogoSettingParameters.RemovedLinesNumber     = TopLogo[8];

                            Work.TopLogoSettingParameters.IsPrintAtPaperFeed        = LogoState[5] == 0x31;
                            Work.TopLogoSettingParameters.IsPrintAtPowerOn          = LogoState[6] == 0x31;
                            Work.TopLogoSettingParameters.IsPrintAtCoverClose       = LogoState[7] == 0x31;
                            Work.TopLogoSettingParameters.IsPrintAtClearBuffer      = LogoState[8] == 0x31;
                            Work.TopLogoSettingParameters.IsPrintAtFeedButtonPressed = LogoState[9] == 0x31;
                        }

                        if ((BottomLogo.Count > 5) && (BottomLogo[5] == Work.DownloadLogoParameters.Key1) && (BottomLogo[6] == Work.DownloadLogoParameters.Key2))
                        {
                            Work.BottomLogoSettingParameters.IsEnable               = RetMemory[1] == 0x01;
                            Work.BottomLogoSettingParameters.Key1                   = BottomLogo[5];
                            Work.BottomLogoSettingParameters.Key2                   = BottomLogo[6];
                            Work.BottomLogoSettingParameters.Alignment              = (PrintAlignment)(BottomLogo[7] - 0x30);
                        }

                        Work.IsFromPrinter = true;

                        AllFileInfoList.Add(Work);
                        ImageCounter++;
                    }
                }
                catch
                {
                }
            }

            if (RetListRAM.Count > 4)
            {
                try
                {
                    for (int i = 3; i < (RetListRAM.Count - 1); i += 2)
                    {
                        ImageInformation Work = new ImageInformation($@"Downloaded Logo RAM #{RetListRAM[i]}/{RetListRAM[i + 1]}", 0, 0, 0, "", RegisterColor.Grayscale);
                        Work.Destination = 1;
                        Work.Memory = $"RAM";
                        Work.KeyCode1 = RetListRAM[i];
                        Work.KeyCode2 = RetListRAM[i + 1];

                        Work.DownloadLogoParameters.Memory = MemoryDestination.RAM;
                        Work.DownloadLogoParameters.Key1 = RetListRAM[i];
                        Work.DownloadLogoParameters.Key2 = RetListRAM[i + 1];

                        Work.PrintDownloadedLogoParameters.Memory = MemoryDestination.RAM;
                        Work.PrintDownloadedLogoParameters.Key1 = RetListRAM[i];
                        Work.PrintDownloadedLogoParameters.Key2 = RetListRAM[i + 1];

                        if ((TopLogo.Count > 5) && (TopLogo[5] == Work.DownloadLogoParameters.Key1) && (TopLogo[6] == Work.DownloadLogoParameters.Key2))
                        {
                            Work.TopLogoSettingParameters.IsEnable               = RetMemory[0] == 0x01;
                            Work.TopLogoSettingParameters.Key1                   = TopLogo[5];
                            Work.TopLogoSettingParameters.Key2                   = TopLogo[6];
                            Work.TopLogoSettingParameters.Alignment              = (PrintAlignment)(TopLogo[7] - 0x30);
                            Work.TopLogoSettingParameters.RemovedLinesNumber     = TopLogo[8];

                            Work.TopLogoSettingParameters.IsPrintAtPaperFeed        = LogoState[5] == 0x31;
                            Work.TopLogoSettingParameters.IsPrintAtPowerOn          = LogoState[6] == 0x31;
                            Work.TopLogoSettingParameters.IsPrintAtCoverClose       = LogoState[7] == 0x31;
                            Work.TopLogoSettingParameters.IsPrintAtClearBuffer      = LogoState[8] == 0x31;
                            Work.TopLogoSettingParameters.IsPrintAtFeedButtonPressed = LogoState[9] == 0x31;
                        }

                        if ((BottomLogo.Count > 5) && (BottomLogo[5] == Work.DownloadLogoParameters.Key1) && (BottomLogo[6] == Work.DownloadLogoParameters.Key2))
                        {
                            Work.BottomLogoSettingParameters.IsEnable               = RetMemory[1] == 0x01;
                            Work.BottomLogoSettingParameters.Key1                   = BottomLogo[5];
                            Work.BottomLogoSettingParameters.Key2                   = BottomLogo[6];
                            Work.BottomLogoSettingParameters.Alignment              = (PrintAlignment)(BottomLogo[7] - 0x30);
                        }

                        Work.IsFromPrinter = true;

                        AllFileInfoList.Add(Work);
                        ImageCounter++;
                    }
                }
                catch
                {
                }
            }

            return 1;
        }

        /// <summary>
        /// The reply is ASCII decimal digits. After reversing, index 0 is the terminator, and the
        /// last two entries are dropped as header bytes.
        /// </summary>
        public int RetrieveMemoryCapacity(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf)
        {
            int MemoryCapacity = 0;
            byte[] EnumerateRAM = new byte[] { 0x1d, 0x28, 0x4c, 02, 00, 0x30, 0x00 };
            List<byte> Ret = new List<byte>();

            try
            {
                PrinterInfo.InitAsXXXX(ZaldefenIf);
                if (ZaldefenIf.OpenPort(1000) < 0)
                {
                    ZaldefenIf.Fini();
                    return 0;
                }
            }
            catch
            {
                return 0;
            }

            Ret = RetrieveLogoData(PrinterInfo, ZaldefenIf, EnumerateRAM);
            ZaldefenIf.Fini();
            if ((Ret == null) || (Ret.Count < 3))
            {
                return 0;
            }
            Ret.Reverse();

            // Example: a reply of [h, h, '1', '2', '8', 0] reverses to [0, '8', '2', '1', h, h],
            // giving 8 + 20 + 100 = 128.
            for (int n = 1; n < Ret.Count - 2; n++)
            {
                MemoryCapacity += (Ret[n] - 0x30) * (int)Math.Pow(10, (double)(n - 1));
            }

            return MemoryCapacity;
        }

        public int RetrieveRemainingMemory(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, MemoryDestination Destination)
        {
            int MemoryCapacity = 0;
            byte[] EnumerateRAM = new byte[] { 0x1d, 0x28, 0x4c, 02, 00, 0x30, 0x00 };
            // Selects which store to ask about: 0x03 for flash, 0x04 for anything else.
            EnumerateRAM[6] = (byte)(Destination == MemoryDestination.FlashMemory ? 0x03 : 0x04);
            List<byte> Ret = new List<byte>();

            try
            {
                PrinterInfo.InitAsXXXX(ZaldefenIf);
                if (ZaldefenIf.OpenPort(1000) < 0)
                {
                    ZaldefenIf.Fini();
                    return 0;
                }
            }
            catch
            {
                return 0;
            }

            Ret = RetrieveLogoData(PrinterInfo, ZaldefenIf, EnumerateRAM);
            ZaldefenIf.Fini();

            if ((Ret == null) || (Ret.Count < 3))
            {
                return 0;
            }
            Ret.Reverse();

            for (int n = 1; n < Ret.Count - 2; n++)
            {
                MemoryCapacity += (Ret[n] - 0x30) * (int)Math.Pow(10, (double)(n - 1));
            }

            return MemoryCapacity;
        }
    }
}
