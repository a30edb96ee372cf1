using System;

namespace RalneTor.CUI
{
    /// <summary>
    /// Holds the parsed command-line options; LogPath and XMLPath start empty, not null, so string
    /// comparisons against "" work.
    /// </summary>
    public class ParameterArgument
    {
        #region Property Member

        public String PrinterModel { get; set; }
        public String ApplicationName { get; set; }
        public String XMLPath { get; set; }

        public Boolean IsUSBUpdateSpecified { get; set; }
        public Boolean IsSerialUpdateSpecified { get; set; }
        public Boolean IsEthernetUpdateSpecified { get; set; }

        public Boolean IsShowHelp { get; set; }
        public Boolean IsShowErrorCodes { get; set; }
        public Boolean IsLogOutput { get; set; }
        public Boolean IsSilentMode { get; set; }
        public String LogPath { get; set; }
        public Boolean IsShowApplicationList { get; set; }
        #endregion
        #region Pinnvoke Constructor

        public ParameterArgument()
        {
            LogPath = "";
            XMLPath = "";
        }
        #endregion
    }
}
