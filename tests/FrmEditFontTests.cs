using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ff3;
using Xunit;

/// <summary>
/// frmEditFont: load, select, edit, Update and Save on two made-up font files of 217 glyphs: 8
/// bytes each from 0x44 and 15 bytes each from 0x4B, filled with fixed random bytes.
/// </summary>
public class FrmEditFontTests : IDisposable
{
	readonly string dir = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ());
	readonly string p8, p10;
	/// <summary>
	/// The headers are 0x44 and 0x4B bytes long: 68 + 217·8 = 1804 and 75 + 217·15 = 3330 bytes.
	/// </summary>
	readonly byte[] b8 = new byte[0x44 + 217 * 8], b10 = new byte[0x4B + 217 * 15];
	frmEditFont f;

	public FrmEditFontTests ()
	{
		Directory.CreateDirectory (dir);
		// Fixed seeds give the same bytes on every run.
		new Random (8).NextBytes (b8);
		new Random (10).NextBytes (b10);
		File.WriteAllBytes (p8 = Path.Combine (dir, "F8"), b8);
		File.WriteAllBytes (p10 = Path.Combine (dir, "F10"), b10);
		f = new frmEditFont ();
		f.Show ();
	}

	public void Dispose ()
	{
		f.Dispose ();
		Directory.Delete (dir, true);
	}

	List<string> Load (string file1, string file2)
	{
		Ui.Get<TextBox> (f, "txbFile1").Text = file1;
		Ui.Get<TextBox> (f, "txbFile2").Text = file2;
		// Ui.Modal returns the texts of the message boxes shown, and is empty if none appeared.
		return Ui.Modal (() => Ui.Click (f, "tbnLoad_Click"));
	}

	uclEditFont U (int size) { return Ui.Get<uclEditFont> (f, "ucl" + size); }
	DataTable Rows () { return Ui.Get<DataTable> (f, "dtbMain"); }
	static string Hex (byte[] b, int at, int n) { return BitConverter.ToString (b, at, n).Replace ("-", ""); }
	static void Press (Control c) { Ui.Call (c, "OnClick", EventArgs.Empty); }
	static Control Cell (uclFont u, int i) { return Ui.Get<Panel> (u, "Panel1").Controls[i]; }

	static void SameBits (Image img, int w, int h, byte[] b, int at)
	{
		var bp = (Bitmap) img;
		// Bits run most significant first across rows without padding, and a set bit is a black
		// pixel. A 10×12 glyph is 120 bits, exactly 15 bytes, and pixel (0, 1) is bit 10: byte 1,
		// mask 0x20.
		for (int i = 0; i < w * h; i++)
			Assert.Equal ((b[at + i / 8] & 0x80 >> i % 8) != 0, bp.GetPixel (i % w, i / w).ToArgb () == Color.Black.ToArgb ());
	}

	void Shows (int row)
	{
		Assert.Equal (Hex (b8, 0x44 + row * 8, 8), U (8)._strOut);
		Assert.Equal (Hex (b10, 0x4B + row * 15, 15), U (10)._strOut);
	}

	[Fact]
	public void Load_Lists217RowsWithBothImages_EditorsShowTheFirst ()
	{
		Assert.Empty (Load (p8, p10));
		DataTable t = Rows ();
		Assert.Equal (217, t.Rows.Count);
		// Code 127 has no row: rows 93 and 94 hold 126 and 128.
		Assert.Equal ((short) 126, t.Rows[93]["ascii"]);
		Assert.Equal ((short) 128, t.Rows[94]["ascii"]);
		Assert.Equal ((short) 255, t.Rows[216]["ascii"]);
		for (int r = 0; r < 217; r++)
		{
			SameBits ((Image) t.Rows[r]["img8"], 8, 8, b8, 0x44 + r * 8);
			SameBits ((Image) t.Rows[r]["img10"], 10, 12, b10, 0x4B + r * 15);
		}
		Shows (0);
		// Mono makes an image column for a bound column only when its type is Bitmap.
		var grid = Ui.Get<DataGridView> (f, "dgvMain");
		Assert.IsType<DataGridViewImageColumn> (grid.Columns[2]);
		Assert.IsType<DataGridViewImageColumn> (grid.Columns[3]);
		Assert.Same (t.Rows[1]["img10"], grid[3, 1].Value);
	}

	[Fact]
	public void Load_ReportsAMissingFile_SaveThenRefuses ()
	{
		Assert.Equal (new[] { "Data is not loaded." }, Ui.Modal (() => Ui.Click (f, "tbnSave_Click")));
		string none = Path.Combine (dir, "none");
		Assert.Equal (new[] { "File " + none + " is not found." }, Load (none, p10));
		Load (p8, p10);
		// A failed Load drops the data loaded before it, so Save refuses again.
		Assert.Equal (new[] { "File " + none + " is not found." }, Load (p8, none));
		Assert.Equal (new[] { "Data is not loaded." }, Ui.Modal (() => Ui.Click (f, "tbnSave_Click")));
	}

	[Fact]
	public void SelectRow_BothEditorsShowItsGlyph_SameRowKeepsEdits ()
	{
		Load (p8, p10);
		var grid = Ui.Get<DataGridView> (f, "dgvMain");
		grid.CurrentCell = grid[0, 100];
		Shows (100);
		Press (Cell (U (8), 0));
		// Moving to another column of the same row keeps the toggled cell, which shows the
		// opposite of the loaded bit.
		grid.CurrentCell = grid[1, 100];
		Assert.Equal ((b8[0x44 + 800] & 0x80) != 0 ? Color.White : Color.Black, Cell (U (8), 0).BackColor);
	}

	[Fact]
	public void EditGlyph_CellsToggle_GenClearInputAndCopy ()
	{
		Load (p8, p10);
		uclFont u = U (10);
		Press (Ui.Get<Button> (u, "btnClear"));
		Press (Cell (u, 0));
		Press (Cell (u, 11));
		Press (Cell (u, 119));
		Press (Cell (u, 119));
		Press (Ui.Get<Button> (u, "Button1"));
		// Cell 0 is byte 0 mask 0x80 and cell 11 is byte 1 mask 0x10. Cell 119, toggled twice,
		// ends clear.
		string hex = "80" + "10" + new string ('0', 26);
		Assert.Equal (hex, u._strOut);
		Assert.Equal (hex, Ui.Get<TextBox> (u, "txbOut").Text);
		SameBits (u.imgBox.Image, 10, 12, Enumerable.Range (0, 15).Select (i => Convert.ToByte (hex.Substring (i * 2, 2), 16)).ToArray (), 0);
		// Each Gen releases the picture that it replaces.
		Image first = u.imgBox.Image;
		Press (Ui.Get<Button> (u, "Button1"));
		// A disposed Image throws ArgumentException on Width.
		Assert.Throws<ArgumentException> (() => first.Width);

		// Digits past the 120 cells are left out.
		Ui.Get<TextBox> (u, "txbIn").Text = "FFC" + new string ('0', 27) + "FF";
		Press (Ui.Get<Button> (u, "btnInput"));
		// FFC sets the first 10 bits, so cells 0 to 9 are black and cell 10 is white. 30 hex
		// digits fill the 120 cells, so the trailing FF is dropped.
		Assert.Equal (Color.Black, Cell (u, 9).BackColor);
		Assert.Equal (Color.White, Cell (u, 10).BackColor);
		Assert.Equal ("FFC" + new string ('0', 27), u._strOut);

		// Clicking the output box copies its text to the clipboard.
		Press (Ui.Get<TextBox> (u, "txbOut"));
		Assert.Equal ("FFC" + new string ('0', 27), Clipboard.GetText ());
	}

	void EditRow5 ()
	{
		var grid = Ui.Get<DataGridView> (f, "dgvMain");
		grid.CurrentCell = grid[0, 5];
		Ui.Get<TextBox> (U (8), "txbIn").Text = "0102040810204080";
		Ui.Get<TextBox> (U (10), "txbIn").Text = "00112233445566778899AABBCCDDEE";
		Press (Ui.Get<Button> (U (8), "btnInput"));
		Press (Ui.Get<Button> (U (10), "btnInput"));
		Ui.Click (f, "btnUpdate_Click");
		// The expected buffers take the same write: row 5 starts at 0x44 + 5·8 and at 0x4B + 5·15.
		Array.Copy (new byte[] { 1, 2, 4, 8, 0x10, 0x20, 0x40, 0x80 }, 0, b8, 0x44 + 40, 8);
		Array.Copy (Enumerable.Range (0, 15).Select (i => (byte) (i * 0x11)).ToArray (), 0, b10, 0x4B + 75, 15);
	}

	[Fact]
	public void Update_PutsBothGlyphsIntoTheBuffersAndRowImages ()
	{
		Load (p8, p10);
		// Update at once, with no row clicked: under Mono only Load makes row 0 current.
		Press (Cell (U (8), 0));
		Ui.Click (f, "btnUpdate_Click");
		// Cell 0 toggles the top bit of row 0's first byte.
		b8[0x44] ^= 0x80;
		SameBits ((Image) Rows ().Rows[0]["img8"], 8, 8, b8, 0x44);
		EditRow5 ();
		Assert.Equal (b8, Ui.Get<byte[]> (f, "bFont8"));
		Assert.Equal (b10, Ui.Get<byte[]> (f, "bFont10"));
		SameBits ((Image) Rows ().Rows[5]["img8"], 8, 8, b8, 0x44 + 40);
		SameBits ((Image) Rows ().Rows[5]["img10"], 10, 12, b10, 0x4B + 75);

		// Sorted from code 255 down, row 5 holds code 250 and the editors show it; Update on row
		// 1 writes code 254, the last glyph but one.
		var grid = Ui.Get<DataGridView> (f, "dgvMain");
		grid.Sort (grid.Columns[0], ListSortDirection.Descending);
		Shows (211);
		grid.CurrentCell = grid[0, 1];
		Press (Cell (U (8), 0));
		Ui.Click (f, "btnUpdate_Click");
		// Row 1 of the descending sort is code 254, which is file row 215.
		b8[0x44 + 215 * 8] ^= 0x80;
		Assert.Equal (b8, Ui.Get<byte[]> (f, "bFont8"));
		// Loaded again while sorted, the editors show the first row of the grid, code 255.
		Load (p8, p10);
		Shows (216);
	}

	[Fact]
	public void Save_WritesBothFilesWithTheChange ()
	{
		Load (p8, p10);
		EditRow5 ();
		Assert.Equal (new[] { "Save complete." }, Ui.Modal (() => Ui.Click (f, "tbnSave_Click")));
		Assert.Equal (b8, File.ReadAllBytes (p8));
		Assert.Equal (b10, File.ReadAllBytes (p10));
	}
}
