using SoldaTix.PrinterConfiguration.Printer;

namespace SoldaTix.PrinterConfiguration
{
    /// <summary>
    /// class to set limitation per printer
    /// </summary>
    public class PrinterConfigurationLimitation
    {
        public bool IsSetTopOrBottomLogoEnableChanged;
        public string TopLogoSetting;
        public string BottomLogoSetting;

        public bool IsFontSizeAllowedToChange
        {
            get;
            set;
        }

        public bool IsTopLogoDisabled
        {
            get;
            set;
        }

        public bool IsBottomLogoDisabled
        {
            get;
            set;
        }

        ClaraLimitation mClaraLimitation
        {
            get;
            set;
        }

        AmyLimitation mAmyLimitation
        {
            get;
            set;
        }

        public PrinterConfigurationLimitation()
        {
            IsFontSizeAllowedToChange = true;
            mClaraLimitation = new ClaraLimitation();
            mAmyLimitation = new AmyLimitation();
        }

        /// <summary>
        /// Returns false for setting addresses the current logo and font state forbid opening; the
        /// address is compared ignoring case.
        /// </summary>
        public bool IsNextWindowAllowed(string settingAddress)
        {
            // Only the top logo flag is checked here; a disabled bottom logo blocks no address.
            if (IsTopLogoDisabled)
            {
                switch (settingAddress.ToLower())
                {
                    case "a6":
                    case "a5":
                    case "a7":
                    case "a3":
                    case "a4":
                        return false;
                }
            }

            // Font size lives at address 21 and is blocked only when font change is turned off.
            if (!IsFontSizeAllowedToChange && string.Compare(settingAddress.ToLower(), "21", true) == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A value of 00 means the bottom logo is off; any other value, including empty, turns it
        /// on.
        /// </summary>
        public void CheckEnableBottomLogo(string settingValue)
        {
            if (string.Compare(settingValue, "00", true) == 0)
            {
                IsBottomLogoDisabled = true;
            }
            else
            {
                IsBottomLogoDisabled = false;
            }
        }

        /// <summary>
        /// Same rule as the bottom logo: only 00 disables it.
        /// </summary>
        public void CheckEnableTopLogo(string settingValue)
        {
            if (string.Compare(settingValue, "00", true) == 0)
            {
                IsTopLogoDisabled = true;
            }
            else
            {
                IsTopLogoDisabled = false;
            }
        }

        /// <summary>
        /// Only the software and hardware categories are read from the settings file; all others,
        /// including null-free empty text, give false.
        /// </summary>
        public bool IsXmlCategoryAllowed(string Category)
        {
            switch (Category.ToLower())
            {
                case "software":
                case "hardware":
                    return true;
            }
            return false;
        }

        public bool SkipSubList(string Address, string Value, string PrinterModel)
        {
            // Model names are compared ignoring case, so codes differing only in letter case still
            // match.
            if (string.Compare(PrinterModel, CommonFunction.PrinterModel1, true) == 0)
            {
                return mClaraLimitation.SkipSubList(Address, Value);
            }

            if (string.Compare(PrinterModel, CommonFunction.PrinterModel2, true) == 0)
            {
                return mAmyLimitation.SkipSubList(Address, Value);
            }

            return false;
        }

        /// <summary>
        /// Passes the value through to the model's own limits; models without limits get the value
        /// unchanged.
        /// </summary>
        public string ManipulateValue(string Address, string Value, string PrinterModel)
        {
            if (string.Compare(PrinterModel, CommonFunction.PrinterModel1, true) == 0)
            {
                return mClaraLimitation.ManipulateValue(Address, Value);
            }

            if (string.Compare(PrinterModel, CommonFunction.PrinterModel2, true) == 0)
            {
                return mAmyLimitation.ManipulateValue(Address, Value);
            }

            return Value;
        }
    }
}
