using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeRio.ImageDownload.Printer
{
    /// <summary>
    /// Printing an image that is not kept: its raster is stored in the print buffer, scaled as the
    /// print buffer parameters say, and printed from there, so stored logos are left alone
    /// </summary>
    internal static class PrintImage
    {
        /// <summary>GS ( L pL pH m fn 32: print the graphics data in the print buffer</summary>
        public static readonly byte[] PrintBufferCommand = { 0x1D, 0x28, 0x4C, 0x02, 0x00, 0x30, 0x32 };

        /// <summary>
        /// Define builds the model's define command (GS 8 L p1..p4 30 fn a kc1 kc2 b xL xH yL yH,
        /// then b planes of a colour byte and the raster); each plane goes to the print buffer with
        /// the long form of GS ( L fn 70 (a bx by c xL xH yL yH raster)
        /// </summary>
        public static byte[] GetCommand(ParameterOption Option, Func<ParameterOption, byte[]> Define)
        {
            ParameterOption Temporary = new ParameterOption();
            Temporary.DownloadLogoParameters.Conversion = Option.DownloadLogoParameters.Conversion;
            byte[] DefineCommand = Define(Temporary);
            if (DefineCommand == null)
                return null;

            int Planes = DefineCommand[12];
            int PlaneSize = (DefineCommand.Length - 17) / Planes;
            uint DataSize = (uint)(10 + PlaneSize - 1);
            List<byte> Command = new List<byte>();
            for (int Plane = 0; Plane < Planes; Plane++)
            {
                int Start = 17 + Plane * PlaneSize;
                Command.AddRange(new byte[] { 0x1D, 0x38, 0x4C, (byte)DataSize, (byte)(DataSize >> 8), (byte)(DataSize >> 16), (byte)(DataSize >> 24),
                    0x30, 0x70, DefineCommand[9],
                    (byte)(Option.PrintImageBufferParameters.IsDoubleWidth ? 2 : 1), (byte)(Option.PrintImageBufferParameters.IsDoubleHeight ? 2 : 1),
                    DefineCommand[Start], DefineCommand[13], DefineCommand[14], DefineCommand[15], DefineCommand[16] });
                Command.AddRange(DefineCommand.Skip(Start + 1).Take(PlaneSize - 1));
            }
            Command.AddRange(PrintBufferCommand);
            return Command.ToArray();
        }
    }
}
