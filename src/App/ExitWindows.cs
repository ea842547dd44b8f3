/*
 * Asks Windows to restart by running shutdown /r /t with the given delay, e.g. Reboot(5) runs
 * shutdown /r /t 5, and waits only for that command to exit.
 */
using System.Diagnostics;

namespace App
{
    /// <summary>
    /// Windowsの終了
    /// </summary>
    public static class ExitWindows
    {
        /// <summary>
        /// 指定秒後に再起動（shutdown /r /t 秒）
        /// </summary>
        public static void Reboot(int seconds)
        {
            var psi = new ProcessStartInfo("shutdown", $"/r /t {seconds}")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            using (var proc = Process.Start(psi))
            {
                proc.WaitForExit();
            }
        }
    }
}
