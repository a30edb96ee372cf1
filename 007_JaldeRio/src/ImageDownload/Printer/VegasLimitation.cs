using System;
using System.Linq;
using System.Windows.Media;
using BaseWindowSystem;
using EvveNex;
using ValviRia;

namespace JaldeRio.ImageDownload.Printer
{
    internal partial class VegasLimitation
    {
        // []----------------------------[]
        //  CONSTANT
        // []----------------------------[]
        private static int gFixedJob = 2;



        // []----------------------------[]
        //  MEMBER VARIABLE
        // []----------------------------[]
        private ZALDEFENLog mLog;
        private byte[] mCommand;



        // []----------------------------[]
        //  CONSTRUCTOR
        // []----------------------------[]
        public VegasLimitation(ZALDEFENLog Log)
        {
            mLog = Log;
        }



        // []----------------------------[]
        //  PUBLIC PROPERTY METHOD
        // []----------------------------[]
        public bool IsSupport(MethodType Method, ZALDEFENImageConvertor ZaldefenImgConv, ParameterOption Option)
        {
            switch (Method)
            {
                case MethodType.DeleteLogo:
                    mCommand = GetDeleteLogoCommand(Option);
                    break;
                case MethodType.PrintLogo:
                    mCommand = GetPrintLogoCommand(Option);
                    break;
                case MethodType.DownloadLogo:
                    mCommand = GetDownloadLogoCommand(Option, ZaldefenImgConv);
                    break;
                default:
                    mCommand = GetPrintImageCommand(Option, ZaldefenImgConv);
                    break;
            }
            return (mCommand != null) ;
        }


        public bool IsExecutable()
        {
            return (mCommand != null);
        }


        public byte[] GetOutputCommand(MethodType Method, ZALDEFENImageConvertor ZaldefenImgConv, ParameterOption Option)
        {
            switch (Method)
            {
                case MethodType.DeleteLogo:
                    return GetDeleteLogoCommand(Option);
                case MethodType.PrintLogo:
                    return GetPrintLogoCommand(Option);
                case MethodType.DownloadLogo:
                    return GetDownloadLogoCommand(Option, ZaldefenImgConv);
                default:
                    return GetPrintImageCommand(Option, ZaldefenImgConv);
            }
        }

        public int GetOneTimeCount()
        {
            // The step count is two fixed steps (open and close) plus one step per 1024-byte
            // chunk, rounded up; a 2500-byte command gives 2 + 2 + 1 = 5 steps. mCommand must
            // already be set by IsSupport.
            return (gFixedJob + (mCommand.Length / 1024) + ((mCommand.Length % 1024) == 0 ? 0 : 1));
        }

        /// <summary>
        /// Same step count as GetOneTimeCount, but for a command the caller holds; 1024 bytes
        /// exactly gives 2 + 1 + 0 = 3 steps.
        /// </summary>
        public int GetPredictedSendingCount(byte[] Commands)
        {
            return (gFixedJob + (Commands.Length / 1024) + ((Commands.Length % 1024) == 0 ? 0 : 1));
        }



        // []----------------------------[]
        //  PUBLIC METHOD
        // []----------------------------[]
        public void SendProcedure(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, int Step, byte[] Commands)
        {
            mLog.Verbose(552, Sign.Other, "Step: " + Step);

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
            else if (ZALDEFENCommon.IsWithInRange(1, Step, GetPredictedSendingCount(Commands) - 2))  // Except First and Last
            {
                // Step 1 sends bytes 0 to 1023, step 2 starts at 1024, and so on, so chunk steps
                // are numbered from 1, not 0.
                uint Offset = (uint)((Step - 1) * 1024);
                // The last chunk may be short; with 2500 bytes, step 3 sends 2500 - 2048 = 452
                // bytes.
                uint Count = (uint)Math.Min(1024, Commands.Length - ((Step - 1) * 1024));

                // A partial write counts as failure, so the whole job stops instead of sending a
                // gap in the command stream.
                if (ZaldefenIf.SendPort(Commands, Offset, Count, 10000) != Count)
                {
                    throw new Exception("Can't Send a part of Command");
                }
            }
            else if (Step == GetPredictedSendingCount(Commands) - 1)
            {
                ZaldefenIf.ClosePort();
                ZaldefenIf.Fini();
            }
        }


