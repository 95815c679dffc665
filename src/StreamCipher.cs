/// <summary>
/// Transforms data in place with a keystream from a linear congruential generator seeded from key
/// bytes 0 and 2, the length and key byte 1; each 16-bit step serves two bytes, and each output
/// also mixes in the previous input byte.
/// </summary>
internal static class StreamCipher
{
    public static byte[] XorStream(byte[] key, byte[] data)
    {
        var prev = key[1];
        var count = data.Length;
        var state = (byte)(count + 11 ^ prev + 7);
        var seed = (key[0]
                     | (uint)key[2] << 8)
                    + ((uint)state << 3);

        ushort r = 0;
        for (var i = 0; i < count; ++i)
        {
            if ((i & 1) == 0)
            {
                seed = seed * 214013 + 2531011;
                r = (ushort)(seed >> 16);
            }
            var r2 = (byte)r;
            r >>= 8;

            var dec = data[i];
            data[i] = (byte)(dec ^ prev ^ state + 3 ^ r2);
            state = dec;
        }
        return data;
    }
}
