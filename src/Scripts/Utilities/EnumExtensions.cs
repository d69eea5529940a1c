/*
 * Returns the [Description] text of an enum value, or its ToString() name when there is none.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace BraviLor.Scripts.Utilities
{
    internal static class EnumExtensions
    {
        public static string GetDescription(this Enum value)
        {
            // Combined flags and undefined values have no matching field, so the name is returned.
            var field = value.GetType().GetField(value.ToString());
            var attributes = (DescriptionAttribute[])field?.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes?.FirstOrDefault()?.Description ?? value.ToString();
        }
    }
}
