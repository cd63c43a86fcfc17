/*
 * Reports whether text contains any CJK unified ideograph, using one compiled regex shared across
 * calls; null or empty text gives false.
 */
using System;
using System.Text.RegularExpressions;

namespace RemotelyOS.Basic.Utils
{
    public static class ChineseHelper
    {
        private static readonly Regex HasChineseRegex = new Regex(@"\p{IsCJKUnifiedIdeographs}", RegexOptions.Compiled);

        public static bool ContainsChinese(String text)
        {
            if (string.IsNullOrEmpty(text)) return false;

            return HasChineseRegex.IsMatch(text);
        }

    }

}
