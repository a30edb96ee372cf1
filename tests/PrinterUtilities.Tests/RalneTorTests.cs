using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using RalneTor;
using RalneTor.CUI;
using Xunit;

namespace PrinterUtilities.Tests
{
    public class RalneTorTests
    {
        /// <summary>
        /// This is the file beside the test binaries. DuplicateToolNameFailsTheWholeFile rewrites
        /// it and then restores it.
        /// </summary>
        private static readonly string gApplicationXml = AppDomain.CurrentDomain.BaseDirectory + "ApplicationXML.xml";

        [Fact]
        public void ShippedApplicationXmlListsTheThreeTools()
        {
            var parser = new XmlParsing();

            // No path is passed; the parser reads ApplicationXML.xml from the binaries' folder.
            var apps = parser.GetListOfAppInfo();

            Assert.Equal(new[] { "FlashUtility", "ConfigurationUtility", "SmartMaintenanceUtility" }, apps.Select(a => a.Name));
            // The path is kept as written, leading backslash included.
            Assert.Equal(@"\SoldaTix.exe", apps[1].Path);
            Assert.Equal("", parser.GetLastError());
        }

        [Fact]
        public void DuplicateToolNameFailsTheWholeFile()
        {
            // The shipped content is kept so the finally block can put it back. xUnit runs the
            // tests of one class one after another, so the other test here does not see the
            // rewrite.
            string shipped = File.ReadAllText(gApplicationXml);
            try
            {
                File.WriteAllText(gApplicationXml, "<Launcher><Application><Tool Name='A'/><Tool Name='A'/></Application></Launcher>");
                var parser = new XmlParsing();

                // One duplicate name makes the whole list null, not a list without the duplicate.
                Assert.Null(parser.GetListOfAppInfo());
                Assert.Equal("Duplicate name in ApplicationXML.xml", parser.GetLastError());
            }
            finally
            {
                File.WriteAllText(gApplicationXml, shipped);
            }
        }

