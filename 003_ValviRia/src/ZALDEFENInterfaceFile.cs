using System;
using System.Linq;
using System.IO;

using EvveNex;

namespace ValviRia
{
    /// <summary>
    /// Writes sent data to a file in append mode, as raw bytes or as hex text. Receive and command
    /// calls are not supported.
    /// </summary>
    class ZALDEFENInterfaceFile : IDisposable
    {

        private ZALDEFENLog          mLog;
        private FileStream      mFileStream;
        private string          mFilePath;
        private FileFormat      mFileFormat;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="FolderPath">ログフォルダパス</param>
        /// <param name="MaxLogFileCount">ログ上限ファイル数</param>
        /// <param name="Level">ログレベル</param>
        public ZALDEFENInterfaceFile(string FolderPath, int MaxLogFileCount, Level Level)
        {

            mLog            = new ZALDEFENLog("ZALDEFENInterface_File", FolderPath, MaxLogFileCount, Level);

            mFileStream     = null;
            mFilePath       = "";

        }

        public ZALDEFENInterfaceFile(ZALDEFENLog Log)
        {
            mLog            = Log;

            mFileStream     = null;
            mFilePath       = "";

        }

        /// <summary>
        /// 解放処理
        /// </summary>
        public void Dispose()
        {

            Fini();

        }

        /// <summary>
        /// コントローラーとデバイス間のインターフェースを初期化する
        /// </summary>
        /// <param name="FilePath">根拠ファイルパス</param>
        /// <param name="Format">書式タイプ</param>
        /// <returns></returns>
        public int InitAsFile(string FilePath, FileFormat Format)
        {

            mLog.Trace((uint)FuncNo.InitAsFile, Sign.ExtFuncStart, string.Format("FilePath={0}, Format={1}", FilePath, Format));

            mFilePath = FilePath;
            mFileFormat = Format;

            mLog.Trace((uint)FuncNo.InitAsFile, Sign.ExtFuncEnd, string.Format("Ret={0}", ZaldefenIfRet.NoError));
            return (int)ZaldefenIfRet.NoError;

        }

        /// <summary>
        /// コントローラーとデバイス間のインターフェースを解放する
        /// </summary>
        public void Fini()
        {
            ClosePort();

            mFilePath = "";

        }

        /// <summary>
        /// コントローラーとデバイス間のインターフェースを開く
        /// </summary>
        /// <param name="Timeout">処理待時間[msec]</param>
        /// <returns>TECIF_RET_SUCCESS(0)          :成功したとき
        ///          TECIF_RET_ALREADY_OPENPORT(-5):既にポートがオープンしているとき
        ///          TECIF_RET_INVALID_HANDLE(-9)  :通信ポートが正常にオープンが出来なかったとき</returns>
        public int OpenPort(UInt32 Timeout)
        {
            mLog.Trace((uint)FuncNo.Open, Sign.ExtFuncStart, string.Format("Timeout={0}[msec]", Timeout));


            // One stream at a time: a second open without ClosePort returns AlreadyOpenPort.
            if (mFileStream != null)
            {
                mLog.GenErr((uint)FuncNo.Open, Sign.SignGenError, string.Format("Ret={0}, Already Opened", ZaldefenIfRet.AlreadyOpenPort));
                return (int)ZaldefenIfRet.AlreadyOpenPort;
            }

            try
            {

                // Append mode creates the file if needed and never truncates, so data from each
                // Transfer accumulates after earlier content.
                mFileStream = new FileStream(mFilePath, FileMode.Append, FileAccess.Write);

                mLog.Trace((uint)FuncNo.Open, Sign.ExtFuncEnd, string.Format("Ret={0}", ZaldefenIfRet.NoError));
                return (int)ZaldefenIfRet.NoError;
            }
            catch ( Exception Exc )
            {
                mLog.CrtErr((uint)FuncNo.Open, Sign.SignCrtError, string.Format("FileStream: {0}", Exc.Message));
                // The constructor threw, so no stream exists; the field is reset so the next
                // OpenPort is not refused as already open.
                mFileStream = null;
                return (int)ZaldefenIfRet.InternalError;
            }


        }

        /// <summary>
        /// コントローラーとデバイス間のインターフェースを閉じる
        /// </summary>
        public void ClosePort()
        {

            if (mFileStream != null)
            {
                mFileStream.Close();
                mFileStream = null;

                mLog.Trace((uint)FuncNo.Close, Sign.Other, "Close Port");
            }

        }

