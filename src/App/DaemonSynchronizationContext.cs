/*
 * Supplies a synchronization context that runs posted continuations on the thread owning a given
 * control and routes their exceptions to the application's thread-exception handling.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace App
{
    /// <summary>
    /// タイマ処理の同期コンテキスト：継続をフォームのスレッドで実行し、例外は Application.ThreadException に渡す
    /// （Mono の WindowsFormsSynchronizationContext は async void の例外を捨てるため）
    /// </summary>
    public class DaemonSynchronizationContext : SynchronizationContext
    {
        private readonly Control control;

        public DaemonSynchronizationContext(Control control)
        {
            this.control = control;
        }

        /// <summary>
        /// 非同期実行
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            // BeginInvoke queues the callback without waiting; Send is not overridden, so it keeps
            // the base behaviour of running on the caller's thread.
            control.BeginInvoke((Action)(() =>
            {
                try
                {
                    d(state);
                }
                catch (Exception e)
                {
                    Application.OnThreadException(e);
                }
            }));
        }
    }
}
