/*
 * Checks map objects read from overlay 103 of a small ROM that RomBuilder writes to a temp file.
 * It compares their decoded fields, the values an edit panel shows, and what SaveChanges writes
 * back. Panel mimics the editor's edit panel so that each editor change calls UpdateFromEditPanel
 * with that control's index. The picking test renders through an OpenTK control in a shown form,
 * and the settings test answers a modal dialog through Ui.Modal. Overlay edits reach the file only
 * when ovl.SaveChanges runs between rom.BeginRW and EndRW.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OpenTK.Graphics.OpenGL;
using sm64ds_editor;
using Xunit;

public class ObjectTests
{
	// Overlay 103: a standard object at 0x10, a simple one at 0x30, a level header at 0x40.
	static string Rom ()
	{
		byte[] data = new byte[0x80];
		// Eight 16-bit words. The first keeps its high bits above the 9-bit ID 0x123. 1234, -500
		// and 32000 read as 1.234, -0.5 and 32, in thousandths. 0xC000 is -16384, which the panel
		// shows as -90 degrees (×360/65536) and YRot gives as -4.
		ushort[] std = { 0xA123, 1234, unchecked ((ushort) -500), 32000, 0xC000, 0xABCD, 1, 0x8000 };
		// ID 0x1FF in bits 0-8, parameter 1 (0xA) in bits 9-12, parameter 2 (5) in bits 13-15.
		ushort[] simple = { 0x1FF | 0xA << 9 | 5 << 13, unchecked ((ushort) -1000), 0, 2500 };
		Buffer.BlockCopy (std, 0, data, 0x10, 16);
		Buffer.BlockCopy (simple, 0, data, 0x30, 8);
		// Background byte of the level header; the last test reads it back at overlay offset 0x5C.
		data[0x40 + 0x1C] = 5;
		var b = new RomBuilder ();
		b.AddOverlay (103, 0x02100000, data);
		return b.Save (Path.GetTempFileName ());
	}

	// The edit panel in EditorMainForm.SetupObjEditPanel's order, its editors wired like objParamChanged.
	static TableLayoutPanel Panel (IPositionedObject obj, bool std)
	{
		var p = new TableLayoutPanel ();
		// Labels and editors alternate, so an editor's index is odd. Index 1 is the ID, 3, 5 and 7
		// are X, Y and Z, 9 is a standard object's turn, and the parameter boxes follow.
		EventHandler changed = (s, e) => obj.UpdateFromEditPanel (p, p.Controls.IndexOf ((Control) s));
		var id = new ComboBox ();
		id.Items.AddRange (Enumerable.Range (0, 512).Cast<object> ().ToArray ());
		id.SelectedIndexChanged += changed;
		var editors = new List<Control> { id };
		for (int i = 0; i < 3; i++)
			editors.Add (new NumericUpDown { DecimalPlaces = 3, Minimum = -32.768m, Maximum = 32.767m });
		if (std)
			editors.Add (new NumericUpDown { DecimalPlaces = 9, Minimum = -180, Maximum = 180 - 360m/65536 });
		for (int i = 0; i < (std ? 3 : 2); i++)
			editors.Add (new TextBox ());
		foreach (Control c in editors)
		{
			p.Controls.Add (new Label ());
			p.Controls.Add (c);
			if (c is NumericUpDown)
				((NumericUpDown) c).ValueChanged += changed;
			else if (c is TextBox)
				c.TextChanged += changed;
		}
		return p;
	}

	static object[] Fields (TableLayoutPanel p)
	{
		return p.Controls.Cast<Control> ().Where ((c, i) => i % 2 == 1).Select (c => c is ComboBox ? ((ComboBox) c).SelectedIndex
			: c is NumericUpDown ? (object) ((NumericUpDown) c).Value : c.Text).ToArray ();
	}

	static NumericUpDown Box (TableLayoutPanel p, int index)
	{
		return (NumericUpDown) p.Controls[index];
	}

	[Fact]
	public void StandardObjectIsReadEditedInThePanelAndSaved ()
	{
		string path = Rom ();
		var rom = new CNitroROM (path);
		var ovl = new CNitroOverlay (rom, 103);
		var obj = new CStdObject (ovl, 0x10, 2, 1, false);
		Assert.Equal (0x02000001u, obj.m_UniqueID);
		Assert.Equal (MapObjectType.STANDARD, obj.GetObjType ());
		Assert.Equal (new[] { 1.234f, -0.5f, 32f, -4f }, new[] { obj.XPos, obj.YPos, obj.ZPos, obj.YRot });
		var p = Panel (obj, true);
		obj.FillEditPanel (p, 0);
		Assert.Equal (new object[] { 0x123, 1.234m, -0.5m, 32m, -90m, "ABCD", "0001", "8000" }, Fields (p));

		((ComboBox) p.Controls[1]).SelectedIndex = 0x1FF;
		Box (p, 3).Value = -1.5m;
		Box (p, 9).Value = 45m;
		p.Controls[13].Text = "12";
		// Not hex, and too large: both ignored.
		p.Controls[11].Text = "xyz";
		p.Controls[15].Text = "10000";
		obj.SaveChanges ();
		rom.BeginRW ();
		ovl.SaveChanges ();
		rom.EndRW ();

		ovl = new CNitroOverlay (new CNitroROM (path), 103);
		var again = new CStdObject (ovl, 0x10, 0, 0, false);
		var q = Panel (again, true);
		again.FillEditPanel (q, 0);
		Assert.Equal (new object[] { 0x1FF, -1.5m, -0.5m, 32m, 45m, "ABCD", "0012", "8000" }, Fields (q));
		// The 9 ID bits change while the first word's high bits 0xA000 stay.
		Assert.Equal (0xA1FF, ovl.Read16 (0x10));
		// 45 degrees × 65536/360 = 8192 = 0x2000.
		Assert.Equal (0x2000, ovl.Read16 (0x18));
	}

	[Fact]
	public void FillingDoesNotFeedBackAndAfterADragOnlyPlaceAndTurnAreShown ()
	{
		var obj = new CStdObject (new CNitroOverlay (new CNitroROM (Rom ()), 103), 0x10, 0, 0, false);
		var p = Panel (obj, true);
		obj.FillEditPanel (p, 0);
		p.Controls[11].Text = "1";
		obj.XPos = 40f;
		obj.YRot = 7.5f;
		// Mode 1 refreshes only position and turn, so the parameter text "1" stays. The X box
		// clamps 40 and fires ValueChanged, but that must not write back into obj.
		obj.FillEditPanel (p, 1);

		// The box shows the clamped value; the object keeps its own.
		Assert.Equal (32.767m, Box (p, 3).Value);
		// YRot 7.5 shows as 168.75 degrees, the same ×22.5 that turned -4 into -90.
		Assert.Equal (168.75m, Box (p, 9).Value);
		Assert.Equal (40f, obj.XPos);
		Assert.Equal ("1", p.Controls[11].Text);
	}

	[Fact]
	public void SimpleObjectPacksIdAndParametersIntoItsFirstWord ()
	{
		var ovl = new CNitroOverlay (new CNitroROM (Rom ()), 103);
		var obj = new CSimpleObject (ovl, 0x30, 3, 0x020304, false);
		Assert.Equal (0x13020304u, obj.m_UniqueID);
		Assert.Equal (MapObjectType.SIMPLE, obj.GetObjType ());
		Assert.Equal (0f, obj.YRot);
		var p = Panel (obj, false);
		obj.FillEditPanel (p, 0);
		// Simple parameters show as hex without padding; the standard ones above show four digits.
		Assert.Equal (new object[] { 0x1FF, -1m, 0m, 2.5m, "A", "5" }, Fields (p));

		((ComboBox) p.Controls[1]).SelectedIndex = 0x42;
		Box (p, 5).Value = 0.25m;
		p.Controls[9].Text = "3";
		// Parameter 2 has 3 bits.
		p.Controls[11].Text = "8";
		obj.SaveChanges ();
		// Parameter 2 stays 5. Z 0.25 is stored as 250, and the untouched X word -1000 reads
		// unsigned as 0xFC18.
		Assert.Equal (new[] { 0x42 | 3 << 9 | 5 << 13, 0x10000 - 1000, 250, 2500 },
		              new uint[] { 0x30, 0x32, 0x34, 0x36 }.Select (o => (int) ovl.Read16 (o)));
	}

	[Fact]
	public void PickingColourIsTheUniqueIdAndUpdateMovesTheCube ()
	{
		var ovl = new CNitroOverlay (new CNitroROM (Rom ()), 103);
		var objs = new List<IPositionedObject> { new CStdObject (ovl, 0x10, 0, 0, false), new CSimpleObject (ovl, 0x30, 3, 0x020304, false) };
		foreach (IPositionedObject o in objs)
			o.YPos = o.ZPos = 0;
		objs[0].XPos = -0.5f;
		objs[1].XPos = 0;
		var seen = new List<uint> ();
		var form = new Form ();
		var glc = new OpenTK.GLControl { Dock = DockStyle.Fill };
		glc.Load += (s, e) => {
			int w = glc.Width, h = glc.Height;
			Action<Action, int> draw = (pass, x) => {
				GL.Clear (ClearBufferMask.ColorBufferBit);
				pass ();
				uint[] pixel = new uint[1];
				// On a little-endian machine the RGBA bytes fill one uint low byte first, so a
				// picking colour reads back as the object's unique ID.
				GL.ReadPixels (x, h/2, 1, 1, PixelFormat.Rgba, PixelType.UnsignedByte, pixel);
				seen.Add (pixel[0]);
			};
			GL.Viewport (0, 0, w, h);
			GL.ClearColor (1f, 1f, 1f, 1f);
			// Dithering could change the exact colours the reads are compared against.
			GL.Disable (EnableCap.Dither);
			var cubes = new CGLG_ObjList (new CClientStateCache (), objs, 0xFF00FF00);
			cubes.Toggle (true);
			draw (cubes.Render, w/2);
			draw (cubes.RenderPicking, w/2);
			draw (cubes.RenderPicking, w/4);
			objs[1].XPos = 0.5f;
			// Update(1) rereads the simple object's position and moves its cube to the right half.
			// The centre then shows the white clear colour and 3w/4 shows the ID.
			cubes.Update (1);
			draw (cubes.RenderPicking, w/2);
			draw (cubes.RenderPicking, w*3/4);
			cubes.Dispose ();
		};
		form.Controls.Add (glc);
		// Show raises glc's Load, which does all the drawing, so seen is full before the assert.
		form.Show ();
		form.Close ();
		Assert.Equal (new uint[] { 0xFF00FF00, 0x13020304, 0, 0xFFFFFFFF, 0x13020304 }, seen);
	}

	[Fact]
	public void SettingsDialogStoresTheBackgroundOnOkOnly ()
	{
		var ovl = new CNitroOverlay (new CNitroROM (Rom ()), 103);
		var settings = new CLevelSettings (ovl, 0x40);
		Func<Form, NumericUpDown> nud = f => f.Controls.OfType<NumericUpDown> ().Single ();
		decimal shown = -1;
		// The callback reads the dialog's only NumericUpDown, changes it and cancels; settings
		// must keep 5.
		Ui.Modal (() => new LevelSettingsForm (settings).ShowDialog (), f => {
			shown = nud (f).Value;
			nud (f).Value = 12;
			((Button) f.CancelButton).PerformClick ();
		});
		Assert.Equal (5m, shown);
		Assert.Equal (5, settings.Background);

		Ui.Modal (() => new LevelSettingsForm (settings).ShowDialog (), f => {
			nud (f).Value = 12;
			((Button) f.AcceptButton).PerformClick ();
		});
		Assert.Equal (12, settings.Background);
		settings.SaveChanges ();
		// Header offset 0x40 plus 0x1C.
		Assert.Equal (12, ovl.Read8 (0x5C));
	}
}
