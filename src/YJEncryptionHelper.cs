/// <summary>
/// Inverts every bit of the first and last bytes in place, so calling it again restores them; an
/// empty array returns unchanged.
/// </summary>
public static class YJEncryptionHelper
{
    public static void EnDecrypt(ref byte[] data)
    {
        if (data.Length == 0)
        {
            return;
        }

        // first byte.
        var wordByte = data[0];
        data[0] = (byte)~wordByte;

        // last byte
        wordByte = data[data.Length - 1];
        data[data.Length - 1] = (byte)~wordByte;
    }
}
