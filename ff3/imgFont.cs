using System.Drawing;

namespace ff3
{
	/// <summary>
	/// A glyph as a picture: one bit a pixel, row by row, first bit first; 1 is black, 0 white.
	/// </summary>
	public class imgFont
	{
		private Bitmap bp;

		public imgFont(int iWidth, int iHeight, byte[] bits)
		{
			bp = new Bitmap(iWidth, iHeight);
			for (int i = 0; i < iWidth * iHeight; i++)
			{
				bool black = (bits[i / 8] & (0x80 >> (i % 8))) != 0;
				bp.SetPixel(i % iWidth, i / iWidth, black ? Color.Black : Color.White);
			}
		}

		public Image Image
		{
			get { return bp; }
		}
	}
}
