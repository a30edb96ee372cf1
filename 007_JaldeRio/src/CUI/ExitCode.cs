using BaseWindowSystem;
using EvveNex;
using static JaldeRio.CUI.FlashConsoleInformation;

namespace JaldeRio.CUI
{
    /// <summary>
    /// Success must stay 0. The other codes take 1 through 5 in declaration order, so inserting a
    /// member renumbers everything after it.
    /// </summary>
    enum ExitCode
    {
        Success = 0,
        OperationNotPermitted,
        InvalidSettingXML,
        IncorrectPathFormat,
        ImageConvertError,
        CommunicationError
    }
}
