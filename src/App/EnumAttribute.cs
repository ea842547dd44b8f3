/*
 * Attaches a display label to enum fields; GetAttr finds the field named by the value's ToString
 * and returns its label, or null when that field has no EnumAttribute.
 */
using System;

namespace App
{
    /// <summary>
    /// 列挙値の表示名
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumAttribute : Attribute
    {
        /// <summary>表示名</summary>
        public string Label { get; }

        public EnumAttribute(string label)
        {
            Label = label;
        }

        /// <summary>
        /// 列挙値の表示名を取得
        /// </summary>
        public static string GetAttr(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return ((EnumAttribute)GetCustomAttribute(field, typeof(EnumAttribute)))?.Label;
        }
    }
}
