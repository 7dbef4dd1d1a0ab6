/// <summary>
/// Deciphers a byte array in place and returns that same array, mixing a key-seeded generator with
/// feedback from each previous input byte. It reads key[0] to key[2], so the key needs at least
/// three bytes.
/// </summary>
internal static class PayloadCipher
{
  public static byte[] XorDecrypt(byte[] key, byte[] data)
  {
    byte num1 = key[1];
    int length = data.Length;
    byte num2 = (byte) ((uint) length + 11U ^ (uint) num1 + 7U);
    uint num3 = ((uint) key[0] | (uint) key[2] << 8) + ((uint) num2 << 3);
    ushort num4 = 0;
    for (int index = 0; index < length; ++index)
    {
      // A generator step happens on each even index and yields 16 bits. The even byte uses the low
      // 8 of them and the odd byte the next 8, so bytes 0 and 1 share one step and bytes 2 and 3
      // share the next.
      if (((uint) index & 1U) == 0U)
      {
        num3 = num3 * 214013U + 2531011U;
        num4 = (ushort) (num3 >> 16);
      }
      byte num5 = (byte) ((uint) num4 & (uint) byte.MaxValue);
      num4 >>= 8;
      byte num6 = data[index];
      data[index] = (byte) ((uint) num6 ^ (uint) num1 ^ (uint) num2 + 3U ^ (uint) num5);
      num2 = num6;
    }
    return data;
  }
}
