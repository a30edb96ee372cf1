using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;

namespace EvveNex
{
	/// <summary>
	/// Flags combined into a mask; each level method writes only when its bit is set in the mask
	/// given to the constructor.
	/// </summary>
	public enum Level
	{
		AllDisable = 0x00,
		CrtError = 0x01,
		GenError = 0x02,
		Warning = 0x04,
		Trace = 0x08,
		Info = 0x10,
		Verbose = 0x20,
		Debug = 0x40,
		/// <summary>
		/// Excludes Debug, which is only enabled through AllEnableWithDebug.
		/// </summary>
		AllEnable = CrtError | GenError | Warning | Trace | Info | Verbose,
		AllEnableWithDebug = 0xFF
	}

	/// <summary>
	/// Used as an index into gSignCharStrings, so the order here must match that array one to one.
	/// </summary>
	public enum Sign
	{
		ExtFuncStart = 0,
		ExtFuncEnd,
		IntFuncStart,
		IntFuncEnd,
		SignCrtError,
		SignGenError,
		Other
	};

	public class ZALDEFENLog : IDisposable
	{
		private static string[] gSignCharStrings = new string[]
		{
			"->",
			"<-",
			">>",
			"<<",
			"XX",
			"xx",
			"  "
		};
		private static int gMaxFileSize = 1024000;	//	1Mbyte

		private string mLogFileName;
		private string mLogFolderPath;
		private string mApplicationName;
		private int mMaxLogFileCount;
		private Level mLogLevel;
		private object mCriticalSection;

		public ZALDEFENLog(string LogFilePath, int MaxLogFileCount, Level Level)
		{
			mMaxLogFileCount = MaxLogFileCount;
			mLogLevel = Level;
			mLogFileName = Path.GetFileNameWithoutExtension(LogFilePath);
			// The folder path must end with a separator because file paths are built by plain
			// string concatenation.
			mLogFolderPath = Path.GetDirectoryName(LogFilePath) + @"\";
			mApplicationName = Process.GetCurrentProcess().ProcessName;
			mCriticalSection = new object();
		}

		public ZALDEFENLog(string LogFileName, string LogFolderPath, int MaxLogFileCount, Level Level)
		{
			mLogFileName = LogFileName;
			mLogFolderPath = LogFolderPath;
			mMaxLogFileCount = MaxLogFileCount;
			mLogLevel = Level;
			mApplicationName = Process.GetCurrentProcess().ProcessName;
			mCriticalSection = new object();
		}

		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// ログファイルに＜＜深刻なエラー＞＞情報を出力する。
		/// </summary>
		/// <param name="FuncNum">関数番号（任意）</param>
		/// <param name="Sign">サイン</param>
		/// <param name="LogMessage">ログメッセージ</param>
		/// <returns>0</returns>
		public int CrtErr(UInt32 FuncNum, Sign Sign, String LogMessage)
		{
			// Each level method returns 0 whether or not the line is written, so the return value
			// carries no status.
			if((mLogLevel & Level.CrtError) != Level.CrtError)
			{
				return 0;
			}

			return CreateOneLine("C_E", FuncNum, Sign, LogMessage);
		}

		/// <summary>
		/// ログファイルに＜＜ジェネラルなエラー＞＞情報を出力する。
		/// </summary>
		/// <param name="FuncNum">関数番号（任意）</param>
		/// <param name="Sign">サイン</param>
		/// <param name="LogMessage">ログメッセージ</param>
		/// <returns>0</returns>
		public int GenErr(UInt32 FuncNum, Sign Sign, String LogMessage)
		{
			if((mLogLevel & Level.GenError) != Level.GenError)
			{
				return 0;
			}

			return CreateOneLine("G_E", FuncNum, Sign, LogMessage);
		}

		/// <summary>
		/// ログファイルに＜＜ウォーニング＞＞情報を出力する。
		/// </summary>
		/// <param name="FuncNum">関数番号（任意）</param>
		/// <param name="Sign">サイン</param>
		/// <param name="LogMessage">ログメッセージ</param>
		/// <returns>0</returns>
		public int Warning(UInt32 FuncNum, Sign Sign, String LogMessage)
		{
			if((mLogLevel & Level.Warning) != Level.Warning)
			{
				return 0;
			}

			return CreateOneLine("WAR", FuncNum, Sign, LogMessage);
		}

