using System;

namespace ff3
{
	/// <summary>
	/// The glyph grid of frmEditFont: uclFont, fed with and read back as font bytes.
	/// </summary>
	public class uclEditFont : uclFont
	{
		private short iByteLength;

		/// <summary>
		/// Bytes a glyph takes in the font file.
		/// </summary>
		public short _iByteLength {
			get { return iByteLength; }
			set { iByteLength = value; }
		}

		public string _strHead {
			get { return _txbExam.Text; }
			set { _txbExam.Text = value; }
		}

		/// <summary>
		/// Shows the glyph of _iByteLength bytes that starts at offset.
		/// </summary>
		public void _Gen_Input(byte[] data, long offset)
		{
			_strIn = BitConverter.ToString(data, (int)offset, iByteLength).Replace("-", "");
			_Gen_Input();
		}

		/// <summary>
		/// The grid as font bytes.
		/// </summary>
		public new byte[] _Gen_Out()
		{
			base._Gen_Out();
			byte[] b = new byte[_strOut.Length / 2];
			for (int i = 0; i < b.Length; i++)
				b[i] = Convert.ToByte(_strOut.Substring(i * 2, 2), 16);
			return b;
		}
	}
}
