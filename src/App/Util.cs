/*
 * Static helpers shared by the tasks: file and folder deletion, string-to-number and
 * string-to-date conversion, JSON serialization, and file download and Last-Modified lookup
 * through one HttpClient kept for the program's lifetime.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace App
{
    /// <summary>
    /// ユーティリティ
    /// </summary>
    public static class Util
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// 最終更新が期限より前のファイルを削除（フォルダがなければ何もしない）
        /// </summary>
        public static void DeleteExpireFile(string dir, DateTime saveDt)
        {
            if (!Directory.Exists(dir)) return;

            // Only files directly in dir are checked; subfolders are left alone.
            foreach (var item in Directory.GetFiles(dir))
            {
                // Only strictly earlier times are deleted: with saveDt seven days ago, a file
                // written eight days ago goes and one written six days ago stays.
                if (File.GetLastWriteTime(item) < saveDt)
                {
                    File.Delete(item);
                    Logger.Output((int)enumLogLv.INFO, $"保存期限切れファイル削除 [{item}]");
                }
            }
        }

        /// <summary>
        /// 数値変換（数値でなければ0）
        /// </summary>
        public static int GetInt(string value)
        {
            // Overflow also fails TryParse, so "99999999999" gives 0 just like "abc" or null.
            return int.TryParse(value, out var rt) ? rt : 0;
        }

        /// <summary>
        /// 数字のみか
        /// </summary>
        public static bool IsNumeric(string value)
        {
            // null counts as empty, and + needs at least one ASCII digit, so "", "-1" and "1.0"
            // are all false.
            return Regex.IsMatch(value ?? "", "^[0-9]+$");
        }

        /// <summary>
        /// フォルダ削除
        /// </summary>
        public static void DeleteFolder(string path, bool recursive)
        {
            Directory.Delete(path, recursive);
        }

        /// <summary>
        /// 日時変換（yyyy/MM/dd HH:mm:ss、空や不正は DateTime.MinValue）
        /// </summary>
        public static DateTime GetDateTime(string value)
        {
            return DateTime.TryParseExact(value, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var rt) ? rt : DateTime.MinValue;
        }

        /// <summary>
        /// ファイル削除（あれば）
        /// </summary>
        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// サーバのファイルをダウンロード
        /// </summary>
        public static async Task GetServerFile(string url, string path)
        {
            // The target file is created, replacing any existing one, before
            // EnsureSuccessStatusCode checks the status and throws HttpRequestException on
            // failure.
            using (var res = await client.GetAsync(url))
            using (var fs = File.Create(path))
            {
                res.EnsureSuccessStatusCode();
                await res.Content.CopyToAsync(fs);
            }
        }

        /// <summary>
        /// サーバのファイルの最終更新日時（ローカル時刻、取得できなければ null）
        /// </summary>
        public static async Task<DateTime?> GetServerLastModified(string url)
        {
            try
            {
                // A HEAD request fetches only the headers.
                using (var res = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, url)))
                {
                    // null also comes back when no Last-Modified header is sent; exceptions other
                    // than HttpRequestException, such as timeouts, still propagate.
                    return res.Content.Headers.LastModified?.LocalDateTime;
                }
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }

        /// <summary>
        /// JSON変換
        /// </summary>
        public static string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
