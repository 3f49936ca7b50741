/*
 * Wraps UtilsBase64 Encode and Decode with one shared key and adds typed overloads. Ints and
 * floats are turned into text, floats in invariant culture, before encoding. Int and string lists
 * are joined with ";" first. Decoding gives back text that is parsed or split, and each scalar Dec
 * falls back to the caller's default when the result is null, empty or unparsable.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

namespace roar.Util
{
	public static class StrUtil
	{
		private static string _key;
		
		/// <summary>
		/// The key is built once here before any Enc or Dec runs, and every overload uses it.
		/// </summary>
		static StrUtil()
		{        
			_key = "YOUR_KEY_PART_1";
			_key += "YOUR_KEY_PART_2";
		}
		
		public static string Enc(string str) { return UtilsBase64.Encode(str, _key); }
		
		public static string Dec(string str, string defVal)
		{
			string s = UtilsBase64.Decode(str, _key);
			if (string.IsNullOrEmpty(s)) { return defVal; }
			
			return s;
		}
		
		public static string Enc(int value) { return Enc(value.ToString()); }
		
		/// <summary>
		/// The parameter called key is the encoded value. Decoded "42" yields 42, while "4.2" fails
		/// TryParse and returns defVal.
		/// </summary>
		public static int Dec(string key, int defVal)
		{
			string val = Dec(key, string.Empty);
			
			int outV = defVal;
			if (Int32.TryParse(val, out outV)) { return outV; }
			
			return defVal;
		}
		
		public static string Enc(float value) { return Enc(value.ToString(CultureInfo.InvariantCulture)); }
		
		public static float Dec(string key, float defVal)
		{
			string val = Dec(key, string.Empty);
			
			float outV = defVal;
			// Invariant culture matches Enc(float), so "1.5" reads the same on any locale, and
			// AllowThousands also accepts "1,000.5".
			if (Single.TryParse(val, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out outV)) { return outV; }
			
			return defVal;
		}
		
		public static string Enc(List<int> value)
		{
			List<string> strings = new List<string>();
			foreach (int i in value)
			{
				strings.Add(i.ToString());
			}
			
			string rawString = String.Join(";", strings.ToArray());
			
			return Enc(rawString);
		}
		public static List<int> DecList(string key)
		{
			string s = Dec(key, string.Empty);
			
			// An empty decode gives an empty list, and entries that are not integers are skipped:
			// "3;x;;7" yields [3, 7].
			string[] values = s.Split(new string[]{";"}, StringSplitOptions.RemoveEmptyEntries);
			List<int> outValues = new List<int>();
			foreach (string v in values)
			{
				int d = 0;
				if (Int32.TryParse(v, out d)) { outValues.Add(d); }
			}
			
			return outValues;
		}
		
		public static string Enc(List<string> value)
		{						
			// Items containing ";" are split apart on decode, and empty items are dropped.
			string rawString = String.Join(";", value.ToArray());
			
			return Enc(rawString);
		}
		
		public static List<string> DecStrList(string key)
		{
			string s = Dec(key, string.Empty);
			
			string[] values = s.Split(new string[]{";"}, StringSplitOptions.RemoveEmptyEntries);
			
			List<string> outValues = new List<string>(values);
			
			return outValues;
		}		
	}
}
