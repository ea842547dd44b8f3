using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace App
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The mutex is named after the product name, so a second copy of the same product
            // exits at once; the mutex is kept alive to the end of Main, so the lock lasts until the
            // process ends.
            var procMutex = new Mutex(false, Application.ProductName);
            if (!procMutex.WaitOne(0, false))
            {
                // 多重起動禁止だったら起動しない。
                return;
            }

            // グローバルキャッチ
            AppDomain.CurrentDomain.UnhandledException += AppDomain_UnhandledException;
            // Both handlers only write a log file; they do not keep the process alive or retry the
            // work.
            Application.ThreadException += Application_ThreadException;

            {
                // 設定
                Config.GetInstance.LoadSettings(System.Configuration.ConfigurationManager.AppSettings["IniFile"]);
                // Settings and messages are loaded before the logger starts, because the logger
                // and the settings dump below depend on them.
                Messages.GetInstance.LoadMessages(System.Configuration.ConfigurationManager.AppSettings["MsgFile"]);
            }

            {
                // ロガー初期化
                Logger.Initialize();

                Logger.Output((int)enumLogLv.INFO, string.Format("★★★アプリケーション起動★★★"));
                Logger.Output((int)enumLogLv.INFO, string.Format("設定値\r\n{0}", Config.GetInstance.GetXml()));
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(AppContext.GetInstance.Initialize(new FrmMain()));
            GC.KeepAlive(procMutex);
        }

        /// <summary>
        /// アプリケーションドメインのハンドルされていない例外をキャッチする
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        static void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ExceptionLog("UnhandledException", (Exception)e.ExceptionObject);
        }

        /// <summary>
        /// Windows Formsアプリケーションのスレッド例外をキャッチする
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベントデータ</param>
        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ExceptionLog("ThreadException", e.Exception);
        }

        /// <summary>
        /// 例外ログ出力
        /// </summary>
        /// <param name="kind">種別</param> 
        /// <param name="e">イベントデータ</param>
        private static void ExceptionLog(string kind, Exception e)
        {
            // The log folder is a sibling of the executable's folder, created here when missing.
            var dir = $"{System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)}\\..\\log\\";
            Directory.CreateDirectory(dir);
            var thisAppName = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute))).Product;

            // One file per product, kind and day, with dots in the product name turned into
            // underscores, so repeated failures on one day append to the same file.
            var logName = string.Format("{0}{1}_{2}_{3:yyyyMMdd}.log", dir, thisAppName.Replace(".", "_"), kind, DateTime.Now);
            using (var sw = new System.IO.StreamWriter(logName, true))
            {
                sw.WriteLine(string.Format("{0:yyyy/MM/dd HH:mm:ss.fff} {1}", DateTime.Now, e.Message)); // エクセプションメッセージ
                sw.WriteLine(string.Format("{0:yyyy/MM/dd HH:mm:ss.fff} {1}", DateTime.Now, e)); // エクセプションメッセージ（呼出し元は違っても同じ行が記録されることが分かった）
            }
        }
    }
}
