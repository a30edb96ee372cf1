using System;
using System.Linq;

namespace JaldeRio.ImageDownload.Printer
{
    /// <summary>
    /// Printing an image that is not kept: it is defined in RAM under the keys 20H 20H with the
    /// model's own define command, printed and deleted again
    /// </summary>
    internal static class PrintImage
    {
        public static byte[] GetCommand(ParameterOption Option, Func<ParameterOption, byte[]> Define, Func<ParameterOption, byte[]> Print, Func<ParameterOption, byte[]> Delete)
        {
            ParameterOption Temporary = new ParameterOption();
            Temporary.DownloadLogoParameters.Conversion = Option.DownloadLogoParameters.Conversion;
            Temporary.DownloadLogoParameters.Memory = MemoryDestination.RAM;
            Temporary.PrintDownloadedLogoParameters.Memory = MemoryDestination.RAM;
            Temporary.DeleteDownloadedLogoParameters.Memory = MemoryDestination.RAM;
            Temporary.PrintDownloadedLogoParameters.IsDoubleWidth = Option.PrintImageBufferParameters.IsDoubleWidth;
            Temporary.PrintDownloadedLogoParameters.IsDoubleHeight = Option.PrintImageBufferParameters.IsDoubleHeight;

            byte[] DefineCommand = Define(Temporary);
            return (DefineCommand == null) ? null : DefineCommand.Concat(Print(Temporary)).Concat(Delete(Temporary)).ToArray();
        }
    }
}
