/*
 * Keeps the program's SystemInfo, reloaded from every row of M_SYSTEM by GetSystemData, and
 * derives the next day-close and reboot times from the HH:mm values it holds.
 */
using System;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace App
{
    /// <summary>
    /// セッション
    /// </summary>
    public class Session
    {
        private static Session instance;

        /// <summary>インスタンス</summary>
        public static Session GetInstance => instance ?? (instance = new Session());

        /// <summary>システム情報</summary>
        public SystemInfo SystemInfo { get; private set; } = new SystemInfo();

        private Session()
        {
        }

        /// <summary>
        /// システム情報取得（M_SYSTEM 全行）
        /// </summary>
        /// <param name="isLog">値をログに出力するか</param>
        public void GetSystemData(bool isLog)
        {
            var sql = new StringBuilder();
            sql.Append("SELECT KEY_ID, VAL FROM M_SYSTEM");

            // Rows fill a fresh object that replaces SystemInfo only after all rows are read, so a
            // failing query leaves the previous values in place.
            var info = new SystemInfo();
            foreach (DataRow row in Database.GetInstance.ExecuteGetReader(sql, null, isLog).Rows)
            {
                var keyId = row["KEY_ID"].ToString().Trim();
                // A NULL VAL becomes an empty string, which an int property then stores as 0
                // through Util.GetInt.
                var val = row["VAL"] == DBNull.Value ? "" : row["VAL"].ToString();
                // SYS_DAYCLOSE_REQ → SysDaycloseReq（大文字小文字は区別しない）
                var prop = typeof(SystemInfo).GetProperty(keyId.Replace("_", ""), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                // Keys with no matching property are skipped but still logged.
                if (prop != null)
                {
                    prop.SetValue(info, prop.PropertyType == typeof(int) ? (object)Util.GetInt(val) : val);
                }
                if (isLog)
                {
                    Logger.Output((int)enumLogLv.INFO, $"{keyId}={val}");
                }
            }
            SystemInfo = info;
        }

        /// <summary>
        /// 次回日締め日時
        /// </summary>
        public DateTime GetNextDaycloseTm()
        {
            return GetNextTm(SystemInfo.SysDaycloseTm);
        }

        /// <summary>
        /// 次回再起動日時
        /// </summary>
        public DateTime GetNextRebootTm()
        {
            return GetNextTm(SystemInfo.SysRebootTm);
        }

        /// <summary>
        /// 現在より後で最初に時刻（HH:mm）となる日時
        /// </summary>
        private DateTime GetNextTm(string time)
        {
            // ParseExact throws FormatException when the time is null or not HH:mm. Example: 02:00
            // checked at 01:30 gives today 02:00; at 02:00 or later it gives tomorrow 02:00, since
            // an equal time is not later than now.
            var next = DateTime.Today.Add(DateTime.ParseExact(time, "HH:mm", CultureInfo.InvariantCulture).TimeOfDay);
            return next > DateTime.Now ? next : next.AddDays(1);
        }
    }
}
