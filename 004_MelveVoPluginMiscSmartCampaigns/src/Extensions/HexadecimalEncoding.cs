/*
 * Converts text to and from uppercase hexadecimal using UTF-16 little-endian bytes, so each
 * character becomes four hex digits. For example, "A" becomes "4100" and "4100" becomes "A" again.
 */
using System;
using System.Linq;
using System.Text;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Extensions
{
    public class HexadecimalEncoding
    {
        public static string ToHexString(string str)
        {
            StringBuilder sb = new StringBuilder();

            // A null input makes GetBytes throw.
            byte[] bytes = Encoding.Unicode.GetBytes(str);
            foreach (byte t in bytes)
            {
                sb.Append(t.ToString("X2"));
            }

            return sb.ToString();
        }

        public static string FromHexString(string hexString)
        {
            // An odd-length input drops its last digit. Any non-hex pair makes Convert.ToByte
            // throw.
            byte[] bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }

            return Encoding.Unicode.GetString(bytes);
        }
    }
}
