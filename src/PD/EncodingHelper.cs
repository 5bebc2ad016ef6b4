using System;
using System.Globalization;
using System.Text;

namespace Communications.PD
{
    /// <summary>
    /// Text conversions of the operator interface replies.
    /// </summary>
    internal static class EncodingHelper
    {
        public static Encoding ASCII
        {
            get { return Encoding.ASCII; }
        }

        public static Encoding Default
        {
            get { return Encoding.UTF8; }
        }

        /// <summary>
        /// Formats a version "AABBCCDD" as "AA.BB.CC.DD" (a version already dotted is kept).
        /// </summary>
        public static string GetFormatVersionAABBCCDD(string version)
        {
            if (string.IsNullOrEmpty(version) || version.Contains("."))
            {
                return version;
            }

            StringBuilder result = new StringBuilder();
            for (int i = 0; i < version.Length; i += 2)
            {
                if (i > 0)
                {
                    result.Append('.');
                }
                result.Append(version, i, Math.Min(2, version.Length - i));
            }
            return result.ToString();
        }

        /// <summary>
        /// Converts hex text ("4142") to bytes.
        /// </summary>
        public static byte[] ConvertHexStringToByteArray(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber);
            }
            return bytes;
        }

        /// <summary>
        /// Converts bytes to text, up to the first NUL.
        /// </summary>
        public static string ConvertByteArrayToString(byte[] bytes)
        {
            int length = Array.IndexOf(bytes, (byte)0);
            return Default.GetString(bytes, 0, length < 0 ? bytes.Length : length);
        }
    }
}
