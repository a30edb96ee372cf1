// Stand-in for the printer device (a device is not rebuilt here). It listens on 127.0.0.1 only
// and answers the commands the suite's jobs send, from its own state: TCP data port (9100),
// UDP real-time port (3000, 4 sequence bytes echoed before the reply), SNMP GetRequest (161) for
// sysObjectID and sysDescr, and an HTTP page behind Basic authentication (80).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PrinterStandIn
{
    public class Printer : IDisposable
    {
        public int DataPort = 9100, RealTimePort = 3000, SnmpPort = 161, HttpPort = 80;
        public byte ModelByte = 0x20;
        public byte Status = 0x12;
        public string SerialNumber = "SN012345678";
        public string ObjectId = "1.3.6.1.4.1.1129.1.1";
        public string Description = "Printer stand-in";
        public string HttpUser = "root", HttpPassword = "password";
        /// <summary>Settings table: address to value, written by set and read by get commands.</summary>
        public readonly Dictionary<byte, byte> Settings = new Dictionary<byte, byte>();
        /// <summary>Maintenance state; the data sent is built from it unless set directly.</summary>
        public string FirmwareVersion = "V1.00.00";
        public int HeadDistanceKm = 12, CutCount = 34567, PaperSensor = 800, PaperSensorThreshold = 500;
        public byte StatusByte = 0x00, PaperStatus = 0x00;
        public string MacAddress = "00.11.22.33.44.55";
        /// <summary>Error logs of the maintenance data: ID(4) code(4) status(8) hours(8).</summary>
        public readonly List<string> ErrorLogs = new List<string> { "0012E001ONLINE  00000100", "0031E004COVER   00000150" };
        /// <summary>
        /// Historical log records, 40 ASCII bytes each: ID(4) power-on minutes(8) command(4) cut
        /// cycle(4) receipt length(4) dot failures(4) error code bits(2, hex) sensor/key(2)
        /// analog(4) status(4).
        /// </summary>
        public readonly List<string> HistoryRecords = new List<string> { "0012" + "00000100" + "0123" + "0250" + "0123" + "0005" + "03" + "01" + "0035" + "0001" };
        public readonly List<int> FailedDots = new List<int> { 100 };
        public byte[] MaintenanceData, HistoricalLog, DotResistances;
        /// <summary>LAN strings by set address, in the padded text form the LAN page writes.</summary>
        public readonly Dictionary<byte, string> LanStrings = new Dictionary<byte, string>
        {
            [0x60] = "000.000.000.000", [0xF4] = "192.168.000.100", [0xF8] = "255.255.255.000", [0xFC] = "000.000.000.000",
            [0x78] = "000.000.000.000", [0x7C] = "000.000.000.000", [0x64] = "09100", [0x68] = "03000",
            [0x70] = "0000000000public", [0x74] = "0000000000public", [0x6C] = "0000000000public", [0xE4] = "root", [0xE8] = "",
        };
        /// <summary>Logos (key pairs) stored in Flash and RAM, and the logos printed.</summary>
        public readonly List<(byte, byte)> FlashLogos = new List<(byte, byte)>(), RamLogos = new List<(byte, byte)>(), PrintedLogos = new List<(byte, byte)>();
        private readonly Dictionary<(bool, byte, byte), int> mLogoSizes = new Dictionary<(bool, byte, byte), int>();
        /// <summary>Logo memory of Flash and of RAM (bytes); a stored logo takes its raster's size.</summary>
        public int MemoryCapacity = 262144;
        /// <summary>Top logo (keys, alignment, removed lines) and bottom logo (keys, alignment), null when cleared; the top logo's five print triggers.</summary>
        public byte[] TopLogo, BottomLogo;
        public byte[] TopLogoTriggers = { 0x31, 0x30, 0x31, 0x31, 0x30 };
        /// <summary>Images printed from the print buffer; the buffer is not a logo.</summary>
        public int PrintedImages;
        private readonly List<byte> mPrintBuffer = new List<byte>();
        /// <summary>How long the printer stays silent rebooting after a firmware file's end command (ms).</summary>
        public int RebootTime = 1500;
        private DateTime mRebootUntil;
        public bool Rebooting => DateTime.Now < mRebootUntil;
        /// <summary>Firmware versions and downloaded images by file type (0 IPL, 1 main, ...).</summary>
        public readonly Dictionary<byte, string> FirmwareVersions = new Dictionary<byte, string>();
        public readonly Dictionary<byte, byte[]> FirmwareImages = new Dictionary<byte, byte[]>();
        private readonly List<byte> mFirmwareImage = new List<byte>();
        private byte mFirmwareType;
        /// <summary>Reboot commands received, and the last TCP authentication password.</summary>
        public int Reboots;
        public string TcpPassword;
        /// <summary>Every byte received on the data port, in order.</summary>
        public readonly List<byte> Received = new List<byte>();

        private readonly List<IDisposable> mListeners = new List<IDisposable>();
        private bool mStopped;

        public void Start()
        {
            var tcp = new TcpListener(IPAddress.Loopback, DataPort);
            tcp.Start();
            mListeners.Add(tcp.Server);
            // The data port serves one host at a time, in the order they connect.
            Run(() => { while (!mStopped) { var client = tcp.AcceptTcpClient(); try { ServeData(client); } catch (Exception) { } } });

            var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, RealTimePort));
            mListeners.Add(udp);
            Run(() => ServeDatagrams(udp, RealTime));

            var snmp = new UdpClient(new IPEndPoint(IPAddress.Loopback, SnmpPort));
            mListeners.Add(snmp);
            Run(() => ServeDatagrams(snmp, Snmp));

            var http = new HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{HttpPort}/");
            http.Start();
            mListeners.Add(http);
            Run(() => { while (!mStopped) ServeHttp(http.GetContext()); });
        }

        public void Dispose()
        {
            mStopped = true;
            foreach (var listener in mListeners) listener.Dispose();
        }

        private void Run(Action action)
        {
            // A closed connection or a stopped listener ends only its own thread.
            new Thread(() => { try { action(); } catch (Exception) { } }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Data port: bytes are gathered until a known command stands complete at the front;
        /// anything else is taken as print data, one byte at a time.
        /// </summary>
        private void ServeData(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var pending = new List<byte>();
                var buffer = new byte[4096];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // A rebooting printer takes nothing, and the reboot drops the connection.
                    if (Rebooting) return;
                    lock (Received) Received.AddRange(buffer.Take(read));
                    pending.AddRange(buffer.Take(read));
                    while (pending.Count > 0)
                    {
                        int used = Command(pending.ToArray(), out byte[] reply);
                        if (used == 0) break;
                        pending.RemoveRange(0, used);
                        if (reply != null) stream.Write(reply, 0, reply.Length);
                    }
                    if (Rebooting) return;
                }
            }
        }

        /// <summary>
        /// Answers the command at the front of data. Returns the bytes it takes, 0 while a known
        /// command is still incomplete.
        /// </summary>
        private int Command(byte[] data, out byte[] reply)
        {
            reply = null;
            foreach (var (prefix, handler) in mCommands)
            {
                if (data.Length < prefix.Length && prefix.Take(data.Length).SequenceEqual(data)) return 0;
                if (Starts(data, prefix)) return handler(data, out reply);
            }
            return 1;
        }

        private delegate int Handler(byte[] data, out byte[] reply);

        private (byte[], Handler)[] mCommands => new (byte[], Handler)[]
        {
            (new byte[] { 0x1D, 0x49, 0x01 }, ModelQuery),
            (new byte[] { 0x1D, 0x49, 0x40, 0x23 }, SerialQuery),
            (new byte[] { 0x1F, 0x12 }, SettingGet),
            (new byte[] { 0x1F, 0x36 }, SettingSet),
            (new byte[] { 0x1D, 0xFF }, Reboot),
            (new byte[] { 0x1D, 0x54, 0x05 }, TcpAuthentication),
            (new byte[] { 0x1D, 0x49, 0x42 }, (byte[] d, out byte[] r) => Answer(Text("_" + ModelName.PadRight(15, '\0') + "\0"), 3, out r)),
            (new byte[] { 0x1D, 0x49, 0x40, 0x4D }, (byte[] d, out byte[] r) => Answer(MaintenanceData ?? Maintenance(), 4, out r)),
            (new byte[] { 0x1D, 0x49, 0x40, 0x48 }, (byte[] d, out byte[] r) => Answer(HistoricalLog ?? History(), 4, out r)),
            (new byte[] { 0x1D, 0x49, 0x40, 0x44 }, (byte[] d, out byte[] r) => Answer(DotResistances ?? Dots(), 4, out r)),
            (new byte[] { 0x10, 0x19, 0xF3 }, (byte[] d, out byte[] r) => Answer(Text("_" + MacAddress + "\0"), 3, out r)),
            (new byte[] { 0x10, 0x19, 0xF7 }, (byte[] d, out byte[] r) => Answer(Text(("_" + LanStrings[0xF4]).PadRight(18, '\0') + "\0"), 3, out r)),
            (new byte[] { 0x1D, 0x49, 0x40, 0x56 }, FirmwareVersionQuery),
            (new byte[] { 0x1D, 0x28, 0x55 }, FirmwareDownload),
            (new byte[] { 0x1D, 0x38, 0x4C }, LogoDefine),
            (new byte[] { 0x1D, 0x28, 0x4C }, LogoFunction),
            (new byte[] { 0x1C, 0x28, 0x45 }, LogoSetting),
            (new byte[] { 0x1D, 0x49, 0x40 }, LanString),
            (new byte[] { 0x1D, 0x49, 0x3F }, LanString),
        };

        /// <summary>
        /// LAN strings, by set address: 1D 49 40|3F (set address + 3) reads one ("_", the text,
        /// NUL padding to 7, 17, 18 or 19 bytes); 1D 49 40|3F set-address text 00 writes it.
        /// </summary>
        private int LanString(byte[] data, out byte[] reply)
        {
            reply = null;
            if (data.Length < 4) return 0;
            byte address = data[3];
            if (LanStrings.ContainsKey(address))
            {
                int end = Array.IndexOf(data, (byte)0x00, 4);
                if (end < 0) return 0;
                LanStrings[address] = Encoding.ASCII.GetString(data, 4, end - 4);
                return end + 1;
            }
            byte setAddress = (byte)(address - 3);
            if (!LanStrings.TryGetValue(setAddress, out string text)) return 1;
            int size = setAddress == 0x70 || setAddress == 0x74 || setAddress == 0x6C ? 19 : setAddress == 0x64 || setAddress == 0x68 ? 7 : setAddress == 0xE4 ? 18 : 17;
            reply = Text(("_" + text).PadRight(size, '\0').Substring(0, size));
            return 4;
        }

        /// <summary>Whole length of a "pL pH" command at the front of data; 0 while incomplete.</summary>
        private static int Sized(byte[] data, out byte[] reply)
        {
            reply = null;
            if (data.Length < 5) return 0;
            int size = 5 + data[3] + data[4] * 256;
            return data.Length < size ? 0 : size;
        }

        /// <summary>
        /// 1D 38 4C p1..p4 30 fn a kc1 kc2 b xL xH yL yH ...: a logo defined in Flash (fn 43) or RAM
        /// (53), replacing one under the same keys; fn 70 stores a raster in the print buffer.
        /// </summary>
        private int LogoDefine(byte[] data, out byte[] reply)
        {
            reply = null;
            if (data.Length < 12) return 0;
            int size = 7 + data[3] + (data[4] << 8) + (data[5] << 16) + (data[6] << 24);
            if (data.Length < size) return 0;
            if (data[8] == 0x70)
            {
                mPrintBuffer.AddRange(data.Skip(17).Take(size - 17));
                return size;
            }
            var logos = data[8] == 0x43 ? FlashLogos : RamLogos;
            logos.Remove((data[10], data[11]));
            logos.Add((data[10], data[11]));
            mLogoSizes[(data[8] == 0x43, data[10], data[11])] = size - 17;
            return size;
        }

        /// <summary>
        /// 1C 28 45 pL pH fn 02 m ...: 3D asks for the top (m 30) or bottom (31) logo or the top
        /// logo's triggers (32), answered 37 3D 02 m 4B, the setting, 00; 41 m n switches that logo
        /// on (n 30) or off, kept in settings A8/A9; 3E/3F set the top/bottom logo, 40 the
        /// triggers; 3C m clears the logo.
        /// </summary>
        private int LogoSetting(byte[] data, out byte[] reply)
        {
            int size = Sized(data, out reply);
            if (size < 8) return size;
            byte m = data[7];
            switch (data[5])
            {
                case 0x3D:
                    byte[] setting = m == 0x30 ? TopLogo : m == 0x31 ? BottomLogo : TopLogoTriggers;
                    reply = new byte[] { 0x37, 0x3D, 0x02, m, 0x4B }.Concat(setting ?? new byte[0]).Concat(new byte[] { 0x00 }).ToArray();
                    break;
                case 0x41:
                    lock (Settings) Settings[(byte)(0xA8 + m - 0x30)] = (byte)(data[8] == 0x30 ? 1 : 0);
                    break;
                case 0x3C:
                    if (m == 0x30) TopLogo = null; else BottomLogo = null;
                    break;
                case 0x3E:
                    TopLogo = data.Skip(7).Take(4).ToArray();
                    break;
                case 0x3F:
                    BottomLogo = data.Skip(7).Take(3).ToArray();
                    break;
                case 0x40:
                    TopLogoTriggers = Enumerable.Range(0, 5).Select(i => data[8 + 2 * i]).ToArray();
                    break;
            }
            return size;
        }

        /// <summary>
        /// 1D 28 4C pL pH 30 fn ...: memory (00 capacity, 03 Flash left, 04 RAM left: 37 30, the
        /// bytes in ASCII digits, 00), print buffer print (32), key list (40 Flash, 50 RAM: 37 70
        /// 30, key pairs in key order, 00), delete (42/52 kc1 kc2), print (45/55 kc1 kc2 x y);
        /// other functions are only taken.
        /// </summary>
        private int LogoFunction(byte[] data, out byte[] reply)
        {
            int size = Sized(data, out reply);
            if (size == 7 && (data[6] == 0x00 || data[6] == 0x03 || data[6] == 0x04))
            {
                int used = mLogoSizes.Where(l => data[6] != 0x00 && l.Key.Item1 == (data[6] == 0x03)).Sum(l => l.Value);
                reply = new byte[] { 0x37, 0x30 }.Concat(Text((MemoryCapacity - used).ToString())).Concat(new byte[] { 0x00 }).ToArray();
            }
            if (size == 7 && data[6] == 0x32)
            {
                PrintedImages++;
                mPrintBuffer.Clear();
            }
            if (size == 0 || size < 9) return size;
            var logos = (data[6] & 0x10) != 0 ? RamLogos : FlashLogos;
            switch (data[6] & 0xEF)
            {
                case 0x40:
                    reply = new byte[] { 0x37, 0x70, 0x30 }.Concat(logos.OrderBy(k => k).SelectMany(k => new[] { k.Item1, k.Item2 })).Concat(new byte[] { 0x00 }).ToArray();
                    break;
                case 0x42:
                    logos.Remove((data[7], data[8]));
                    mLogoSizes.Remove((logos == FlashLogos, data[7], data[8]));
                    break;
                case 0x45:
                    PrintedLogos.Add((data[7], data[8]));
                    break;
            }
            return size;
        }

        /// <summary>1D 49 40 56 type: "_", the 5 version characters of that firmware, NUL.</summary>
        private int FirmwareVersionQuery(byte[] data, out byte[] reply)
        {
            reply = null;
            if (data.Length < 5) return 0;
            reply = Text("_" + (FirmwareVersions.TryGetValue(data[4], out string version) ? version : "01.00") + "\0");
            return 5;
        }

        /// <summary>
        /// 1D 28 55 pL pH fn ...: fn 30/33 starts a download (file type), 31 carries a block, 32
        /// ends it and reboots the printer; the image is kept by type and its header's version
        /// becomes the firmware's.
        /// </summary>
        private int FirmwareDownload(byte[] data, out byte[] reply)
        {
            reply = null;
            if (data.Length < 6) return 0;
            int size = 5 + data[3] + data[4] * 256;
            if (data.Length < size) return 0;
            switch (data[5])
            {
                case 0x30:
                case 0x33:
                    mFirmwareType = data[6];
                    mFirmwareImage.Clear();
                    break;
                case 0x31:
                    mFirmwareImage.AddRange(data.Skip(6).Take(size - 6));
                    break;
                case 0x32:
                    mRebootUntil = DateTime.Now.AddMilliseconds(RebootTime);
                    FirmwareImages[mFirmwareType] = mFirmwareImage.ToArray();
                    if (mFirmwareImage.Count >= 16)
                        FirmwareVersions[mFirmwareType] = Encoding.ASCII.GetString(mFirmwareImage.ToArray(), 9, 5);
                    break;
            }
            return size;
        }

        private static int Answer(byte[] data, int used, out byte[] reply)
        {
            reply = data;
            return used;
        }

        private static byte[] Text(string text) => Encoding.ASCII.GetBytes(text);

        /// <summary>The model's name, as the printer reports it (GS I 66).</summary>
        public string ModelName => ModelByte == 0x64 ? "TRST-P2X" : "TRST-P1X";

        /// <summary>
        /// Maintenance data (588 ASCII bytes, the layout of 006's Resource/PrinterInformation_*.xml)
        /// built from the state: tallies, sensors, status and error logs.
        /// </summary>
        private byte[] Maintenance()
        {
            var data = new StringBuilder("0001".PadRight(588, '0'));
            void Put(int index, string text) { data.Remove(index, text.Length); data.Insert(index, text); }
            Put(4, Hex(ModelName.PadRight(15)));
            Put(34, Hex(SerialNumber));
            Put(56, FirmwareVersion);
            Put(64, "80LAN ");
            Put(70, HeadDistanceKm.ToString("D8") + CutCount.ToString("D8"));
            Put(86, "0035" + PaperSensor.ToString("D4") + PaperSensorThreshold.ToString("D4") + "0750");
            Put(102, StatusByte.ToString("X2"));
            Put(104, "0000");
            for (int i = 0; i < 20; i++)
                Put(108 + i * 24, i < ErrorLogs.Count ? ErrorLogs[i] : new string('F', 24));
            return Text(data.ToString());
        }

        private static string Hex(string text) => string.Concat(Text(text).Select(b => b.ToString("X2")));

        /// <summary>Historical log: 20 records of 40 ASCII bytes, unused ones all 'F'.</summary>
        private byte[] History() =>
            Text(string.Concat(Enumerable.Range(0, 20).Select(i => i < HistoryRecords.Count ? HistoryRecords[i] : new string('F', 40))));

        /// <summary>Dot resistances, 4 hex digits a dot (576 dots, 640 for TRST-P2X).</summary>
        private byte[] Dots() =>
            Text(string.Concat(Enumerable.Range(0, ModelByte == 0x64 ? 640 : 576).Select(i => (FailedDots.Contains(i) ? 1000 : 700).ToString("X4"))));

        private int ModelQuery(byte[] data, out byte[] reply)
        {
            reply = new[] { ModelByte };
            return 3;
        }

        private int SerialQuery(byte[] data, out byte[] reply)
        {
            reply = new byte[13];
            reply[0] = 0x5F;
            Encoding.ASCII.GetBytes(SerialNumber, 0, Math.Min(11, SerialNumber.Length), reply, 1);
            return 4;
        }

        /// <summary>1F 12 address: one byte, the setting's value.</summary>
        private int SettingGet(byte[] data, out byte[] reply)
        {
            reply = null;
            if (data.Length < 3) return 0;
            lock (Settings) reply = new[] { Settings.TryGetValue(data[2], out byte value) ? value : (byte)0 };
            return 3;
        }

        /// <summary>1F 36 (address value)* FF: the values are kept; no answer.</summary>
        private int SettingSet(byte[] data, out byte[] reply)
        {
            reply = null;
            int end = 2;
            while (end < data.Length && data[end] != 0xFF) end += 2;
            if (end >= data.Length) return 0;
            lock (Settings) for (int i = 2; i < end; i += 2) Settings[data[i]] = data[i + 1];
            return end + 1;
        }

        private int Reboot(byte[] data, out byte[] reply)
        {
            reply = null;
            Reboots++;
            return 2;
        }

        /// <summary>1D 54 05 password 00: the password is kept; no answer.</summary>
        private int TcpAuthentication(byte[] data, out byte[] reply)
        {
            reply = null;
            int end = Array.IndexOf(data, (byte)0x00, 3);
            if (end < 0) return 0;
            TcpPassword = Encoding.ASCII.GetString(data, 3, end - 3);
            return end + 1;
        }

        private static bool Starts(byte[] data, params byte[] prefix) =>
            data.Length >= prefix.Length && data.Take(prefix.Length).SequenceEqual(prefix);

        /// <summary>Real-time port: the 4 sequence bytes come back before the answer.</summary>
        private byte[] RealTime(byte[] request)
        {
            if (request.Length < 5 || Rebooting) return null;
            byte[] command = request.Skip(4).ToArray();
            byte[] answer = Starts(command, 0x10, 0x04, 0x04) ? new[] { PaperStatus } : Starts(command, 0x10, 0x04) ? new[] { Status } : null;
            return answer == null ? null : request.Take(4).Concat(answer).ToArray();
        }

        private void ServeDatagrams(UdpClient socket, Func<byte[], byte[]> answer)
        {
            while (!mStopped)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] request = socket.Receive(ref from);
                byte[] reply;
                try { reply = answer(request); } catch (Exception) { reply = null; }
                if (reply != null) socket.Send(reply, reply.Length, from);
            }
        }

        // SNMP (BER): GetRequest { version, community, [A0] { id, 0, 0, { { oid, NULL } } } }.
        private static readonly string gSysDescr = "1.3.6.1.2.1.1.1.0", gSysObjectId = "1.3.6.1.2.1.1.2.0";

        private byte[] Snmp(byte[] request)
        {
            int pos = 0;
            var message = ReadTlv(request, ref pos);
            pos = message.Start;
            var version = ReadTlv(request, ref pos);
            var community = ReadTlv(request, ref pos);
            var pdu = ReadTlv(request, ref pos);
            if (pdu.Tag != 0xA0) return null;
            pos = pdu.Start;
            var requestId = ReadTlv(request, ref pos);
            ReadTlv(request, ref pos);
            ReadTlv(request, ref pos);
            var list = ReadTlv(request, ref pos);
            pos = list.Start;
            var bind = ReadTlv(request, ref pos);
            pos = bind.Start;
            var oid = ReadTlv(request, ref pos);
            string name = DecodeOid(request.Skip(oid.Start).Take(oid.Length).ToArray());

            byte[] value;
            if (name == gSysObjectId) value = Tlv(0x06, EncodeOid(ObjectId));
            else if (name == gSysDescr) value = Tlv(0x04, Encoding.ASCII.GetBytes(Description));
            else value = Tlv(0x05);

            byte[] varBind = Tlv(0x30, Tlv(0x30, Tlv(0x06, EncodeOid(name)), value));
            byte[] response = Tlv(0xA2, Raw(request, requestId), Tlv(0x02, 0), Tlv(0x02, 0), varBind);
            return Tlv(0x30, Raw(request, version), Raw(request, community), response);
        }

        private struct BerTlv { public byte Tag; public int Start, Length, Begin; }

        private static BerTlv ReadTlv(byte[] data, ref int pos)
        {
            var tlv = new BerTlv { Begin = pos, Tag = data[pos++] };
            int length = data[pos++];
            if (length > 0x80)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++) length = (length << 8) | data[pos++];
            }
            tlv.Start = pos;
            tlv.Length = length;
            pos += length;
            return tlv;
        }

        private static byte[] Raw(byte[] data, BerTlv tlv) => data.Skip(tlv.Begin).Take(tlv.Start + tlv.Length - tlv.Begin).ToArray();

        private static byte[] Tlv(byte tag, params object[] parts)
        {
            var content = new List<byte>();
            foreach (var part in parts) { if (part is byte[] bytes) content.AddRange(bytes); else content.Add(Convert.ToByte(part)); }
            var result = new List<byte> { tag };
            if (content.Count < 0x80) result.Add((byte)content.Count);
            else result.AddRange(new byte[] { 0x82, (byte)(content.Count >> 8), (byte)content.Count });
            result.AddRange(content);
            return result.ToArray();
        }

        private static byte[] EncodeOid(string oid)
        {
            int[] parts = oid.Split('.').Select(int.Parse).ToArray();
            var result = new List<byte> { (byte)(parts[0] * 40 + parts[1]) };
            foreach (int part in parts.Skip(2))
            {
                var bytes = new List<byte> { (byte)(part & 0x7F) };
                for (int rest = part >> 7; rest > 0; rest >>= 7) bytes.Insert(0, (byte)(0x80 | (rest & 0x7F)));
                result.AddRange(bytes);
            }
            return result.ToArray();
        }

        private static string DecodeOid(byte[] data)
        {
            var parts = new List<int> { data[0] / 40, data[0] % 40 };
            int value = 0;
            foreach (byte b in data.Skip(1))
            {
                value = (value << 7) | (b & 0x7F);
                if (b < 0x80) { parts.Add(value); value = 0; }
            }
            return string.Join(".", parts);
        }

        private void ServeHttp(HttpListenerContext context)
        {
            string expected = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes($"{HttpUser}:{HttpPassword}"));
            bool allowed = context.Request.Headers["Authorization"] == expected;
            context.Response.StatusCode = allowed ? 200 : 401;
            if (!allowed) context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"printer\"");
            byte[] body = Encoding.ASCII.GetBytes(allowed ? "OK" : "Unauthorized");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    public static class Program
    {
        /// <summary>Options: --data N --realtime N --snmp N --http N --user U --password P --model HEX.</summary>
        public static void Main(string[] args)
        {
            var printer = new Printer();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--data": printer.DataPort = int.Parse(value); break;
                    case "--realtime": printer.RealTimePort = int.Parse(value); break;
                    case "--snmp": printer.SnmpPort = int.Parse(value); break;
                    case "--http": printer.HttpPort = int.Parse(value); break;
                    case "--user": printer.HttpUser = value; break;
                    case "--password": printer.HttpPassword = value; break;
                    case "--model": printer.ModelByte = Convert.ToByte(value, 16); break;
                    default: Console.Error.WriteLine($"unknown option {args[i]}"); return;
                }
            }
            printer.Start();
            Console.WriteLine($"Printer stand-in on 127.0.0.1: data {printer.DataPort}, real-time {printer.RealTimePort}, SNMP {printer.SnmpPort}, HTTP {printer.HttpPort}. Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
