using ValviRia;

namespace JaldeRio.FirmwareDownload
{
    /// <summary>
    /// Progress states for firmware download; the image download namespace keeps its own matching
    /// enum.
    /// </summary>
    public enum CurrentProgress
    {
        None,
        OnGoing,
        Finished,
        Error
    };

    public enum FirmwareFileType
    {
        IPL,
        MAIN,
        SBCS,
        DBCS,
        TABLE,
        PRINTER_CONFIG
    };
}
