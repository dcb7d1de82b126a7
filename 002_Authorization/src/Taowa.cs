/*
 * Wraps text in a reversible encoding for the license traffic, stamped with the current UTC
 * minute. Decrypt rejects text whose stamp is too old, so Encrypt and Decrypt only work as a pair.
 */
using System;
using System.Text;

namespace Authorization
{
    public class Taowa
    {
        /// <description>
        /// * 加密
        /// </description>
        public static string Encrypt(string data)
        {
            // Base64 and binary text are applied twice, then the two-digit UTC minute is appended
            // before a last StringToBinary, so Decrypt finds the stamp in the final two
            // characters.
            return BackStage.StringToBinary(Convert.ToBase64String(Encoding.UTF8.GetBytes(BackStage.StringToBinary(Convert.ToBase64String(Encoding.UTF8.GetBytes(data))))) + DateTime.UtcNow.Minute.ToString().PadLeft(2, '0'));
        }

        /// <description>
        /// * 解密
        /// </description>
        public static string Decrypt(string data)
        {
            data = BackStage.BinaryToString(data);
            string buffer = data.Substring(0, data.Length - 2);
            int encrypToDateTime = Convert.ToInt32(data.Substring(data.Length - 2, 2));
            DateTime dateTime1 = new DateTime(1, 1, 1, 0, encrypToDateTime, 0);
            DateTime dateTime2 = new DateTime(1, 1, 1, 0, DateTime.UtcNow.Minute, 0);
            // A stamp of 14 with the current minute at 15 gives 1 and passes; at 16 it gives 2,
            // and the result is "OverTime" instead of the text.
            if ((dateTime2 - dateTime1).TotalMinutes > 1) return "OverTime";
            buffer = Encoding.UTF8.GetString(Convert.FromBase64String(BackStage.BinaryToString(Encoding.UTF8.GetString(Convert.FromBase64String(buffer)))));
            return buffer;
        }

    }
}