        private static (bool, string, InterfaceParameter, ParameterArgument) Validate(params string[] args)
        {
            var console = new ConsoleMode(args);
            var parameter = new ParameterArgument();
            string error = "";
            // Invoke writes by-ref arguments back into this array, so call[1] and call[2] hold
            // what the method set.
            object[] call = { args, parameter, error };
            // ValidateArguments is private, so reflection reaches both it and the
            // mInterfaceParameter field it fills.
            bool ok = (bool)typeof(ConsoleMode).GetMethod("ValidateArguments", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(console, call);
            var ifParameter = (InterfaceParameter)typeof(ConsoleMode).GetField("mInterfaceParameter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(console);
            return (ok, (string)call[2], ifParameter, (ParameterArgument)call[1]);
        }

        [Fact]
        public void InterfaceArgumentsAreParsedAndABadValueRefused()
        {
            // Values are normalised: com3 becomes COM3, even becomes Even, and xonxoff becomes
            // XonXoff.
            var (ok, _, serial, _) = Validate("-S", "com3:115200,8,even,1,xonxoff", "job.xml");
            Assert.True(ok);
            Assert.Equal(new[] { "COM3", "115200", "Even", "XonXoff" }, new[] { serial.Com, serial.BaudRate, serial.Parity, serial.FlowControl });

            // No UDP port is given, so 3000 is filled in.
            var (lanOk, _, lan, _) = Validate("-L", "10.0.0.5:secret:9101", "job.xml");
            Assert.True(lanOk);
            Assert.Equal(new[] { "10.0.0.5", "secret", "9101", "3000" }, new[] { lan.IpAddress, lan.AuthPassword, lan.TCP, lan.UDP });

            var (usbOk, _, usb, _) = Validate("-U", "12345678901", "job.xml");
            Assert.True(usbOk);
            Assert.Equal("12345678901", usb.PrinterSerialNumber);

            // 4800 is refused as a baud rate.
            var (badOk, error, _, _) = Validate("-S", "COM1:4800,8,None,1,None", "job.xml");
            Assert.False(badOk);
            Assert.Equal("Invalid Serial (-S) Baud Rate Parameter Arguments", error);
            // Two interface switches in one argument list fail with this message.
            Assert.Equal("Found a duplicate of Interface Parameter Arguments", Validate("-U", "-L", "10.0.0.5:pw").Item2);

            // the log folder is read once; what follows it is read as itself
            var (logOk, _, _, log) = Validate("-L", "10.0.0.5:secret", "-o", "logs", "-s", "job.xml");
            Assert.True(logOk);
            Assert.Equal(new[] { "logs", "job.xml" }, new[] { log.LogPath, log.XMLPath });
            Assert.True(log.IsSilentMode);
        }

        [Fact]
        public void ExportedJobTemplatesGetTheLauncherInterface()
        {
            var templates = new[] { ("SoldaTix", "resource/configurationcli.xml"), ("CalriTec", "resource/smartmaintenancecli.xml"),
                                     ("JaldeRio", "firmwaredownload/resource/fwdownloadcli.xml"), ("JaldeRio", "imagedownload/resource/logodownloadcli.xml") };
            // The fourth field of -L is the UDP port, here 13000.
            var (_, _, lan, parameter) = Validate("-L", "127.0.0.1:password:19100:13000", "job.xml");
            foreach (var (program, name) in templates)
            {
                string job = Path.GetTempFileName();
                // Each template is read from its tool's compiled WPF resources under the name the
                // export windows use.
                using (var resources = new System.Resources.ResourceReader(Assembly.Load(program).GetManifestResourceStream(program + ".g.resources")))
                {
                    resources.GetResourceData(name, out _, out byte[] data);
                    // the export windows load the template and set its model
                    XDocument exported = XDocument.Load(new MemoryStream(data, 4, data.Length - 4));
                    exported.Root.Attribute("model").Value = "TRST-P1X";
                    exported.Save(job);
                }

                new InterfaceParameterXMLParser(job, false, true).UpdateInterfaceXMLFile("TRST-P1X", lan, parameter);

                XElement rewritten = XDocument.Load(job).Root.Element("Interfaces").Element("Interface");
                Assert.Equal(new[] { "LAN", "127.0.0.1", "19100", "13000", "password" },
                             new[] { "type", "ip", "tcp", "udp", "authPassword" }.Select(a => (string)rewritten.Attribute(a)));
            }
        }

        [Fact]
        public void JobInterfacesAreRewrittenForEachKind()
        {
            string job = Path.GetTempFileName();
            var parameter = new ParameterArgument();
            XElement Rewrite(InterfaceParameter ifParameter)
            {
                // The file is written again before each kind, so every case starts from the same
                // COM interface.
                File.WriteAllText(job, "<Application name='PrinterConfiguration' model='TRST-P2X'><Interfaces><Interface type='COM' port='COM9'/></Interfaces></Application>");
                new InterfaceParameterXMLParser(job, false, true).UpdateInterfaceXMLFile("TRST-P2X", ifParameter, parameter);
                return XDocument.Load(job).Root.Element("Interfaces").Element("Interface");
            }

            // Leaving Type at its default gives a USB interface with pid A001, and the port
            // attribute is removed.
            XElement usb = Rewrite(new InterfaceParameter { PrinterSerialNumber = "12345678901" });
            XElement lan = Rewrite(new InterfaceParameter { Type = InterfaceParameter.InterfaceType.ETHERNET_TYPE, IpAddress = "10.0.0.5" });
            XElement com = Rewrite(new InterfaceParameter { Type = InterfaceParameter.InterfaceType.RS232C_TYPE, FlowControl = "XonXoff" });

            Assert.Equal(new[] { "USB", "A001", "12345678901" }, new[] { (string)usb.Attribute("type"), (string)usb.Attribute("pid"), (string)usb.Attribute("printerSerialNumber") });
            Assert.Null(usb.Attribute("port"));
            // No TCP or UDP port was set, so the defaults 9100 and 3000 are written.
            Assert.Equal(new[] { "LAN", "10.0.0.5", "9100", "3000" }, new[] { (string)lan.Attribute("type"), (string)lan.Attribute("ip"), (string)lan.Attribute("tcp"), (string)lan.Attribute("udp") });
            Assert.Equal("COM", (string)com.Attribute("type"));
            // The job reader (001 ZALDEFENCommon.ParseInterfacesXML) compares with the Handshake names.
            Assert.Equal(System.IO.Ports.Handshake.XOnXOff.ToString(), (string)com.Attribute("flowControl"));
        }
    }
}
