using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace SoldaTix
{
    /// <summary>
    /// Category keeps the category order. Setting maps each category to entries of the form
    /// name;value, and every name in Category must be a key in Setting.
    /// </summary>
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

        /// <summary>
        /// Export All: every category and setting under Application/PrinterConfiguration, the
        /// password left out.
        /// </summary>
        public void WriteXml(string FilePath, string PrinterModel)
        {
            XmlTextWriter writer = new XmlTextWriter(FilePath, null);
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 4;
            writer.WriteStartDocument();
            // The Application root (name as the console job) is the layout the pages' imports read.
            writer.WriteStartElement("Application");
            writer.WriteAttributeString("name", "PrinterConfiguration");
            writer.WriteAttributeString("model", PrinterModel);
            writer.WriteStartElement("PrinterConfiguration");
            // The next WriteStartElement closes this attribute, so the model is written before the
            // first Category.
            writer.WriteStartAttribute("model");
            writer.WriteValue(PrinterModel);
            foreach (String category in Category)
            {
                writer.WriteStartElement("Category");
                writer.WriteStartAttribute("name");
                writer.WriteValue(category);

                foreach (String setting in Setting[category])
                {
                    // Each entry needs a ';', otherwise splitSetting[1] throws. A value that
                    // contains ';' is cut at it.
                    string[] splitSetting = setting.Split(';');
                    // Password settings are never written to the exported file.
                    if (string.Compare(splitSetting[0].ToLower(), "password", true) == 0)
                    {
                        continue;
                    }
                    // Every value except the user name is upper-cased on export, e.g.
                    // "on" is written as "ON".
                    if (string.Compare(splitSetting[0].ToLower(), "username", true) != 0)
                    {
                        splitSetting[1] = splitSetting[1].ToUpper();
                    }
                    writer.WriteStartElement("Setting");
                    writer.WriteStartAttribute("name");
                    writer.WriteValue(splitSetting[0]);
                    writer.WriteStartAttribute("value");
                    writer.WriteValue(splitSetting[1]);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            // Closes the still open PrinterConfiguration and Application elements.
            writer.WriteEndDocument();
            writer.Close();
        }
    }
}
