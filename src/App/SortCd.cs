/*
 * Builds names from a FileDv member: FileDv.MySql gives table M_SORTCD_MYSQL and backup file
 * SORTCD_MYSQL.backup; Database.Restore lower-cases the table name.
 */
namespace App
{
    /// <summary>
    /// ソート表
    /// </summary>
    public static class SortCd
    {
        /// <summary>
        /// リストア先のマスタ名
        /// </summary>
        public static string GetMasterName(FileDv fileDv)
        {
            return $"M_SORTCD_{fileDv.ToString().ToUpper()}";
        }

        /// <summary>
        /// ソート表サーバ上のバックアップファイル名
        /// </summary>
        public static string GetBackupName(FileDv fileDv)
        {
            return $"SORTCD_{fileDv.ToString().ToUpper()}.backup";
        }
    }
}
