namespace JaldeRio
{
    /// <summary>
    /// The values are grouped in bands: 0-1 for inspect and download, 50s for procedure steps, 500s
    /// for communication and image commands, 800s for execution.
    /// </summary>
    internal enum FuncNo
    {
        InspectFirmwareFile = 0,
        Download = 1,
        DownloadProcedure = 50,
        WaitToRebootPrinter = 51,
        Communicating = 500,
        GetDownloadLogoCommand = 550,
        GetPrintImageCommand = 551,
        SendProcedure = 552,
        InspectImageFile = 553,
        Execute = 800,
        ExecuteFirmwareDownload = 801,
        ExecuteLogoDownload = 802
    };
}
