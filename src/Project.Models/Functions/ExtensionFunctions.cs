using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Project.Models.Functions
{
    public static class ExtensionFunctions
    {
        private static readonly string[] units = { "Zero", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen" };
        private static readonly string[] tens = { "Zero", "Ten", "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety" };

        public static string ToBase64(this string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string ToBase64ToString(this string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        /// <summary>
        /// Words of a number in the international system, ending with a space ("One Thousand Two Hundred ")
        /// </summary>
        public static string NumberToWords(this int number)
        {
            // Example: 1200 gives "One Thousand Two Hundred ".
            return ToWords(number, new long[] { 1000000000, 1000000, 1000, 100 }, new[] { "Billion", "Million", "Thousand", "Hundred" });
        }

        /// <summary>
        /// Words of a number in the Indian system (crore, lakh), ending with a space
        /// </summary>
        public static string ConvertNumbertoWords(long number)
        {
            // Example: 12345678 gives "One Crore Twenty Three Lakh Forty Five Thousand Six Hundred
            // Seventy Eight ".
            return ToWords(number, new long[] { 10000000, 100000, 1000, 100 }, new[] { "Crore", "Lakh", "Thousand", "Hundred" });
        }

        /// <summary>
        /// The word of a single number, without a trailing space ("Three")
        /// </summary>
        public static string ConvertSingleNumberToWords(this int number)
        {
            return NumberToWords(number).Trim();
        }

        public static string RemoveSpecialCharacters(this string str)
        {
            // Null gives an empty string. Letters, digits, underscore, dot and space are kept.
            return Regex.Replace(str ?? "", "[^a-zA-Z0-9_. ]+", "");
        }

        private static string ToWords(long number, long[] scales, string[] names)
        {
            // Only the outer call can see zero, because the recursion runs only for counts above
            // zero.
            if (number == 0)
                return "Zero ";
            if (number < 0)
                return "Minus " + ToWords(-number, scales, names);
            string words = "";
            for (int i = 0; i < scales.Length; i++)
            {
                if (number / scales[i] > 0)
                {
                    // The count over a scale is spelled with the same scales, so 10^12 gives "One
                    // Thousand Billion".
                    words += ToWords(number / scales[i], scales, names) + names[i] + " ";
                    number %= scales[i];
                }
            }
            // The last scale is 100, so number is now below 100 and fits an int.
            return words + BelowHundred((int)number);
        }

        private static string BelowHundred(int number)
        {
            if (number == 0)
                return "";
            if (number < 20)
                return units[number] + " ";
            return tens[number / 10] + " " + (number % 10 > 0 ? units[number % 10] + " " : "");
        }
    }
}
