/*
 * Builds a grid editor for a one-colour glyph: a grid of white cells is laid out from width,
 * height and cell size, and the black and white cells become a hex string and a bitmap with one
 * pixel per cell. _Re_Load builds the grid, so width, height and cell size must be set before Load
 * or before calling it again. _Gen_Input paints the cells from the hex text in txbIn. _Gen_Out
 * reads the cells back in Panel1.Controls order, which is row by row.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;
using System.Windows.Forms;
using System.Drawing;

namespace ff3
{
	public partial class uclFont : UserControl
	{
		public uclFont()
		{
			Load += uclFont_Load;
			iWidth = 0;
			iHeight = 0;
			iBitSize = 10;
			strOut = "";
			strIn = "";
			InitializeComponent();
		}

		/// <summary>
		/// Only fills txbIn; the cells change once _Gen_Input runs.
		/// </summary>
		public string _strIn {
			set {
				strIn = value;
				txbIn.Text = value;
			}
		}

		public string _strOut {
			get { return strOut; }
		}

		public short _iBitSize {
			get { return iBitSize; }
			set { iBitSize = value; }
		}

		public short _iWidth {
			get { return iWidth; }
			set { iWidth = value; }
		}

		public short _iHeight {
			get { return iHeight; }
			set { iHeight = value; }
		}

		private short iWidth;
		private short iHeight;
		private short iBitSize;
		private string strOut;
		private string strIn;
		private void uclFont_Load(object sender, EventArgs e)
		{
			_Re_Load();
		}

		/// <summary>
		/// 重新初始化使用者控制項程式內容
		/// </summary>
		public void _Re_Load()
		{
			Panel1.Controls.Clear();
			//欄位
			short i;
			short w = 1;
			short h = 1;
			for (i = 1; i <= iHeight; i++) {
				short k;
				for (k = 1; k <= iWidth; k++) {
					myPanel p = new myPanel();
					p.Size = new Size(iBitSize, iBitSize);
					p.BorderStyle = BorderStyle.FixedSingle;
					p.BackColor = Color.White;
					// h is the x offset and w the y offset; with iBitSize 10, columns sit at x 0,
					// 10, 20 and rows at y 0, 9, 18, so rows overlap by one pixel.
					p.Location = new Point(h - 1, w - 1);
					Panel1.Controls.Add(p);
					h += iBitSize;
				}
				h = 1;
				w += Convert.ToInt16((iBitSize - 1));
			}
		}



		private void Button1_Click(object sender, EventArgs e)
		{
			_Gen_Out();
		}
		public void _Gen_Input()
		{
			short i;
			string strTxt = mdlFunction.Hex_to_Bin(txbIn.Text.Trim());
			// Each bit colours the cell with the same index; bits past the last cell are left out.
			for (i = 0; i <= strTxt.Length - 1 && i < Panel1.Controls.Count; i++) {
				if (((strTxt.Substring(i, 1)) == "0")) {
					Panel1.Controls[i].BackColor = Color.White;
				} else {
					Panel1.Controls[i].BackColor = Color.Black;
				}
			}
			_Gen_Out();
		}
		public void _Gen_Out()
		{
			// The picture itself is shown, and the one it replaces is released.
			Image old = imgBox.Image;
			imgBox.Image = Gen_Graph();
			if (old != null)
				old.Dispose();
			string strTxt = "";
			// Cells were added row by row, so bit n belongs to row n / iWidth, column n % iWidth.
			foreach (Panel np in Panel1.Controls) {
				if (np.BackColor == Color.Black) {
					strTxt += "1";
				} else {
					strTxt += "0";
				}
			}
			strOut = mdlFunction.Bin_to_Hex(strTxt);
			txbOut.Text = strOut;
		}

		private void btnClear_Click(object sender, EventArgs e)
		{
			// Only recolours the cells; txbOut and imgBox keep the last output until _Gen_Out
			// runs.
			foreach (Control np in Panel1.Controls) {
				np.BackColor = Color.White;
			}
		}

		private void txbOut_Click(object sender, EventArgs e)
		{
			txbOut.SelectAll();
			txbOut.Copy();
		}

		private void btnInput_Click(object sender, EventArgs e)
		{
			_Gen_Input();
		}
		private Bitmap Gen_Graph()
		{
			short i;
			// Bitmap throws on a zero size, so iWidth and iHeight must be above zero here.
			Bitmap bp = new Bitmap(iWidth, iHeight);
			short w = 0;
			short h = 0;
			for (i = 0; i <= Panel1.Controls.Count - 1; i++) {
				bp.SetPixel(w, h, Panel1.Controls[i].BackColor);
				w += 1;
				// With iWidth 3, after i = 2 the next pixel starts row 1 at x 0.
				if ((i + 1) % iWidth == 0) {
					h += 1;
					w = 0;
				}
			}
			return bp;
		}
	}
}
