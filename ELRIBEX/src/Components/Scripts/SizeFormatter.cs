/*
 * Formats a byte count as a value with one decimal place and a unit suffix such as KB or MB.
 */
namespace ELRIBEX.Components.Scripts
{
    using System;

    internal class SizeFormatter
    {
        public static string FormatSize(double bytes)
        {
            var unit = 0;
            decimal number = (decimal)bytes;
            // The value is divided while it rounds to at least 1 unit of the next size up; 1536
            // becomes 1.5 and prints as "1.5KB".
            while (Math.Round(number / 1024) >= 1)
            {
                number = number / 1024;
                unit++;
            }
            return string.Format("{0:n1}{1}", number, suffixes[unit]);
        }

        private static readonly string[] suffixes = { "Bytes", "KB", "MB", "GB", "TB", "PB" };
    }
}