        /// <summary>
        /// Same sequence as the overload above, but it sends the command stored by the last
        /// IsSupport call.
        /// </summary>
        public void SendProcedure(PrinterInformation PrinterInfo, ZALDEFENInterface ZaldefenIf, int Step)
        {
            mLog.Verbose(552, Sign.Other, "Step: " + Step);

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
            else if (ZALDEFENCommon.IsWithInRange(1, Step, GetOneTimeCount() - 2))  // Except First and Last
            {
                uint Offset = (uint)((Step - 1) * 1024);
                uint Count = (uint)Math.Min(1024, mCommand.Length - ((Step - 1) * 1024));

                if (ZaldefenIf.SendPort(mCommand, Offset, Count, 10000) != Count)
                {
                    throw new Exception("Can't Send a part of Command");
                }
            }
            else if (Step == GetOneTimeCount() - 1)
            {
                ZaldefenIf.ClosePort();
                ZaldefenIf.Fini();
            }
        }

        /// <summary>
        /// Builds the logo upload command for 1-bit or 4-bit gray images; any other pixel format
        /// gives null, as does any exception, so the caller treats the job as unsupported.
        /// </summary>
        private byte[] GetDownloadLogoCommand(ParameterOption Option, ZALDEFENImageConvertor Convertor)
        {
            try
            {
                if ((Convertor.New.Format.Equals(PixelFormats.Gray4) == false) && (Convertor.New.Format.Equals(PixelFormats.BlackWhite) == false))
                {
                    return null;
                }

                // Convert Image Array
                byte[] ImgArr = Convertor.GetConvertImageArray();
                bool IsGray = (Convertor.New.Format == PixelFormats.Gray4);
                // Every byte of the image array is bit-inverted before it is packed, so set bits
                // in the command are the inverse of the converter's pixel bits.
                foreach (var pair in ImgArr.Select((v, i) => new { v, i }))
                {
                    ImgArr[pair.i] = (byte)(~pair.v);
                }
                // Width and height are cut to 16 bits to fit the two-byte little-endian fields
                // written below.
                ushort Width = (ushort)Convertor.OrigWidth;
                ushort Height = (ushort)Convertor.OrigHeight;

                // Make Command
                int DataBodyCount = (((Width + 7) / 8) * Height * (IsGray ? 4 : 1)) + (IsGray ? 4 : 1);
                // The 10 extra bytes are header bytes 7 to 16 that come after the length field, so
                // DataCount counts everything after byte 6.
                uint DataCount = (uint)(10 + DataBodyCount);

                byte[] Commands = new byte[7 + DataCount];
                Commands[0] = 0x1D;
                Commands[1] = 0x38;
                Commands[2] = 0x4C;
                // DataCount is written as four bytes, least significant first.
                Commands[3] = (byte)(DataCount % 256);
                Commands[4] = (byte)(DataCount / 256);
                Commands[5] = (byte)(DataCount / 65536);
                Commands[6] = (byte)(DataCount / 16777216);
                Commands[7] = 0x30;

                Commands[8] = (byte)((Option.DownloadLogoParameters.Memory == MemoryDestination.FlashMemory) ? 0x43 : 0x53);
                Commands[9] = (byte)(IsGray ? 0x34 : 0x30);
                Commands[10] = (byte)Option.DownloadLogoParameters.Key1;
                Commands[11] = (byte)Option.DownloadLogoParameters.Key2;
                Commands[12] = (byte)(IsGray ? 4 : 1);
                Commands[13] = (byte)(Width % 256);
                Commands[14] = (byte)(Width / 256);
                Commands[15] = (byte)(Height % 256);
                Commands[16] = (byte)(Height / 256);

                mLog.Verbose(550, Sign.Other, string.Format("Convert Start: Image({0}x{1}:{2}bpp), Destination={3}, Key({4}:{5})", Convertor.OrigWidth, Convertor.OrigHeight, Convertor.New.Format.BitsPerPixel, Option.DownloadLogoParameters.Memory, Option.DownloadLogoParameters.Key1, Option.DownloadLogoParameters.Key2));

                if (IsGray == false)
                {
                    Commands[17] = 0x31;
                    // The 1-bit path copies the inverted array directly after the marker byte, so
                    // it relies on the converter's row layout matching the padded plane size.
                    Array.Copy(ImgArr, 0, Commands, 18, ImgArr.Length);
                }
                else
                {
                    // BW is the padded number of bytes per row; each of the four planes is
                    // BW*Height bytes long, preceded by its marker byte, hence the +1 spacing
                    // between plane starts.
                    int BW = (Width + 7) / 8;
                    int ReserveIdx = 17;
                    int BIdx = ReserveIdx + (BW * Height) + 1;
                    int GIdx = BIdx + (BW * Height) + 1;
                    int RIdx = GIdx + (BW * Height) + 1;
                    Commands[ReserveIdx] = 0x31;
                    Commands[BIdx] = 0x32;
                    Commands[GIdx] = 0x33;
                    Commands[RIdx] = 0x34;
                    // The write indexes move past the marker bytes so pixel bits go into the plane
                    // bodies.
                    ReserveIdx++;
                    BIdx++;
                    GIdx++;
                    RIdx++;
                    int pixelIdx = 0;
                    for (int nH = 0; nH < Height; nH++)
                    {
                        for (int nW = 0; nW < Width; nW++)
                        {
                            // In the 4-bit source each row begins on a whole byte, so after an
                            // odd-width row the pixel index skips the unused low nibble.
                            if ((nW == 0) && (pixelIdx % 2 == 1))
                            {
                                pixelIdx++;
                            }
                            // Two pixels per source byte: an even index takes the high nibble and
                            // an odd one the low nibble.
                            byte ColorValue = (byte)((ImgArr[(pixelIdx * Convertor.New.Format.BitsPerPixel) / 8] >> ((pixelIdx % 2) == 0 ? 4 : 0)) & 0xF);
                            // Each nibble bit goes to a separate plane, from the highest bit into
                            // the first plane to the lowest bit into the last, leftmost pixel in
                            // bit 7.
                            byte B = (byte)((ColorValue & 0x8) >> 3);
                            byte G = (byte)((ColorValue & 0x4) >> 2);
                            byte R = (byte)((ColorValue & 0x2) >> 1);
                            byte A = (byte)((ColorValue & 0x1));
                            Commands[ReserveIdx] |= (byte)(B << (7 - (nW % 8)));
                            Commands[BIdx] |= (byte)(G << (7 - (nW % 8)));
                            Commands[GIdx] |= (byte)(R << (7 - (nW % 8)));
                            Commands[RIdx] |= (byte)(A << (7 - (nW % 8)));
                            if ((nW % 8) == 7)
                            {
                                ReserveIdx++;
                                BIdx++;
                                GIdx++;
                                RIdx++;
                            }
                            // When the width is not a multiple of 8, the last byte of a row is
                            // partly filled and never reaches nW % 8 == 7, so the indexes advance
                            // here to start the next row on a new byte.
                            if (((nW % Width) == (Width - 1)) && ((Width % 8) != 0))
                            {
                                ReserveIdx++;
                                BIdx++;
                                GIdx++;
                                RIdx++;
                            }
                            pixelIdx++;
                        }
                    }
                }
                mLog.Verbose(550, Sign.Other, "Convert End");

                return Commands;
            }
            catch (Exception e)
            {
                mLog.CrtErr(550, Sign.SignCrtError, string.Format("Exception: {0}", e.Message));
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


        /// <summary>
        /// Deleting from the print buffer has no command, so null marks the job unsupported.
        /// </summary>
        private byte[] GetDeleteLogoCommand(ParameterOption Option)
        {
            byte[] Commands = { 0x1D, 0x28, 0x4C, 0x04, 0x00, 0x30, 0x00, 0x00, 0x00 };

            if (Option.DeleteDownloadedLogoParameters.Memory == MemoryDestination.PrintBuffer)
            {
                return null;
            }

            // The function byte picks RAM or the other memory; Key1 and Key2 pick the logo to
            // delete.
            Commands[6] = (Option.DeleteDownloadedLogoParameters.Memory == MemoryDestination.RAM) ? (byte)0x52 : (byte)0x42;
            Commands[7] = (byte)Option.DeleteDownloadedLogoParameters.Key1;
            Commands[8] = (byte)Option.DeleteDownloadedLogoParameters.Key2;

            return Commands;
        }

        /// <summary>
        /// Like delete, printing from the print buffer has no command. The last two bytes are the
        /// width and height scale, 1 or 2.
        /// </summary>
        private byte[] GetPrintLogoCommand(ParameterOption Option)
        {
            byte[] Commands = { 0x1D, 0x28, 0x4C, 0x06, 0x00, 0x30, 0x00, 0x00, 0x00, 0x00, 0x00 };

            if (Option.PrintDownloadedLogoParameters.Memory == MemoryDestination.PrintBuffer)
            {
                return null;
            }

            Commands[6] = (Option.PrintDownloadedLogoParameters.Memory == MemoryDestination.RAM) ? (byte)0x55 : (byte)0x45;
            Commands[7] = (byte)Option.PrintDownloadedLogoParameters.Key1;
            Commands[8] = (byte)Option.PrintDownloadedLogoParameters.Key2;
            Commands[9] = (Option.PrintDownloadedLogoParameters.IsDoubleWidth ? (byte)2 : (byte)1);
            Commands[10] = (Option.PrintDownloadedLogoParameters.IsDoubleHeight ? (byte)2 : (byte)1);

            return Commands;
        }
    }
}
