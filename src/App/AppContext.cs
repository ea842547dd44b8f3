/*
 * Keeps one lazily created ApplicationContext for the program; Initialize stores the main form and
 * returns the same instance, so the two calls can be chained into Application.Run.
 */
using System.Windows.Forms;

namespace App
{
    /// <summary>
    /// アプリケーションコンテキスト
    /// </summary>
    public class AppContext : ApplicationContext
    {
        private static AppContext instance;

        /// <summary>インスタンス</summary>
        public static AppContext GetInstance => instance ?? (instance = new AppContext());

        private AppContext()
        {
        }

        /// <summary>
        /// 初期化（メインフォームを設定）
        /// </summary>
        public AppContext Initialize(Form form)
        {
            MainForm = form;
            return this;
        }
    }
}
