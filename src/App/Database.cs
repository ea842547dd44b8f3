/*
 * Wraps one shared PostgreSQL connection: commands are built on a lazily opened connection, join
 * the transaction BeginTrans set, and return row counts or filled DataTables. Backup and Restore
 * run pg_dump and pg_restore with the same Config settings and leave the tool output or dump path
 * in Message.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using Npgsql;

namespace App
{
    /// <summary>
    /// データベース（PostgreSQL）
    /// </summary>
    public class Database
    {
        private static Database instance;

        /// <summary>インスタンス</summary>
        public static Database GetInstance => instance ?? (instance = new Database());

        private NpgsqlConnection conn;
        private NpgsqlTransaction tran;

        /// <summary>バックアップ・リストアの結果</summary>
        public string Message { get; private set; }

        private Database()
        {
        }

        #region 接続・トランザクション

        /// <summary>
        /// 接続（開けるまで毎回試す）
        /// </summary>
        private NpgsqlConnection Connection
        {
            get
            {
                // If Open throws, conn stays null, so the next access builds the connection string
                // from Config again and retries; once open, later Config changes are not picked
                // up.
                if (conn == null)
                {
                    var cfg = Config.GetInstance;
                    var connection = new NpgsqlConnection($"Host={cfg.DbHost};Port={cfg.DbPort};Database={cfg.DbName};Username={cfg.DbUser};Password={cfg.DbPassword}");
                    connection.Open();
                    conn = connection;
                }
                return conn;
            }
        }

        /// <summary>
        /// トランザクション開始
        /// </summary>
        public void BeginTrans()
        {
            // Every command created until Commit or RollBack is bound to this transaction through
            // CreateCommand.
            tran = Connection.BeginTransaction();
        }

        /// <summary>
        /// コミット
        /// </summary>
        public void Commit()
        {
            // Requires an earlier BeginTrans, since tran is null otherwise; clearing it afterwards
            // makes later commands run outside any transaction.
            tran.Commit();
            tran = null;
        }

        /// <summary>
        /// ロールバック
        /// </summary>
        public void RollBack()
        {
            tran.Rollback();
            tran = null;
        }

        #endregion

        #region SQL実行

        /// <summary>
        /// 実行（影響行数を返す）
        /// </summary>
        public int Execute(string sql)
        {
            return Execute(new StringBuilder(sql), null);
        }

        /// <summary>
        /// 実行（影響行数を返す）
        /// </summary>
        public int Execute(StringBuilder sql, BindParams prm)
        {
            using (var cmd = CreateCommand(sql, prm))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 検索
        /// </summary>
        /// <param name="isLog">SQLをログに出力するか</param>
        public DataTable ExecuteGetReader(StringBuilder sql, BindParams prm, bool isLog)
        {
            if (isLog)
            {
                // Logged before running, so a failing query still leaves its SQL in the log.
                Logger.Output((int)enumLogLv.INFO, sql.ToString());
            }
            var dt = new DataTable();
            using (var cmd = CreateCommand(sql, prm))
            using (var reader = cmd.ExecuteReader())
            {
                // Load reads every row before the reader and command are disposed, so the table
                // stays usable after the connection moves on.
                dt.Load(reader);
            }
            return dt;
        }

        private NpgsqlCommand CreateCommand(StringBuilder sql, BindParams prm)
        {
            var cmd = new NpgsqlCommand(sql.ToString(), Connection, tran);
            if (prm != null)
            {
                cmd.Parameters.AddRange(prm.Items.ToArray());
            }
            return cmd;
        }

        #endregion

        #region バックアップ・リストア

        /// <summary>
        /// バックアップ（pg_dump -Fc を SysDumpSavePath に日付付きの名前で）
        /// </summary>
        public void Backup()
        {
            var dir = Session.GetInstance.SystemInfo.SysDumpSavePath;
            Directory.CreateDirectory(dir);
            // The file name is DbName, an underscore, the local time as yyyyMMddHHmmss, and .dump.
            var path = Path.Combine(dir, $"{Config.GetInstance.DbName}_{DateTime.Now:yyyyMMddHHmmss}.dump");
            if (RunTool("pg_dump", $"-Fc -f \"{path}\""))
            {
                // Message holds the dump path only on success; on failure it keeps the error text
                // RunTool stored.
                Message = path;
            }
        }

        /// <summary>
        /// リストア（バックアップのテーブル masterName を入れ替える）
        /// </summary>
        /// <returns>true:成功</returns>
        public bool Restore(string backupPath, string masterName)
        {
            // 引用符のない名前はPostgreSQLでは小文字になる
            return RunTool("pg_restore", $"--clean --if-exists --verbose -t {masterName.ToLower()} \"{backupPath}\"");
        }

        /// <summary>
        /// PostgreSQLのクライアントツールを実行し、その出力を Message に残す
        /// </summary>
        /// <returns>true:正常終了</returns>
        private bool RunTool(string fileName, string arguments)
        {
            var cfg = Config.GetInstance;
            // Connection options come first and the tool arguments follow, e.g. pg_restore gets
            // -h, -p, -U, -d, then --clean --if-exists -t and the table name.
            var psi = new ProcessStartInfo(fileName, $"-h {cfg.DbHost} -p {cfg.DbPort} -U {cfg.DbUser} -d {cfg.DbName} {arguments}")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true,
            };
            // The password goes through the PGPASSWORD environment variable that the PostgreSQL
            // client tools read, not the command line.
            psi.EnvironmentVariables["PGPASSWORD"] = cfg.DbPassword;
            using (var proc = Process.Start(psi))
            {
                // Standard error is read to the end before WaitForExit so the tool cannot block on
                // a full pipe; newlines become spaces to keep Message on one log line.
                Message = proc.StandardError.ReadToEnd().Trim().Replace(Environment.NewLine, " ");
                proc.WaitForExit();
                return proc.ExitCode == 0;
            }
        }

        #endregion
    }
}