        /// <summary>
        /// ポートデータ送信
        /// </summary>
        /// <param name="SendData">送信データ アドレス番号とレジスタ列をデータ形式に変換したもの</param>
        /// <param name="SendSize">送信データの要素数</param>
        /// <param name="Timeout">通信応答時間</param>
        /// <returns>TECIF_RET_SUCCESS(0)          :成功したとき
        ///          TECIF_RET_NOT_OPENPORT(-4)    :回線接続のOpenPort処理を行っていないとき
        ///          TECIF_RET_INVALID_HANDLE(-9)  :書き込みに失敗したとき</returns>
        public int SendPort(byte[] SendData, uint SendSize, uint Timeout)
        {

            mLog.Trace((uint)FuncNo.Send, Sign.ExtFuncStart, string.Format("SendSize={0}, Timeout={1}[msec]", SendSize, Timeout));

            if (mFileStream == null)
            {
                mLog.GenErr((uint)FuncNo.Send, Sign.SignGenError, string.Format("Ret={0}, Not Opened Yet", ZaldefenIfRet.NotOpenPort));
                return (int)ZaldefenIfRet.NotOpenPort;
            }
            if (SendData == null || SendSize == 0)
            {
                mLog.Trace((uint)FuncNo.Send, Sign.ExtFuncEnd, string.Format("Ret={0}, SentDataSize=0", ZaldefenIfRet.NoError));
                return (int)ZaldefenIfRet.NoError;
            }

            try
            {

                if (mFileFormat == FileFormat.Binary)
                {
                    mFileStream.Write(SendData, 0, (int)SendSize);
                }
                else
                {

                    // Hex text uses 20 bytes per line, rounding up. For example, 45 bytes give 3
                    // lines: 20, 20 and 5.
                    uint lLineNum = (uint)((SendSize / 20) + ((SendSize % 20 != 0) ? 1 : 0));
                    for (uint i = 0; i < lLineNum; i++)
                    {
                        string lLine = "";
                        for (uint j = 0; j < 20; j++)
                        {
                            if (SendSize <= ((i * 20) + j))
                            {
                                break;
                            }
                            // Each byte becomes 0x plus two uppercase hex digits and a space. For
                            // example, 0x0A plus 0xFF becomes "0x0A 0xFF ".
                            lLine += "0x" + SendData[(i * 20) + j].ToString("X2") + " ";
                        }

                        // A new writer per line is flushed right away, so its text reaches the
                        // stream before the next line.
                        StreamWriter lSw = new StreamWriter(mFileStream);
                        lSw.WriteLine(lLine);
                        lSw.Flush();
                    }

                }
            }
            catch (Exception Exc)
            {
                mLog.CrtErr((uint)FuncNo.Send, Sign.SignCrtError, string.Format("WriteFile: {0}", Exc.Message));
                return (int)ZaldefenIfRet.InternalError;
            }

            // Flushes the stream so the data reaches the file even when the caller keeps the port
            // open.
            mFileStream.Flush();

            mLog.Trace((uint)FuncNo.Send, Sign.ExtFuncEnd, string.Format("Ret={0}", SendSize));
            return (int)SendSize;

        }

        /// <summary>
        /// Same as SendPort above, but reads from SendIndex. Index plus size must lie within
        /// SendData, or the write throws and InvalidHandle is returned.
        /// </summary>
        public int SendPort(byte[] SendData, uint SendIndex, uint SendSize, uint Timeout)
        {

            mLog.Trace((uint)FuncNo.Send, Sign.ExtFuncStart, string.Format("SendIndex={0}, SendSize={1}, Timeout={2}[msec]", SendIndex, SendSize, Timeout));

            if (mFileStream == null)
            {
                mLog.GenErr((uint)FuncNo.Send, Sign.SignGenError, string.Format("Ret={0}, Not Opened Yet", ZaldefenIfRet.NotOpenPort));
                return (int)ZaldefenIfRet.NotOpenPort;
            }
            if (SendData == null || SendSize == 0)
            {
                mLog.Trace((uint)FuncNo.Send, Sign.ExtFuncEnd, string.Format("Ret={0}, SentDataSize=0", ZaldefenIfRet.NoError));
                return (int)ZaldefenIfRet.NoError;
            }

            try
            {

                if (mFileFormat == FileFormat.Binary)
                {
                    mFileStream.Write(SendData, (int)SendIndex, (int)SendSize);
                }
                else
                {

                    uint lLineNum = (uint)((SendSize / 20) + ((SendSize % 20 != 0) ? 1 : 0));
                    for (uint i = 0; i < lLineNum; i++)
                    {
                        string lLine = "";
                        for (uint j = 0; j < 20; j++)
                        {
                            if (SendSize <= ((i * 20) + j))
                            {
                                break;
                            }
                            // SendIndex is added to every position, so line breaks count from the
                            // start offset rather than from index 0.
                            lLine += "0x" + SendData[(SendIndex) + (i * 20) + j].ToString("X2") + " ";
                        }

                        StreamWriter lSw = new StreamWriter(mFileStream);
                        lSw.WriteLine(lLine);
                        lSw.Flush();
                    }

                }
            }
            catch (Exception Exc)
            {
                mLog.CrtErr((uint)FuncNo.Send, Sign.SignCrtError, string.Format("WriteFile: {0}", Exc.Message));
                return (int)ZaldefenIfRet.InternalError;
            }

            mFileStream.Flush();

            mLog.Trace((uint)FuncNo.Send, Sign.ExtFuncEnd, string.Format("Ret={0}", SendSize));
            return (int)SendSize;

        }

