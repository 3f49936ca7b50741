using System;
using UnityEngine;
using USys = System.Runtime.InteropServices;

public static class Utils
{
	public static int FindNearestIndex(System.Collections.Generic.List<Vector3> points, Vector3 position, float maxHeightDiff = 1000)
	{
		float e = float.MaxValue;
		int f = -1;

		for (int i = 0; i < points.Count; i++)
        {
			float d = Mathf.Abs(position.y - points[i].y);
			if (d < maxHeightDiff)
			{
				Vector3 t = points[i] - position;
				float m = t.sqrMagnitude;
				if (m < e)
				{
					e = m;
					f = i;
				}
			}
        }

		return f;
	}

    public static string FormatTime(float seconds)
    {
        int b = (int)(seconds / 60);
        int c = (int)(seconds % 60);
        int d = (int)(100 * (seconds - (int)seconds));
        return string.Format("{0:00}:{1:00}:{2:00}", b, c, d);
    }

    public static int Mod(int value, int divisor)
    {
        return (value % divisor + divisor) % divisor;
    }

    public static byte[] StructToBytes(object value)
    {
        int size = USys.Marshal.SizeOf(value);
        byte[] arr = new byte[size];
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

        string step1 = string.Empty;
        foreach (char c in s)
        {
            int step3 = (char)(c^key[keyIndex]);
            step3 += key.Length;

            if (++keyIndex >= key.Length) keyIndex = 0;

            step1 += ToBinary(step3,8);
        }

        int padding = 0;
        string step4 = string.Empty;
        for (int i=0; i<step1.Length; i+= 4)
        {
            int c = FromBinary(step1.Substring(i, 4));
            c *= 4;
            c += padding;
            step4 += CharAt(c);
            if (++padding > 3) padding = 0;
        }

        return step4;
    }

    public static string Decode(string s, string key)
    {
        int padding = 0;
        string step1 = string.Empty;
        foreach (char c in s)
        {
            int step3 = ((IndexOfChar(c)-padding)/4);
            step1 += ToBinary(step3, 4);
            if (++padding > 3) padding = 0;
        }

        int keyIndex = 0;
        string step5 = string.Empty;
        for (int i=0; i<step1.Length; i+= 8)
        {
            if (i + 8 > step1.Length) break;

            int c = FromBinary(step1.Substring(i, 8));
            c -= key.Length;
            c ^= key[keyIndex];
            if (++keyIndex >= key.Length) keyIndex = 0;
            step5 += new string((char)c, 1);
        }

        return step5;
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

        for (; value > 0; value /= 2)
        {
            result += value % 2;
        }

        string r0 = string.Empty;
        foreach (char c in result)
        {
            r0 = new string(c,1) + r0;
        }

        result = r0;

        result = new string('0', width - result.Length) + result;

        return result;
    }

    static int FromBinary(string bits)
	{
		return Convert.ToInt32(bits, 2);
	}
}
