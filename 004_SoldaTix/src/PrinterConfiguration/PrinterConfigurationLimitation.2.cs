using System;

namespace SoldaTix.PrinterConfiguration
{
    // for all printers
    // 1. max print speed: exception
    // 2. LOGO Printing: depend
    class PrinterConfigurationLimitation
    {
        public bool IsTopLogoDisabled
        {
            get;
            set;
        } = false;

        public bool IsBottomLogoDisabled
        {
            get;
            set;
        } = false;

        public bool IsSetTopOrBottomLogoEnableChanged
        {
            get;
            set;
        } = false;

        public bool IsFontSizeAllowedToChange
        {
            get;
            set;
        } = false;

        public string TopLogoSetting
        {
            get;
            set;
        } = "";

        public string BottomLogoSetting
        {
            get;
            set;
        } = "";

        public bool IsXmlCategoryAllowed(string categoryName)
        {
            if (string.Compare(categoryName, "software", true) == 0
                || string.Compare(categoryName, "hardware", true) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Logo rows (A8/A9) are given IsEnable false, while every other setting type is enabled.
        /// </summary>
        public bool IsNextWindowAllowed(string settingNumber)
        {
            if (string.Compare(settingNumber, "A8", true) != 0
                && string.Compare(settingNumber, "A9", true) != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// No model limits speed values here; both hooks are pass-through.
        /// </summary>
        public bool SkipSubList(string SettingNumber, string SettingSubList, string printerModel)
        {
            return false;
        }

        public string ManipulateValue(string UnModifiedSetting, string SettingValueCur, string printerModel)
        {
            return SettingValueCur;
        }

        /// <summary>
        /// 01 sets IsTopLogoDisabled to true and 00 sets it to false; any other value leaves the
        /// flag unchanged.
        /// </summary>
        public void CheckEnableTopLogo(string settingValue)
        {
            if (String.Compare(settingValue, "01", true) == 0)
            {
                if (!IsTopLogoDisabled)
                {
                    IsTopLogoDisabled = true;
                }
            }
            else if (String.Compare(settingValue, "00", true) == 0)
            {
                if (IsTopLogoDisabled)
                {
                    IsTopLogoDisabled = false;
                }
            }
        }

        public void CheckEnableBottomLogo(string settingValue)
        {
            if (String.Compare(settingValue, "01", true) == 0)
            {
                if (!IsBottomLogoDisabled)
                {
                    IsBottomLogoDisabled = true;
                }
            }
            else if (String.Compare(settingValue, "00", true) == 0)
            {
                if (IsBottomLogoDisabled)
                {
                    IsBottomLogoDisabled = false;
                }
            }
        }
    }
}
