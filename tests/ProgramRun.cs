/*
 * Base class for tests that run the day-close executable as a separate process against a
 * PostgreSQL test database. Each test instance rebuilds the schema, sets one system flag and
 * removes the folders next to the executable. Tests then seed data through Sql and call Run, which
 * waits on today's log file. The paths are static and shared, which is why the assembly attribute
 * turns off parallel test runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
    /// <summary>
    /// 日締めタスクを実行ファイルのまま動かすテストの土台（DBは毎回 db/schema.sql から作り直す）
    /// </summary>
    public abstract class ProgramRun
    {
        /// <summary>
        /// FindRoot walks up the parent folders from the test binary folder to the first one that
        /// holds db/schema.sql.
        /// </summary>
        protected static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        protected static readonly string ExeDir = Path.Combine(Root, "src", "bin", "Debug", "net48");
        protected static readonly string LogDir = Dir("log");
        /// <summary>
        /// Built again on each access, because the file name carries the current date.
        /// </summary>
        protected static string LogFile => Path.Combine(LogDir, $"Evrino_Dayclose_{DateTime.Now:yyyyMMdd}.log");

        protected ProgramRun()
        {
            Tool("psql", "-q", "-v", "ON_ERROR_STOP=1", "-f", Path.Combine(Root, "db", "schema.sql"));
            Sql("UPDATE M_SYSTEM SET VAL = '1' WHERE KEY_ID = 'SYS_CLOSE_CY'");
            foreach (var name in new[] { "log", "dump", "data", "sortcd", "served" })
            {
                // Dir creates the folder and this removes it, so the folders are absent when a
                // test starts.
                Directory.Delete(Dir(name), true);
            }
        }

        private static string FindRoot(string dir)
        {
            // The trailing separator is trimmed because GetDirectoryName of "a/b/" returns "a/b",
            // which would never move upward.
            return File.Exists(Path.Combine(dir, "db", "schema.sql")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
        }

        /// <summary>実行ファイルのフォルダと並ぶフォルダ（作って返す）</summary>
        protected static string Dir(string name)
        {
            // For example, "log" resolves to Root/src/bin/Debug/log.
            var path = Path.GetFullPath(Path.Combine(ExeDir, "..", name));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Day(0) is today as yyyyMMdd and Day(-1) is yesterday.
        /// </summary>
        protected static string Day(int days) => DateTime.Today.AddDays(days).ToString("yyyyMMdd");

        /// <summary>
        /// Returns an empty string until the program writes its first log line.
        /// </summary>
        protected static string Log => File.Exists(LogFile) ? File.ReadAllText(LogFile) : "";

        /// <summary>
        /// -tA prints rows without headers or padding, so a single value comes back bare.
        /// </summary>
        protected static string Sql(string sql) => Tool("psql", "-tA", "-v", "ON_ERROR_STOP=1", "-c", sql);

        /// <summary>
        /// PostgreSQLのクライアントツールをテストDBに対して実行し、標準出力を返す
        /// </summary>
        protected static string Tool(string fileName, params string[] args)
        {
            var psi = new ProcessStartInfo(fileName, "-h localhost -U dayclose -d dayclose " + string.Join(" ", args.Select(a => "\"" + a.Replace("\"", "\\\"") + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["PGPASSWORD"] = "dayclose";
            psi.EnvironmentVariables["PGOPTIONS"] = "-c client_min_messages=warning";
            using (var proc = Process.Start(psi))
            {
                // Stderr is read asynchronously while stdout is drained, so a full pipe cannot
                // block the child process.
                var err = proc.StandardError.ReadToEndAsync();
                var output = proc.StandardOutput.ReadToEnd().Trim();
                proc.WaitForExit();
                if (proc.ExitCode != 0) throw new Exception($"{fileName}: {err.Result}");
                return output;
            }
        }

        /// <summary>
        /// README の起動と同じく実行し、終了するか until が成り立つか seconds 秒経つまで待ってログを返す
        /// </summary>
        protected static string Run(Func<string, bool> until, int seconds = 60)
        {
            var psi = new ProcessStartInfo("mono", "Evrino.Dayclose.exe") { WorkingDirectory = ExeDir, UseShellExecute = false };
            // Putting the stubs folder first on PATH makes its commands shadow the real ones.
            psi.EnvironmentVariables["PATH"] = Path.Combine(Root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var proc = Process.Start(psi))
            {
                var end = DateTime.Now.AddSeconds(seconds);
                while (!proc.HasExited && !until(Log) && DateTime.Now < end)
                {
                    Thread.Sleep(200);
                }
                // A process still running after the wait is killed and waited on, so the log is
                // complete before it is read.
                if (!proc.HasExited)
                {
                    proc.Kill();
                    proc.WaitForExit();
                }
            }
            return Log;
        }
    }
}
