/*
 * Produces a 64-bit token from the assembly's identity and from the metadata tokens of its own
 * nested types, and gives it only to callers inside this assembly. GetIntegrityToken takes a lock,
 * reads the value held in TeaCipherState, and when that reads as zero builds the token and stores
 * it enciphered. Each entry point checks both the calling assembly and the frame three levels up,
 * and returns a fixed value on failure. Because metadata tokens feed the result, adding, removing
 * or reordering types changes the token and every key derived from it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

internal static class IntegrityChecker
{
  private static IntegrityChecker.TeaCipherState state = new IntegrityChecker.TeaCipherState();

[MethodImpl(MethodImplOptions.NoInlining)]
internal static long GetIntegrityToken()
{
  // Returns 0 when the direct caller is another assembly or the frame check fails; ResourceStrings
  // then mixes that 0 into its key.
  if ((object) Assembly.GetCallingAssembly() != (object) typeof (IntegrityChecker).Assembly || !IntegrityChecker.IsTrustedCaller())
    return 0;
  IntegrityChecker.TeaCipherState lockObject = IntegrityChecker.state;
  Monitor.Enter((object) lockObject);
  long num;
  try
  {
    num = IntegrityChecker.state.DecryptState();
    // Only a stored value of exactly zero triggers computation, so a computed token that happened
    // to be zero would be rebuilt on every call.
    if (num == 0L)
    {
      Assembly executingAssembly = Assembly.GetExecutingAssembly();
      List<byte> byteList = new List<byte>();
      AssemblyName assemblyName;
      try
      {
        assemblyName = executingAssembly.GetName();
      }
      catch
      {
        assemblyName = new AssemblyName(executingAssembly.FullName);
      }
      byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
      if (publicKeyToken != null && publicKeyToken.Length == 0)
        publicKeyToken = (byte[]) null;
      if (publicKeyToken != null)
        byteList.AddRange((IEnumerable<byte>) publicKeyToken);
      byteList.AddRange((IEnumerable<byte>) Encoding.Unicode.GetBytes(assemblyName.Name));
      int num1 = IntegrityChecker.GetTypeToken(typeof (IntegrityChecker));
      int num2 = IntegrityChecker.KeyDerivationD.ComputePartD();
      // Interleaves the bytes of the two ints in a fixed order: top byte of num1, byte 2 of num2,
      // byte 1 of num1, low byte of num2, and so on. Changing this order changes every token.
      byteList.Add((byte) (num1 >> 24));
      byteList.Add((byte) (num2 >> 16));
      byteList.Add((byte) (num1 >> 8));
      byteList.Add((byte) num2);
      byteList.Add((byte) (num1 >> 16));
      byteList.Add((byte) (num2 >> 8));
      byteList.Add((byte) num1);
      byteList.Add((byte) (num2 >> 24));
      int count = byteList.Count;
      ulong num3 = 0;
      // Each byte is added into a 64-bit accumulator, spread with a shift-add and a shift-xor, and
      // then zeroed in the list. All of this arithmetic wraps silently in the default unchecked
      // context.
      for (int index = 0; index != count; ++index)
      {
        num3 += (ulong) byteList[index];
        num3 += num3 << 20;
        num3 ^= num3 >> 12;
        byteList[index] = (byte) 0;
      }
      // Three final shift steps mix high and low bits before the constant XOR. The cast to long
      // keeps the bit pattern, so the token may be negative.
      ulong num4 = num3 + (num3 << 6);
      ulong num5 = num4 ^ num4 >> 22;
      ulong num6 = num5 + (num5 << 30);
      num = (long) num6;
      num ^= 4821482075372555745L;
      IntegrityChecker.state.EncryptState(num);
    }
  }
  finally
  {
    Monitor.Exit((object) lockObject);
  }
  return num;
}

[MethodImpl(MethodImplOptions.NoInlining)]
private static bool IsTrustedCaller()
{
  return IntegrityChecker.CheckCallerFrame();
}

[MethodImpl(MethodImplOptions.NoInlining)]
private static bool CheckCallerFrame()
{
  // Frame 0 is this method, frame 1 is IsTrustedCaller, frame 2 is the guarded method and frame 3
  // is its caller. NoInlining on each keeps that count stable; inlining or an extra wrapper would
  // shift which frame gets checked.
  StackTrace trace = new StackTrace();
  StackFrame frame = trace.GetFrame(3);
  MethodBase method = frame == null ? null : frame.GetMethod();
  Type type = method == null ? null : method.DeclaringType;
  // Rejects calls made through reflection, frames that have no declaring type, and callers from
  // another assembly.
  if (type == typeof (RuntimeMethodHandle))
    return false;
  if (type == null)
    return false;
  if (type.Assembly != typeof (IntegrityChecker).Assembly)
    return false;
  return true;
}

private static int GetTypeToken(Type type)
{
  return type.MetadataToken;
}

/// <summary>
/// ComputePartD calls A, A calls E, E calls F and B, F calls B, B calls C, and C calls nothing, so
/// the chain always ends. Each step mixes metadata tokens of these classes with fixed constants.
/// </summary>
private sealed class KeyDerivationA
{
  [MethodImpl(MethodImplOptions.NoInlining)]
  internal static int ComputePartA()
  {
    return IntegrityChecker.MixHelpers.CombineXorSub(IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationA)), IntegrityChecker.MixHelpers.CombineXorMix(IntegrityChecker.MixHelpers.CombineSubXor(IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationE)), IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationD))), IntegrityChecker.MixHelpers.CombineXorMix(IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationF)) ^ -1082876376, IntegrityChecker.KeyDerivationE.ComputePartE())));
  }
}

private sealed class KeyDerivationB
{
  [MethodImpl(MethodImplOptions.NoInlining)]
  internal static int ComputePartB()
  {
    return IntegrityChecker.MixHelpers.CombineXorSub(IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationF)), IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationC)) ^ IntegrityChecker.MixHelpers.CombineSubXor(IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationB)), IntegrityChecker.MixHelpers.CombineXorMix(IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationA)), IntegrityChecker.KeyDerivationC.ComputePartC())));
  }
}

private sealed class KeyDerivationC
{
  [MethodImpl(MethodImplOptions.NoInlining)]
  internal static int ComputePartC()
  {
    return IntegrityChecker.MixHelpers.CombineXorMix(IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationC)), IntegrityChecker.MixHelpers.CombineXorSub(IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationD)), IntegrityChecker.MixHelpers.CombineSubXor(IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationB)), IntegrityChecker.MixHelpers.CombineXorMix(IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationF)), IntegrityChecker.MixHelpers.CombineXorSub(IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationE)), IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationA)))))));
  }
}

private sealed class KeyDerivationD
{
  [MethodImpl(MethodImplOptions.NoInlining)]
  internal static int ComputePartD()
  {
    return IntegrityChecker.MixHelpers.CombineXorMix(IntegrityChecker.MixHelpers.CombineSubXor(IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationB)), IntegrityChecker.MixHelpers.CombineXorMix(IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationD)), IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationE)))), IntegrityChecker.KeyDerivationA.ComputePartA());
  }
}

private sealed class KeyDerivationE
{
  [MethodImpl(MethodImplOptions.NoInlining)]
  internal static int ComputePartE()
  {
    return IntegrityChecker.MixHelpers.CombineSubXor(IntegrityChecker.MixHelpers.CombineSubXor(IntegrityChecker.KeyDerivationF.ComputePartF(), IntegrityChecker.MixHelpers.CombineXorSub(IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationE)), IntegrityChecker.KeyDerivationB.ComputePartB())), IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationA)));
  }
}

private sealed class KeyDerivationF
{
  [MethodImpl(MethodImplOptions.NoInlining)]
  internal static int ComputePartF()
  {
    return IntegrityChecker.MixHelpers.CombineXorMix(IntegrityChecker.MixHelpers.CombineXorSub(IntegrityChecker.KeyDerivationB.ComputePartB() ^ 527758446, IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationC))), IntegrityChecker.MixHelpers.CombineSubXor(IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationD)) ^ IntegrityChecker.GetTypeToken(typeof (IntegrityChecker.KeyDerivationA)), 1991358672));
  }
}

private static class MixHelpers
{
  /// <summary>
  /// Operator precedence matters: + and - bind tighter than ^, so this is left ^ (right +
  /// constant), and the next helper is (left minus one constant) ^ (right minus another). Overflow
  /// wraps.
  /// </summary>
  internal static int CombineXorSub(int left, int right) => left ^ right + 232582689;

  internal static int CombineSubXor(int left, int right) => left - 935003965 ^ right - 123754278;

  internal static int CombineXorMix(int left, int right)
  {
    return left ^ (right - 784244137 ^ left - right);
  }
}

/// <summary>
/// Keeps one 64-bit value as two enciphered 32-bit halves; the constructor passes 0 to
/// EncryptState.
/// </summary>
private sealed class TeaCipherState
  {
    private int low;
    private int high;

    internal TeaCipherState()
    {
      this.EncryptState(0L);
    }

[MethodImpl(MethodImplOptions.NoInlining)]
internal long DecryptState()
{
  if ((object) Assembly.GetCallingAssembly() != (object) typeof (IntegrityChecker.TeaCipherState).Assembly)
    return 2918384L;
  if (!IntegrityChecker.IsTrustedCaller())
    return 2918384L;
  // Returns a fixed value when either caller check fails. Otherwise it runs 32 rounds in reverse
  // order, subtracting where EncryptState adds, and zeroes the key words before returning.
  int[] k = new int[4];
  k[3] = 137183126;
  k[1] = -1098857726;
  k[2] = 1545638465;
  k[0] = 1509097736;
  int num1 = this.low;
  int num2 = this.high;
  int num3 = -1640531527;
  int num4 = -957401312;
  for (int round = 0; round != 32; ++round)
  {
    num2 -= (num1 << 4 ^ num1 >> 5) + num1 ^ num4 + k[num4 >> 11 & 3];
    num4 -= num3;
    num1 -= (num2 << 4 ^ num2 >> 5) + num2 ^ num4 + k[num4 & 3];
  }
  for (int index = 0; index != 4; ++index)
    k[index] = 0;
  // The high field becomes the upper 32 bits and the low field the lower 32 bits; the uint cast on
  // the low half stops sign extension from overwriting the upper half.
  ulong num5 = (ulong) num2 << 32;
  num5 |= (uint) num1;
  return (long) num5;
}

[MethodImpl(MethodImplOptions.NoInlining)]
internal void EncryptState(long value)
{
  if ((object) Assembly.GetCallingAssembly() != (object) typeof (IntegrityChecker.TeaCipherState).Assembly)
    return;
  if (!IntegrityChecker.IsTrustedCaller())
    return;
  int[] k = new int[4];
  k[1] = -1098857726;
  k[0] = 1509097736;
  k[2] = -1545638466;
  k[3] = 137183126;
  int num1 = -1640531527;
  // Splits the value into halves, and each of the 32 steps updates one half from the other. It
  // uses shifts, a running sum, and a key word picked by the sum's low two bits or by its bits 11
  // and 12. Here >> is arithmetic, because these ints are signed.
  int num2 = (int) value;
  int num3 = (int) (value >> 32);
  int num4 = 0;
  for (int index = 0; index != 32; ++index)
  {
    num2 += (num3 << 4 ^ num3 >> 5) + num3 ^ num4 + k[num4 & 3];
    num4 += num1;
    num3 += (num2 << 4 ^ num2 >> 5) + num2 ^ num4 + k[num4 >> 11 & 3];
  }
  for (int index = 0; index != 4; ++index)
    k[index] = 0;
  this.low = num2;
  this.high = num3;
}
}
}
