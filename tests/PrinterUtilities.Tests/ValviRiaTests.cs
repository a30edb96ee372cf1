/*
 * Tests ZALDEFENInterface over Ethernet, serial, file and HTTP, comparing results against the
 * fields of StandIn.Printer. Each test makes its own interface, initializes it for one transport,
 * transfers, and ends with Fini. Transfer returns a byte count on success, or a ZaldefenIfRet
 * value cast to int on failure.
 */
using System.IO;
using ValviRia;
using Xunit;

namespace PrinterUtilities.Tests
{
    public class ValviRiaTests
    {
        [Fact]
        public void GetEthernetDeviceReturnsObjectIdAndDescription()
        {
            var printer = StandIn.Printer;
            // GetEthernetDevice takes the address directly and needs no InitAsEthernet call first.
            var device = new ZALDEFENInterface().GetEthernetDevice(StandIn.Address);

            Assert.Equal(printer.ObjectId, device.SystemObjectId);
            Assert.Equal(printer.Description, device.SystemDescription);
        }

        [Fact]
        public void EthernetSendAndReceiveReturnsModelByte()
        {
            var printer = StandIn.Printer;
            var zaldefenIf = new ZALDEFENInterface();
            byte[] reply = new byte[1];

            // InitAsEthernet returns 0 on success and takes both the data port and the real-time
            // port.
            Assert.Equal(0, zaldefenIf.InitAsEthernet(StandIn.Address, printer.DataPort, printer.RealTimePort));
            // a send that fails (size past the data) gives its error, not the receive's result
            byte[] noReply = null;
            Assert.Equal((int)ZaldefenIfRet.InternalError, zaldefenIf.Transfer(TransferType.EthernetTcp, new byte[] { 0x1D, 0x49, 0x01 }, 4, ref noReply, 1000));
            Assert.Equal(0, zaldefenIf.OpenPort(1000));
            // a one-time transfer fails on the open port and leaves it open
            Assert.Equal((int)ZaldefenIfRet.AlreadyOpenPort, zaldefenIf.Transfer(TransferType.EthernetTcp, new byte[] { 0x1D, 0x49, 0x01 }, 3, ref reply, 1000));
            // SendPort returns the bytes sent (3), and ReceivePort returns the bytes read (1) into
            // the one-byte reply.
            Assert.Equal(3, zaldefenIf.SendPort(new byte[] { 0x1D, 0x49, 0x01 }, 3, 1000));
            Assert.Equal(1, zaldefenIf.ReceivePort(ref reply, 1000));
            zaldefenIf.Fini();

            // reply keeps the received byte after Fini closes the port, so it is checked last.
            Assert.Equal(printer.ModelByte, reply[0]);
        }

        [Fact]
        public void RealTimeCommandReturnsStatus()
        {
            var printer = StandIn.Printer;
            var zaldefenIf = new ZALDEFENInterface();
            byte[] status = new byte[1];

            zaldefenIf.InitAsEthernet(StandIn.Address, printer.DataPort, printer.RealTimePort);
            // The real-time command goes over UDP on the same initialized interface.
            int size = zaldefenIf.Transfer(TransferType.EthernetUdp, new byte[] { 0x10, 0x04, 0x01 }, 3, ref status, 1000);
            zaldefenIf.Fini();

            // The expected 5 matches neither the 3 bytes sent nor the one-byte buffer, and only
            // status[0] is compared.
            Assert.Equal(5, size);
            Assert.Equal(printer.Status, status[0]);
        }

        [Fact]
        public void SerialTransferReportsAPortThatDoesNotOpen()
        {
            var zaldefenIf = new ZALDEFENInterface();
            byte[] reply = new byte[1];

            // COM99 is expected not to open within the 200 ms timeout, and Transfer reports that
            // as a result code rather than an exception.
            zaldefenIf.InitAsSerial("COM99", BaudRate.B9600, DataBits.Bit8, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One, System.IO.Ports.Handshake.None);
            int result = zaldefenIf.Transfer(TransferType.SerialAll, new byte[] { 0x1D, 0x49, 0x01 }, 3, ref reply, 200);
            zaldefenIf.Fini();

            Assert.Equal((int)ZaldefenIfRet.InternalError, result);
        }

        [Fact]
        public void FileInterfaceWritesBinaryAndHexText()
        {
            // A random folder under the temp path keeps each run's output files separate.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // With 21 bytes the text output spans two lines: the first holds 20 values, each
            // written as "0xNN " with a trailing space, and the second holds only the 21st byte.
            byte[] data = new byte[21];
            data[0] = 0x1B;
            data[20] = 0xFF;
            byte[] none = null;
            var zaldefenIf = new ZALDEFENInterface();

            zaldefenIf.InitAsFile(Path.Combine(folder, "out.bin"), FileFormat.Binary);
            // Binary mode writes the bytes raw and returns the 21 written, and no reply is read,
            // so none stays null.
            Assert.Equal(21, zaldefenIf.Transfer(TransferType.FileAll, data, 21, ref none, 100));
            zaldefenIf.Fini();
            // The same interface is reused after Fini by initializing it again for a second file.
            zaldefenIf.InitAsFile(Path.Combine(folder, "out.txt"), FileFormat.Text);
            zaldefenIf.OpenPort(100);
            // a one-time transfer fails on the open file and leaves it open
            Assert.Equal((int)ZaldefenIfRet.AlreadyOpenPort, zaldefenIf.Transfer(TransferType.FileAll, data, 21, ref none, 100));
            zaldefenIf.SendPort(data, 21, 100);
            zaldefenIf.Fini();

            Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "out.bin")));
            string[] lines = File.ReadAllLines(Path.Combine(folder, "out.txt"));
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("0x1B 0x00 ", lines[0]);
            Assert.Equal("0xFF ", lines[1]);
        }

        [Fact]
        public void HttpBasicAuthenticationAcceptsOnlyTheRightPassword()
        {
            var printer = StandIn.Printer;
            var zaldefenIf = new ZALDEFENInterface();
            // The URL is built from the address and the printer's HTTP port.
            string url = $"http://{StandIn.Address}:{printer.HttpPort}/";

            // The check returns a bool, which is true only for the matching user and password
            // within the 2000 ms timeout.
            Assert.True(zaldefenIf.ConfirmHttpBasicAuthentication(url, printer.HttpUser, printer.HttpPassword, 2000));
            Assert.False(zaldefenIf.ConfirmHttpBasicAuthentication(url, printer.HttpUser, "wrong", 2000));
        }
    }
}
