using System;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;

using EvveNex;

namespace ValviRia
{
    /// <summary>
    /// Checks whether a URL accepts a Basic-authorization GET. The call arguments are stored in
    /// fields so the parameterless async method can read them.
    /// </summary>
    class ZALDEFENInterfaceHttp
    {

        private ZALDEFENLog                      mLog;

        // Httpベーシック認証ページ情報
        private string                      mUrlAddress;
        private string                      mUserName;
        private string                      mPassword;
        private uint                        mTimeout;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="FolderPath">ログフォルダパス</param>
        /// <param name="MaxLogFileCount">ログ上限ファイル数</param>
        /// <param name="Level">ログレベル</param>
        public ZALDEFENInterfaceHttp(string FolderPath, int MaxLogFileCount, Level Level)
        {

            mLog                            = new ZALDEFENLog("ZALDEFENInterface_Http", FolderPath, MaxLogFileCount, Level);

        }

        public ZALDEFENInterfaceHttp(ZALDEFENLog Log)
        {
            mLog = Log;

        }

        /// <summary>
        /// 利用コンローラがネットワーク上に存在するか確認する 
        /// </summary>
        /// <param name="UrlAddress">確認先のIPアドレス</param>
        /// <param name="UserName">ベーシック認証ページ ユーザ名</param>
        /// <param name="Password">ベーシック認証ページ パスワード</param>
        /// <param name="Timeout">確認処理待タイムアウト[msec]</param>
        /// <returns>true：ネットワーク上に存在する false：ネットワーク上に存在しない</returns>
        public bool ConfirmHttpBasicAuthentication(string UrlAddress, string UserName, string Password, uint Timeout)
        {

            mUrlAddress = UrlAddress;
            mUserName = UserName;
            mPassword = Password;
            mTimeout = Timeout;
            // 同期で待つ
            return Task.Run<bool>(IsHttpBasicAuthentication).Result;

        }

        async private Task<bool> IsHttpBasicAuthentication()
        {
            mLog.Trace((uint)FuncNo.ConfirmHttpBasicAuthentication, Sign.ExtFuncStart, $"Start: Url:{mUrlAddress}");

            HttpRequestMessage lMsg = new HttpRequestMessage(HttpMethod.Get, mUrlAddress);
            // Basic credentials are user:password encoded as ASCII, then Base64. Characters
            // outside ASCII in either value do not encode as typed.
            lMsg.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes($"{mUserName}:{mPassword}")));


            try
            {
                HttpClient lHttpClient = new HttpClient();
                // The timeout covers the whole request. Expiry throws a cancellation, which the
                // catch turns into false.
                lHttpClient.Timeout = TimeSpan.FromMilliseconds(mTimeout);
                HttpResponseMessage lResult = await lHttpClient.SendAsync(lMsg);
                mLog.Trace((uint)FuncNo.ConfirmHttpBasicAuthentication, Sign.ExtFuncStart, $"End: {lResult.IsSuccessStatusCode}");

                // Any 2xx status counts as success. Redirects that end on a 2xx page also pass,
                // since HttpClient follows them.
                return lResult.IsSuccessStatusCode;
            }
            catch (Exception Exc)
            {
                mLog.CrtErr((uint)FuncNo.ConfirmHttpBasicAuthentication, Sign.SignCrtError, Exc.Message);
                return false;
            }
        }


    }
}
