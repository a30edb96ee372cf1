using System;
using System.Collections.Generic;
using System.IO;

namespace SoldaTix
{
    public class PrinterSettings
    {
        public PrinterSettings()
        {
            Category = new List<string>();
            Setting = new Dictionary<string, List<string>>();
            Item = new Dictionary<string, List<string>>();
        }

        public List<string> Category { get; set; }
        public Dictionary<string, List<string>> Setting { get; set; }
        public Dictionary<string, List<string>> Item { get; set; }

        public static string TempSettingXml { get { return Path.GetTempPath() + "\\AllSettings.xml"; } }
        public static String InitialSetting = "";
    }
}
