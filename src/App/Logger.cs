/*
 * Appends timestamped, level-tagged lines to one file per day in a log folder beside the
 * executable's folder; Initialize must run before Output, which builds every path from the folder
 * it sets.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace App
{
    /// <summary>
    /// ログ出力（実行ファイルのフォルダと並ぶ log フォルダに日毎のファイル）
    /// </summary>
    public static class Logger
    {
        private static readonly object lockObj = new object();
        private static string logDir;

        /// <summary>
        /// 初期化
        /// </summary>
        public static void Initialize()
        {
            logDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "..", "log");
            Directory.CreateDirectory(logDir);
        }

        /// <summary>
        /// 出力
        /// </summary>
        public static void Output(int level, string text)
        {
            var logName = Path.Combine(logDir, $"{Application.ProductName.Replace(".", "_")}_{DateTime.Now:yyyyMMdd}.log");
            lock (lockObj)
            {
                // The level prints as its enumLogLv name, so 0 appears as [INFO] and 1 as [ERROR];
                // the lock keeps lines from different threads apart.
                File.AppendAllText(logName, $"{DateTime.Now:yyyy/MM/dd HH:mm:ss.fff} [{(enumLogLv)level}] {text}{Environment.NewLine}");
            }
        }
    }
}
