using ValviRia;
using EvveNex;
using BaseWindowSystem;
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace JaldeRio.ImageDownload.Printer
{
    internal partial class AmyLimitation
    {
        ZALDEFENLog mLog;
        byte[] mCommand;
        public AmyLimitation(ZALDEFENLog Log)
        {
            mLog = Log;
        }
        public bool IsSupport(MethodType Method, ZALDEFENImageConvertor ZaldefenImgConv, ParameterOption Option)
        {
            // Builds the command and keeps it in mCommand. IsExecutable and the parameterless
            // count and send overloads all use this cached command, so this must run first.
            mCommand = Method switch
            {
                MethodType.BottomLogoSetting => GetEnableDisableBottomLogoCommand(Option),
                MethodType.TopLogoSetting => GetEnableDisableTopLogoCommand(Option),
                MethodType.WatermarkOption => GetEnableDisableWatermarkCommand(Option),
                MethodType.DeleteLogo => GetDeleteLogoCommand(Option),
                MethodType.PrintLogo => GetPrintLogoCommand(Option),
                MethodType.DownloadLogo => GetDownloadLogoCommand(Option, ZaldefenImgConv),
                _ => GetPrintImageCommand(Option, ZaldefenImgConv),
            };
            return mCommand != null;
        }
        public bool IsExecutable()
        {
            return (mCommand != null);
        }
        public byte[] GetOutputCommand(MethodType Method, ZALDEFENImageConvertor ZaldefenImgConv, ParameterOption Option)
        {
            // Builds a fresh command each call and leaves mCommand unchanged.
            return Method switch
            {
                MethodType.BottomLogoSetting => GetEnableDisableBottomLogoCommand(Option),
                MethodType.TopLogoSetting => GetEnableDisableTopLogoCommand(Option),
                MethodType.WatermarkOption => GetEnableDisableWatermarkCommand(Option),
                MethodType.DeleteLogo => GetDeleteLogoCommand(Option),
                MethodType.PrintLogo => GetPrintLogoCommand(Option),
                MethodType.DownloadLogo => GetDownloadLogoCommand(Option, ZaldefenImgConv),
                _ => GetPrintImageCommand(Option, ZaldefenImgConv),
            };
        }

        /// <summary>
        /// The two fixed steps are the open step and the close step around the data chunks.
        /// </summary>
        private static int gFixedJob = 2;
        public int GetPredictedSendingCount()
        {
            // Step count is one open step, one step per 1024-byte chunk (rounded up) and one close
            // step. For example, a 2500-byte command gives 2 + 2 + 1 = 5 steps: 0 opens, 1 to 3
            // send, 4 closes.
            return gFixedJob + (mCommand.Length / 1024) + ((mCommand.Length % 1024 == 0) ? 0 : 1);
        }

        public int GetPredictedSendingCount(byte[] Commands)
        {
            return gFixedJob + (Commands.Length / 1024) + ((Commands.Length % 1024 == 0) ? 0 : 1);
        }

        public void SendProcedure(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, int Step, byte[] Commands)
        {
            mLog.Verbose(552, Sign.IntFuncEnd, $"Step: {Step}");
            // Step 0 opens the port, and the last step closes and finalizes it. Steps outside 0 to
            // count-1 do nothing. Init and open failures throw here.
            if (Step == 0)
            {
                if (PrinterInfo.InitAsXXXX(ZaldefenIf) != 0) throw new Exception("Can't Initialize Port");
                if (ZaldefenIf.OpenPort(1000) != 0) throw new Exception("Can't Open the Port");
            }
            else if (ZALDEFENCommon.IsWithInRange(1, Step, GetPredictedSendingCount(Commands) - 2))
            {
                uint StartIndex = (uint)((Step - 1) * 1024);
                // The last chunk may be short. With 2500 bytes, step 3 starts at 2048 and sends
                // 2500 - 2048 = 452 bytes.
                uint RemainingLength = (uint)Math.Min(1024, Commands.Length - ((Step - 1) * 1024));
                // A partial send throws, leaving the port open for the caller to handle.
                if (ZaldefenIf.SendPort(Commands, StartIndex, RemainingLength, 10000) != RemainingLength) throw new Exception("Can't Send a part of Command");
            }
            else if (Step == GetPredictedSendingCount(Commands) - 1)
            {
                ZaldefenIf.ClosePort();
                ZaldefenIf.Fini();
            }
        }

        /// <summary>
        /// Same step sequence as above, but it works on the command cached by IsSupport.
        /// </summary>
        public void SendProcedure(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, int Step)
        {
            mLog.Verbose(552, Sign.IntFuncEnd, $"Step: {Step}");
            if (Step == 0)
            {
                if (PrinterInfo.InitAsXXXX(ZaldefenIf) != 0) throw new Exception("Can't Initialize Port");
                if (ZaldefenIf.OpenPort(1000) != 0) throw new Exception("Can't Open the Port");
            }
            else if (ZALDEFENCommon.IsWithInRange(1, Step, GetPredictedSendingCount() - 2))
            {
                uint StartIndex = (uint)((Step - 1) * 1024);
                uint RemainingLength = (uint)Math.Min(1024, mCommand.Length - ((Step - 1) * 1024));
                if (ZaldefenIf.SendPort(mCommand, StartIndex, RemainingLength, 10000) != RemainingLength) throw new Exception("Can't Send a part of Command");
            }
            else if (Step == GetPredictedSendingCount() - 1)
            {
                ZaldefenIf.ClosePort();
                ZaldefenIf.Fini();
            }
        }
        private byte[] GetDownloadLogoCommand(ParameterOption Option, ZALDEFENImageConvertor Convertor)
        {
            try
            {
                // A prepared download command is returned unchanged, skipping the format check and
                // conversion.
                if (Option.DownloadLogoParameters.DownloadCommand != null) return Option.DownloadLogoParameters.DownloadCommand;
                // Only Gray4 and BlackWhite images can be packed. Any other format yields null, so
                // IsSupport reports false.
                if (!Convertor.New.Format.Equals(PixelFormats.Gray4) &&
                    !Convertor.New.Format.Equals(PixelFormats.BlackWhite)) return null;

                byte[] ConvertedData = Convertor.GetConvertImageArray();
                bool isGrayscale = (Convertor.New.Format == PixelFormats.Gray4);
                foreach (var item in ConvertedData.Select((v, i) => new { v, i }))
                {
                    // Every converted byte is inverted before either packing path runs, so both
                    // formats receive the flipped data.
                    ConvertedData[item.i] = (byte)~item.v;
                }
                ushort arg13 = Convertor.TransformedWidth == 0 ? (ushort)Convertor.OrigWidth : (ushort)Convertor.TransformedWidth;
                ushort arg14 = Convertor.TransformedHeight == 0 ? (ushort)Convertor.OrigHeight : (ushort)Convertor.TransformedHeight;
                // Bytes per row are rounded up to whole bytes, then multiplied by height and plane
                // count, plus one marker byte per plane. For example, 100x50 Gray4 gives 13 * 50 *
                // 4 + 4 = 2604 bytes, and black-and-white gives 13 * 50 + 1 = 651 bytes.
                int ImgLength = ((arg13 + 7) / 8 * arg14) * (isGrayscale ? 4 : 1) + (isGrayscale ? 4 : 1);
                // The length field counts the ten bytes at indexes 7 to 16 plus the image data.
                // The whole buffer is therefore 7 + LengthParam bytes.
                uint LengthParam = (uint)(10 + ImgLength);
                byte[] Command = new byte[7 + LengthParam];
                Command[0] = 0x1D;
                Command[1] = 0x38;
                Command[2] = 0x4C;
                // The length is written as four little-endian bytes, least significant first.
                Command[3] = (byte)(LengthParam % 256);
                Command[4] = (byte)(LengthParam / 256);
                Command[5] = (byte)(LengthParam / 65536);
                Command[6] = (byte)(LengthParam / 16777216);
                Command[7] = 0x30;
                Command[8] = (byte)(Option.DownloadLogoParameters.Memory == MemoryDestination.FlashMemory ? 0x43 : 0x53);
                Command[9] = (byte)(isGrayscale ? 0x34 : 0x30);
                Command[10] = (byte)Option.DownloadLogoParameters.Key1;
                Command[11] = (byte)Option.DownloadLogoParameters.Key2;
                Command[12] = (byte)(isGrayscale ? 4 : 1);
                Command[13] = (byte)(arg13 % 256);
                Command[14] = (byte)(arg13 / 256);
                Command[15] = (byte)(arg14 % 256);
                Command[16] = (byte)(arg14 / 256);
                mLog?.Verbose(550, Sign.IntFuncStart, $"Convert Start: Image({Convertor.OrigWidth}x{Convertor.OrigHeight}:{Convertor.New.Format.BitsPerPixel}bpp), Destination={Option.DownloadLogoParameters.Memory}, Key({Option.DownloadLogoParameters.Key1}:{Option.DownloadLogoParameters.Key2})");
                if (!isGrayscale)
                {
                    Command[17] = 0x31;
                    // The black-and-white data is copied as is. Its length must equal the
                    // row-padded size counted in ImgLength, or the copy overruns or leaves the
                    // tail zero.
                    Array.Copy(ConvertedData, 0, Command, 18, ConvertedData.Length);
                }
                else
                {
                    int LineLength = (arg13 + 7) / 8;
                    int IndexB1 = 17;
                    // Each plane block is one marker byte followed by LineLength * height data
                    // bytes. Each next marker therefore sits that far past the previous one.
                    int IndexB2 = IndexB1 + (LineLength * arg14) + 1;
                    int IndexB3 = IndexB2 + (LineLength * arg14) + 1;
                    int IndexB4 = IndexB3 + (LineLength * arg14) + 1;
                    Command[IndexB1] = 0x31; // 'B1'
                    Command[IndexB2] = 0x32; // 'B2'
                    Command[IndexB3] = 0x33; // 'B3'
                    Command[IndexB4] = 0x34; // 'B4'
                    // Moves each plane index past its marker byte to the first data byte.
                    IndexB1++;
                    IndexB2++;
                    IndexB3++;
                    IndexB4++;
                    int PixelCount = 0;
                    for (int Height = 0; Height < arg14; Height++)
                    {
                        for (int Width = 0; Width < arg13; Width++)
                        {
                            // At 4 bpp each source row starts on a whole byte. After an odd-width
                            // row the pixel counter is bumped past the unused low nibble.
                            if (Width == 0 && PixelCount % 2 == 1) PixelCount++;
                            // Even pixel counts read the high nibble and odd counts read the low
                            // nibble of byte PixelCount / 2.
                            byte data = (byte)((ConvertedData[PixelCount * Convertor.New.Format.BitsPerPixel / 8] >> (PixelCount % 2 == 0 ? 4 : 0)) & 0x0F);
                            byte v13 = (byte)((data & 8) >> 3);
                            byte v12 = (byte)((data & 4) >> 2);
                            byte v11 = (byte)((data & 2) >> 1);
                            byte v10 = (byte)((data & 1) >> 0);
                            // Bit 7 holds the leftmost of every 8 pixels. The gray value's bit 3
                            // goes to the first plane and bit 0 to the fourth. This relies on the
                            // buffer being zero so that OR builds each byte.
                            Command[IndexB1] |= (byte)(v13 << (7 - (Width % 8)));
                            Command[IndexB2] |= (byte)(v12 << (7 - (Width % 8)));
                            Command[IndexB3] |= (byte)(v11 << (7 - (Width % 8)));
                            Command[IndexB4] |= (byte)(v10 << (7 - (Width % 8)));
                            if (Width % 8 == 7)
                            {
                                IndexB1++;
                                IndexB2++;
                                IndexB3++;
                                IndexB4++;
                            }
                            // On the last column of a row whose width is not a multiple of 8, this
                            // moves past the partly filled byte. When the width is a multiple of
                            // 8, the branch above already advanced, so exactly one advance happens
                            // per row end.
                            if ((Width % arg13 == arg13 - 1) && (arg13 % 8 != 0))
                            {
                                IndexB1++;
                                IndexB2++;
                                IndexB3++;
                                IndexB4++;
                            }
                            PixelCount++;
                        }
                    }
                }
                mLog?.Verbose(550, Sign.IntFuncEnd, $"Convert End");
                return Command;
            }
            catch (Exception ex)
            {
                // Any failure while building the command is logged and turned into null.
                mLog?.CrtErr(550, Sign.SignCrtError, $"Exception: {ex.Message}");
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
            byte[] Command = {
                0x1D, 0x28, 0x4C, 0x04, 0x00, 0x30,
                0x00,
                0x00,
                0x00
            };
            // Logos cannot be deleted from the print buffer. Null here makes IsSupport return
            // false.
            if (Option.DeleteDownloadedLogoParameters.Memory == MemoryDestination.PrintBuffer) return null;
            Command[6] = (byte)((Option.DeleteDownloadedLogoParameters.Memory == MemoryDestination.RAM) ? 0x52 : 0x42);
            Command[7] = (byte)Option.DeleteDownloadedLogoParameters.Key1;
            Command[8] = (byte)Option.DeleteDownloadedLogoParameters.Key2;
            return Command;
        }
        private byte[] GetPrintLogoCommand(ParameterOption Option)
        {
            byte[] Command = {
                0x1D, 0x28, 0x4C, 0x06, 0x00, 0x30, 0x00,
                0x00,
                0x00,
                0x00,
                0x00
            };
            // Logos cannot be printed from the print buffer, so null is returned for it.
            if (Option.PrintDownloadedLogoParameters.Memory == MemoryDestination.PrintBuffer) return null;
            Command[6] = (byte)((Option.PrintDownloadedLogoParameters.Memory == MemoryDestination.RAM) ? 0x55 : 0x45);
            Command[7] = (byte)Option.PrintDownloadedLogoParameters.Key1;
            Command[8] = (byte)Option.PrintDownloadedLogoParameters.Key2;
            Command[9] = (byte)(Option.PrintDownloadedLogoParameters.IsDoubleWidth ? 2 : 1);
            Command[10] = (byte)(Option.PrintDownloadedLogoParameters.IsDoubleHeight ? 2 : 1);
            return Command;
        }
        private byte[] GetEnableDisableWatermarkCommand(ParameterOption Option)
        {
            byte[] Command = {
                0x1D, 0x28, 0x4C, 0x09, 0x00, 0x30, 0x63,
                0x19,
                0x19,
                0x01,
                0x01,
                0x00,
                0x01,
                0x01
            };
            // When disabled, the command keeps the default key, size, alignment and offset bytes
            // from the initializer.
            if (Option.WatermarkSettingParameters.IsEnable)
            {
                Command[7] = (byte)Option.WatermarkSettingParameters.Key1;
                Command[8] = (byte)Option.WatermarkSettingParameters.Key2;
                Command[9] = (byte)(Option.WatermarkSettingParameters.IsDoubleWidth ? 2 : 1);
                Command[10] = (byte)(Option.WatermarkSettingParameters.IsDoubleHeight ? 2 : 1);
                Command[11] = (byte)Option.WatermarkSettingParameters.Alignment;
                // The offset is split into low and high bytes. Values above 65535 lose their upper
                // bits.
                Command[12] = (byte)(Option.WatermarkSettingParameters.Offset % 256);
                Command[13] = (byte)(Option.WatermarkSettingParameters.Offset / 256);
            }
            return Command;
        }
        private byte[] GetEnableDisableTopLogoCommand(ParameterOption Option)
        {
            byte[] EnableCommand = {
                0x1C, 0x28, 0x45, 0x04, 0x00, 0x41, 0x02, 0x30, 0x30
            };
            byte[] DisableCommand = {
                0x1C, 0x28, 0x45, 0x06, 0x00, 0x3C, 0x02, 0x30, 0x43, 0x4C, 0x52
            };
            // The selector byte is the inverse of the flag: 0x30 when enabled and 0x31 when
            // disabled.
            EnableCommand[8] = (byte)(Option.TopLogoSettingParameters.IsEnable ? 0x30 : 0x31);

            byte[] SetLogoCommand = {
                0x1C, 0x28, 0x45, 0x06, 0x00, 0x3E, 0x02,
                0x00,
                0x00,
                0x00,
                0x00
            };
            SetLogoCommand[7] = (byte)(Option.TopLogoSettingParameters.Key1);
            SetLogoCommand[8] = (byte)(Option.TopLogoSettingParameters.Key2);
            // The alignment is sent as an ASCII digit. Reading it back subtracts 0x30 again.
            SetLogoCommand[9] = (byte)(Option.TopLogoSettingParameters.Alignment + 0x30);
            SetLogoCommand[10] = (byte)(Option.TopLogoSettingParameters.RemovedLinesNumber);

            byte[] SettingCommand = {
                0x1C, 0x28, 0x45, 0x0C, 0x00, 0x40, 0x02,
                0x30,
                0x00,
                0x40,
                0x00,
                0x41,
                0x00,
                0x42,
                0x00,
                0x43,
                0x00
            };
            SettingCommand[8] = (byte)(Option.TopLogoSettingParameters.IsPrintAtPaperFeed ? 0x31 : 0x30);
            SettingCommand[10] = (byte)(Option.TopLogoSettingParameters.IsPrintAtPowerOn ? 0x31 : 0x30);
            SettingCommand[12] = (byte)(Option.TopLogoSettingParameters.IsPrintAtCoverClose ? 0x31 : 0x30);
            SettingCommand[14] = (byte)(Option.TopLogoSettingParameters.IsPrintAtClearBuffer ? 0x31 : 0x30);
            SettingCommand[16] = (byte)(Option.TopLogoSettingParameters.IsPrintAtFeedButtonPressed ? 0x31 : 0x30);

            List<byte> Command = new List<byte>();
            Command.AddRange(EnableCommand);
            // Enabling sends enable + key/alignment + print triggers, in that order. Disabling
            // sends enable + the disable block only.
            if (Option.TopLogoSettingParameters.IsEnable)
            {
                Command.AddRange(SetLogoCommand);
                Command.AddRange(SettingCommand);
            }
            else
            {
                Command.AddRange(DisableCommand);
            }
            return Command.ToArray();
        }
        private byte[] GetEnableDisableBottomLogoCommand(ParameterOption Option)
        {
            byte[] EnableCommand = {
                0x1C, 0x28, 0x45, 0x04, 0x00, 0x41, 0x02, 0x31, 0x30
            };
            byte[] DisableCommand = {
                0x1C, 0x28, 0x45, 0x06, 0x00, 0x3C, 0x02, 0x31, 0x43, 0x4C, 0x52
            };
            EnableCommand[8] = (byte)(Option.BottomLogoSettingParameters.IsEnable ? 0x30 : 0x31);

            byte[] SetLogoCommand = {
                0x1C, 0x28, 0x45, 0x05, 0x00, 0x3F, 0x02, 0x00,
                0x00,
                0x00
            };
            SetLogoCommand[7] = (byte)(Option.BottomLogoSettingParameters.Key1);
            SetLogoCommand[8] = (byte)(Option.BottomLogoSettingParameters.Key2);
            SetLogoCommand[9] = (byte)(Option.BottomLogoSettingParameters.Alignment + 0x30);

            var Command = new List<byte>();
            Command.AddRange(EnableCommand);
            // The bottom logo takes only key and alignment. It has no removed-lines or trigger
            // settings.
            if (Option.BottomLogoSettingParameters.IsEnable)
            {
                Command.AddRange(SetLogoCommand);
            }
            else
            {
                Command.AddRange(DisableCommand);
            }
            return Command.ToArray();
        }

        public List<byte> RetrieveLogoData(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, byte[] Command)
        {
            List<byte> Received = new List<byte>();
            bool IsEOL = false;
            if (PrinterInfo.Interface == PrinterInterface.USB)
            {
                byte[] _Received = new byte[25];
                // Transfer opens and closes the port itself, so the port the caller opened is
                // closed first. The USB reply is limited to 25 bytes.
                ZaldefenIf.ClosePort();
                ZaldefenIf.Transfer(TransferType.UsbBulk, Command, (uint)Command.Length, ref _Received, 300);
                // The USB reply is taken up to and including its first zero byte. If no zero
                // arrives, FindIndex gives -1 and the result is an empty list.
                int EndPos = _Received.ToList().FindIndex(x => x == 0x00);
                byte[] Packet = new byte[EndPos + 1];
                try
                {
                    Array.Copy(_Received, 0, Packet, 0, EndPos + 1);
                    Received = Packet.ToList();
                }
                catch { ZaldefenIf.Fini(); return null; }
            }
            else
            {
                // The reply is read in 1024-byte pieces until a piece ends in a zero byte.
                ZaldefenIf.SendPort(Command, (uint)Command.Length, 10000);
                while (IsEOL == false)
                {
                    byte[] _Received = new byte[1024];
                    int ReceivedLength = ZaldefenIf.ReceivePort(ref _Received, 10000);
                    // A zero or negative receive finalizes the interface and returns null, so
                    // callers treat it as failure.
                    if (ReceivedLength <= 0)
                    {
                        ZaldefenIf.Fini();
                        return null;
                    }
                    try
                    {
                        byte[] Packet = null;
                        if (ReceivedLength == 1024 && _Received[1023] == 0x00)
                        {
                            IsEOL = true;
                            Packet = new byte[1024];
                        }
                        else if (ReceivedLength < 1024 && _Received[ReceivedLength - 1] == 0x00)
                        {
                            IsEOL = true;
                            Packet = new byte[ReceivedLength];
                        }
                        else
                        {
                            Packet = new byte[ReceivedLength];
                        }
                        Array.Copy(_Received, 0, Packet, 0, ReceivedLength);
                        Received.AddRange(Packet);
                    }
                    catch { ZaldefenIf.Fini(); return null; }
                }
            }
            return Received;
        }
        public int RetrieveDownloadedImageInformation(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, ObservableCollection<ImageInformation> AllFileInfoList)
        {
            byte[] DownloadedLogoFlashCommand = { 0x1D, 0x28, 0x4C, 0x04, 0x00, 0x30, 0x40, 0x4B, 0x43 };
            byte[] DownloadedLogoRamCommand = { 0x1D, 0x28, 0x4C, 0x04, 0x00, 0x30, 0x50, 0x4B, 0x43 };
            byte[] TopLogoSettingCommand = { 0x1C, 0x28, 0x45, 0x03, 0x00, 0x3D, 0x02, 0x30 };
            byte[] BottomLogoSettingCommand = { 0x1C, 0x28, 0x45, 0x03, 0x00, 0x3D, 0x02, 0x31 };
            byte[] LogoSettingCommand = { 0x1C, 0x28, 0x45, 0x03, 0x00, 0x3D, 0x02, 0x32 };
            byte[] BuzzerCommand = { 0x1F, 0x12, 0xA8 };
            byte[] BuzzerCommand2 = { 0x1F, 0x12, 0xA9 };

            List<byte> DownloadedLogoFlash = new List<byte>();
            List<byte> DownloadedLogoRam = new List<byte>();
            List<byte> DownloadedTopLogo = new List<byte>();
            List<byte> DownloadedBottomLogo = new List<byte>();
            List<byte> DownloadedLogoSetting = new List<byte>();
            try
            {
                // Only a negative OpenPort result aborts here. The init return value is not
                // checked, and exceptions return 0.
                PrinterInfo.InitAsXXXX(ZaldefenIf);
                if (ZaldefenIf.OpenPort(1000) < 0) { ZaldefenIf.Fini(); return 0; }
            }
            catch { return 0; }

            // All five queries must succeed. Any null finalizes the interface and returns 0 before
            // the buzzer bytes are read.
            DownloadedLogoFlash = RetrieveLogoData(PrinterInfo, ZaldefenIf, DownloadedLogoFlashCommand);
            if (DownloadedLogoFlash == null) { ZaldefenIf.Fini(); return 0; }
            DownloadedLogoRam = RetrieveLogoData(PrinterInfo, ZaldefenIf, DownloadedLogoRamCommand);
            if (DownloadedLogoRam == null) { ZaldefenIf.Fini(); return 0; }
            DownloadedTopLogo = RetrieveLogoData(PrinterInfo, ZaldefenIf, TopLogoSettingCommand);
            if (DownloadedTopLogo == null) { ZaldefenIf.Fini(); return 0; }
            DownloadedBottomLogo = RetrieveLogoData(PrinterInfo, ZaldefenIf, BottomLogoSettingCommand);
            if (DownloadedBottomLogo == null) { ZaldefenIf.Fini(); return 0; }
            DownloadedLogoSetting = RetrieveLogoData(PrinterInfo, ZaldefenIf, LogoSettingCommand);
            if (DownloadedLogoSetting == null) { ZaldefenIf.Fini(); return 0; }

            List<byte> BuzzerSetting = new List<byte>();

            if (PrinterInfo.Interface == PrinterInterface.USB)
            {
                byte[] _Received = new byte[2];
                byte[] Packet = new byte[BuzzerCommand.Length + BuzzerCommand2.Length];
                Array.Copy(BuzzerCommand, 0, Packet, 0, BuzzerCommand.Length);
                Array.Copy(BuzzerCommand2, 0, Packet, BuzzerCommand.Length, BuzzerCommand2.Length);
                // Over USB both queries go out in one packet, and the reply is read into a 2-byte
                // buffer.
                if (ZaldefenIf.Transfer(TransferType.UsbBulk, Packet, (uint)Packet.Length, ref _Received, 10000) <= 0) { ZaldefenIf.Fini(); return 0; }
                BuzzerSetting = _Received.ToList();
            }
            else
            {
                ZaldefenIf.SendPort(BuzzerCommand, (uint)BuzzerCommand.Length, 10000);
                ZaldefenIf.SendPort(BuzzerCommand2, (uint)BuzzerCommand2.Length, 10000);
                int ReceivedLength = 0;
                // Reading continues until at least two bytes arrive. Byte 0 is used for the top
                // logo and byte 1 for the bottom logo.
                while (ReceivedLength < 2)
                {
                    byte[] _Received = new byte[1024];
                    int _ReceivedLength = ZaldefenIf.ReceivePort(ref _Received, 10000);
                    if (_ReceivedLength <= 0)
                    {
                        ZaldefenIf.Fini();
                        return 0;
                    }
                    byte[] Packet = new byte[_ReceivedLength];
                    Array.Copy(_Received, 0, Packet, 0, _ReceivedLength);
                    BuzzerSetting.AddRange(Packet);
                    ReceivedLength += _ReceivedLength;
                }
            }
            ZaldefenIf.Fini();

            int Index = 0;
            // More than four bytes means at least one key pair follows the three-byte header.
            if (DownloadedLogoFlash.Count > 4)
            {
                try
                {
                    // Key pairs start at index 3, and Count - 1 keeps the pair read in range. For
                    // example, 8 bytes yield pairs at 3/4 and 5/6.
                    for (int i = 3; i < DownloadedLogoFlash.Count - 1; i += 2)
                    {
                        ImageInformation Info = new ImageInformation($"Downloaded Logo Flash #{DownloadedLogoFlash[i]}/{DownloadedLogoFlash[i + 1]}", 0, 0, 0, "", RegisterColor.Grayscale);
                        Info.Destination = 0;
                        Info.Memory = "Flash";
                        Info.KeyCode1 = DownloadedLogoFlash[i];
                        Info.KeyCode2 = DownloadedLogoFlash[i + 1];
                        Info.DownloadLogoParameters.Memory = MemoryDestination.FlashMemory;
                        Info.DownloadLogoParameters.Key1 = DownloadedLogoFlash[i];
                        Info.DownloadLogoParameters.Key2 = DownloadedLogoFlash[i + 1];
                        Info.PrintDownloadedLogoParameters.Memory = MemoryDestination.FlashMemory;
                        Info.PrintDownloadedLogoParameters.Key1 = DownloadedLogoFlash[i];
                        Info.PrintDownloadedLogoParameters.Key2 = DownloadedLogoFlash[i + 1];
                        // A logo is marked as the top logo only when its key pair matches bytes 5
                        // and 6 of the top-logo reply.
                        if (DownloadedTopLogo.Count > 5 && DownloadedTopLogo[5] == Info.DownloadLogoParameters.Key1 && DownloadedTopLogo[6] == Info.DownloadLogoParameters.Key2)
                        {
                            Info.TopLogoSettingParameters.IsEnable = BuzzerSetting[0] == 1;
                            Info.TopLogoSettingParameters.Key1 = DownloadedTopLogo[5];
                            Info.TopLogoSettingParameters.Key2 = DownloadedTopLogo[6];
                            Info.TopLogoSettingParameters.Alignment = (PrintAlignment)(DownloadedTopLogo[7] - 0x30);
                            Info.TopLogoSettingParameters.RemovedLinesNumber = DownloadedTopLogo[8];
                            Info.TopLogoSettingParameters.IsPrintAtPaperFeed = DownloadedLogoSetting[5] == 0x31;
                            Info.TopLogoSettingParameters.IsPrintAtPowerOn = DownloadedLogoSetting[6] == 0x31;
                            Info.TopLogoSettingParameters.IsPrintAtCoverClose = DownloadedLogoSetting[7] == 0x31;
                            Info.TopLogoSettingParameters.IsPrintAtClearBuffer = DownloadedLogoSetting[8] == 0x31;
                            Info.TopLogoSettingParameters.IsPrintAtFeedButtonPressed = DownloadedLogoSetting[9] == 0x31;
                        }
                        if (DownloadedBottomLogo.Count > 5 && DownloadedBottomLogo[5] == Info.DownloadLogoParameters.Key1 && DownloadedBottomLogo[6] == Info.DownloadLogoParameters.Key2)
                        {
                            Info.BottomLogoSettingParameters.IsEnable = BuzzerSetting[1] == 1;
                            Info.BottomLogoSettingParameters.Key1 = DownloadedBottomLogo[5];
                            Info.BottomLogoSettingParameters.Key2 = DownloadedBottomLogo[6];
                            Info.BottomLogoSettingParameters.Alignment = (PrintAlignment)(DownloadedBottomLogo[7] - 0x30);
                        }
                        Info.IsFromPrinter = true;
                        AllFileInfoList.Add(Info);
                        Index++;
                    }
                }
                catch { }
            }
            // RAM logos are parsed the same way as flash, but with Destination 1 and RAM memory.
            if (DownloadedLogoRam.Count > 4)
            {
                try
                {
                    for (int i = 3; i < DownloadedLogoRam.Count - 1; i += 2)
                    {
                        ImageInformation Info = new ImageInformation($"Downloaded Logo RAM #{DownloadedLogoRam[i]}/{DownloadedLogoRam[i + 1]}", 0, 0, 0, "", RegisterColor.Grayscale);
                        Info.Destination = 1;
                        Info.Memory = "RAM";
                        Info.KeyCode1 = DownloadedLogoRam[i];
                        Info.KeyCode2 = DownloadedLogoRam[i + 1];
                        Info.DownloadLogoParameters.Memory = MemoryDestination.RAM;
                        Info.DownloadLogoParameters.Key1 = DownloadedLogoRam[i];
                        Info.DownloadLogoParameters.Key2 = DownloadedLogoRam[i + 1];
                        Info.PrintDownloadedLogoParameters.Memory = MemoryDestination.RAM;
                        Info.PrintDownloadedLogoParameters.Key1 = DownloadedLogoRam[i];
                        Info.PrintDownloadedLogoParameters.Key2 = DownloadedLogoRam[i + 1];
                        if (DownloadedTopLogo.Count > 5 && DownloadedTopLogo[5] == Info.DownloadLogoParameters.Key1 && DownloadedTopLogo[6] == Info.DownloadLogoParameters.Key2)
                        {
                            Info.TopLogoSettingParameters.IsEnable = BuzzerSetting[0] == 1;
                            Info.TopLogoSettingParameters.Key1 = DownloadedTopLogo[5];
                            Info.TopLogoSettingParameters.Key2 = DownloadedTopLogo[6];
                            Info.TopLogoSettingParameters.Alignment = (PrintAlignment)(DownloadedTopLogo[7] - 0x30);
                            Info.TopLogoSettingParameters.RemovedLinesNumber = DownloadedTopLogo[8];
                            Info.TopLogoSettingParameters.IsPrintAtPaperFeed = DownloadedLogoSetting[5] == 0x31;
                            Info.TopLogoSettingParameters.IsPrintAtPowerOn = DownloadedLogoSetting[6] == 0x31;
                            Info.TopLogoSettingParameters.IsPrintAtCoverClose = DownloadedLogoSetting[7] == 0x31;
                            Info.TopLogoSettingParameters.IsPrintAtClearBuffer = DownloadedLogoSetting[8] == 0x31;
                            Info.TopLogoSettingParameters.IsPrintAtFeedButtonPressed = DownloadedLogoSetting[9] == 0x31;
                        }
                        if (DownloadedBottomLogo.Count > 5 && DownloadedBottomLogo[5] == Info.DownloadLogoParameters.Key1 && DownloadedBottomLogo[6] == Info.DownloadLogoParameters.Key2)
                        {
                            Info.BottomLogoSettingParameters.IsEnable = BuzzerSetting[1] == 1;
                            Info.BottomLogoSettingParameters.Key1 = DownloadedBottomLogo[5];
                            Info.BottomLogoSettingParameters.Key2 = DownloadedBottomLogo[6];
                            Info.BottomLogoSettingParameters.Alignment = (PrintAlignment)(DownloadedBottomLogo[7] - 0x30);
                        }
                        Info.IsFromPrinter = true;
                        AllFileInfoList.Add(Info);
                        Index++;
                    }
                }
                catch { }
            }
            // Returns 1 whenever all queries succeeded, even if parsing stopped early.
            return 1;
        }

        public int RetrieveMemoryCapacity(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf)
        {
            int Capacity = 0;
            byte[] Command = { 0x1D, 0x28, 0x4C, 0x02, 0x00, 0x30, 0x00 };

            List<byte> Ret = new List<byte>();
            try
            {
                PrinterInfo.InitAsXXXX(ZaldefenIf);
                if (ZaldefenIf.OpenPort(1000) < 0) { ZaldefenIf.Fini(); return 0; }
            }
            catch { return 0; }

            Ret = RetrieveLogoData(PrinterInfo, ZaldefenIf, Command);
            ZaldefenIf.Fini();
            // Replies shorter than three bytes give 0, the same as a failure.
            if (Ret == null || Ret.Count < 3) return 0;
            // After reversing, index 0 is the trailing zero and the last two bytes are the leading
            // header. The ASCII digits between them are summed least significant first. For
            // example, reply h h '1' '2' '3' 0 reverses to 0 '3' '2' '1' h h, giving 3 + 20 + 100
            // = 123.
            Ret.Reverse();
            for (int i = 1; i < Ret.Count - 2; i++)
            {
                Capacity += ((Ret[i] - 0x30) * (int)Math.Pow(10, i - 1));
            }
            return Capacity;
        }
        public int RetrieveRemainingMemory(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, MemoryDestination Destination)
        {
            int Remaining = 0;
            byte[] Command = { 0x1D, 0x28, 0x4C, 0x02, 0x00, 0x30, 0x00 };
            // Flash selects 0x03. Every other destination, including the print buffer, selects
            // 0x04.
            Command[6] = (byte)((Destination == MemoryDestination.FlashMemory) ? 0x03 : 0x04);
            List<byte> Ret = new List<byte>();
            try
            {
                PrinterInfo.InitAsXXXX(ZaldefenIf);
                if (ZaldefenIf.OpenPort(1000) < 0) { ZaldefenIf.Fini(); return 0; }
            }
            catch { return 0; }

            Ret = RetrieveLogoData(PrinterInfo, ZaldefenIf, Command);
            ZaldefenIf.Fini();
            if (Ret == null || Ret.Count < 3) return 0;
            Ret.Reverse();
            // Parses the same reversed ASCII-decimal layout as RetrieveMemoryCapacity.
            for (int i = 1; i < Ret.Count - 2; i++)
            {
                Remaining += ((Ret[i] - 0x30) * (int)Math.Pow(10, i - 1));
            }
            return Remaining;
        }
    }
}