		/// <summary>
		/// ログファイルに＜＜トレース＞＞情報を出力する。
		/// </summary>
		/// <param name="FuncNum">関数番号（任意）</param>
		/// <param name="Sign">サイン</param>
		/// <param name="LogMessage">ログメッセージ</param>
		/// <returns>0</returns>
		public int Trace(UInt32 FuncNum, Sign Sign, String LogMessage)
		{
			if((mLogLevel & Level.Trace) != Level.Trace)
			{
				return 0;
			}

			return CreateOneLine("Trc", FuncNum, Sign, LogMessage);
		}

		/// <summary>
		/// ログファイルに＜＜インフォメーション＞＞情報を出力する。
		/// </summary>
		/// <param name="FuncNum">関数番号（任意）</param>
		/// <param name="Sign">サイン</param>
		/// <param name="LogMessage">ログメッセージ</param>
		/// <returns>0</returns>
		public int Info(UInt32 FuncNum, Sign Sign, String LogMessage)
		{
			if((mLogLevel & Level.Info) != Level.Info)
			{
				return 0;
			}

			return CreateOneLine("INF", FuncNum, Sign, LogMessage);
		}

		/// <summary>
		/// ログファイルに＜＜ベルボース＞＞情報を出力する。
		/// </summary>
		/// <param name="FuncNum">関数番号（任意）</param>
		/// <param name="Sign">サイン</param>
		/// <param name="LogMessage">ログメッセージ</param>
		/// <returns>0</returns>
		public int Verbose(UInt32 FuncNum, Sign Sign, String LogMessage)
		{
			if((mLogLevel & Level.Verbose) != Level.Verbose)
			{
				return 0;
			}

			return CreateOneLine("VBS", FuncNum, Sign, LogMessage);
		}

		/// <summary>
		/// ログファイルに＜＜デバッグ＞＞情報を出力する。
		/// </summary>
		/// <param name="FuncNum">関数番号（任意）</param>
		/// <param name="Sign">サイン</param>
		/// <param name="LogMessage">ログメッセージ</param>
		/// <returns>0</returns>
		public int Debug(UInt32 FuncNum, Sign Sign, String LogMessage)
		{
			if((mLogLevel & Level.Debug) != Level.Debug)
			{
				return 0;
			}

			return CreateOneLine("Dbg", FuncNum, Sign, LogMessage);
		}

		/// <summary>
		/// ログ情報1行を生成する。
		/// </summary>
		/// <param name="Level">レベル</param>
		/// <param name="FuncNum">関数番号</param>
		/// <param name="Sign">サイン</param>
		/// <param name="LogMessage">ログメッセージ</param>
		/// <returns>0</returns>
		private int CreateOneLine(string Level, UInt32 FuncNum, Sign Sign, String LogMessage)
		{
			// FuncNum is padded to at least three digits, so 7 prints as "007"; the sign text
			// follows it directly inside the brackets.
			String OneLineData = String.Format(
				"{0} [{1}{2:D3}{3}] {4}\n",
				DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"),
				Level,
				FuncNum,
				gSignCharStrings[(int)Sign],
				LogMessage);

			return LogWrite(OneLineData);
		}

		/// <summary>
		/// ログ情報1行を書き込む。
		/// </summary>
		/// <param name="OneLineData">ログ情報１行</param>
		/// <returns>0</returns>
		private int LogWrite(string OneLineData)
		{
			// With no file name or folder the line is silently dropped and the call still reports
			// 0.
			if((mLogFileName == null) || (mLogFileName.Length == 0) || (mLogFolderPath == null) || (mLogFolderPath.Length == 0))
			{
				return 0;
			}

			bool isLockObtained = false;
			try
			{
				// Writing and rotating happen under one lock so two threads cannot append to a
				// file while it is being renamed away.
				Monitor.Enter(mCriticalSection, ref isLockObtained);

				// WriteString returns the file size after the append, or 0 on any failure, so a
				// failed write never triggers rotation.
				long FileSize = ZALDEFENFile.WriteString(
					mLogFolderPath + mLogFileName + ".log",
					OneLineData,
					true);

				// The size is checked after the line is written, so the active file can end
				// slightly above gMaxFileSize before it is rotated.
				if(FileSize >= gMaxFileSize)
				{
					DequeueLogFile();
				}
			}
			finally
			{
				// Exit only when Enter actually took the lock, otherwise Monitor.Exit would throw
				// from the finally block.
				if(isLockObtained)
				{
					Monitor.Exit(mCriticalSection);
				}
			}

			return 0;
		}

