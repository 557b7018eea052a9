/*
 * Marks enum fields with a query format string and its placeholder count. GetAttribute reads that
 * attribute back from an enum value by reflecting on the member the value names.
 */
using System;
using System.Linq;
using System.Reflection;

namespace SelriVio.Core
{
    /// <summary>
    /// Query template of a BoosterApiCommand and the number of its placeholders.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class BoosterApiCommandAttribute : Attribute
    {
        public BoosterApiCommandAttribute(string formatString, int paramCount)
        {
            FormatString = formatString;
            ParamCount = paramCount;
        }

        public string FormatString { get; }
        public int ParamCount { get; }
    }

    public static class EnumExtension
    {
        public static T GetAttribute<T>(this Enum value) where T : Attribute
        {
            // ToString gives a member name only for a defined value; an undefined or combined
            // value matches no field and gives null, as does a member without the attribute.
            return value.GetType().GetField(value.ToString())?.GetCustomAttributes<T>(false).FirstOrDefault();
        }
    }
}
