/*
 * Holds database and log settings read from an XML file and shares them through one static
 * instance; LoadSettings fills that instance from the file, and GetXml turns the current values
 * back into XML text.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace App
{
    /// <summary>
    /// 設定（設定ファイルのXML）
    /// </summary>
    public class Config
    {
        private static Config instance;

        /// <summary>インスタンス</summary>
        public static Config GetInstance => instance ?? (instance = new Config());

        /// <summary>T_LOGの保存日数</summary>
        public int LogSaveDays { get; set; }

        /// <summary>DBホスト</summary>
        public string DbHost { get; set; }

        /// <summary>DBポート</summary>
        public int DbPort { get; set; }

        /// <summary>DB名</summary>
        public string DbName { get; set; }

        /// <summary>DBユーザ</summary>
        public string DbUser { get; set; }

        /// <summary>DBパスワード</summary>
        public string DbPassword { get; set; }

        /// <summary>
        /// 設定ファイル読込（相対パスは実行ファイルのフォルダから）
        /// </summary>
        public void LoadSettings(string path)
        {
            // Path.Combine keeps an absolute path unchanged and roots a relative one at the
            // executable folder.
            using (var sr = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path)))
            {
                // The result replaces the static instance rather than this object, so callers must
                // read GetInstance again after loading to see the new values.
                instance = (Config)new XmlSerializer(typeof(Config)).Deserialize(sr);
            }
        }

        /// <summary>
        /// 設定値をXMLで取得
        /// </summary>
        public string GetXml()
        {
            using (var sw = new StringWriter())
            {
                // Every public property is written, DbPassword included.
                new XmlSerializer(typeof(Config)).Serialize(sw, this);
                return sw.ToString();
            }
        }
    }
}
