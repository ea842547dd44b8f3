/*
 * Base form for timer-driven background tasks: Load calls LoadingInitialize, FormClosing calls
 * Terminate, and each timMain tick calls TimerTick, all overridden by subclasses. During TimerTick
 * the synchronization context is swapped for a DaemonSynchronizationContext, so awaited
 * continuations return to the form's thread and their exceptions reach
 * Application.ThreadException. Report writes each message both to the on-screen list and to
 * Logger.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace App
{
    public partial class FrmInheritBaseDaemon : Form
    {
        /// <summary>タイマ処理後にタイマを再開するか</summary>
        protected bool TimerAutoReStart { get; set; } = true;

        /// <summary>最終更新日時</summary>
        protected DateTime LastUpdate { get; set; }

        /// <summary>処理名（更新者）</summary>
        protected string ProcNm => Tag?.ToString();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FrmInheritBaseDaemon()
        {
            InitializeComponent();
        }

        #region 継承先で実装

        /// <summary>
        /// 初期化処理
        /// </summary>
        protected virtual void LoadingInitialize()
        {
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        protected virtual void Terminate()
        {
        }

        /// <summary>
        /// タイマイベント
        /// </summary>
        protected virtual void TimerTick()
        {
        }

        #endregion

        #region 報告

        /// <summary>
        /// 報告（画面とログ）
        /// </summary>
        protected void Report(string message)
        {
            AddReport(message);
            Logger.Output((int)enumLogLv.INFO, message);
        }

        /// <summary>
        /// 例外報告（画面にメッセージ、ログに例外全体）
        /// </summary>
        protected void Report(Exception e)
        {
            AddReport(e.Message);
            Logger.Output((int)enumLogLv.ERROR, e.ToString());
        }

        /// <summary>
        /// 画面の一覧に時刻付きで追加
        /// </summary>
        private void AddReport(string message)
        {
            lstReport.Items.Add($"{DateTime.Now:yyyy/MM/dd HH:mm:ss} {message}");
            // Scrolls the list so the entry just added is visible.
            lstReport.TopIndex = lstReport.Items.Count - 1;
        }

        #endregion

        #region イベント

        private void FrmInheritBaseDaemon_Load(object sender, EventArgs e)
        {
            LoadingInitialize();
        }

        private void FrmInheritBaseDaemon_FormClosing(object sender, FormClosingEventArgs e)
        {
            Terminate();
        }

        private void timMain_Tick(object sender, EventArgs e)
        {
            // Stopping first means no tick can arrive while TimerTick is still running, even if it
            // pumps messages.
            timMain.Stop();
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new DaemonSynchronizationContext(this));
            try
            {
                TimerTick();
            }
            finally
            {
                // The previous context is restored even when TimerTick throws, but the restart
                // below is then skipped and the timer stays stopped.
                SynchronizationContext.SetSynchronizationContext(context);
            }
            // An async void override returns at its first await, so the timer restarts before the
            // rest of that work has finished.
            if (TimerAutoReStart)
            {
                timMain.Start();
            }
        }

        #endregion
    }
}
