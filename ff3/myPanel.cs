using System;
using System.Drawing;
using System.Windows.Forms;

namespace ff3
{
	/// <summary>
	/// One cell of the glyph grid: a click toggles it between white (bit 0) and black (bit 1).
	/// </summary>
	public class myPanel : Panel
	{
		protected override void OnClick(EventArgs e)
		{
			BackColor = BackColor == Color.Black ? Color.White : Color.Black;
			base.OnClick(e);
		}
	}
}
