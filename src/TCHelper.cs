/*
 * Checks whether an address text can be resolved through DNS, and masks or unmasks strings by XOR
 * with a key built from the two partners' names.
 */
using System;
using System.Net;

namespace TurboCharger
{
    class TCHelper
    {
        /// <summary>
        /// Ellenőrzi, hogy egy IP azonosító helyes-e.
        /// </summary>
        /// <param name="ip">IP azonosító, ali lehet host név</param>
        /// <returns>True: helyes, False: hibás</returns>
        public static bool ValidateIP(string ip)
        {
            try
            {
                if (ip == String.Empty)
                    return false;

                Dns.Resolve(ip.Replace(",", ".").Replace(" ", ""));
            }
            catch
            {
                return false;
            }

            return true;
        }


        public static string Encrypr(Partner target, string data)
        {
            // The receiver's Decrypt builds its own name plus the sender's name, which is the same
            // text as this target name plus own name, so both ends use one key.
            string key = target.Name + TCSettings.Name;

            // The key doubles until it is at least as long as the data, e.g. a 6-character key for
            // 20 characters grows to 12 and then 24.
            for (; key.Length < data.Length; key += key) ;

            string result = String.Empty;

            for (int i = 0; i < data.Length; i++)
            {
                result += EncryptChar(data[i], key[i]);
            }

            return result;
        }

        private static char EncryptChar(char c, char key)
        {
            // XOR with the same key character undoes itself, so Decrypt uses the very same
            // operation.
            uint temp = (uint)c ^ (uint)key;
            return (char)temp;
        }

        private static char Decrypt(char c, char key)
        {
            uint temp = (uint)c ^ (uint)key;
            return (char)temp;
        }

        public static string Decrypt(Partner sender, string data)
        {
            string key = TCSettings.Name + sender.Name;

            for (; key.Length < data.Length; key += key) ;

            string result = String.Empty;

            for (int i = 0; i < data.Length; i++)
            {
                result += Decrypt(data[i], key[i]);
            }

            return result;
        }
    }
}
