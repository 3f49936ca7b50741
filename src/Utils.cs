/*
 * Shared helpers: nearest-point search, time formatting, a non-negative modulo and marshalling
 * structs to and from bytes. UtilsBase64 turns text into characters from its alphabet using a
 * repeating key, and Decode reverses each step in order.
 */
using System;
using UnityEngine;
using USys = System.Runtime.InteropServices;

public static class Utils
{
	/// <summary>
	/// Skips points whose height differs by maxHeightDiff or more, keeps the first of equal
	/// distances and returns -1 when nothing qualifies.
	/// </summary>
	public static int FindNearestIndex(System.Collections.Generic.List<Vector3> points, Vector3 position, float maxHeightDiff = 1000)
	{
		float nearestSqrDistance = float.MaxValue;
		int nearestIndex = -1;

		for (int i = 0; i < points.Count; i++)
        {
			float heightDiff = Mathf.Abs(position.y - points[i].y);
			if (heightDiff < maxHeightDiff)
			{
				float sqrDistance = (points[i] - position).sqrMagnitude;
				if (sqrDistance < nearestSqrDistance)
				{
					nearestSqrDistance = sqrDistance;
					nearestIndex = i;
				}
			}
        }

		return nearestIndex;
	}

    public static string FormatTime(float seconds)
    {
        int minutes = (int)(seconds / 60);
        int wholeSeconds = (int)(seconds % 60);
        // Hundredths come from the fractional part, so 125.678 formats as 02:05:67.
        int hundredths = (int)(100 * (seconds - (int)seconds));
        return string.Format("{0:00}:{1:00}:{2:00}", minutes, wholeSeconds, hundredths);
    }

    public static int Mod(int value, int divisor)
    {
        // Keeps results non-negative: Mod(-1, 5) gives -1 + 5 = 4, then 4 % 5 = 4.
        return (value % divisor + divisor) % divisor;
    }

    public static byte[] StructToBytes(object value)
    {
        int size = USys.Marshal.SizeOf(value);
        byte[] arr = new byte[size];
        // An unmanaged buffer holds the marshalled struct and is freed once copied out.
        IntPtr ptr = USys.Marshal.AllocHGlobal(size);
        USys.Marshal.StructureToPtr(value, ptr, false);
        USys.Marshal.Copy(ptr, arr, 0, size);
        USys.Marshal.FreeHGlobal(ptr);
        return arr;
    }

    public static void BytesToStruct(byte[] data, ref object value)
    {
        int size = USys.Marshal.SizeOf(value);
        IntPtr ptr = USys.Marshal.AllocHGlobal(size);
        USys.Marshal.Copy(data, 0, ptr, size);
        // value is replaced by a new boxed struct, and data needs at least size bytes.
        value = USys.Marshal.PtrToStructure(ptr, value.GetType());
        USys.Marshal.FreeHGlobal(ptr);
    }
}

internal static class UtilsBase64
{
    static string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijk.mnopqrstuvwxyz-123456789+/=";
    public static string Encode(string s, string key)
    {
        int keyIndex = 0;

        string bits = string.Empty;
        foreach (char c in s)
        {
            // Each character is XORed with the next key character, cycling through the key, then
            // offset by the key length.
            int code = c^key[keyIndex];
            code += key.Length;

            if (++keyIndex >= key.Length) keyIndex = 0;

            bits += ToBinary(code,8);
        }

        int padding = 0;
        string encoded = string.Empty;
        for (int i=0; i<bits.Length; i+= 4)
        {
            // Each 4-bit group (0 to 15) is multiplied by 4 and given a rotating offset of 0 to 3,
            // so group 5 in second position picks index 21.
            int c = FromBinary(bits.Substring(i, 4));
            c *= 4;
            c += padding;
            encoded += CharAt(c);
            if (++padding > 3) padding = 0;
        }

        return encoded;
    }

    public static string Decode(string s, string key)
    {
        int padding = 0;
        string bits = string.Empty;
        foreach (char c in s)
        {
            // Undoes the encoder by removing the rotating offset and dividing by 4 to recover the
            // 4-bit group.
            int code = ((IndexOfChar(c)-padding)/4);
            bits += ToBinary(code, 4);
            if (++padding > 3) padding = 0;
        }

        int keyIndex = 0;
        string decoded = string.Empty;
        for (int i=0; i<bits.Length; i+= 8)
        {
            // Trailing bits that do not fill a byte are dropped.
            if (i + 8 > bits.Length) break;

            int c = FromBinary(bits.Substring(i, 8));
            c -= key.Length;
            c ^= key[keyIndex];
            if (++keyIndex >= key.Length) keyIndex = 0;
            decoded += new string((char)c, 1);
        }

        return decoded;
    }

    static int IndexOfChar(char c)
    {
        return alphabet.IndexOf(c);
    }

    static string CharAt(int index)
    {
        if (index > alphabet.Length) return "=";
        return new string(alphabet[index], 1);
    }

    static string ToBinary(int value, int width)
    {
        string result = string.Empty;

        // Digits are collected least significant first, then reversed and left-padded, so 5 at
        // width 4 gives "0101" and 0 gives all zeros.
        for (; value > 0; value /= 2)
        {
            result += value % 2;
        }

        string reversed = string.Empty;
        foreach (char c in result)
        {
            reversed = new string(c,1) + reversed;
        }

        result = reversed;

        result = new string('0', width - result.Length) + result;

        return result;
    }

    static int FromBinary(string bits)
	{
		return Convert.ToInt32(bits, 2);
	}
}
