using System;

namespace ff3
{
	/// <summary>
	/// Conversions shared by the font editor and the translation window.
	/// </summary>
	public static class mdlFunction
	{
		/// <summary>
		/// Each hex digit becomes 4 binary digits, first bit first: "A3" gives "10100011".
		/// </summary>
		public static string Hex_to_Bin(string strHex)
		{
			string strBin = "";
			foreach (char c in strHex)
				strBin += Convert.ToString(Convert.ToInt32(c.ToString(), 16), 2).PadLeft(4, '0');
			return strBin;
		}

		/// <summary>
		/// Each 4 binary digits become one hex digit: "10100011" gives "A3".
		/// </summary>
		public static string Bin_to_Hex(string strBin)
		{
			string strHex = "";
			for (int i = 0; i < strBin.Length; i += 4)
				strHex += Convert.ToInt32(strBin.Substring(i, Math.Min(4, strBin.Length - i)).PadRight(4, '0'), 2).ToString("X");
			return strHex;
		}

		/// <summary>
		/// Whether a windows-874 code sits on the base line, that is, it is not a vowel written
		/// above (0xD1, 0xD4-0xD7) or below (0xD8-0xDA) a consonant, nor a tone mark or other
		/// sign above it (0xE7-0xEE).
		/// </summary>
		public static bool Is_Level0(byte b)
		{
			return !(b == 0xD1 || (b >= 0xD4 && b <= 0xDA) || (b >= 0xE7 && b <= 0xEE));
		}
	}
}