		/// <summary>
		/// ログファイルの世代管理を行う
		/// </summary>
		private void DequeueLogFile()
		{
			//	最古のファイルは削除
			ZALDEFENFile.Delete(GetFilePath(mMaxLogFileCount - 1));

			//	そのほかのファイルはリネーム処理
			for(int i = mMaxLogFileCount - 1; i != 0; i--)
			{
				String To = GetFilePath(i);

				ZALDEFENFile.Rename(
					GetFilePath(i - 1),
					To);
			}
		}

		/// <summary>
		/// インデックスによるファイルパスの生成
		/// </summary>
		/// <param name="Index">インデックス</param>
		/// <returns>ファイルパス</returns>
		private string GetFilePath(int Index)
		{
			// Index 0 is the live file with no suffix; other indexes get a two-digit suffix, so
			// index 3 gives "name_03.log".
			return mLogFolderPath + mLogFileName + ((Index == 0) ? "" : String.Format("_{0:D2}", Index)) + ".log";
		}
	}

	public class ZALDEFENFile
	{
		/// <summary>
		/// ファイルが存在しているかどうか
		/// </summary>
		/// <param name="Path">確認対象のパス</param>
		public static bool IsExist(String Path)
		{
			return File.Exists(Path);
		}

		/// <summary>
		/// ファイルＤＥＬＥＴＥを行います
		/// </summary>
		/// <param name="Path">対象のパス</param>
		/// <returns>成功：true、失敗：false</returns>
		public static bool Delete(String Path)
		{
			// A missing file counts as success; false means the file existed but could not be
			// removed.
			try
			{
				if(File.Exists(Path))
				{
					File.Delete(Path);
				}
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// フォルダＤＥＬＥＴＥを行います
		/// </summary>
		/// <param name="Path">対象のパス</param>
		/// <returns>成功：true、失敗：false</returns>
		public static bool DeleteFolder(String Path)
		{
			try
			{
				if(Directory.Exists(Path))
				{
					// Deletes recursively, including all files and subfolders.
					Directory.Delete(Path, true);
				}
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// ファイルのリストを取得する
		/// </summary>
		/// <param name="DirectoryPath">対象フォルダのパス</param>
		/// <param name="FilterExtensionList">拡張子のリスト null:全ファイル対象</param>
		/// <returns>ファイル名リスト</returns>
		public static List<String> List(String DirectoryPath, string[] FilterExtensionList)
		{
			List<String> retFileList = new List<string>();
			try
			{
				// Any failure, including a missing folder, yields an empty list rather than an
				// exception.
				string[] files = Directory.GetFiles(DirectoryPath);
	
				foreach(string file in files)
				{
					string extension = Path.GetExtension(file);
					// Extensions are compared without the leading dot and case-sensitively, so the
					// list must hold "txt", not ".txt"; files with no extension are skipped
					// whenever a filter is given.
					if((FilterExtensionList == null) || ((extension.Length > 0) && FilterExtensionList.Contains(extension.Substring(1))))
					{
						retFileList.Add(Path.GetFileName(file));
					}
				}
			}
			catch(Exception)
			{
			}
			return retFileList;
		}

		/// <summary>
		/// 「作成日、最終書込み日時、最終アクセス日時」が現在時刻のフォルダを作成する。
		/// </summary>
		/// <param name="Path">フォルダ名（フルパス）</param>
		public static void CreateFolders(String Path)
		{
			try
			{
				Directory.CreateDirectory(Path);
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// ファイルリネーム処理
		/// </summary>
		/// <param name="From">変更元ファイルパス</param>
		/// <param name="To">変更先ファイルパス</param>
		/// <returns>成功：true、失敗：false</returns>
		public static bool Rename(string From, string To)
		{
			try
			{
				File.Move(From, To);
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// フォルダリネーム
		/// </summary>
		/// <param name="From">変更元フォルダパス</param>
		/// <param name="To">変更先フォルダパス</param>
		/// <returns>成功：true、失敗：false</returns>
		public static bool RenameFolder(string From, string To)
		{
			try
			{
				Directory.Move(From, To);
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// ファイルサイズ（3GB以上も可）
		/// </summary>
		/// <param name="Path">対象ファイルパス</param>
		/// <returns>ファイルサイズ</returns>
		public static long Size(String Path)
		{
			try
			{
				FileInfo fileInfo = new FileInfo(Path);
				// Refresh makes Length reflect a write that happened after the FileInfo was
				// created.
				fileInfo.Refresh();
				return fileInfo.Length;
			}
			catch(Exception)
			{
				// Failure returns 0, the same as an empty file, so callers cannot tell the two
				// apart.
				return 0;
			}
		}

		/// <summary>
		/// 文字列データファイルの読み込み
		/// </summary>
		/// <param name="Path">読込パス</param>
		/// <param name="CharacterEncoding">エンコード</param>
		/// <returns>文字列</returns>
		public static String ReadString(String Path, Encoding CharacterEncoding)
		{
			try
			{
				return File.ReadAllText(Path, CharacterEncoding);
			}
			catch(Exception)
			{
				// Failure returns an empty string, which is indistinguishable from reading an
				// empty file.
				return "";
			}
		}

		/// <summary>
		/// バイナリファイルの全部読込。
		/// </summary>
		/// <param name="Path">読込パス</param>
		/// <returns>バイナリ</returns>
		public static byte[] ReadBinary(String Path)
		{
			try
			{
				return File.ReadAllBytes(Path);
			}
			catch(Exception)
			{
				// Returns null on failure, unlike ReadString which returns an empty string.
				return null;
			}
		}

		/// <summary>
		/// バイナリファイルの部分読込。
		/// </summary>
		/// <param name="Path">読込パス</param>
		/// <param name="Index">読込開始位置</param>
		/// <param name="Size">データバイト数</param>
		/// <returns>バイナリ</returns>
		public static byte[] ReadBinary(String Path, int Index, int Size)
		{
			try
			{
				byte[] ret;
				FileStream FileStream = new FileStream(Path, FileMode.Open, FileAccess.Read);

				FileStream.Seek(Index, System.IO.SeekOrigin.Begin);
				ret = new byte[ Size ];
				// Read may return fewer bytes than Size near the end of the file; the remaining
				// bytes of the array stay zero.
				FileStream.Read(ret, 0, Size);
				FileStream.Close();
				return ret;
			}
			catch(Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// 文字列データファイルの書込み。
		/// </summary>
		/// <param name="Path">書込パス</param>
		/// <param name="Data">書込データ</param>
		/// <param name="CharacterEncoding">エンコード</param>
		/// <param name="IsAppend">追記TRUE、上書きFALSE</param>
		/// <returns>ファイルサイズ バイト数、エラー時は0</returns>
		public static long WriteString(String Path, String Data, Encoding CharacterEncoding, bool IsAppend)
		{
			try
			{
				if(IsAppend)
				{
					File.AppendAllText(Path, Data, CharacterEncoding);
				}
				else
				{
					File.WriteAllText(Path, Data, CharacterEncoding);
				}
				// Returns the whole file size after the write, not the number of bytes written.
				return Size(Path);
			}
			catch(Exception)
			{
				return 0;
			}
		}

		/// <summary>
		/// 文字列データファイルの書込み。UTF-8（BOMなし）で書込み
		/// </summary>
		/// <param name="Path">書込パス</param>
		/// <param name="Data">書込データ</param>
		/// <param name="IsAppend">追記TRUE、上書きFALSE</param>
		/// <returns>ファイルサイズ バイト数、エラー時は0</returns>
		public static long WriteString(String Path, String Data, bool IsAppend)
		{
			// Writes without a byte order mark, so appended log lines do not insert stray BOM
			// bytes mid-file.
			return WriteString(Path, Data, new UTF8Encoding(false), IsAppend);
		}

		/// <summary>
		/// バイナリファイルの書込み。
		/// </summary>
		/// <param name="Path">パス（ファイル名込み）</param>
		/// <param name="Data">書込むデータ</param>
		/// <param name="IsAppend">追記TRUE、上書きFALSE</param>
		/// <returns>ファイルサイズ バイト数、エラー時は0</returns>
		public static long WriteBinary(String Path, byte[] Data, bool IsAppend)
		{
			try
			{
				// Append adds to the end of an existing file or creates it; Create truncates any
				// existing content.
				FileStream FileStream = new FileStream(Path, IsAppend ? FileMode.Append : FileMode.Create, FileAccess.Write);

				FileStream.Write(Data, 0, Data.Length);
				FileStream.Close();
				return Size(Path);
			}
			catch(Exception)
			{
				return 0;
			}
		}
	}
}
