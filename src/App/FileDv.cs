/*
 * Sort-table file kinds: each Enum label is the display name, and SortCd upper-cases the member
 * name into table and file names.
 */
namespace App
{
    /// <summary>
    /// ソート表ファイル区分
    /// </summary>
    public enum FileDv
    {
        [Enum("MySQL")]
        MySql,
        [Enum("SQL Server(64bit)")]
        MsSql64,
        [Enum("SQL Server(32bit)")]
        MsSql86,
        [Enum("Pocket SQL")]
        PocketSql,
        [Enum("SQLite")]
        Sqlite,
    }
}
