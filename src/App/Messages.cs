/*
 * Loads message texts keyed by Id from an XML file into one shared dictionary, taking a relative
 * path from the executable folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace App
{
    /// <summary>
    /// メッセージ（IDと文言）
    /// </summary>
    public class Messages
    {
        private static Messages instance;

        /// <summary>インスタンス</summary>
        public static Messages GetInstance => instance ?? (instance = new Messages());

        private readonly Dictionary<string, string> messages = new Dictionary<string, string>();

        private Messages()
        {
        }

        /// <summary>
        /// メッセージファイル読込（相対パスは実行ファイルのフォルダから）
        /// </summary>
        public void LoadMessages(string path)
        {
            messages.Clear();
            // Each load replaces the earlier contents; for duplicate Ids the last element wins,
            // and a Message without Text stores null.
            foreach (var item in XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path)).Root.Elements("Message"))
            {
                messages[(string)item.Attribute("Id")] = (string)item.Attribute("Text");
            }
        }
    }
}
