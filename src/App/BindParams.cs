/*
 * Collects Npgsql parameters that Database.CreateCommand attaches to a command; Clear empties the
 * list so one object can be reused between statements.
 */
using System.Collections.Generic;
using Npgsql;
using NpgsqlTypes;

namespace App
{
    /// <summary>
    /// バインドパラメータ（SQL の :name に対応）
    /// </summary>
    public class BindParams
    {
        /// <summary>パラメータ</summary>
        public List<NpgsqlParameter> Items { get; } = new List<NpgsqlParameter>();

        /// <summary>
        /// クリア
        /// </summary>
        public void Clear()
        {
            Items.Clear();
        }

        /// <summary>
        /// 追加
        /// </summary>
        public void Append(string name, DbParameterType type, object value)
        {
            // Only Char maps to NpgsqlDbType.Char; any other value, nVarChar included, becomes
            // Varchar.
            Items.Add(new NpgsqlParameter(name, type == DbParameterType.Char ? NpgsqlDbType.Char : NpgsqlDbType.Varchar) { Value = value });
        }
    }
}
