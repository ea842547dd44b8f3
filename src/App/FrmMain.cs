/*
 * Runs a background job from a one-second timer: once per configured cycle it reloads system
 * settings, moves each production line's ship date up to today, and runs the day close or a reboot
 * when one is requested or its scheduled time has passed. The day close deletes expired files,
 * clears the request flags and schedules the next run, backs up the database, and deletes old
 * order, print and log rows in one transaction. It then vacuums the database and refreshes the
 * sort tables. The sort tables come over a port-forwarding session started with the AWS CLI, and a
 * table is downloaded and restored only when the server copy is newer. LastUpdate is the state
 * shared by the startup code and the timer tick, and the tick restarts the timer itself at the end
 * of each pass.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace App
{
    public partial class FrmMain : FrmInheritBaseDaemon
    {
        /// <summary>SSMセッション</summary>
        public Process ProcSession { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FrmMain()
        {
            InitializeComponent();

            // 内部から終了する
            TimerAutoReStart = false;
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        protected override void LoadingInitialize()
        {
            Report($"日締めタスクを起動しました。(OM.{Application.ProductVersion})");

            // 初回は実行する
            LastUpdate = DateTime.Now.AddDays(-1);
            {
                // LastUpdate is set a day back just above, so the first tick passes the cycle
                // check at once when SysCloseCy is under a day's worth of seconds.
                timMain.Interval = 1000; // Ctl
                timMain.Start();
            }
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        protected override void Terminate()
        {
            Report($"日締めタスクを終了しました。");
        }

        /// <summary>
        /// タイマイベント
        /// </summary>
        protected override async void TimerTick()
        {
            try
            {
                // SysCloseCy is a count of seconds. Example: with SysCloseCy 60 and LastUpdate
                // 10:00:00, the ticks until 10:01:00 skip, and the first tick after that runs a
                // pass.
                if (LastUpdate < DateTime.Now.AddSeconds(Session.GetInstance.SystemInfo.SysCloseCy * -1))
                {
                    // LastUpdate is stamped before the work, so a pass that throws still waits a
                    // full cycle before the next attempt.
                    LastUpdate = DateTime.Now;

                    // 最新化
                    Session.GetInstance.GetSystemData(false);

                    // 出荷日付更新
                    UpdateShipDate();

                    // 日締め処理
                    if (IsExecDayclose())
                    {
                        // 表示
                        WindowState = FormWindowState.Normal;

                        // The form stays shown while the day close runs, and the timer is not
                        // restarted until this await completes.
                        await Dayclose();

                        // 非表示
                        WindowState = FormWindowState.Minimized;
                    }

                    // 再起動処理
                    if (IsExecReboot())
                    {
                        // 表示
                        WindowState = FormWindowState.Normal;

                        // The reboot check comes after the day close, so a day close that is due
                        // in the same pass finishes before the reboot is requested.
                        Report($"再起動要求★☆★");
                        // The process exits without restarting the timer; the reboot request flag is
                        // cleared first, so the PC is not rebooted again after the restart.
                        ClearRebootReq();
                        ExitWindows.Reboot(5);
                        Application.Exit();
                        return;
                    }
                }
            }
            catch
            {
                // A failed pass goes to Application.ThreadException, and the next cycle still
                // runs.
                timMain.Start();
                throw;
            }

            // Ctl
            timMain.Start();
        }

        #region 日締め処理

        /// <summary>
        /// 日締め処理
        /// </summary>
        private async Task Dayclose()
        {
            try
            {
                // Both request flags are cleared before the backup and the row deletion, so the
                // request is used up even when a later step throws. ClearDaycloseReq also writes
                // the next scheduled day-close time.
                Report($"日締め処理を開始しました。");

                // ファイル削除
                DeleteFiles();

                // 日締めフラグクリア
                ClearDaycloseReq();

                // 再起動フラグクリア
                ClearRebootReq();

                // へッダバックアップ
                BackupDatabase();

                // ▼▼▼トランザクション
                Database.GetInstance.BeginTrans();
                try
                {
                    // データ削除

                    // 注文情報
                    Report($"注文情報削除...");
                    // Orders are deleted before T_PRINT because the subquery finds their ORDER_NO
                    // values in T_PRINT. A row goes only when SEND_ST and RK_SEND_ST are both 1
                    // and its YYYYMMDD text SHIP_DATE sorts before today minus SysResultSaveDays.
                    // Example: with 30 days, rows shipped 31 or more days ago are removed.
                    var ret = Database.GetInstance.Execute(
                        $"DELETE FROM T_ORDER WHERE ORDER_NO IN (SELECT ORDER_NO FROM T_PRINT WHERE SEND_ST = 1 AND RK_SEND_ST = 1 AND SHIP_DATE < TO_CHAR(CURRENT_DATE - {Session.GetInstance.SystemInfo.SysResultSaveDays.ToString()}, 'YYYYMMDD'))");
                    Report($"注文情報削除...完了({ret}行)");

                    // 発行実績
                    Report($"発行実績削除...");
                    ret = Database.GetInstance.Execute(
                        $"DELETE FROM T_PRINT WHERE SEND_ST = 1 AND RK_SEND_ST = 1 AND SHIP_DATE < TO_CHAR(CURRENT_DATE - {Session.GetInstance.SystemInfo.SysResultSaveDays.ToString()}, 'YYYYMMDD')");
                    Report($"発行実績削除...完了({ret}行)");

                    // 保存期限切れデータ削除(システムログ)
                    Report($"保存期限切れデータ削除(システムログ)...");
                    // This cutoff is inclusive, unlike the strict less-than used above. Example:
                    // with LogSaveDays 7, logs created exactly 7 days ago are removed as well.
                    ret = Database.GetInstance.Execute(
                        $"DELETE FROM T_LOG WHERE CREATED::DATE <= CURRENT_DATE - {Config.GetInstance.LogSaveDays.ToString()}");
                    Report($"保存期限切れデータ削除(システムログ)...完了({ret}行)");

                    // Commit
                    Database.GetInstance.Commit();
                }
                catch
                {
                    // Rollback
                    Database.GetInstance.RollBack();
                    // After the rollback the exception reaches the outer catch, which reports it,
                    // and the vacuum and the sort-table update are skipped.
                    throw;
                }
                // ▲▲▲トランザクション

                // バキュームしないとディスク容量不足になる
                Report($"バキューム実行...");
                // VACUUM is run after the commit because PostgreSQL does not allow it inside a
                // transaction block. A plain VACUUM ANALYZE runs first, then VACUUM FULL ANALYZE.
                Database.GetInstance.Execute("VACUUM ANALYZE");
                Database.GetInstance.Execute("VACUUM FULL ANALYZE");
                Report($"バキューム実行...完了");

                // The sort tables are refreshed only when every earlier step completed without
                // throwing.
                await UpdateSortCd();

                Report($"日締め処理を完了しました。");
            }
            catch (Exception ex)
            {
                // The exception is reported and not rethrown, so TimerTick goes on to the reboot
                // check.
                Report(ex);
            }
        }

        /// <summary>
        /// ファイル削除
        /// </summary>
        private void DeleteFiles()
        {
            try
            {
                {
                    // DB保存ファイル削除
                    Report($"保存期限切れファイル削除...");
                    // Dump files use their own retention, SysDumpSaveDays. The four result folders
                    // below all use SysResultSaveDays, the same retention as the deleted database
                    // rows.
                    Util.DeleteExpireFile(Session.GetInstance.SystemInfo.SysDumpSavePath, DateTime.Now.AddDays(Session.GetInstance.SystemInfo.SysDumpSaveDays * -1));

                    // 月間実績データ
                    DeleteExpireFolder(Session.GetInstance.SystemInfo.YmSaveFolder, DateTime.Now.AddDays(Session.GetInstance.SystemInfo.SysResultSaveDays * -1));

                    // 実績データ
                    DeleteExpireFolder(Session.GetInstance.SystemInfo.JpSaveFolder, DateTime.Now.AddDays(Session.GetInstance.SystemInfo.SysResultSaveDays * -1));

                    // SBファイル
                    DeleteExpireFolder(Session.GetInstance.SystemInfo.SbSaveFolder, DateTime.Now.AddDays(Session.GetInstance.SystemInfo.SysResultSaveDays * -1));

                    // SNパレ詰め情報ファイル
                    DeleteExpireFolder(Session.GetInstance.SystemInfo.SnSaveFolder, DateTime.Now.AddDays(Session.GetInstance.SystemInfo.SysResultSaveDays * -1));
                    Report($"保存期限切れファイル削除...完了");
                }
            }
            catch (Exception e)
            {
                // An exception stops the remaining folders in this method, but the day close
                // continues.
                Report(e);
            }
        }

        /// <summary>
        /// 保存期限削除処理
        /// </summary>
        /// <param name="dir">保存先フォルダ名</param>
        /// <param name="saveDt">保存期限</param>
        public void DeleteExpireFolder(string dir, DateTime saveDt)
        {
            // A folder that does not exist is skipped without error.
            if (!Directory.Exists(dir)) return;

            // The cutoff becomes an integer in yyyyMMdd form. Each subfolder whose name is numeric
            // is compared with it as a number, and subfolders with other names are left alone.
            var expDate = Util.GetInt(saveDt.ToString("yyyyMMdd"));
            var dirs = Directory.GetDirectories(dir, "*"); // 第二引数ワイルドカード
            foreach (var item in dirs)
            {
                var checkDt = Path.GetFileName(item);
                if (Util.IsNumeric(checkDt))
                {
                    var chkDt = Util.GetInt(checkDt);
                    // The comparison is strict, so the folder named for the cutoff day itself is
                    // kept.
                    if (chkDt < expDate)
                    {
                        Util.DeleteFolder(item, true);
                        Logger.Output((int)enumLogLv.INFO, $"保存期限切れフォルダ削除 [{item}]");
                    }
                }
            }
        }

        /// <summary>
        /// DBバックアップ
        /// </summary>
        private void BackupDatabase()
        {
            try
            {
                Report($"DBバックアップ...");
                // A failed backup is reported here and not rethrown, so the day close still goes
                // on to delete rows.
                Database.GetInstance.Backup();
                Report($"DBバックアップ...完了／{Database.GetInstance.Message}");
            }
            catch (Exception e)
            {
                Report(e);
            }
        }
        #endregion
        
        #region システム管理

        /// <summary>
        /// 日締め処理を行うか
        /// </summary>
        /// <returns>true:日締めを行う false:日締めを行わない</returns>
        private bool IsExecDayclose()
        {
            // An explicit request takes effect whether or not automatic day close is on. Without a
            // request, automatic day close must be 1 and the stored next time must be at or before
            // now.
            if (Session.GetInstance.SystemInfo.SysDaycloseReq == 1)
            {
                // 日締め要求あり
                return true;
            }
            else
            {
                // 自動日締め有効
                if (Session.GetInstance.SystemInfo.SysAutoDayclose == 1)
                {
                    // 時刻に達してる
                    if (Util.GetDateTime(Session.GetInstance.SystemInfo.SysNextDaycloseTm) <= DateTime.Now)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// 再起動処理を行うか
        /// </summary>
        /// <returns>true:再起動を行う false:再起動を行わない</returns>
        private bool IsExecReboot()
        {
            // The same rule as IsExecDayclose, applied to the reboot request flag and the next
            // reboot time.
            if (Session.GetInstance.SystemInfo.SysRebootReq == 1)
            {
                // 再起動要求あり
                return true;
            }
            else
            {
                // 自動再起動有効
                if (Session.GetInstance.SystemInfo.SysAutoReboot == 1)
                {
                    // 時刻に達してる
                    if (Util.GetDateTime(Session.GetInstance.SystemInfo.SysNextRebootTm) <= DateTime.Now)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// 日締め要求フラグクリア
        /// </summary>
        private void ClearDaycloseReq()
        {
            // Two M_SYSTEM rows are updated one after the other, both stamped with ProcNm. The
            // request flag is set to "0", and the next day-close time is rewritten.
            var sql = new StringBuilder();
            var prm = new BindParams();

            // SYS_DAYCLOSE_REQ
            sql.Clear();
            sql.Append("UPDATE M_SYSTEM");
            sql.Append(" SET");
            sql.Append("  VAL = :pa");
            sql.Append(", UPDATED = CURRENT_TIMESTAMP");
            sql.Append(", UPDATED_BY = :pz");
            sql.Append(" WHERE KEY_ID = 'SYS_DAYCLOSE_REQ'");
            
            prm.Clear();
            prm.Append("pa", DbParameterType.nVarChar, "0");
            prm.Append("pz", DbParameterType.nVarChar, ProcNm);
            Database.GetInstance.Execute(sql, prm);

            // When automatic day close is off, an empty string is stored as the next time, and
            // IsExecDayclose does not read that value in that case.
            var autoDayclose = "";
            if (Session.GetInstance.SystemInfo.SysAutoDayclose == 1)
            {
                autoDayclose = Session.GetInstance.GetNextDaycloseTm().ToString("yyyy/MM/dd HH:mm:ss");
            }
            // SYS_NEXT_DAYCLOSE_TM
            sql.Clear();
            sql.Append("UPDATE M_SYSTEM");
            sql.Append(" SET");
            sql.Append("  VAL = :pa");
            sql.Append(", UPDATED = CURRENT_TIMESTAMP");
            sql.Append(", UPDATED_BY = :pz");
            sql.Append(" WHERE KEY_ID = 'SYS_NEXT_DAYCLOSE_TM'");
            
            prm.Clear();
            prm.Append("pa", DbParameterType.nVarChar, autoDayclose);
            prm.Append("pz", DbParameterType.nVarChar, ProcNm);
            Database.GetInstance.Execute(sql, prm);
        }

        /// <summary>
        /// 再起動要求フラグクリア
        /// </summary>
        private void ClearRebootReq()
        {
            // The same two-step update as ClearDaycloseReq, applied to the reboot flag and the
            // next reboot time.
            var sql = new StringBuilder();
            var prm = new BindParams();

            // SYS_REBOOT_REQ
            sql.Clear();
            sql.Append("UPDATE M_SYSTEM");
            sql.Append(" SET");
            sql.Append("  VAL = :pa");
            sql.Append(", UPDATED = CURRENT_TIMESTAMP");
            sql.Append(", UPDATED_BY = :pz");
            sql.Append(" WHERE KEY_ID = 'SYS_REBOOT_REQ'");
            
            prm.Clear();
            prm.Append("pa", DbParameterType.nVarChar, "0");
            prm.Append("pz", DbParameterType.nVarChar, ProcNm);
            Database.GetInstance.Execute(sql, prm);

            var autoReboot = "";
            if (Session.GetInstance.SystemInfo.SysAutoReboot == 1)
            {
                autoReboot = Session.GetInstance.GetNextRebootTm().ToString("yyyy/MM/dd HH:mm:ss");
            }
            // SYS_NEXT_REBOOT_TM
            sql.Clear();
            sql.Append("UPDATE M_SYSTEM");
            sql.Append(" SET");
            sql.Append("  VAL = :pa");
            sql.Append(", UPDATED = CURRENT_TIMESTAMP");
            sql.Append(", UPDATED_BY = :pz");
            sql.Append(" WHERE KEY_ID = 'SYS_NEXT_REBOOT_TM'");
            
            prm.Clear();
            prm.Append("pa", DbParameterType.nVarChar, autoReboot);
            prm.Append("pz", DbParameterType.nVarChar, ProcNm);
            Database.GetInstance.Execute(sql, prm);
        }
        #endregion

        #region ソートcd
        /// <summary>
        /// ソート表更新
        /// </summary>
        private async Task UpdateSortCd()
        {
            // One tunnel serves all five table updates, and the finally block shuts it down even
            // if an update throws.
            SsmStartSession(
                Session.GetInstance.SystemInfo.SysSsmProfile,
                Session.GetInstance.SystemInfo.SysSsmTargetId,
                Session.GetInstance.SystemInfo.SysSsmRemotePort,
                Session.GetInstance.SystemInfo.SysSsmLocalPort);
            try
            {
                // The tables are updated one at a time. UpdateSortCdExec catches its own
                // exceptions, so a failed table does not stop the ones after it.
                await UpdateSortCdExec(FileDv.MySql);
                await UpdateSortCdExec(FileDv.MsSql64);
                await UpdateSortCdExec(FileDv.MsSql86);
                await UpdateSortCdExec(FileDv.PocketSql);
                await UpdateSortCdExec(FileDv.Sqlite);
            }
            finally
            {
                SsmTerminateSession();
            }
        }

        /// <summary>
        /// ソート表更新実行
        /// </summary>
        private async Task UpdateSortCdExec(FileDv fileDv)
        {
            try
            {
                Report($"{EnumAttribute.GetAttr(fileDv)}更新開始");
                var saveDir = Session.GetInstance.SystemInfo.SysSortCdSaveFolder;
                var masterName = SortCd.GetMasterName(fileDv);
                var backupName = SortCd.GetBackupName(fileDv);
                var backupPath = Path.Combine(saveDir, backupName);
                // The URL is a plain concatenation, so SysSortCdUrl must end with any separator it
                // needs.
                var url = Session.GetInstance.SystemInfo.SysSortCdUrl + backupName;
                // The folder is created first, so the download below has a place to write.
                if (!Directory.Exists(saveDir)) Directory.CreateDirectory(saveDir);

                // サーバとの最終更新日時比較
                var exec = await IsSortCdUpdated(url, backupPath);
                if (!exec)
                {
                    Report($"{EnumAttribute.GetAttr(fileDv)}更新完了／更新不要");
                    return;
                }

                // Down
                Util.DeleteFile(backupPath);
                // The old backup is deleted before the download, so after a failed download no
                // local file remains and the next run downloads unconditionally.
                await Util.GetServerFile(url, backupPath);

                // Restore
                var rt = Database.GetInstance.Restore(backupPath, masterName);
                // Restore reports success as a bool, and Database.Message holds the detail text
                // for either outcome.
                if (rt)
                {
                    Report($"{EnumAttribute.GetAttr(fileDv)}更新完了／{Database.GetInstance.Message}");
                }
                else
                {
                    Report($"{EnumAttribute.GetAttr(fileDv)}更新失敗／{Database.GetInstance.Message}");
                }
            }
            catch (Exception ex)
            {
                Report(ex);
            }
        }

        /// <summary>
        /// ソート表のバック検比較
        /// </summary>
        /// <param name="backupPath">バックアップパス</param>
        /// <returns>true:実行する false:実行しない</returns>
        private async Task<bool> IsSortCdUpdated(string url, string backupPath)
        {
            // The result stays false when the server gives no last-modified date, so no download
            // happens. It becomes true when the local file is missing or its write time is older
            // than the server date.
            var rt = false;

            {
                // サーバ
                var serverDate = await Util.GetServerLastModified(url);
                if (serverDate != null)
                {
                    // ローカル
                    if (File.Exists(backupPath))
                    {
                        var localDate = File.GetLastWriteTime(backupPath);
                        if (localDate < serverDate) // ローカルよりサーバの方が大きい日付だったらお
                        {
                            rt = true;
                        }
                    }
                    else
                    {
                        // ファイルがない場合は無条件でダウンロードしたい（フォルダがない場合もファイルはない）
                        rt = true;
                    }
                }
            }

            return rt;
        }

        /// <summary>
        /// SSMセッション開始
        /// </summary>
        private void SsmStartSession(string profileName, string targetInstanceId, int remotePort, int localPort)
        {
            // {"portNumber":["5432"], "localPortNumber":["9001"]}
            var json = new Dictionary<string, List<string>>() { { "portNumber", new List<string>() { remotePort.ToString() } }, { "localPortNumber", new List<string>() { localPort.ToString() } } };
            // The JSON quotes are backslash-escaped so they survive Windows command-line parsing.
            // Example: {"portNumber":["5432"]} is passed as {\"portNumber\":[\"5432\"]}.
            var jsonStr = Util.ToJson(json).Replace("\"", "\\\"");

            var args = new StringBuilder();
            args.Append(" ssm start-session");
            // The profile and target each go through QuoteArgument, so a value that contains
            // spaces or quotes still arrives as a single argument.
            args.Append(" --profile " + QuoteArgument(profileName));
            args.Append(" --target " + QuoteArgument(targetInstanceId));
            args.Append(" --document-name AWS-StartPortForwardingSession");
            args.Append(" --parameters " + jsonStr);

            var fileName = "aws";
            var arguments = args.ToString();

            Logger.Output((int)enumLogLv.INFO, "SSMセッション開始");
            Logger.Output((int)enumLogLv.INFO, $"{fileName}{arguments}");

            // The process is kept in ProcSession so that SsmTerminateSession can stop it later.
            this.ProcSession = new Process();
            this.ProcSession.StartInfo.FileName = fileName;
            this.ProcSession.StartInfo.Arguments = arguments;
            this.ProcSession.StartInfo.RedirectStandardInput = false;
            this.ProcSession.StartInfo.RedirectStandardOutput = true;
            this.ProcSession.StartInfo.RedirectStandardError = true;
            this.ProcSession.StartInfo.UseShellExecute = false;
            this.ProcSession.StartInfo.CreateNoWindow = true;
            // The method returns once the tunnel accepts connections on the local port, the
            // process has exited, or 30 seconds have passed.
            this.ProcSession.Start();
            // There are up to 300 attempts with a 100 ms sleep after each refused connection,
            // which gives the 30-second limit. The method raises no error when the tunnel never
            // opens; in that case the later downloads or restores fail and are reported.
            for (var i = 0; i < 300 && !this.ProcSession.HasExited; i++)
            {
                try
                {
                    // A successful connect is closed at once by the using block and ends the loop.
                    using (new System.Net.Sockets.TcpClient("localhost", localPort)) break;
                }
                catch (System.Net.Sockets.SocketException)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// コマンドライン引数を1つの引数として引用符で囲む
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // A null value becomes an empty quoted string. Example: ab"c is returned as "ab\"c".
            return "\"" + (value ?? "").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// SSMセッション終了
        /// </summary>
        private void SsmTerminateSession()
        {
            // A graceful close is tried first, with up to 3 seconds to exit, and any process still
            // running afterward is killed. The method does nothing but log when ProcSession is
            // null.
            if (this.ProcSession != null && !this.ProcSession.HasExited)
            {
                this.ProcSession.CloseMainWindow();
                this.ProcSession.WaitForExit(3000);
            }

            if (this.ProcSession != null && !this.ProcSession.HasExited)
            {
                this.ProcSession.Kill();
            }

            this.ProcSession?.Dispose();
            // Clearing the reference makes a second call skip straight to the log line.
            this.ProcSession = null;

            Logger.Output((int)enumLogLv.INFO, "SSMセッション終了");
        }
        #endregion

        #region 出荷日付

        /// <summary>
        /// 出荷日付更新
        /// </summary>
        private void UpdateShipDate()
        {
            var sql = new StringBuilder();
            var prm = new BindParams();

            sql.Clear();
            // The query selects every line whose ship date is before today, and it also computes
            // NEXT_DATE so the report can show the new value. This runs on every cycle, before the
            // day-close check.
            sql.Append("SELECT *");
            sql.Append("     , TO_CHAR(CURRENT_DATE, 'YYYYMMDD') AS NEXT_DATE");
            sql.Append("  FROM M_LINE");
            sql.Append(" WHERE SHIP_DATE < TO_CHAR(CURRENT_DATE, 'YYYYMMDD')");

            var dt = Database.GetInstance.ExecuteGetReader(sql, null, false);
            // When no line is behind, nothing is updated or reported.
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow drLine in dt.Rows)
                {
                    // Each line is updated in its own statement, keyed on PROC_NO and LINE_NO,
                    // with no transaction around the loop.
                    sql.Clear();
                    sql.Append("UPDATE M_LINE");
                    sql.Append(" SET");
                    sql.Append("  SHIP_DATE  = TO_CHAR(CURRENT_DATE, 'YYYYMMDD')");
                    sql.Append(", UPDATED    = CURRENT_TIMESTAMP");
                    sql.Append(", UPDATED_BY = :pz");
                    sql.Append(" WHERE PROC_NO = :p1");
                    sql.Append("   AND LINE_NO = :p2");

                    prm.Clear();
                    prm.Append("p1", DbParameterType.Char, drLine["PROC_NO"]);
                    prm.Append("p2", DbParameterType.Char, drLine["LINE_NO"]);
                    prm.Append("pz", DbParameterType.nVarChar, ProcNm);
                    Database.GetInstance.Execute(sql, prm);

                    // One report line is written per line whose ship date was advanced.
                    Report($"出荷日変更→{drLine["NEXT_DATE"]}／工程=>{drLine["PROC_NO"]}／ラインNo=>{drLine["LINE_NO"]}");
                }
            }
        }
        #endregion
    }
}
