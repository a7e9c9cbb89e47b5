/*
 * Converts between strings, ints and the byte arrays of net messages; IntToBytes reverses its
 * bytes on a big-endian machine, so on any machine it writes the order BytesToInt reads.
 */
using System;
using System.Text;

/// <summary>
/// Byte helpers for the net messages: UTF-8 text, the 4-byte length header (little-endian) and
/// concatenation.
/// </summary>
public static class YJStringHelper
{
    public static byte[] StringToBytes(string str)
    {
        return Encoding.UTF8.GetBytes(str);
    }

    public static string BytesToString(byte[] bytes, int offset, int count)
    {
        return Encoding.UTF8.GetString(bytes, offset, count);
    }

    public static byte[] IntToBytes(int value)
    {
        byte[] bytes = BitConverter.GetBytes(value);
        if (!BitConverter.IsLittleEndian)
        {
            Array.Reverse(bytes);
        }
        return bytes;
    }

    public static int BytesToInt(byte[] bytes, int offset)
    {
        // Bytes 16, 1, 0, 0 give 16 + 1 × 256 = 272.
        return bytes[offset] | bytes[offset + 1] << 8 | bytes[offset + 2] << 16 | bytes[offset + 3] << 24;
    }

    public static byte[] ConcatByteArray(byte[] first, byte[] second)
    {
        byte[] result = new byte[first.Length + second.Length];
        Buffer.BlockCopy(first, 0, result, 0, first.Length);
        Buffer.BlockCopy(second, 0, result, first.Length, second.Length);
        return result;
    }
}
