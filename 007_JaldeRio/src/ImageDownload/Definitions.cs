using BaseWindowSystem;

namespace JaldeRio.ImageDownload
{
    /// <summary>
    /// Only DownloadLogo, PrintLogo, DeleteLogo and WatermarkOption can come from the settings file
    /// parser; the other members are set elsewhere.
    /// </summary>
    public enum MethodType
    {
        DownloadLogo,
        PrintLogo,
        DeleteLogo,
        PrintImage,
        WatermarkOption,
        TopLogoSetting,
        BottomLogoSetting,
        DownloadandSetWatermark,
        DownloadandSetTopLogo,
        DownloadandSetBottomLogo,
        TestPrint,
        AutoPrint
    };

    /// <summary>
    /// The settings file can select only RAM or FlashMemory; PrintBuffer is never produced by the
    /// parser.
    /// </summary>
    public enum MemoryDestination
    {
        FlashMemory,
        RAM,
        PrintBuffer
    }
    
    /// <summary>
    /// The parser maps the color codes Gray, Mono_D, Mono_C, Mono_E and Mono_T to these members in
    /// this order.
    /// </summary>
    public enum RegisterColor
    {
        Grayscale,
        MonochromeDispersedOrderedDither,
        MonochromeClusteredOrderedDither,
        MonochromeErrorDiffusion,
        MonochromeThreshold
    };

    /// <summary>
    /// The parser maps the alignment strings left, center, right, roll1, roll2 and twist to these
    /// members.
    /// </summary>
    public enum PrintAlignment
    {
        Left,
        Center,
        Right,
        Roll1,
        Roll2,
        Twist
    };

    public enum MenuMode
    {
        DownloadLogo,
        SetDownloadedLogo,
    };

    public enum CurrentProgress
    {
        None,
        OnGoing,
        Finished,
        Error
    };

    public enum CommunicationTarget
    {
        File,
        Printer
    }
}
