/*
 * End-to-end checks of the day-close task: each test seeds PostgreSQL tables and folders, passes
 * Run a condition on text, then asserts on the log it returns, the database and the file system,
 * covering ship-date rolling, purging by saving days, rollback, exception logs, sort-table restore
 * over HTTP and reboots.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace App.Tests
{
    public class DaycloseTests : ProgramRun
    {
        private const string Done = "日締め処理を完了しました。";

        /// <summary>
        /// A pass counts as finished on the completion message or on any line Logger wrote at ERROR
        /// level, which it tags [ERROR].
        /// </summary>
        private static bool Closed(string log) => log.Contains(Done) || log.Contains("[ERROR]");

        /// <summary>
        /// Returns KEY=VAL pairs sorted by key and joined by commas, e.g.
        /// SYS_DAYCLOSE_REQ=0,SYS_REBOOT_REQ=0.
        /// </summary>
        private static string SystemValues(params string[] keys) =>
            Sql($"SELECT STRING_AGG(KEY_ID || '=' || VAL, ',' ORDER BY KEY_ID) FROM M_SYSTEM WHERE KEY_ID IN ('{string.Join("','", keys)}')");

        private static DateTime NextTime(string key) =>
            DateTime.ParseExact(Sql($"SELECT VAL FROM M_SYSTEM WHERE KEY_ID = '{key}'"), "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);

        [Fact]
        public void StartsAndRollsOldShipDateToToday()
        {
            // LINE_NO 01 starts with an old ship date and LINE_NO 02 already with today's, so only
            // the first should change; the second keeps an empty UPDATED_BY.
            Sql($"INSERT INTO M_LINE (PROC_NO, LINE_NO, SHIP_DATE) VALUES ('01', '01', '20240101'), ('01', '02', '{Day(0)}')");

            var log = Run(l => l.Contains("出荷日変更"));

            Assert.Contains("日締めタスクを起動しました。(OM.1.0.0)", log);
            Assert.Contains("<DbName>dayclose</DbName>", log);
            Assert.Contains($"出荷日変更→{Day(0)}／工程=>01／ラインNo=>01", log);
            Assert.Equal($"{Day(0)}|日締めタスク\n{Day(0)}|", Sql("SELECT SHIP_DATE || '|' || COALESCE(UPDATED_BY, '') FROM M_LINE ORDER BY LINE_NO"));
        }

        [Fact]
        public void DaycloseOnRequestPurgesWhatIsPastItsSavingDays()
        {
            // T_PRINT rows sit one day either side of the 30-day limit, and P3 differs from P1
            // only by 0 in its third column.
            Sql("UPDATE M_SYSTEM SET VAL = '1' WHERE KEY_ID = 'SYS_DAYCLOSE_REQ';"
              + "UPDATE M_SYSTEM SET VAL = '2099/01/01 00:00:00' WHERE KEY_ID IN ('SYS_NEXT_DAYCLOSE_TM', 'SYS_NEXT_REBOOT_TM');"
              + $"INSERT INTO T_PRINT VALUES ('P1', 1, 1, '{Day(-31)}'), ('P2', 1, 1, '{Day(-30)}'), ('P3', 1, 0, '{Day(-31)}');"
              + "INSERT INTO T_ORDER VALUES ('P1'), ('P2'), ('P3');"
              + "INSERT INTO T_LOG VALUES (CURRENT_DATE - 30), (CURRENT_DATE - 29)");
            // SYS_DUMP_SAVE_DAYS = 7, SYS_RESULT_SAVE_DAYS = 30
            var dump = Dir("dump");
            // With 7 saving days, old.dump at eight days old is past the limit and new.dump at six
            // days is not.
            File.WriteAllText(Path.Combine(dump, "old.dump"), "");
            File.SetLastWriteTime(Path.Combine(dump, "old.dump"), DateTime.Now.AddDays(-8));
            File.WriteAllText(Path.Combine(dump, "new.dump"), "");
            File.SetLastWriteTime(Path.Combine(dump, "new.dump"), DateTime.Now.AddDays(-6));
            foreach (var name in new[] { Day(-31), Day(-30), "abc" })
            {
                // Folders 31 and 30 days old plus a non-numeric name test the same 30-day limit on
                // folder names.
                Directory.CreateDirectory(Path.Combine(Dir("data/sn"), name));
            }

            var log = Run(Closed);

            Assert.Contains(Done, log);
            Assert.Contains("DBバックアップ...完了／../dump/dayclose_", log);
            Assert.Contains("バキューム実行...完了", log);
            // With no sort-table server answering, each of the five FileDv kinds still logs that
            // no update was needed.
            Assert.Equal(5, Regex.Matches(log, "更新完了／更新不要").Count); // ソート表サーバなし
            Assert.False(File.Exists(Path.Combine(dump, "old.dump")));
            Assert.True(File.Exists(Path.Combine(dump, "new.dump")));
            Assert.Single(Directory.GetFiles(dump, "dayclose_*.dump"));
            Assert.Equal(new[] { Day(-30), "abc" }, Directory.GetDirectories(Dir("data/sn")).Select(Path.GetFileName).OrderBy(n => n));
            // P1, past the limit, leaves T_PRINT and T_ORDER; P2 at exactly 30 days and P3 with 0
            // in its third column stay, and only the 29-day T_LOG row remains.
            Assert.Equal("P2,P3|P2,P3|1", Sql("SELECT (SELECT STRING_AGG(ORDER_NO, ',' ORDER BY ORDER_NO) FROM T_PRINT) || '|' || (SELECT STRING_AGG(ORDER_NO, ',' ORDER BY ORDER_NO) FROM T_ORDER) || '|' || (SELECT COUNT(*) FROM T_LOG WHERE CREATED = CURRENT_DATE - 29)"));
            Assert.Equal("1", Sql("SELECT COUNT(*) FROM T_LOG"));
            Assert.Equal("SYS_DAYCLOSE_REQ=0,SYS_NEXT_DAYCLOSE_TM=,SYS_NEXT_REBOOT_TM=,SYS_REBOOT_REQ=0", SystemValues("SYS_DAYCLOSE_REQ", "SYS_NEXT_DAYCLOSE_TM", "SYS_NEXT_REBOOT_TM", "SYS_REBOOT_REQ"));
        }

        [Fact]
        public void AutoDaycloseRunsOnlyWhenItsTimeHasCome()
        {
            // A next day-close time long past makes the automatic day close due at once.
            Sql("UPDATE M_SYSTEM SET VAL = '1' WHERE KEY_ID = 'SYS_AUTO_DAYCLOSE';"
              + "UPDATE M_SYSTEM SET VAL = '2020/01/01 00:00:00' WHERE KEY_ID = 'SYS_NEXT_DAYCLOSE_TM'");

            Assert.Contains(Done, Run(Closed));
            var next = NextTime("SYS_NEXT_DAYCLOSE_TM");
            // The new next time is the following SYS_DAYCLOSE_TM after now, the same rule as
            // Session.GetNextTm, so it lies within one day ahead.
            Assert.InRange(next, DateTime.Now, DateTime.Now.AddDays(1));
            Assert.Equal(new TimeSpan(2, 0, 0), next.TimeOfDay); // SYS_DAYCLOSE_TM

            // With the log cleared and the next time now in the future, a second run starts the
            // task but must not begin another day close.
            File.Delete(LogFile);
            var log = Run(l => false, 5);
            Assert.Contains("日締めタスクを起動しました。", log);
            Assert.DoesNotContain("日締め処理を開始しました。", log);
        }

        [Fact]
        public void FailedDeleteRollsBackAllThreeDeletes()
        {
            // The trigger makes every DELETE on T_LOG raise, after the T_PRINT delete has already
            // reported one row.
            Sql("UPDATE M_SYSTEM SET VAL = '1' WHERE KEY_ID = 'SYS_DAYCLOSE_REQ';"
              + "INSERT INTO T_PRINT VALUES ('P1', 1, 1, '20200101'); INSERT INTO T_ORDER VALUES ('P1'); INSERT INTO T_LOG VALUES ('2020-01-01');"
              + "CREATE OR REPLACE FUNCTION T_LOG_LOCKED() RETURNS TRIGGER LANGUAGE plpgsql AS $$BEGIN RAISE EXCEPTION 'T_LOG is locked'; END$$;"
              + "CREATE TRIGGER T_LOG_LOCKED BEFORE DELETE ON T_LOG EXECUTE FUNCTION T_LOG_LOCKED()");

            var log = Run(Closed);

            Assert.Contains("発行実績削除...完了(1行)", log);
            Assert.Contains("T_LOG is locked", log);
            Assert.DoesNotContain(Done, log);
            // All three tables still hold their row, so the T_PRINT and T_ORDER deletes were
            // rolled back with the failed T_LOG one.
            Assert.Equal("1|1|1", Sql("SELECT (SELECT COUNT(*) FROM T_ORDER) || '|' || (SELECT COUNT(*) FROM T_PRINT) || '|' || (SELECT COUNT(*) FROM T_LOG)"));
        }

        [Fact]
        public void FailedPassAndFailedStartLandInTheExceptionLog()
        {
            var config = Path.Combine(ExeDir, "Config.xml");
            var saved = File.ReadAllText(config);
            Func<string, string> exceptionLog = kind => Path.Combine(LogDir, $"Evrino_Dayclose_{kind}_{DateTime.Now:yyyyMMdd}.log");
            try
            {
                // 失敗した周期の後も、次の周期で処理を続ける
                Sql("INSERT INTO M_LINE (PROC_NO, LINE_NO, SHIP_DATE) VALUES ('01', '01', '20240101');"
                  + "DROP SEQUENCE IF EXISTS M_LINE_TRIES; CREATE SEQUENCE M_LINE_TRIES;"
                  + "CREATE OR REPLACE FUNCTION M_LINE_LOCKED_ONCE() RETURNS TRIGGER LANGUAGE plpgsql AS $$BEGIN IF NEXTVAL('M_LINE_TRIES') = 1 THEN RAISE EXCEPTION 'M_LINE is locked'; END IF; RETURN NEW; END$$;"
                  + "CREATE TRIGGER M_LINE_LOCKED_ONCE BEFORE UPDATE ON M_LINE FOR EACH ROW EXECUTE FUNCTION M_LINE_LOCKED_ONCE()");
                // The sequence lets the trigger fail only when NEXTVAL returns 1, so the first
                // update raises and a later cycle's update succeeds.
                Assert.Contains("出荷日変更", Run(l => l.Contains("出荷日変更"), 15));
                Assert.Contains("M_LINE is locked", File.ReadAllText(exceptionLog("ThreadException")));

                // データベースに繋がらない
                File.Delete(exceptionLog("ThreadException"));
                // Port 1 makes every connection attempt fail, and the failure is expected to
                // surface in the ThreadException log.
                File.WriteAllText(config, saved.Replace("<DbPort>5432</DbPort>", "<DbPort>1</DbPort>"));
                Run(l => File.Exists(exceptionLog("ThreadException")), 30);
                Assert.Contains("Exception while connecting", File.ReadAllText(exceptionLog("ThreadException")));

                // 設定ファイルがなく、ログフォルダもまだない
                File.Delete(config);
                // The error naming Config.xml must reach the UnhandledException log even with the
                // log folder removed.
                Directory.Delete(LogDir, true);
                Run(l => false, 30);
                Assert.Contains("Config.xml", File.ReadAllText(exceptionLog("UnhandledException")));
            }
            finally
            {
                File.WriteAllText(config, saved);
            }
        }

        [Fact]
        public void SortCdUpdateRestoresEachKindThroughTheSsmStandIn()
        {
            var served = Dir("served");
            foreach (var kind in new[] { "MYSQL", "MSSQL64", "MSSQL86", "POCKETSQL", "SQLITE" })
            {
                // Each kind gets a one-row table holding its own name, so the restored contents
                // show which backup went where.
                Sql($"DROP TABLE IF EXISTS M_SORTCD_{kind}; CREATE TABLE M_SORTCD_{kind} (SORT_CD VARCHAR(20)); INSERT INTO M_SORTCD_{kind} VALUES ('{kind}')");
                // The table is named in lower case, as Database.Restore passes it to pg_restore,
                // because unquoted names fold to lower case.
                Tool("pg_dump", "-Fc", "-t", $"m_sortcd_{kind.ToLower()}", "-f", Path.Combine(served, $"SORTCD_{kind}.backup"));
                Sql($"DROP TABLE M_SORTCD_{kind}");
            }
            // Overwriting the SQLite backup with plain text makes only that restore fail.
            File.WriteAllText(Path.Combine(served, "SORTCD_SQLITE.backup"), "corrupt");
            var server = Process.Start(new ProcessStartInfo("python3", $"-m http.server 8000 --bind 127.0.0.1 --directory \"{served}\"") { UseShellExecute = false, RedirectStandardError = true });
            try
            {
                // Waits up to 50 × 200 ms, about ten seconds, for the HTTP server to accept
                // connections.
                for (var i = 0; i < 50 && !Listening(8000); i++) Thread.Sleep(200);
                Sql("UPDATE M_SYSTEM SET VAL = '1' WHERE KEY_ID = 'SYS_DAYCLOSE_REQ'");

                var log = Run(Closed);

                Assert.Contains(Done, log);
                foreach (var label in new[] { "MySQL", "SQL Server(64bit)", "SQL Server(32bit)", "Pocket SQL" })
                {
                    // The text after each label is expected to start with pg_restore output, which
                    // RunTool collects from standard error.
                    Assert.Contains($"{label}更新完了／pg_restore: ", log);
                }
                Assert.Contains("SQLite更新失敗／pg_restore: error: ", log);
                // Only the four good restores recreated their tables, so the union lists exactly
                // those four names in sorted order.
                Assert.Equal("MSSQL64,MSSQL86,MYSQL,POCKETSQL", Sql("SELECT STRING_AGG(SORT_CD, ',' ORDER BY SORT_CD) FROM (SELECT * FROM M_SORTCD_MYSQL UNION ALL SELECT * FROM M_SORTCD_MSSQL64 UNION ALL SELECT * FROM M_SORTCD_MSSQL86 UNION ALL SELECT * FROM M_SORTCD_POCKETSQL) T"));
                // Allows up to 25 × 200 ms, five seconds, for processes by that name to exit
                // before asserting none remain.
                for (var i = 0; i < 25 && Process.GetProcessesByName("socat").Any(); i++) Thread.Sleep(200);
                Assert.Empty(Process.GetProcessesByName("socat"));

                // 同じファイルのままなら更新不要
                File.Delete(LogFile);
                Sql("UPDATE M_SYSTEM SET VAL = '1' WHERE KEY_ID = 'SYS_DAYCLOSE_REQ'");
                // With the served files unchanged, all five kinds report that no update was
                // needed.
                Assert.Equal(5, Regex.Matches(Run(Closed), "更新完了／更新不要").Count);
            }
            finally
            {
                server.Kill();
            }
        }

        private static bool Listening(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        [Fact]
        public void RebootClearsItsRequestAndAsksShutdownOnce()
        {
            var requests = Path.Combine(Dir("log"), "shutdown.log");
            // SHUTDOWN_LOG names the file where each shutdown request is expected to be recorded,
            // one line per request.
            Environment.SetEnvironmentVariable("SHUTDOWN_LOG", requests);
            Sql("UPDATE M_SYSTEM SET VAL = '1' WHERE KEY_ID = 'SYS_REBOOT_REQ'");

            var log = Run(l => false);

            Assert.Contains("再起動要求★☆★", log);
            Assert.Contains("日締めタスクを終了しました。", log);
            // The request ends with /r /t 5, the arguments ExitWindows.Reboot builds for a
            // five-second delay.
            Assert.EndsWith(" /r /t 5", File.ReadAllText(requests).TrimEnd());
            Assert.Equal("SYS_NEXT_REBOOT_TM=,SYS_REBOOT_REQ=0", SystemValues("SYS_NEXT_REBOOT_TM", "SYS_REBOOT_REQ"));

            // 自動再起動：時刻が過ぎていれば再起動し、次回の時刻を入れる
            Sql("UPDATE M_SYSTEM SET VAL = '1' WHERE KEY_ID = 'SYS_AUTO_REBOOT';"
              + "UPDATE M_SYSTEM SET VAL = '2020/01/01 00:00:00' WHERE KEY_ID = 'SYS_NEXT_REBOOT_TM'");
            // A next reboot time long past makes the automatic reboot due at once, and the new
            // time must be the next 03:00 after now.
            Run(l => false);
            var next = NextTime("SYS_NEXT_REBOOT_TM");
            Assert.InRange(next, DateTime.Now, DateTime.Now.AddDays(1));
            Assert.Equal(new TimeSpan(3, 0, 0), next.TimeOfDay); // SYS_REBOOT_TM

            // 時刻前なので再起動しない
            Run(l => false, 5);
            // Two lines in all: the requested reboot and the automatic one, none from this last
            // run.
            Assert.Equal(2, File.ReadAllLines(requests).Length);
        }

        [Fact]
        public void DeleteExpireFolderDeletesOnlyNumericFoldersBeforeTheDate()
        {
            var dir = Dir("data/ym");
            foreach (var name in new[] { "20240229", "20240301", "abc" })
            {
                Directory.CreateDirectory(Path.Combine(dir, name));
            }
            // Logger.Initialize sets the folder Logger.Output writes to, so it must run before
            // code that may log.
            Logger.Initialize();

            using (var form = new FrmMain())
            {
                // The cutoff equals the second folder's name, so the earlier numeric name is
                // deleted, the equal one stays, and abc stays as non-numeric.
                form.DeleteExpireFolder(dir, new DateTime(2024, 3, 1));
            }

            Assert.Equal(new[] { "20240301", "abc" }, Directory.GetDirectories(dir).Select(Path.GetFileName).OrderBy(n => n));
        }
    }
}
