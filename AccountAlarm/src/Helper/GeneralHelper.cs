using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using AccountAlarm.Common.Global;

namespace AccountAlarm.Helper
{
    public static class GeneralHelper
    {
        public static string StripHtml(string input) => HtmlStrip.StripHtml(input);

        /// <summary>
        /// One @, no white space, and a dot in the domain.
        /// </summary>
        public static bool IsValidEmail(string email) => Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        /// <summary>
        /// The access code of an address: six digits taken from its SHA-1, so the same address always gets the
        /// same code.
        /// </summary>
        public static string GetHashCode(string email) => (BitConverter.ToUInt32(Sha1(email), 0) % 1000000).ToString("D6");

        /// <summary>
        /// The password's SHA-1 as upper-case hex.
        /// </summary>
        public static string GetPasswordHash(string password) => BitConverter.ToString(Sha1(password)).Replace("-", "");

        private static byte[] Sha1(string text)
        {
            using (var sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(Encoding.UTF8.GetBytes(text));
            }
        }
    }
}
