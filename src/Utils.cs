/*
 * Converts between byte arrays and uppercase hex text separated by spaces. Null or empty input
 * gives an empty result in both directions.
 */
using System;
using System.Text;

namespace VelmeTo;

public class Utils
{
    public static string BytesToHex(byte[] bytes)
    {
        if (bytes == null || bytes.Length == 0)
            return string.Empty;

        // Esempio: "3A 1F 00"
        StringBuilder sb = new StringBuilder(bytes.Length * 3 - 1);
        for (int i = 0; i < bytes.Length; i++)
        {
            if (i > 0)
                sb.Append(' ');
            sb.Append(bytes[i].ToString("X2")); // es. "3A"
        }
        return sb.ToString();
    }

    public static byte[] HexToBytes(string hexString)
    {
        if (hexString == null || hexString.Length == 0)
            return Array.Empty<byte>();

        // Suddividi per spazi
        string[] parts = hexString.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        byte[] result = new byte[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            // Each token is parsed as base 16 and repeated spaces are dropped, so "3a  1f" gives
            // 0x3A, 0x1F. A token above FF, or one with non-hex characters, makes Convert.ToByte
            // throw.
            result[i] = Convert.ToByte(parts[i], 16);
        }
        return result;
    }
}
