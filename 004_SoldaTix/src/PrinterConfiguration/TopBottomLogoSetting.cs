namespace SoldaTix.PrinterConfiguration
{
    /// <summary>
    /// Holds the key codes, justification and removed lines of the top and bottom logo
    /// </summary>
    public class TopBottomLogoSetting
    {
        public string TopLogoKeyCode1
        {
            get;
            set;
        }
        public string TopLogoKeyCode2
        {
            get;
            set;
        }
        public string TopLogoJustification
        {
            get;
            set;
        }
        public string TopLogoRemovedLine
        {
            get;
            set;
        }

        public string BottomLogoKeyCode1
        {
            get;
            set;
        }
        public string BottomLogoKeyCode2
        {
            get;
            set;
        }
        public string BottomLogoJustification
        {
            get;
            set;
        }

        /// <summary>
        /// Empty strings mean not yet read, so readers need no null checks.
        /// </summary>
        public TopBottomLogoSetting()
        {
            TopLogoKeyCode1 = "";
            TopLogoKeyCode2 = "";
            TopLogoJustification = "";
            TopLogoRemovedLine = "";
            BottomLogoKeyCode1 = "";
            BottomLogoKeyCode2 = "";
            BottomLogoJustification = "";
        }
    }
}
