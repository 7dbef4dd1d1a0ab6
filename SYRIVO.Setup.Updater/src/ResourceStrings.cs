/*
 * Looks up strings, stored enciphered in an embedded resource, by numeric id. ResolveString runs
 * under a lock on the cache and returns cached text when it has it. On first use it opens the
 * resource, reads its key header, and derives a key from seedAdjust, IntegrityChecker and a
 * generated sequence. It then seeks to an offset computed from the id, deciphers the entry with
 * PayloadCipher and the public key token, optionally decompresses it, and caches the result. The
 * static constructor classifies the code that first touched the type, and that classification
 * later decides whether decoding proceeds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

internal static partial class ResourceStrings
{
    /// <summary>
    /// checkState collects values from the caller checks, and ResolveString compares it with fixed
    /// numbers before decoding normally. resolvedKey keeps the derived key while the reader is
    /// open.
    /// </summary>
    private static int checkState;
    private static int seedAdjust;
    private static int resolvedKey;
    private static ResourceStrings.StringCache cache;
    private static short fixedKeyLength;
    private static ResourceStrings.ProtectionFlags protection;
    private static byte[] sharedKey;
    private static byte[] publicKeyToken;
    private static ResourceStrings.ResourceReader reader;

[MethodImpl(MethodImplOptions.NoInlining)]
static ResourceStrings()
{
  int depth;
  MethodBase method;
  Type type;
  StackFrame frame;
  ResourceStrings.cache = new ResourceStrings.StringCache(5);
  depth = 1;
  // Skipping one frame drops the constructor itself, so frame 0 is whatever triggered type
  // initialization.
  StackTrace trace = new StackTrace(depth, false);
  depth--;
  frame = trace.GetFrame(depth);
  int seed = -1975192308;
  method = frame == null ? null : frame.GetMethod();
  if (frame != null)
  {
    seed ^= 314179584;
  }
  type = method == null ? null : method.DeclaringType;
  // Exactly one branch sets a protection flag. Only TrustedCaller, set when the frame belongs to
  // this assembly, lets ResolveString decode text later.
  if (type == typeof (RuntimeMethodHandle))
  {
    seed ^= 807 + depth;
    ResourceStrings.protection = ResourceStrings.ProtectionFlags.RuntimeCaller | ResourceStrings.protection;
  }
  else if (type == null)
  {
    seed ^= 37046;
    ResourceStrings.protection = ResourceStrings.ProtectionFlags.NoCaller | ResourceStrings.protection;
  }
  else if (type.Assembly != typeof (ResourceStrings).Assembly)
  {
    ResourceStrings.protection |= ResourceStrings.ProtectionFlags.ForeignCaller;
    seed ^= 724202217;
  }
  else
  {
    ResourceStrings.protection |= ResourceStrings.ProtectionFlags.TrustedCaller;
    seed ^= 24036 - depth;
  }
  ResourceStrings.seedAdjust = seed + ResourceStrings.seedAdjust;
}

/// <summary>
/// Expands an LZ-style stream into target until target is full. A flag byte is read before every
/// eight items, and its bits are used low bit first. A clear bit copies one literal byte. A set bit
/// reads two bytes giving length (b0 &gt;&gt; 2) + 3 and distance ((b0 &lt;&lt; 8) | b1) &amp;
/// 1023; for b0 0x09 and b1 0x04 that copies 5 bytes from 260 back.
/// </summary>
private static void Decompress(byte[] source, int offset, byte[] target)
{
  int num1 = 0;
  int num2 = 0;
  int num3 = 128;
  int length = target.Length;
  while (num1 < length)
  {
    if ((num3 = num3 << 1) == 256)
    {
      num3 = 1;
      num2 = (int) source[offset++];
    }
    if ((num2 & num3) != 0)
    {
      int num4 = ((int) source[offset] >> 2) + 3;
      int index = (((int) source[offset] << 8 | (int) source[offset + 1]) & 1023);
      offset += 2;
      int num5 = num1 - index;
      // A distance reaching before the start of target ends decoding early and leaves the
      // remaining bytes zero.
      if (num5 < 0)
        break;
      // Copying one byte at a time lets the source overlap the bytes being written, so a distance
      // of 1 repeats the last byte for the whole length.
      while ((num4 = num4 - 1) >= 0 && num1 < length)
        target[num1++] = target[num5++];
    }
    else
      target[num1++] = source[offset++];
  }
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal static string ResolveString(int id)
{
  ResourceStrings.StringCache lockObject = ResourceStrings.cache;
  Monitor.Enter((object) lockObject);
  try
  {
    int key;
    byte[] entryKey;
    int header;
    while (true)
    {
      // The loop repeats only after a redirect entry replaces id, so the final text is cached
      // under the target id.
      string cached = ResourceStrings.cache.Find(id);
      if (cached != null)
        return cached;
      // A null reader means first use, or that the reader was released after five cached strings;
      // either way this branch rebuilds it.
      if (ResourceStrings.reader == null)
      {
        Assembly executingAssembly = Assembly.GetExecutingAssembly();
        ResourceStrings.checkState |= 1610370;
        StringBuilder nameBuilder = new StringBuilder();
        int chars = 537337857;
        nameBuilder.Append((char) (chars >> 16)).Append((char) chars);
        chars = 536944640;
        nameBuilder.Append((char) chars).Append((char) (chars >> 16));
        chars = 536879106;
        nameBuilder.Append((char) chars).Append((char) (chars >> 16));
        chars = 537403393;
        nameBuilder.Append((char) chars).Append((char) (chars >> 16));
        chars = 537468930;
        nameBuilder.Append((char) chars).Append((char) (chars >> 16));
        chars = 537468931;
        nameBuilder.Append((char) chars).Append((char) (chars >> 16));
        // The resource name is assembled from character pairs packed into ints. A missing resource
        // gives a null stream, and the reads that follow then fail.
        Stream resourceStream = executingAssembly.GetManifestResourceStream(nameBuilder.ToString());
        int depth = 1;
        StackTrace trace = new StackTrace(depth, false);
        ResourceStrings.checkState ^= 6470 | depth;
        depth--;
        StackFrame frame = trace.GetFrame(depth);
        MethodBase method = frame == null ? null : frame.GetMethod();
        ResourceStrings.checkState ^= depth + 128;
        Type callerType = method == null ? null : method.DeclaringType;
        if (frame == null)
          ResourceStrings.checkState ^= 219315;
        bool suspicious = callerType == typeof (RuntimeMethodHandle);
        ResourceStrings.checkState ^= 160;
        if (!suspicious)
        {
          suspicious = callerType == null;
          if (suspicious)
            ResourceStrings.checkState ^= 219283;
        }
        if (suspicious == (trace != null))
          ResourceStrings.checkState = 32 ^ ResourceStrings.checkState;
        ResourceStrings.checkState ^= 6502 | 1 + depth;
        ResourceStrings.reader = new ResourceStrings.ResourceReader(resourceStream);
        // In the header, a nonzero length means one shared key serves all entries. Zero means a
        // fixed per-entry key length follows, and a value of -1 there makes each entry carry its
        // own length.
        short sharedKeyLength = (short) (ResourceStrings.reader.ReadInt16() ^ -19973);
        if (sharedKeyLength == 0)
          ResourceStrings.fixedKeyLength = (short) (ResourceStrings.reader.ReadInt16() ^ 31671);
        else
          ResourceStrings.sharedKey = ResourceStrings.reader.ReadBytes((int) sharedKeyLength);
        AssemblyName assemblyName;
        try
        {
          assemblyName = executingAssembly.GetName();
        }
        catch
        {
          assemblyName = new AssemblyName(executingAssembly.FullName);
        }
        ResourceStrings.publicKeyToken = assemblyName.GetPublicKeyToken();
        if (ResourceStrings.publicKeyToken != null && ResourceStrings.publicKeyToken.Length == 0)
          ResourceStrings.publicKeyToken = (byte[]) null;
        // seedAdjust is consumed here and zeroed, so only the first key build includes the seed
        // set by the constructor.
        key = ResourceStrings.seedAdjust;
        ResourceStrings.seedAdjust = 0;
        long integrityToken = IntegrityChecker.GetIntegrityToken();
        key ^= (int) integrityToken;
        key ^= 2018145780;
        int mixed = key;
        int step = 117;
        GeneratedIterators.SequenceIteratorA sequence = new GeneratedIterators.SequenceIteratorA(-2);
        sequence.seedValue = mixed;
        // Each value from the sequence is folded into mixed while step shrinks by the upper bits
        // of mixed. Cleanup runs in finally even if MoveNext throws.
        ITypedIterator<int> iterator = ((SequenceBase<int>) sequence).GetIterator();
        try
        {
          while (((IIterator) iterator).MoveNext())
          {
            int value = iterator.GetCurrent();
            mixed ^= value - step;
            step -= mixed + 3 >> 8;
          }
        }
        finally
        {
          if (iterator != null)
            iterator.Cleanup();
        }
        int scrambled = 5293 * mixed % 27741677;
        key ^= -1732327528;
        key += scrambled - 527573115 ^ 625200641;
        ResourceStrings.checkState = ResourceStrings.checkState & 268435314 ^ 6788;
        ResourceStrings.resolvedKey = key;
        // Any caller classification other than TrustedCaller forces the sentinel checkState, which
        // makes every later lookup return a fixed placeholder.
        if ((ResourceStrings.protection & ResourceStrings.ProtectionFlags.TrustedCaller) == 0)
          ResourceStrings.checkState = 43962;
      }
      else
        key = ResourceStrings.resolvedKey;
      if (ResourceStrings.checkState == 43962)
        return new string(new char[] { (char) 88, '0', (char) 88 });
      // The id, the key and two constants XOR to the entry's byte offset, so a different key seeks
      // to an unrelated position.
      int position = id ^ -1940664725 ^ key;
      position ^= 2054769830;
      ResourceStrings.reader.GetStream().Position = position;
      if (ResourceStrings.sharedKey != null)
      {
        entryKey = ResourceStrings.sharedKey;
      }
      else
      {
        short keyLength;
        if (ResourceStrings.fixedKeyLength == -1)
          keyLength = (short) (ResourceStrings.reader.ReadInt16() ^ 16758 ^ position);
        else
          keyLength = ResourceStrings.fixedKeyLength;
        if (keyLength == 0)
        {
          entryKey = (byte[]) null;
        }
        else
        {
          entryKey = ResourceStrings.reader.ReadBytes((int) keyLength);
          // Per-entry key bytes are XORed with resolvedKey, cycling through its bytes low byte
          // first; index 0 uses bits 0-7 and index 5 uses bits 8-15.
          for (int index = 0; index != entryKey.Length; ++index)
            entryKey[index] ^= (byte) (ResourceStrings.resolvedKey >> ((index & 3) << 3));
        }
      }
      header = ResourceStrings.reader.ReadInt32() ^ position ^ 1690907841 ^ key;
      // A header of -2 marks a redirect. The four following bytes, ordered 1, 3, 0, 2 from high to
      // low, give the new id after an XOR with the negated key mix.
      if (header != -2)
        break;
      byte[] redirect = ResourceStrings.reader.ReadBytes(4);
      id = 1690907841 ^ key;
      id = ((int) redirect[2] | (int) redirect[3] << 16 | (int) redirect[0] << 8 | (int) redirect[1] << 24) ^ -id;
    }
    // Bits 29, 30 and 31 flag single-byte text, compression and skipping the cache; the low 28
    // bits give the stored length in bytes.
    bool asciiText = (header & 536870912) != 0;
    bool compressed = (header & 1073741824) != 0;
    bool skipCache = (header & int.MinValue) != 0;
    header &= 268435455;
    byte[] decrypted = PayloadCipher.XorDecrypt(entryKey, ResourceStrings.reader.ReadBytes(header));
    if ((ResourceStrings.publicKeyToken != null) != (ResourceStrings.checkState != 1607814))
    {
      for (int index = 0; index < header; ++index)
      {
        // The 8-byte token repeats along the data, and each of its bytes is rotated left by 3
        // first, so 0x81 becomes 0x0C.
        byte tokenByte = ResourceStrings.publicKeyToken[index & 7];
        tokenByte = (byte) ((int) tokenByte << 3 | (int) tokenByte >> 5);
        decrypted[index] = (byte) ((int) decrypted[index] ^ (int) tokenByte);
      }
    }
    int check = ResourceStrings.checkState - 12;
    int length;
    byte[] payload;
    if (!compressed)
    {
      length = header;
      payload = decrypted;
    }
    else
    {
      // A compressed entry begins with its expanded length, bytes ordered 1, 0, 3, 2 from high to
      // low, and the packed data starts at offset 4.
      length = (int) decrypted[2] | (int) decrypted[0] << 16 | (int) decrypted[3] << 8 | (int) decrypted[1] << 24;
      payload = new byte[length];
      ResourceStrings.Decompress(decrypted, 4, payload);
    }
    string result;
    if (asciiText && check == 1607802)
    {
      // Single-byte text widens each byte straight to a char, so only code points up to 255 fit
      // this form. Other entries are read as UTF-16 little-endian.
      char[] chars = new char[length];
      for (int index = 0; index < length; ++index)
        chars[index] = (char) payload[index];
      result = new string(chars);
    }
    else
      result = Encoding.Unicode.GetString(payload, 0, payload.Length);
    check += 127 + (check & 3) << 5;
    // When checkState has not reached its expected value, the decoded text is replaced by a number
    // formatted from header, id and check.
    if (check != 1611930)
    {
      int fallback = header + id ^ 936568 ^ check & 1293;
      result = fallback.ToString(new string((char) 88, 1));
    }
    if (!skipCache)
    {
      result = string.Intern(result);
      ResourceStrings.cache.Insert(id, result);
      // The exact test for 5 releases the stream and key arrays once the fifth distinct string is
      // stored. Any later miss goes through the first-use branch again.
      if (ResourceStrings.cache.GetCount() == 5)
      {
        ResourceStrings.reader.Close();
        ResourceStrings.reader = (ResourceStrings.ResourceReader) null;
        ResourceStrings.publicKeyToken = (byte[]) null;
        ResourceStrings.sharedKey = (byte[]) null;
      }
    }
    return result;
  }
  finally
  {
    Monitor.Exit((object) lockObject);
  }
}

/// <summary>
/// Reads little-endian integers and raw bytes from the resource stream. FillBuffer loops over
/// partial reads and throws EndOfStreamException when the stream ends early.
/// </summary>
private sealed class ResourceReader
{
  private Stream stream;
  private byte[] buffer;

  public ResourceReader(Stream stream)
  {
    this.stream = stream;
    this.buffer = new byte[4];
  }

  public Stream GetStream()
  {
    return this.stream;
  }

  public short ReadInt16()
  {
    this.FillBuffer(2);
    return (short) ((int) this.buffer[0] | (int) this.buffer[1] << 8);
  }

  public int ReadInt32()
  {
    this.FillBuffer(4);
    return (int) this.buffer[0] | (int) this.buffer[1] << 8 | (int) this.buffer[2] << 16 | (int) this.buffer[3] << 24;
  }

  private void ThrowEndOfStream()
  {
    throw new EndOfStreamException();
  }

  private void FillBuffer(int i)
  {
    int num1 = 0;
    if (i == 1)
    {
      int num2 = this.stream.ReadByte();
      if (num2 == -1)
        this.ThrowEndOfStream();
      this.buffer[0] = (byte) num2;
    }
    else
    {
      do
      {
        int num2 = this.stream.Read(this.buffer, num1, i - num1);
        if (num2 == 0)
          this.ThrowEndOfStream();
        num1 += num2;
      }
      while (num1 < i);
    }
  }

  public void Close()
  {
    Stream stream = this.stream;
    this.stream = (Stream) null;
    if (stream != null)
      stream.Close();
    this.buffer = (byte[]) null;
  }

  /// <summary>
  /// Unlike the integer reads, a short stream is not an error here: the result is trimmed to the
  /// bytes actually read and may be empty. A negative count throws.
  /// </summary>
  public byte[] ReadBytes(int i)
  {
    if (i < 0)
      throw new ArgumentOutOfRangeException();
    byte[] buffer = new byte[i];
    int num = 0;
    do
    {
      int count = this.stream.Read(buffer, num, i);
      if (count == 0)
        break;
      num += count;
      i -= count;
    }
    while (i > 0);
    if (num != buffer.Length)
    {
      byte[] destinationArray = new byte[num];
      Buffer.BlockCopy((Array) buffer, 0, (Array) destinationArray, 0, num);
      buffer = destinationArray;
    }
    return buffer;
  }
}

/// <summary>
/// Open-addressing table from int id to string with linear probing. The slot is id &amp; (length -
/// 1), so capacities stay powers of two, and a null value marks a free slot.
/// </summary>
internal sealed class StringCache
{
  private ResourceStrings.StringCache.CacheEntry[] entries;
  private int count;

  public StringCache()
  {
    this.entries = new ResourceStrings.StringCache.CacheEntry[16];
  }

  public StringCache(int initialize)
  {
    int capacity = 16;
    initialize <<= 1;
    // Doubles from 16 until the capacity holds twice the request; if doubling overflows to a
    // negative number, it falls back to 16.
    while (capacity < initialize && capacity > 0)
      capacity <<= 1;
    if (capacity < 0)
      capacity = 16;
    this.entries = new ResourceStrings.StringCache.CacheEntry[capacity];
  }

  public int GetCount()
  {
    return this.count;
  }

  private void Grow()
  {
    ResourceStrings.StringCache.CacheEntry[] entries = this.entries;
    int length = entries.Length;
    int num1 = length << 1;
    if (num1 <= 0)
      return;
    ResourceStrings.StringCache.CacheEntry[] tArray = new ResourceStrings.StringCache.CacheEntry[num1];
    int num2 = 0;
    for (int index1 = 0; index1 < length; ++index1)
    {
      string str = entries[index1].value;
      if (str != null)
      {
        int keyHash = entries[index1].keyHash;
        int index2 = keyHash & num1 - 1;
        while (true)
        {
          if (tArray[index2].value == null)
          {
            tArray[index2].value = str;
            tArray[index2].keyHash = keyHash;
            ++num2;
            break;
          }
          ++index2;
          if (index2 >= num1)
            index2 = 0;
        }
      }
    }
    this.entries = tArray;
    this.count = num2;
  }

  public string Find(int key)
  {
    ResourceStrings.StringCache.CacheEntry[] entries = this.entries;
    int length = entries.Length;
    int index = key & length - 1;
    string str = (string) null;
    while (true) {
      // Stops at a matching key or at the first free slot. Insert keeps the table at most half
      // full, so a free slot always exists and probing ends.
      if (entries[index].keyHash == key) {
        str = entries[index].value;
        break;
      }
      if (entries[index].value == null) {
        break;
      }
      ++index;
      if (index >= length)
        index = 0;
    }
    return str;
  }

public void Insert(int key, string value)
{
  ResourceStrings.StringCache.CacheEntry[] entries = this.entries;
  int length = entries.Length;
  int num1 = length >> 1;
  int index = key & length - 1;
  while (true)
  {
    int keyHash = entries[index].keyHash;
    bool flag = entries[index].value == null;
    // An existing key has its value replaced without changing count. A new key takes the first
    // free slot, and Grow runs once count passes half the capacity, for example on the ninth entry
    // in 16 slots.
    if (keyHash == key || flag)
    {
        entries[index].value = value;
        if (flag)
        {
          entries[index].keyHash = key;
          ++this.count;
          if (this.count > num1)
            this.Grow();
        }
        return;
    }
    else
    {
      ++index;
      if (index >= length)
        index = 0;
    }
  }
}

internal struct CacheEntry
{
  public int keyHash;
  public string value;
}
}
}
