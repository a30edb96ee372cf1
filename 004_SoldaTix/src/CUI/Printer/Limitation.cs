using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using BaseWindowSystem;
using SoldaTix.PrinterConfiguration;
using ValviRia;

namespace SoldaTix.CUI.Printer
{
    /// <summary>
    /// Top Logo Setting
    /// </summary>
    public class TopLogoSetting
    {
        /// <summary>
        /// Enable
        /// </summary>
        public Boolean IsEnable { get; set; }

        /// <summary>
        /// KeyCode1
        /// </summary>
        public int KeyCode1 { get; set; }

        /// <summary>
        /// KeyCode2
        /// </summary>
        public int KeyCode2 { get; set; }

        /// <summary>
        /// PrintJustification
        /// </summary>
        public PrintJustification Justification { get; set; }

        /// <summary>
        /// Removed Lines
        /// </summary>
        public int RemovedLines { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="IsEnable">Enable</param>
        public TopLogoSetting(Boolean IsEnable)
        {
            // Defaults: no key codes, left justification and no removed lines, so only the enable
            // flag differs between instances.
            this.IsEnable = IsEnable;
            KeyCode1 = 0;
            KeyCode2 = 0;
            Justification = PrintJustification.Left;
            RemovedLines = 0;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="IsEnable">Enable</param>
        public TopLogoSetting(Boolean IsEnable, int KeyCode1, int KeyCode2, PrintJustification Justification, int RemovedLines)
        {
            this.IsEnable = IsEnable;
            this.KeyCode1 = KeyCode1;
            this.KeyCode2 = KeyCode2;
            this.Justification = Justification;
            this.RemovedLines = RemovedLines;
        }
    }
    /// <summary>
    /// Bottom Logo Setting
    /// </summary>
    public class BottomLogoSetting
    {
        /// <summary>
        /// Enable
        /// </summary>
        public Boolean IsEnable { get; set; }

        /// <summary>
        /// KeyCode1
        /// </summary>
        public int KeyCode1 { get; set; }

        /// <summary>
        /// KeyCode2
        /// </summary>
        public int KeyCode2 { get; set; }

        /// <summary>
        /// PrintJustification
        /// </summary>
        public PrintJustification Justification { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="IsEnable">Enable</param>
        public BottomLogoSetting(Boolean IsEnable)
        {
            // Defaults: no key codes and left justification; unlike the top logo there is no
            // removed-lines count.
            this.IsEnable = IsEnable;
            KeyCode1 = 0;
            KeyCode2 = 0;
            Justification = PrintJustification.Left;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="IsEnable">Enable</param>
        public BottomLogoSetting(Boolean IsEnable, int KeyCode1, int KeyCode2, PrintJustification Justification)
        {
            this.IsEnable = IsEnable;
            this.KeyCode1 = KeyCode1;
            this.KeyCode2 = KeyCode2;
            this.Justification = Justification;
        }
    }


    /// <summary>
    /// Setting Item
    /// </summary>
    public class SettingItem
    {
        //This is to  display "Value" selection of the configuration.
   
        public String Value { get; set; }
        /// <summary>
        /// Type tells how Value is to be read; Value holds the chosen option as text.
        /// </summary>
        public CommandType Type { get; set; }

        //Assuming max and Min is Integer Command Type value
        public String MaxValue { get; set; }
        /// <summary>
        /// Max and min are kept as text and are not checked against Value here; they are left null
        /// unless set after construction.
        /// </summary>
        public String MinValue { get; set; }

        public SettingItem(String Value, CommandType Type)
        {
            this.Value = Value;
            this.Type = Type;
        }
    }
}

namespace SoldaTix.CUI.Printer
{
    /// <summary>
    /// Printer Limitation of the console mode: the model's settings, the check of a job's
    /// settings against them, and the commands that change them
    /// </summary>
    public class Limitation
    {
        /// <summary>
        /// Reboot command, sent after the last setting
        /// </summary>
        public static readonly byte[] RebootCommand = { 0x1D, 0xFF };

        private String mLastError = "";
        private String mBaseSetCommand = "";

        /// <summary>
        /// Last error text; empty when none
        /// </summary>
        public String GetLastError()
        {
            return mLastError;
        }

        /// <summary>
        /// Reads the model's default settings from the embedded settings file the pages read
        /// </summary>
        /// <param name="Type">Printer Type</param>
        /// <returns>Configuration items in file order</returns>
        public List<ConfigurationItem> RetrieveDefaultConfigurationItems(PrinterType Type)
        {
            List<ConfigurationItem> Items = new List<ConfigurationItem>();
            String Path = new PrinterConfigurationInformation().GetEmbeddedXmlPath(
                (Type == PrinterType.Clara) ? PrinterConfigurationInformation.PrinterModel.CLARA : PrinterConfigurationInformation.PrinterModel.AMY);

            XElement Root = XDocument.Load(Assembly.GetExecutingAssembly().GetManifestResourceStream(Path)).Element("PrinterConfiguration");
            mBaseSetCommand = Root.Attribute("setCmd").Value;
            foreach (XElement Category in Root.Elements("Category"))
            {
                // Only settings with a list of one-byte values are changed from the console.
                foreach (XElement Setting in Category.Elements("Setting").Where(s => s.Elements("Item").Any()))
                {
                    ConfigurationItem Item = new ConfigurationItem(Category.Attribute("name").Value, Setting.Attribute("name").Value,
                        Setting.Attribute("address").Value, new SettingItem(Setting.Attribute("default").Value, CommandType.PrinterSettingChange));
                    foreach (XElement Value in Setting.Elements("Item"))
                    {
                        Item.Items[Value.Attribute("value").Value.ToUpper()] = Value.Attribute("name").Value;
                    }
                    Items.Add(Item);
                }
            }
            return Items;
        }

        /// <summary>
        /// Checks the job's settings against the model's items. A setting the model does not have
        /// is listed in NotSupportedSettingList and left out; a value the setting does not allow
        /// fails the check. Items becomes the requested settings with their new values.
        /// </summary>
        /// <returns>false on a value that is not allowed (see GetLastError)</returns>
        public Boolean ValidateandRetrieveRequestedSettinginXMLFile(XElement Element, ref List<ConfigurationItem> Items, ref String NotSupportedSettingList)
        {
            List<ConfigurationItem> Requested = new List<ConfigurationItem>();
            foreach (XElement Category in Element.Elements("Category"))
            {
                foreach (XElement Setting in Category.Elements("Setting"))
                {
                    String Name = Setting.Attribute("name").Value;
                    String Value = Setting.Attribute("value").Value.ToUpper();
                    ConfigurationItem Item = Items.Find(i => String.Compare(i.Name, Name, true) == 0);
                    if (Item == null)
                    {
                        NotSupportedSettingList += Name + "\n";
                        continue;
                    }
                    if (!Item.Items.ContainsKey(Value))
                    {
                        mLastError = "Invalid value [" + Value + "] for [" + Name + "] setting";
                        return false;
                    }
                    Item.Setting.Value = Value;
                    Requested.Add(Item);
                }
            }
            Items = Requested;
            return true;
        }

        /// <summary>
        /// Command that changes one setting: setCmd, address, value, FF
        /// </summary>
        public byte[] GetChangeConfigurationCommand(ConfigurationItem Item)
        {
            String Command = mBaseSetCommand + Item.Address + Item.Setting.Value + "FF";
            byte[] Bytes = new byte[Command.Length / 2];
            for (int i = 0; i < Bytes.Length; i++)
            {
                Bytes[i] = byte.Parse(Command.Substring(i * 2, 2), NumberStyles.HexNumber);
            }
            return Bytes;
        }

        /// <summary>
        /// Sends the change of item Index, or the reboot when Index is past the last item
        /// </summary>
        /// <returns>bytes sent; 0 or less on failure</returns>
        public int ChangeConfigurationCommand(PrinterInformation Printer, ZALDEFENInterface ZaldefenIf, List<ConfigurationItem> Items, ref int Index, ref Boolean NeedToBreakReboot)
        {
            byte[] Command = (Index < Items.Count) ? GetChangeConfigurationCommand(Items[Index]) : RebootCommand;
            NeedToBreakReboot = false;
            return Send(Printer, ZaldefenIf, Command);
        }

        /// <summary>
        /// Sends the TCP port password (1D 54 05 password 00) to a LAN printer; nothing without a
        /// password
        /// </summary>
        public Boolean TCPAuthentification(PrinterInformation Printer, ZALDEFENInterface ZaldefenIf, String Password)
        {
            if (String.IsNullOrEmpty(Password))
            {
                return true;
            }
            List<byte> Command = new List<byte> { 0x1D, 0x54, 0x05 };
            Command.AddRange(Encoding.ASCII.GetBytes(Password));
            Command.Add(0x00);
            return Send(Printer, ZaldefenIf, Command.ToArray()) > 0;
        }

        private int Send(PrinterInformation Printer, ZALDEFENInterface ZaldefenIf, byte[] Command)
        {
            int Ret = -1;
            if ((Printer.InitAsXXXX(ZaldefenIf) == 0) && (ZaldefenIf.OpenPort(1000) == 0))
            {
                Ret = ZaldefenIf.SendPort(Command, (uint)Command.Length, 1000);
            }
            ZaldefenIf.Fini();
            if (Ret <= 0)
            {
                mLastError = "Communication failed";
            }
            return Ret;
        }
    }
}