        /// <summary>
        /// ポートデータ受信
        /// </summary>
        /// <param name="ReceivedData">受信データ アドレス番号とレジスタ列を受信データ形式に変換したもの</param>
        /// <param name="Timeout">通信応答時間</param>
        /// <returns>TECIF_RET_NOT_OPENPORT(-4)    :回線接続のOpenPort処理を行っていないとき
        ///          TECIF_RET_UNSUPPORT_METHOD(-7):ReceivePortをサポートしていないとき</returns>
        public int ReceivePort(ref byte[] ReceivedData, uint Timeout)
        {

            if (mFileStream == null)
            {
                mLog.GenErr((uint)FuncNo.Receive, Sign.SignGenError, string.Format("Ret={0}, Not Opened Yet", ZaldefenIfRet.NotOpenPort));
                return (int)ZaldefenIfRet.NotOpenPort;
            }

            // An open stream still returns UnsupportMethod, because nothing can be read back from
            // the output file.
            return (int)ZaldefenIfRet.UnsupportMethod;
        }

        public int RealTimeCommandPort(byte[] RequestData, uint RequestSize, ref byte[] ReturnData, uint Timeout)
        {

            if (mFileStream == null)
            {
                mLog.GenErr((uint)FuncNo.RealTimeCommand, Sign.SignGenError, string.Format("Ret={0}, Not Opened Yet", ZaldefenIfRet.NotOpenPort));
                return (int)ZaldefenIfRet.NotOpenPort;
            }

            return (int)ZaldefenIfRet.UnsupportMethod;

        }

        /// <summary>
        /// ファイルへのデータ送信
        /// </summary>
        /// <param name="SendData">送信データ</param>
        /// <param name="SendSize">送信データのサイズ[byte]</param>
        /// <param name="ReceiveData">受信データ</param>
        /// <param name="Timeout">通信応答時間[msec]</param>
        /// <returns>送信データサイズ                 :成功したとき
        ///          TECIF_RET_UNSUPPORT_METHOD(-7):Transferをサポートしていないとき</returns>
        public int Transfer(TransferType Transfer, byte[] SendData, uint SendSize, ref byte[] ReceiveData, uint Timeout)
        {

            int lReceiveSize = (ReceiveData == null) ? 0 : ReceiveData.Length;

            mLog.Trace((uint)FuncNo.Transfer, Sign.ExtFuncStart, string.Format("TransferType={0}, SendSize={1}, ReceiveSize={2}, Timeout={3}[msec]", Transfer, SendSize, lReceiveSize, Timeout));

            // Only the whole-file transfer type is accepted. It writes SendData once and ignores
            // ReceiveData.
            if (Transfer != TransferType.FileAll)
            {
                mLog.GenErr((uint)FuncNo.Transfer, Sign.SignGenError, string.Format("Ret={0}, Invalid TransferType={1}", ZaldefenIfRet.UnsupportMethod, Transfer));
                return (int)ZaldefenIfRet.UnsupportMethod;
            }

            int lRet = (int)ZaldefenIfRet.NoError;
            lRet = OpenPort(Timeout);
            if (lRet == (int)ZaldefenIfRet.NoError)
            {

                lRet = SendPort(SendData, SendSize, Timeout);
            }

            // Closes after the send, so each Transfer opens, appends and releases the file;
            // only a stream the caller opened, which made the open fail, stays.
            if (lRet != (int)ZaldefenIfRet.AlreadyOpenPort)
            {
                ClosePort();
            }

            mLog.Trace((uint)FuncNo.Transfer, Sign.ExtFuncEnd, string.Format("SentSize={0}, ReceivedSize={1}", lRet, 0));
            // Returns the bytes written, or the negative code from OpenPort or SendPort.
            return lRet;

        }

    }
}
