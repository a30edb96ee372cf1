/*
 * Tests for the SoldaTix settings logic: limitation rules, LAN command composition, settings
 * export, shipped configuration resources and console job parsing. Some tests only call the
 * classes in memory. Others go through a ZALDEFENInterface to the shared printer from StandIn,
 * which keeps state across tests. Those tests restore what they change or measure relative to a
 * value read first, such as the reboot count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using BaseWindowSystem;
using SoldaTix.CUI;
using SoldaTix.CUI.Printer;
using SoldaTix.PrinterConfiguration;
using ValviRia;
using Xunit;
using LanSettingParam = SoldaTix.LanSetup.LanSetupInformation.LanSettingParam;

namespace PrinterUtilities.Tests
{
    public class SoldaTixTests
    {
        [Fact]
        public void LogoValueOneEnablesTheLogoAndItsSettings()
        {
            var limitation = new PrinterConfigurationLimitation();

            // "00" disables the top logo and blocks window "A5". After "01" re-enables it, "A5" is
            // allowed again even though the bottom logo is now disabled, so only the top logo
            // gates it.
            limitation.CheckEnableTopLogo("00");
            Assert.True(limitation.IsTopLogoDisabled);
            Assert.False(limitation.IsNextWindowAllowed("A5"));

            limitation.CheckEnableTopLogo("01");
            limitation.CheckEnableBottomLogo("00");
            Assert.False(limitation.IsTopLogoDisabled);
            Assert.True(limitation.IsBottomLogoDisabled);
            Assert.True(limitation.IsNextWindowAllowed("A5"));
        }

        [Fact]
        public void FontSizeIsLockedOnlyWhenNotAllowed()
        {
            var limitation = new PrinterConfigurationLimitation();
            // Font size window "21" is open by default. Clearing the flag closes only that window,
            // and "70" stays reachable.
            Assert.True(limitation.IsNextWindowAllowed("21"));

            limitation.IsFontSizeAllowedToChange = false;

            Assert.False(limitation.IsNextWindowAllowed("21"));
            Assert.True(limitation.IsNextWindowAllowed("70"));
        }

        [Fact]
        public void MaxPrintSpeedChoicesDependOnTheModel()
        {
            var limitation = new PrinterConfigurationLimitation();

            // Max print speed ("AA") item "0a" is skipped on TRST-P1X but offered on TRST-P2X. On
            // P2X a stored "04" is raised to "05", while the same value under address "70" passes
            // through unchanged.
            Assert.True(limitation.SkipSubList("AA", "0a", "TRST-P1X"));
            Assert.False(limitation.SkipSubList("AA", "0a", "TRST-P2X"));
            Assert.Equal("05", limitation.ManipulateValue("AA", "04", "TRST-P2X"));
            Assert.Equal("04", limitation.ManipulateValue("70", "04", "TRST-P2X"));
        }

        [Fact]
        public void LanValuesArePaddedAndDecoded()
        {
            var limitation = new SoldaTix.LanSetup.Limitation();

            // A known address such as "6764" yields a header, and an unknown one such as "1234"
            // yields none.
            Assert.Equal("1D4940", limitation.GetHeaderCommand("6764"));
            // The expected padded value is the input with "30" prepended. The decoded reply drops
            // the underscores and the leading zero of "_09100_".
            Assert.Equal("3039313030", limitation.AutoZeroPadding("6764", "39313030"));
            Assert.Equal("9100", limitation.ConvertReceivedData(System.Text.Encoding.ASCII.GetBytes("_09100_")));
            Assert.True(limitation.IsCurrentValueDecimalFormat("88"));
            Assert.Equal("", limitation.GetHeaderCommand("1234"));
            // an address whose blocks need no padding, and one whose last block does
            string Hex(string text) => string.Concat(text.Select(c => Convert.ToByte(c).ToString("X")));
            Assert.Equal(Hex("192.168.100.200"), limitation.AutoZeroPadding("F7F4", Hex("192.168.100.200")));
            // Under "F7F4" each dotted block is padded to three digits, so "10" becomes "010"
            // while "100" and "200" stay as they are.
            Assert.Equal(Hex("192.168.100.010"), limitation.AutoZeroPadding("F7F4", Hex("192.168.100.10")));
            Assert.Equal(0x60, new SoldaTix.LanSetup.Printer.VegasLimitation().GetCmd(LanSettingParam.REQUEST_DHCP_IP_ADDRESS, false));
        }

        [Fact]
        public void LanSettingsUseTheLanPageAddressesOnThePrinter()
        {
            Assembly soldaTix = typeof(PrinterConfigurationLimitation).Assembly;
            XElement ethernet = XDocument.Load(soldaTix.GetManifestResourceStream("SoldaTix.PrinterConfiguration.XML.PrinterConfig_Clara.xml")).Root
                .Elements("Category").First(c => c.Attribute("name").Value == "Ethernet");
            string Address(string name) => ethernet.Elements("Setting").First(s => s.Attribute("name").Value == name).Attribute("address").Value;
            var clara = new SoldaTix.LanSetup.Printer.ClaraLimitation();
            foreach (var (name, parameter) in new[] { ("RequestDHCPIPAddress", LanSettingParam.REQUEST_DHCP_IP_ADDRESS),
                ("FixedIPAddress", LanSettingParam.FIXED_IP_ADDRESS), ("SubnetMask", LanSettingParam.SUBNET_MASK),
                ("DefaultGateway", LanSettingParam.DEFAULT_GATEWAY), ("TCPPort", LanSettingParam.TCP) })
            {
                // Each Ethernet setting's XML address must equal the high byte then the low byte
                // from GetCmd as two hex digits each. For example, 0xF7 and 0xF4 give "F7F4".
                Assert.Equal(clara.GetCmd(parameter, true).ToString("X2") + clara.GetCmd(parameter, false).ToString("X2"), Address(name).ToUpper());
            }

            // a new fixed IP, composed as the LAN page sets it, then read back as the page reads it
            var limitation = new SoldaTix.LanSetup.Limitation();
            string header = limitation.GetHeaderCommand(Address("FixedIPAddress"));
            string set = header + limitation.GetSetAddress() + limitation.AutoZeroPadding(Address("FixedIPAddress"),
                string.Concat("10.0.0.5".Select(c => Convert.ToByte(c).ToString("X")))) + limitation.GetAdditionalData();
            byte[] get = Convert.FromHexString(header + limitation.GetGetAddress());
            byte[] received = new byte[limitation.GetTotalResponse()];
            // Entry 0xF4 is the slot the set address targets (checked at the end). Its old value
            // is kept so the finally block can put it back for later tests.
            string before = StandIn.Printer.LanStrings[0xF4];
            var zaldefenIf = new ZALDEFENInterface();
            zaldefenIf.InitAsEthernet(StandIn.Address, StandIn.Printer.DataPort, StandIn.Printer.RealTimePort);
            try
            {
                // The port is closed before Transfer because a one-time transfer on an open port
                // returns AlreadyOpenPort. The spin waits up to 5 s until the printer has applied
                // the new address.
                zaldefenIf.OpenPort(1000);
                zaldefenIf.SendPort(Convert.FromHexString(set), (uint)set.Length / 2, 1000);
                zaldefenIf.ClosePort();
                SpinWait.SpinUntil(() => StandIn.Printer.LanStrings[0xF4] != before, 5000);
                zaldefenIf.Transfer(TransferType.EthernetTcp, get, (uint)get.Length, ref received, 1000);
            }
            finally
            {
                zaldefenIf.Fini();
                StandIn.Printer.LanStrings[0xF4] = before;
            }

            Assert.Equal("F4", limitation.GetSetAddress(), ignoreCase: true);
            Assert.Equal("10.0.0.5", limitation.ConvertReceivedData(received));
        }

        [Fact]
        public void ExportAllWritesTheLayoutThePagesImport()
        {
            var settings = new SoldaTix.PrinterSettings();
            settings.Category.Add("Ethernet");
            settings.Setting["Ethernet"] = new List<string> { "DHCP;on", "UserName;root", "Password;secret" };
            string path = Path.GetTempFileName();

            // Only the model and the Ethernet category are written. The check below shows the
            // Password line is left out and the DHCP value "on" is uppercased.
            settings.WriteXml(path, "TRST-P1X");

            // Import All and each page's ImportSettingXmlFile read Application/PrinterConfiguration
            XElement imported = XDocument.Load(path).Element("Application").Element("PrinterConfiguration");
            Assert.Equal("TRST-P1X", imported.Attribute("model").Value);
            Assert.Equal("Ethernet", imported.Element("Category").Attribute("name").Value);
            Assert.Equal(new[] { "DHCP;ON", "UserName;root" }, imported.Descendants("Setting").Select(e => e.Attribute("name").Value + ";" + e.Attribute("value").Value));
        }

        [Theory]
        [InlineData("PrinterConfig_Clara.xml")]
        [InlineData("PrinterConfig_Amy.xml")]
        public void ShippedSettingsHoldEveryAddressThePagesName(string file)
        {
            Assembly soldaTix = typeof(PrinterConfigurationLimitation).Assembly;
            XElement root = XDocument.Load(soldaTix.GetManifestResourceStream("SoldaTix.PrinterConfiguration.XML." + file)).Root;
            var addresses = root.Descendants("Setting").Select(s => s.Attribute("address").Value.ToUpper()).ToList();

            // Each shipped file must carry a four-character getCmd and the four categories in this
            // order. It must also define every address the pages look up.
            Assert.Equal(4, root.Attribute("getCmd").Value.Length);
            Assert.Equal(new[] { "Software", "Hardware", "Ethernet", "RS232C" }, root.Elements("Category").Select(c => c.Attribute("name").Value));
            foreach (string address in new[] { "AA", "70", "21", "A3", "A4", "A5", "A6", "A7", "A8", "A9", "88", "89", "8A", "8B", "E7E4", "00E8" })
            {
                Assert.Contains(address, addresses);
            }
            // every value the page can turn a max print speed into is one of its items
            var speeds = root.Descendants("Setting").First(s => s.Attribute("address").Value == "AA").Elements("Item").Select(i => i.Attribute("value").Value.ToLower()).ToList();
            foreach (string speed in speeds)
            {
                Assert.Contains(new PrinterConfigurationLimitation().ManipulateValue("AA", speed, root.Attribute("model").Value).ToLower(), speeds);
            }

            // the ECO preview's pictures ship with the program
            XElement eco = XDocument.Load(soldaTix.GetManifestResourceStream("SoldaTix.EcoSetting.XML." + file.Replace("PrinterConfig", "EcoSetting"))).Root;
            // Lists the resource keys compiled into SoldaTix.g.resources. An ECO item's image
            // attribute may name several comma-separated pictures, each expected under "pictures/"
            // in lowercase.
            var shipped = new System.Resources.ResourceReader(soldaTix.GetManifestResourceStream("SoldaTix.g.resources")).Cast<System.Collections.DictionaryEntry>().Select(e => (string)e.Key).ToList();
            var images = eco.Descendants("Item").SelectMany(i => i.Attribute("image").Value.Split(',')).ToList();
            Assert.Equal(10, eco.Descendants("Setting").Count());
            Assert.All(images, image => Assert.Contains("pictures/" + image.ToLower(), shipped));
        }
    
        /// <summary>
        /// Job template whose {0} is the PrintDensity value. Watermark is included as a setting the
        /// console parse reports as not supported.
        /// </summary>
        private const string Job =
            "<Application name='PrinterConfiguration' model='TRST-P1X'><PrinterConfiguration model='TRST-P1X'>" +
            "<Category name='Software'><Setting name='FontSize' value='01'/><Setting name='Watermark' value='01'/></Category>" +
            "<Category name='Hardware'><Setting name='PrintDensity' value='{0}'/></Category>" +
            "</PrinterConfiguration></Application>";

        /// <summary>
        /// Writes the job to a temp file and parses it while Console.Out is captured. The finally
        /// block restores the console and fills the out text even when Parse throws, so callers can
        /// still inspect output after an exception.
        /// </summary>
        private static List<ConfigurationItem> ParseJob(string density, out string console)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, string.Format(Job, density));
            var information = new ConfigurationConsoleInformation(new ZALDEFENInterface(), null);
            var parameter = new ExecutionParameter();
            TextWriter original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                information.Parse(path, ref parameter);
            }
            finally
            {
                Console.SetOut(original);
                console = output.ToString();
            }
            return information.ConfigurationItems;
        }

        [Fact]
        public void ConsoleJobKeepsSupportedSettingsAndReportsTheOthers()
        {
            // FontSize and PrintDensity survive with their job values. Watermark is dropped and
            // named in the console text.
            List<ConfigurationItem> items = ParseJob("04", out string console);

            Assert.Equal(new[] { "FontSize", "PrintDensity" }, items.Select(i => i.Name));
            Assert.Equal(new[] { "01", "04" }, items.Select(i => i.Setting.Value));
            Assert.Contains("not supported", console);
            Assert.Contains("Watermark", console);

            // Density "07" is rejected with an exception naming PrintDensity rather than a console
            // report.
            var error = Assert.Throws<Exception>(() => ParseJob("07", out console));
            Assert.Contains("PrintDensity", error.Message);
        }

        [Fact]
        public void ConsoleJobCommandsChangeThePrinterSettings()
        {
            var printer = StandIn.Printer;
            var limitation = new Limitation();
            // Clara defaults are merged with the job. The asserted command shows items[1] carries
            // the job density 04 as its fourth byte.
            List<ConfigurationItem> items = limitation.RetrieveDefaultConfigurationItems(PrinterType.Clara);
            string notSupported = "";
            limitation.ValidateandRetrieveRequestedSettinginXMLFile(XElement.Parse(string.Format(Job, "04")).Element("PrinterConfiguration"), ref items, ref notSupported);
            byte[] command = limitation.GetChangeConfigurationCommand(items[1]);
            int reboots = printer.Reboots;
            byte[] value = new byte[1];
            var zaldefenIf = new ZALDEFENInterface();

            zaldefenIf.InitAsEthernet(StandIn.Address, printer.DataPort, printer.RealTimePort);
            zaldefenIf.OpenPort(1000);
            zaldefenIf.SendPort(command, (uint)command.Length, 1000);
            // Reads the setting back, expecting the one-byte reply to equal the value just sent.
            // The printer is then rebooted with the two-byte RebootCommand.
            zaldefenIf.SendPort(new byte[] { 0x1F, 0x12, 0xB0 }, 3, 1000);
            zaldefenIf.ReceivePort(ref value, 1000);
            zaldefenIf.SendPort(Limitation.RebootCommand, 2, 1000);
            zaldefenIf.Fini();

            Assert.Equal(new byte[] { 0x1F, 0x36, 0xB0, 0x04, 0xFF }, command);
            Assert.Equal(0x04, value[0]);
            // Reboots run after the send returns, so the test waits up to 5 s. It then checks the
            // count rose by exactly one from the value read before.
            SpinWait.SpinUntil(() => printer.Reboots > reboots, 5000);
            Assert.Equal(reboots + 1, printer.Reboots);
        }
    }
}
