/*
 * Finds devices on the local networks and talks to one chosen device over TCP and UDP. Discovery
 * computes a broadcast address for each active IPv4 interface, sends a fixed query from local UDP
 * port 162 to port 161, and asks each device that answers for two identity strings. Talking to a
 * device follows a fixed order: InitAsEthernet stores the address and ports, OpenPort connects,
 * then SendPort, ReceivePort and RealTimeCommandPort use the open sockets, and ClosePort or Fini
 * releases them. Transfer runs that whole open-exchange-close sequence in one call. Every failure
 * is logged and returned as a negative code rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using EvveNex;


namespace ValviRia
{
    /// <summary>
    /// Holds at most one TCP and one UDP socket to a single device, plus the list filled by
    /// discovery; it is not synchronized beyond that list, so calls on one instance should not
    /// overlap.
    /// </summary>
    class ZALDEFENInterfaceEthernet : IDisposable
    {

        /// <summary>
        /// Shared by every method for tracing; the second constructor uses a log owned by the
        /// caller instead of creating one.
        /// </summary>
        private ZALDEFENLog                      mLog;

        /// <summary>
        /// Target of OpenPort; empty until InitAsEthernet and reset to empty by Fini, so opening
        /// after Fini fails in IPAddress.Parse and returns InternalError.
        /// </summary>
        private string                      mIpAddress;
        /// <summary>
        /// A negative TCP or UDP port makes OpenPort skip that socket; zero, the initial value, is
        /// still attempted.
        /// </summary>
        private int                         mTCP;
        private int                         mUDP;

        /// <summary>
        /// Null means closed. OpenPort refuses to run while either socket is non-null, and
        /// ClosePort sets both back to null.
        /// </summary>
        private Socket                      mTCPSocket;
        private Socket                      mUDPSocket;

        /// <summary>
        /// Written by the broadcast receive callbacks on pool threads, hence the lock there; the
        /// discovery method returns this same list object, so the next discovery call clears what
        /// an earlier caller received.
        /// </summary>
        private List<EthernetDeviceInformation> mEthernetDeviceList;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="FolderPath">ログフォルダパス</param>
        /// <param name="MaxLogFileCount">ログ上限ファイル数</param>
        /// <param name="Level">ログレベル</param>
        public ZALDEFENInterfaceEthernet(string FolderPath, int MaxLogFileCount, Level Level)
        {

            // Creates a log owned by this instance under its own name in the given folder.
            mLog                        = new ZALDEFENLog("ZALDEFENInterface_Ethernet", FolderPath, MaxLogFileCount, Level);

            mIpAddress                  = "";
            mTCP                        = 0;
            mUDP                        = 0;

            mTCPSocket                  = null;
            mUDPSocket                  = null;

            mEthernetDeviceList         = new List<EthernetDeviceInformation>();

        }

        /// <summary>
        /// Shares an existing log; nothing else differs from the other constructor.
        /// </summary>
        public ZALDEFENInterfaceEthernet(ZALDEFENLog Log)
        {

            mLog                        = Log;

            mIpAddress                  = "";
            mTCP                        = 0;
            mUDP                        = 0;

            mTCPSocket                  = null;
            mUDPSocket                  = null;

            mEthernetDeviceList         = new List<EthernetDeviceInformation>();

        }

        /// <summary>
        /// 解放処理
        /// </summary>
        public void Dispose()
        {

            // Closes both sockets and clears the IP address; the log is not disposed here.
            Fini();

        }

        /// <summary>
        /// ネットワーク上に存在するイーサネットデバイスのIPアドレスと、IP情報を取得する
        /// </summary>
        /// <param name="WaitTime">処理を待つ時間[msec]</param>
        /// <returns>取得したリスト</returns>
        public List<EthernetDeviceInformation> GetEthernetDeviceListUsingBroadCast(uint WaitTime)
        {

            // The list is rebuilt on every call, so a failed run returns an empty list rather than
            // the previous results.
            mLog.Trace((uint)FuncNo.GetEthernetDeviceList, Sign.ExtFuncStart, "Start: " + WaitTime);

            mEthernetDeviceList.Clear();

            UdpClient lRecvSocket = null;
            try
            {

                // Binding fixed local port 162 throws if another socket holds it; the catch below
                // then logs and the method returns whatever the list holds, normally nothing.
                lRecvSocket = new UdpClient(162);
                lRecvSocket.EnableBroadcast = true;
                // Localhostの情報を取得
                List<string> LocalhostList = new List<string>();
                // Only the host's own IPv4 addresses are kept, which also limits the unicast
                // addresses below to ones with an IPv4 mask.
                foreach (IPAddress localIp in Dns.GetHostAddresses(Dns.GetHostName()))
                {
                    // IPv4のアドレスを登録
                    if (localIp.AddressFamily == AddressFamily.InterNetwork)
                    {
                        LocalhostList.Add(localIp.ToString());
                    }
                }
                // 全てのブロードキャストアドレスを取得
                List<string> BroadcastAddress = new List<string>();
                foreach (NetworkInterface NetIf in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // ループバック、Tunnel、動作していないネットワークIF以外から情報を取得
                    if (NetIf.OperationalStatus == OperationalStatus.Up
                     && NetIf.NetworkInterfaceType != NetworkInterfaceType.Loopback
                     && NetIf.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    {
                        IPInterfaceProperties NetIF_Prop = NetIf.GetIPProperties();
                        if (NetIF_Prop == null)
                        {
                            break;
                        }

                        // An interface address counts only if it is one of the host's IPv4
                        // addresses, so each kept address yields one broadcast target.
                        foreach (UnicastIPAddressInformation UicAdd in NetIF_Prop.UnicastAddresses)
                        {
                            if (LocalhostList.Contains(UicAdd.Address.ToString()) == true)
                            {
                                BroadcastAddress.Add(GetBroadcastAddress(UicAdd.Address.ToString(), UicAdd.IPv4Mask.ToString()));
                            }
                        }
                    }
                }
                mLog.Info((uint)FuncNo.GetEthernetDeviceList, Sign.Other, "Found Network Device: " + BroadcastAddress.Count);

                foreach (string lBroadcastAddress in BroadcastAddress)
                {
                    // Skips any computed string that does not match the dotted-quad pattern, so
                    // IPAddress.Parse below only gets well-formed input.
                    if (IsIpAddress(lBroadcastAddress) == false)
                    {
                        continue;
                    }
                    // Replies come back to this same socket, so the receive started on the next
                    // line handles them through OnReceiveBroadcastResponse.
                    lRecvSocket.Send(gCommandSysObjectId, gCommandSysObjectId.Length, new IPEndPoint(IPAddress.Parse(lBroadcastAddress), 161));
                    lRecvSocket.BeginReceive(new AsyncCallback(OnReceiveBroadcastResponse), lRecvSocket);
                    // The wait is paid once per broadcast address: two interfaces with WaitTime
                    // 500 give about one second before the socket is closed.
                    Thread.Sleep((int)WaitTime);
                }

                // After this close, a receive still pending ends in an exception that the callback
                // swallows, which stops further collection.
                lRecvSocket.Close();

            }
            catch (Exception Exc)
            {
                mLog.CrtErr((uint)FuncNo.GetEthernetDevice, Sign.SignCrtError, string.Format("GetEthernetDevice Error: {0}", Exc.Message));
            }
            mLog.Trace((uint)FuncNo.GetEthernetDeviceList, Sign.ExtFuncEnd, "Found Count: " + mEthernetDeviceList.Count);
            // Returns the shared field, not a copy.
            return mEthernetDeviceList;
        }

        /// <summary>
        /// Queries one address for two identity strings, one request after the other on the same
        /// socket, and returns an object that is never null; a field stays empty when its reply
        /// does not come.
        /// </summary>
        public EthernetDeviceInformation GetEthernetDevice(string IpAddress)
        {

            EthernetDeviceInformation lEthernetDeviceInformation = new EthernetDeviceInformation();
            lEthernetDeviceInformation.IPAddress = IpAddress;
            lEthernetDeviceInformation.SystemObjectId = "";
            lEthernetDeviceInformation.SystemDescription = "";
            mLog.Trace((uint)FuncNo.GetEthernetDevice, Sign.ExtFuncStart, string.Format("IP={0}", IpAddress));


            Socket lSocketMacAddress = null;
            try
            {
                // Connecting a UDP socket sends nothing; it only fixes the peer so Send and
                // Receive need no endpoint.
                EndPoint lIpEndPoint = new IPEndPoint(IPAddress.Parse(IpAddress), 161);
                lSocketMacAddress = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                lSocketMacAddress.Connect(lIpEndPoint);

                lSocketMacAddress.SendTimeout = 20;
                lSocketMacAddress.Send(gCommandSysObjectId);

                byte[] lRecvData = new byte[64];

                lSocketMacAddress.ReceiveTimeout = 100;
                // A timeout here throws, which jumps to the catch; the second query is then never
                // sent and both strings stay empty.
                int lRecv = lSocketMacAddress.Receive(lRecvData);

                if (0 < lRecv)
                {

                    // The result always starts with the fixed prefix "1.3", and components decoded
                    // from the reply are appended after it.
                    lEthernetDeviceInformation.SystemObjectId = "1.3";
                    int lSouceInt = 0;
                    // Reads the reply from byte 41 onward as base-128 numbers: a byte with the top
                    // bit set adds its low 7 bits and continues, and a byte below 0x80 ends one
                    // component. For example 0x86 0x48 gives (6 << 7) | 0x48 = 840, appended as
                    // ".840".
                    for (int i = 41; i < lRecv; i++)
                    {
                        if (lRecvData[i] < 0x80)
                        {
                            lEthernetDeviceInformation.SystemObjectId += $".{(lSouceInt << 7) | lRecvData[i]}";
                            lSouceInt = 0;
                        }
                        else
                        {
                            lSouceInt = ((lSouceInt << 7) | (lRecvData[i] & 0x7F));
                        }
                    }
                    mLog.Info((uint)FuncNo.GetEthernetDevice, Sign.Other, $"SystemObjectId[{IpAddress}]={lEthernetDeviceInformation.SystemObjectId}");
                }

                lSocketMacAddress.SendTimeout = 20;
                lSocketMacAddress.Send(gCommandSysDescription);

                byte[] lRecvData2 = new byte[128];
                lSocketMacAddress.ReceiveTimeout = 200;
                int lRecv2 = lSocketMacAddress.Receive(lRecvData2);
                // Needs more than 40 bytes because the text starts at offset 40 and its length
                // byte sits at offset 39.
                if (40 < lRecv2)
                {
                    // The stated length is clamped to what actually arrived: with 60 bytes
                    // received and a length byte of 30, only 20 characters are read.
                    int lDescriptionLength = Math.Min((int)lRecvData2[39], lRecv2 - 40);
                    lEthernetDeviceInformation.SystemDescription =
                        Encoding.ASCII.GetString(lRecvData2, 40, lDescriptionLength);
                    mLog.Info((uint)FuncNo.GetEthernetDevice, Sign.Other, $"SystemDescription[{IpAddress}]={lEthernetDeviceInformation.SystemDescription}");
                }

            }
            catch (Exception Exc)
            {
                mLog.CrtErr((uint)FuncNo.GetEthernetDevice, Sign.SignCrtError, $"GetEthernetDevice Error: {Exc.Message}");
            }
            finally
            {
                // Closed on every path, including the timeouts that end the method early.
                if (lSocketMacAddress != null)
                {
                    lSocketMacAddress.Close();
                }
            }


            return lEthernetDeviceInformation;
        }


        /// <summary>
        /// IPアドレス文字列をbyte配列に変換して返す
        /// </summary>
        /// <param name="IpAddress">IPアドレス</param>
        /// <returns>Byteに変換したIPアドレス 適切なIPアドレスではない時：null</returns>
        public static byte[] ConvertIPAddressToArray(string IpAddress)
        {

            byte[] lIPArray = new byte[4];

            if (Regex.IsMatch(IpAddress, @"^(([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$") == false)
            {
                return null;
            }

            string[] lSplitIP = IpAddress.Split('.');
            // After the pattern check the split always has four parts, so this fills every byte.
            for (int i = 0; i < Math.Min(lSplitIP.Length, lIPArray.Length); i++)
            {
                lIPArray[i] = byte.Parse(lSplitIP[i]);
            }

            return lIPArray;
        }

        /// <summary>
        /// コントローラーとデバイス通信用インターフェースを初期化する
        /// </summary>
        /// <param name="IpAddress">IPアドレス</param>
        /// <param name="TCPNumber">TCPポート番号</param>
        /// <param name="UDPNumber">UDPポート番号</param>
        /// <returns></returns>
        public int InitAsEthernet(string IpAddress, int TCPNumber, int UDPNumber)
        {

            mLog.Trace((uint)FuncNo.InitAsEthernet, Sign.ExtFuncStart, string.Format("IP={0}, TCP={1}, UDP={2}", IpAddress, TCPNumber, UDPNumber));

            mIpAddress = IpAddress;
            mTCP = TCPNumber;
            mUDP = UDPNumber;

            mLog.Trace((uint)FuncNo.InitAsEthernet, Sign.ExtFuncEnd, string.Format("Ret={0}", ZaldefenIfRet.NoError));
            return (int)ZaldefenIfRet.NoError;
        }

        /// <summary>
        /// コントローラーとデバイス通信用インターフェースを解放する
        /// </summary>
        public void Fini()
        {
            // Clears the address as well as closing, so InitAsEthernet must run again before the
            // next OpenPort.
            ClosePort();

            mIpAddress = "";

        }

        /// <summary>
        /// コントローラーとデバイス間のインターフェースを開く
        /// </summary>
        /// <param name="Timeout">処理待時間[msec]</param>
        /// <returns>TECIF_RET_SUCCESS(0)          :成功したとき
        ///          TECIF_RET_ALREADY_OPENPORT(-5):既にポートがオープンしているとき
        ///          TECIF_RET_INVALID_HANDLE(-9)  :通信ポートが正常にオープンが出来なかったとき</returns>
        public int OpenPort(uint Timeout)
        {

            mLog.Trace((uint)FuncNo.Open, Sign.ExtFuncStart, string.Format("Timeout={0}[msec]", Timeout));

            // Also refuses when only one of the two sockets is open.
            if ((mTCPSocket != null) || (mUDPSocket != null))
            {
                mLog.GenErr((uint)FuncNo.Open, Sign.SignGenError, string.Format("Ret={0}, Already Opened", ZaldefenIfRet.AlreadyOpenPort));
                return (int)ZaldefenIfRet.AlreadyOpenPort;
            }

            try
            {
                // Throws on an empty or malformed address, which the catch turns into
                // InternalError.
                var lIPAddress = IPAddress.Parse(mIpAddress);

                if (0 <= mTCP)
                { // if (TCPポートが利用可能な値なら)

                    IPEndPoint lTCPIPEndPoint = new IPEndPoint(lIPAddress, mTCP);
                    mTCPSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // A blocking connect; the Timeout argument does not bound it.
                    mTCPSocket.Connect(lTCPIPEndPoint);

                }
                else
                { // else
                    mLog.Info((uint)FuncNo.Open, Sign.Other, "Skip to Create the TCP Socket");
                }

                if (0 <= mUDP)
                { // if (UDPポートが利用可能な値なら)

                    IPEndPoint lUDPIPEndPoint = new IPEndPoint(lIPAddress, mUDP);
                    mUDPSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    // Sends nothing yet; it only fixes the peer for later Send and Receive calls.
                    mUDPSocket.Connect(lUDPIPEndPoint);

                }
                else
                { // else
                    mLog.Info((uint)FuncNo.Open, Sign.Other, "Skip to Create the UDP Socket");
                }



                mLog.Trace((uint)FuncNo.Open, Sign.ExtFuncEnd, string.Format("Ret={0}", ZaldefenIfRet.NoError));
                return (int)ZaldefenIfRet.NoError;
            }
            catch (Exception Exc)
            {
                mLog.CrtErr((uint)FuncNo.Open, Sign.SignCrtError, string.Format("OpenPort Error: {0}", Exc.Message));
                // If the UDP step fails after TCP connected, this closes the TCP socket too, so a
                // failed open never leaves a half-open pair.
                ClosePort();
                return (int)ZaldefenIfRet.InternalError;
            }

        }

        /// <summary>
        /// コントローラーとデバイス間のインターフェースを閉じる
        /// </summary>
        public void ClosePort()
        {

            // Disconnects only a connected TCP socket before closing it; UDP has no connection to
            // end and is just closed.
            if (mTCPSocket != null)
            { // if (tcp socketがAlloc済みなら)

                if (mTCPSocket.Connected == true)
                {
                    mTCPSocket.Disconnect(false);
                }
                mTCPSocket.Close();
                mTCPSocket = null;

                mLog.Trace((uint)FuncNo.Close, Sign.Other, "Close TCP Socket Port");
            }

            if (mUDPSocket != null)
            { // if (udp socketがAlloc済みなら)
                mUDPSocket.Close();
                mUDPSocket = null;

                mLog.Trace((uint)FuncNo.Close, Sign.Other, "Close UDP Socket Port");
            }

        }

        /// <summary>
        /// TCPネットワーク上のデータ送信
        /// </summary>
        /// <param name="SendData">送信データ レジスタ列をArray形式に変換したもの</param>
        /// <param name="SendSize">送信データの要素数 </param>
        /// <param name="Timeout">通信応答時間 </param>
        /// <returns>TECIF_RET_SUCCESS(0)          :成功したとき
        ///          TECIF_RET_NOT_OPENPORT(-4)    :回線接続のOpenPort処理を行っていないとき</returns>
        public int SendPort(byte[] SendData, uint SendSize, uint Timeout)
        {

            mLog.Trace((uint)FuncNo.Send, Sign.ExtFuncStart, string.Format("SendSize={0}, Timeout={1}[msec]", SendSize, Timeout));

            if (mTCPSocket == null)
            {
                mLog.GenErr((uint)FuncNo.Send, Sign.SignGenError, string.Format("Ret={0}, TCP Socket Not Opened Yet", ZaldefenIfRet.NotOpenPort));
                return (int)ZaldefenIfRet.NotOpenPort;
            }
            if (SendData == null || SendSize == 0)
            {
                mLog.Trace((uint)FuncNo.Send, Sign.ExtFuncEnd, string.Format("Ret={0}, SentDataSize=0", ZaldefenIfRet.NoError));
                return (int)ZaldefenIfRet.NoError;
            }

            try
            {
                mTCPSocket.SendTimeout = (int)Timeout;
                // SendSize larger than the buffer makes Send throw, and the catch returns
                // InternalError.
                int lWrittenSize = mTCPSocket.Send(SendData, 0, (int)SendSize, SocketFlags.None);

                mLog.Trace((uint)FuncNo.Send, Sign.ExtFuncEnd, string.Format("Ret={0}", lWrittenSize));
                return lWrittenSize;
            }
            catch (Exception Exc)
            {
                mLog.CrtErr((uint)FuncNo.Send, Sign.SignCrtError, $"SendPort Error: {Exc.Message}");
                return (int)ZaldefenIfRet.InternalError;
            }

        }

        /// <summary>
        /// Same as the other overload except that sending starts at SendIndex; SendIndex plus
        /// SendSize past the buffer end throws and returns InternalError.
        /// </summary>
        public int SendPort(byte[] SendData, uint SendIndex, uint SendSize, uint Timeout)
        {

            mLog.Trace((uint)FuncNo.Send, Sign.ExtFuncStart, string.Format("SendIndex={0}, SendSize={1}, Timeout={2}[msec]", SendIndex, SendSize, Timeout));

            if (mTCPSocket == null)
            {
                mLog.GenErr((uint)FuncNo.Send, Sign.SignGenError, string.Format("Ret={0}, TCP Socket Not Opened Yet", ZaldefenIfRet.NotOpenPort));
                return (int)ZaldefenIfRet.NotOpenPort;
            }
            if (SendData == null || SendSize == 0)
            {
                mLog.Trace((uint)FuncNo.Send, Sign.ExtFuncEnd, string.Format("Ret={0}, SentDataSize=0", ZaldefenIfRet.NoError));
                return (int)ZaldefenIfRet.NoError;
            }

            try
            {
                mTCPSocket.SendTimeout = (int)Timeout;
                int lWrittenSize = mTCPSocket.Send(SendData, (int)SendIndex, (int)SendSize, SocketFlags.None);

                mLog.Trace((uint)FuncNo.Send, Sign.ExtFuncEnd, string.Format("Ret={0}", lWrittenSize));
                return lWrittenSize;
            }
            catch (Exception Exc)
            {
                mLog.CrtErr((uint)FuncNo.Send, Sign.SignCrtError, $"SendPort Error: {Exc.Message}");
                return (int)ZaldefenIfRet.InternalError;
            }

        }


        /// <summary>
        /// TCPネットワーク上のデータ受信
        /// </summary>
        /// <param name="ReceiveData">受信データ 送信データ格納先</param>
        /// <param name="Timeout">通信応答時間 </param>
        /// <returns>TECIF_RET_SUCCESS(0)          :成功したとき
        ///          TECIF_RET_NOT_OPENPORT(-4)    :回線接続のOpenPort処理を行っていないとき</returns>
        public int ReceivePort(ref byte[] ReceiveData, uint Timeout)
        {

            int lReceiveSize = (ReceiveData == null) ? 0 : ReceiveData.Length;

            mLog.Trace((uint)FuncNo.Receive, Sign.ExtFuncStart, string.Format("ReceiveSize={0}, Timeout={1}[msec]", lReceiveSize, Timeout));

            if (mTCPSocket == null)
            {
                mLog.GenErr((uint)FuncNo.Receive, Sign.SignGenError, string.Format("Ret={0}, TCP Socket Not Opened Yet", ZaldefenIfRet.NotOpenPort));
                return (int)ZaldefenIfRet.NotOpenPort;
            }
            if (lReceiveSize == 0)
            {
                mLog.Trace((uint)FuncNo.Receive, Sign.ExtFuncEnd, string.Format("Ret={0}, ReceivedDataSize=0", ZaldefenIfRet.NoError));
                return (int)ZaldefenIfRet.NoError;
            }

            try
            {
                mTCPSocket.ReceiveTimeout = (int)Timeout;
                // A timeout throws and returns InternalError; a return of 0 means the peer closed
                // the connection.
                int lReadSize = mTCPSocket.Receive(ReceiveData);

                mLog.Trace((uint)FuncNo.Receive, Sign.ExtFuncEnd, string.Format("Ret={0}", lReadSize));
                return lReadSize;
            }
            catch (Exception Exc)
            {
                mLog.CrtErr((uint)FuncNo.Receive, Sign.SignCrtError, $"ReadPort Error: {Exc.Message}");
                return (int)ZaldefenIfRet.InternalError;
            }

        }


        /// <summary>
        /// UDPネットワーク上のデータ送信
        /// </summary>
        /// <param name="RequestData">送信データ レジスタ列をArray形式に変換したもの</param>
        /// <param name="RequestSize">送信データの要素数 </param>
        /// <param name="ReturnData">受信データ</param>
        /// <param name="Timeout">通信応答時間 </param>
        /// <returns>TECIF_RET_SUCCESS(0)          :成功したとき
        ///          TECIF_RET_NOT_OPENPORT(-4)    :回線接続のOpenPort処理を行っていないとき</returns>
        public int RealTimeCommandPort(byte[] RequestData, uint RequestSize, ref byte[] ReturnData, uint Timeout)
        {

            int lReturnSize = (ReturnData == null) ? 0 : ReturnData.Length;

            mLog.Trace((uint)FuncNo.RealTimeCommand, Sign.ExtFuncStart, string.Format("RequestSize={0}, ReturnSize={1}, Timeout={2}[msec]", RequestSize, lReturnSize, Timeout));

            if (mUDPSocket == null)
            {
                mLog.GenErr((uint)FuncNo.RealTimeCommand, Sign.SignGenError, string.Format("Ret={0}, UDP Socket Not Opened Yet", ZaldefenIfRet.NotOpenPort));
                return (int)ZaldefenIfRet.NotOpenPort;
            }
            // An empty request returns NoError without sending or receiving.
            if (RequestData == null || RequestSize == 0)
            {
                mLog.Trace((uint)FuncNo.RealTimeCommand, Sign.ExtFuncEnd, string.Format("Ret={0}, SentDataSize=0", ZaldefenIfRet.NoError));
                return (int)ZaldefenIfRet.NoError;
            }

            try
            {
                // リクエストにシーケンス番号を追加する
                byte[] RequestDataWithSequence = new byte[RequestSize + 4];
                Random lRandom = new Random();
                for (int i = 0; i < 4; i++)
                {
                    RequestDataWithSequence[i] = (byte)lRandom.Next(255);
                }

                mLog.Debug((uint)FuncNo.RealTimeCommand, Sign.Other, string.Format("SequenceNo=[{0:X2}][{1:X2}][{2:X2}][{3:X2}]", RequestDataWithSequence[0], RequestDataWithSequence[1], RequestDataWithSequence[2], RequestDataWithSequence[3]));

                // RequestSize larger than RequestData throws here, and the catch returns
                // InternalError.
                for (int i = 0; i < RequestSize; i++)
                {
                    RequestDataWithSequence[i + 4] = RequestData[i];
                }

                mUDPSocket.SendTimeout = (int)Timeout;
                int lWrittenSize = mUDPSocket.Send(RequestDataWithSequence);

                int lReceiveSize = 0;
                // With no ReturnData the call only sends and returns the written size, prefix
                // included.
                if (ReturnData != null)
                { // if (返回り受取可能場合)

                    byte[] lReceivedDataWithSequence = new byte[ReturnData.Length + 4];
                    mUDPSocket.ReceiveTimeout = (int)Timeout;
                    lReceiveSize = mUDPSocket.Receive(lReceivedDataWithSequence);

                    // A mismatched prefix is only logged as a warning; the reply is still copied
                    // and counted.
                    if (RequestDataWithSequence[0] != lReceivedDataWithSequence[0]
                     || RequestDataWithSequence[1] != lReceivedDataWithSequence[1]
                     || RequestDataWithSequence[2] != lReceivedDataWithSequence[2]
                     || RequestDataWithSequence[3] != lReceivedDataWithSequence[3]
                    )
                    { // if (シーケンス番号が一致しないなら)
                        mLog.Warning((uint)FuncNo.RealTimeCommand, Sign.Other, string.Format("Incorrect Sequence Number. IN[{0:X2}{1:X2}{2:X2}{3:X2}], OUT[{4:X2}{5:X2}{6:X2}{7:X2}]", RequestDataWithSequence[0], RequestDataWithSequence[1], RequestDataWithSequence[2], RequestDataWithSequence[3], lReceivedDataWithSequence[0], lReceivedDataWithSequence[1], lReceivedDataWithSequence[2], lReceivedDataWithSequence[3]));
                    }

                    // A reply shorter than the 4-byte prefix copies nothing, and a longer one is
                    // cut to ReturnData's length.
                    int lCopySize = Math.Min(Math.Max(lReceiveSize - 4, 0), ReturnData.Length);
                    Array.Copy(lReceivedDataWithSequence, 4, ReturnData, 0, lCopySize);
                }

                mLog.Trace((uint)FuncNo.RealTimeCommand, Sign.ExtFuncEnd, string.Format("RequestedSize={0}, ReturnedSize={1}", lWrittenSize, lReceiveSize));
                return (ReturnData != null) ? lReceiveSize : lWrittenSize;
            }
            catch (Exception Exc)
            {
                mLog.CrtErr((uint)FuncNo.RealTimeCommand, Sign.SignCrtError, $"RealTimeCommandPort Error: {Exc.Message}");
                return (int)ZaldefenIfRet.InternalError;
            }


        }

        /// <summary>
        /// ネットワーク上のデータ送受信
        /// </summary>
        /// <param name="SendData">送信データ</param>
        /// <param name="SendSize">送信データのサイズ[byte]</param>
        /// <param name="ReceiveData">受信データ</param>
        /// <param name="Timeout">通信応答時間[msec]</param>
        /// <returns>TECIF_RET_SUCCESS(0)        :成功したとき
        ///          TECIF_RET_NOT_OPENPORT(-4)  :回線接続のOpenPort処理を行っていないとき
        ///          TECIF_RET_UNSUPPORT_METHOD(-7):Transferをサポートしていないとき</returns>
        public int Transfer(TransferType Transfer, byte[] SendData, uint SendSize, ref byte[] ReceiveData, uint Timeout)
        {

            int lReceiveSize = (ReceiveData == null) ? 0 : ReceiveData.Length;

            mLog.Trace((uint)FuncNo.Transfer, Sign.ExtFuncStart, string.Format("TransferType={0}, SendSize={1}, ReceiveSize={2}, Timeout={3}[msec]", Transfer, SendSize, lReceiveSize, Timeout));

            // Any other transfer type is rejected before anything is opened.
            if (Transfer != TransferType.EthernetTcp && Transfer != TransferType.EthernetUdp)
            {
                mLog.GenErr((uint)FuncNo.Transfer, Sign.SignGenError, string.Format("Ret={0}, Invalid TransferType={1}", ZaldefenIfRet.UnsupportMethod, Transfer));
                return (int)ZaldefenIfRet.UnsupportMethod;
            }

            int lRet = (int)ZaldefenIfRet.NoError;
            int lSentSize = (int)ZaldefenIfRet.NoError;
            int lReceivedSize = (int)ZaldefenIfRet.NoError;

            lRet = OpenPort(Timeout);
            if (lRet == (int)ZaldefenIfRet.NoError)
            {

                if (Transfer == TransferType.EthernetTcp)
                {
                    // On TCP, a negative send result skips the receive, so lReceivedSize stays
                    // NoError.
                    lSentSize = SendPort(SendData, SendSize, Timeout);
                    if (lSentSize >= (int)ZaldefenIfRet.NoError)
                    {
                        lReceivedSize = ReceivePort(ref ReceiveData, Timeout);
                    }
                }
                else
                {
                    // On UDP the byte count or error comes back in lRet, leaving the two TCP
                    // counters at zero.
                    lRet = RealTimeCommandPort(SendData, SendSize, ref ReceiveData, Timeout);
                }
            }

            // Runs on every path after the type check, including a failed open, so sockets never
            // outlive the call; only the caller's own open port, which made the open fail, stays.
            if (lRet != (int)ZaldefenIfRet.AlreadyOpenPort)
            {
                ClosePort();
            }

            string lResult = (Transfer == TransferType.EthernetTcp)
                ? string.Format("Ret={0}, SentSize={1}, ReceivedSize={2}", lRet, lSentSize, lReceivedSize)
                : string.Format("Ret={0}", lRet);
            mLog.Trace((uint)FuncNo.Transfer, Sign.ExtFuncEnd, lResult);

            // A failed TCP send returns its error code. Otherwise, when either TCP count is nonzero,
            // the TCP receive count is returned even if it is a negative error code. UDP results
            // come back through lRet.
            if ((lSentSize != 0) || (lReceivedSize != 0))
            {
                return (lSentSize < 0) ? lSentSize : lReceivedSize;
            }
            return lRet;

        }

        // 以下は非公開メソッド

        /// <summary>
        /// ブロードキャストアドレスを取得する
        /// </summary>
        /// <param name="Localhost">ローカルホスト（コントローラ側）のアドレス</param>
        /// <param name="SubnetMask">サブネットマスク</param>
        /// <returns>ホスト部が補数化された、可能性のあるブロードキャストアドレス</returns>
        private string GetBroadcastAddress(string Localhost, string SubnetMask)
        {
            byte[] ipAddressArray = new byte[4];
            string[] LocalhostIPArray = Localhost.Split('.');
            string[] SubnetMaskIPArray = SubnetMask.Split('.');
            for (int num = 0; num < LocalhostIPArray.Length; num++)
            {
                // The inverted mask is an int with high bits set; the byte cast drops them, so 192
                // | ~255 still gives 192.
                ipAddressArray[num] = (byte)(byte.Parse(LocalhostIPArray[num]) | ~byte.Parse(SubnetMaskIPArray[num]));
            }

            string BroadcastAddress =
                string.Format("{0}.{1}.{2}.{3}", ipAddressArray[0], ipAddressArray[1], ipAddressArray[2], ipAddressArray[3]);

            mLog.Verbose((uint)FuncNo.GetEthernetDeviceList, Sign.Other,
                $"Address Found: {Localhost} + {SubnetMask} -> {BroadcastAddress}");

            return BroadcastAddress;
        }


        /// <summary>
        /// Runs on a pool thread for each reply to the broadcast; any exception, including the one
        /// after the socket closes, is swallowed and ends this chain.
        /// </summary>
        private void OnReceiveBroadcastResponse(IAsyncResult res)
        {
            try
            {
                UdpClient socket = res.AsyncState as UdpClient;
                IPEndPoint point = new IPEndPoint(IPAddress.Any, 161);
                // Fills point with the address of the device that answered.
                socket.EndReceive(res, ref point);

                // Re-arms the receive before the slow per-device query below, so further replies
                // keep being taken.
                socket.BeginReceive(new AsyncCallback(OnReceiveBroadcastResponse), socket);

                mLog.Trace((uint)FuncNo.GetEthernetDeviceList, Sign.Other, ("Returned: " + point.Address.ToString()));
                // Queries the device synchronously over its own socket, taking up to about 300 ms
                // of timeouts per device.
                EthernetDeviceInformation lDevice = GetEthernetDevice(point.Address.ToString());
                // Several callbacks can add at once, so each add takes the lock on the list.
                lock (mEthernetDeviceList)
                {
                    mEthernetDeviceList.Add(lDevice);
                }
            }
            catch (Exception)
            {
            }
        }

        private bool IsIpAddress(string Address)
        {
            try
            {
                // Same pattern as ConvertIPAddressToArray; a null input throws inside
                // Regex.IsMatch and is reported as false.
                return Regex.IsMatch(Address, @"^(([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");
            }
            catch ( Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// Sent unchanged both to each broadcast address and to single devices; GetEthernetDevice
        /// decodes its reply from byte 41 on.
        /// </summary>
        private static byte[] gCommandSysObjectId = new byte[]
        {
            0x30, 0x26, 0x02, 0x01, 0x00, 0x04, 0x06, 0x70, 0x75, 0x62,
            0x6c, 0x69, 0x63, 0xa0, 0x19, 0x02, 0x01, 0x03, 0x02, 0x01,
            0x00, 0x02, 0x01, 0x00, 0x30, 0x0e, 0x30, 0x0c, 0x06,
            0x08, 0x2b, 0x06, 0x01, 0x02, 0x01, 0x01, 0x02, 0x00, 0x05, 0x00
        };
        /// <summary>
        /// Differs from gCommandSysObjectId in one byte only; GetEthernetDevice reads the text in
        /// its reply from byte 40, with the length byte at 39.
        /// </summary>
        private static byte[] gCommandSysDescription = new byte[]
        {
            0x30, 0x26, 0x02, 0x01, 0x00, 0x04, 0x06, 0x70, 0x75, 0x62,
            0x6c, 0x69, 0x63, 0xa0, 0x19, 0x02, 0x01, 0x03, 0x02, 0x01,
            0x00, 0x02, 0x01, 0x00, 0x30, 0x0e, 0x30, 0x0c, 0x06,
            0x08, 0x2b, 0x06, 0x01, 0x02, 0x01, 0x01, 0x01, 0x00, 0x05, 0x00
        };

    }
}
