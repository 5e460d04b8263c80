using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using sm64ds_editor;
using Xunit;

/// <summary>
/// The level editor on the level of LevelRom, opened as the program opens it.
/// Colours read back (RGBA bytes as a uint, red lowest): sky vr01 cyan, vr02 magenta, the wall
/// green, standard cubes red, simple cubes blue.
/// </summary>
public class EditorTests : IDisposable
{
	const uint Cyan = 0xFFFFFF00, Blue = 0xFFFF0000, Magenta = 0xFFFF00FF, Green = 0xFF00FF00, Red = 0xFF0000FF;
	readonly string path = LevelRom.Make ();
	readonly List<EditorMainForm> editors = new List<EditorMainForm> ();
	readonly EditorMainForm f;
	readonly OpenTK.GLControl glc;
	readonly int cx, cy;

	public EditorTests ()
	{
		f = Open ();
		glc = Ui.Get<OpenTK.GLControl> (f, "glc3DView");
		cx = glc.Width / 2;
		cy = glc.Height / 2;
		// The pointer rests on the sky: no hover cube.
		Move (5, 5);
		Move (5, 5);
	}

	EditorMainForm Open ()
	{
		var form = new EditorMainForm (editors, new CNitroROM (path), 0);
		editors.Add (form);
		form.Show ();
		Application.DoEvents ();
		return form;
	}

	public void Dispose ()
	{
		// Closing an editor takes it out of this list (ClosingReleasesTheEditor checks this), so
		// the loop walks a copy.
		foreach (Form form in editors.ToList ())
			form.Close ();
		File.Delete (path);
	}

	void Mouse (string what, MouseButtons button, int x, int y, int delta = 0)
	{
		Ui.Call (f, "glc3DView_Mouse" + what, glc, new MouseEventArgs (button, 1, x, y, delta));
	}

	void Move (int x, int y, MouseButtons held = MouseButtons.None) { Mouse ("Move", held, x, y); }

	/// <summary>
	/// A click that starts on (x, y): the first move draws the picking pass there.
	/// </summary>
	void Press (MouseButtons button, int x, int y)
	{
		Move (x, y);
		Mouse ("Down", button, x, y);
	}

	/// <summary>
	/// The pixel at (x, y) (from the top left) of the visible pass.
	/// </summary>
	uint Pixel (int x, int y)
	{
		glc.Context.MakeCurrent (glc.WindowInfo);
		Ui.Call (f, "Render3DMap");
		uint[] pixel = new uint[1];
		// GL counts rows from the bottom: with a height of 300, y = 5 from the top is row 294.
		GL.ReadPixels (x, glc.Height - 1 - y, 1, 1, OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte, pixel);
		return pixel[0];
	}

	List<IPositionedObject> Objects (string kind, int layer)
	{
		return Ui.Get<List<IPositionedObject>[]> (f, "m_" + kind + "Objects")[layer];
	}

	TreeView Tree () { return Ui.Get<TreeView> (f, "tvObjectList"); }
	TreeView Model () { return Ui.Get<TreeView> (f, "tvModelBlocks"); }
	Control Field (int index) { return Ui.Get<TableLayoutPanel> (f, "tlpObjEditPanel").Controls[index]; }
	string Status () { return Ui.Get<ToolStripStatusLabel> (f, "sblStatusLabel").Text; }

	[Fact]
	public void OpensTheLevelWithItsObjectsPerLayer ()
	{
		Assert.Equal ("Ready", Status ());
		Assert.Equal (8, Tree ().Nodes.Count);
		Assert.Equal (new[] { "0010 - " }, Tree ().Nodes[0].Nodes.Cast<TreeNode> ().Select (n => n.Text));
		Assert.Equal ("Star 1", Tree ().Nodes[1].Text);
		// An ID has the layer in its top byte, plus 0x10 for simple objects, and the object's
		// number below. Layer 1's first standard object is 0x01000000, and layer 0's first simple
		// one is 0x10000000.
		Assert.Equal (0x01000000u, ((IPositionedObject) Tree ().Nodes[1].Nodes[0].Tag).m_UniqueID);
		Assert.Equal (new[] { 0.0f, 4.5f, 5.5f }, new[] { Objects ("Std", 1)[0].XPos - 5, Objects ("Std", 1)[0].YPos, Objects ("Std", 1)[0].ZPos });
		Assert.Equal (0x10000000u, Objects ("Simple", 0)[0].m_UniqueID);
		Assert.True (Ui.Get<ToolStripButton> (f, "btnLayer7").Checked);
	}

	[Fact]
	public void DrawsSkyLevelAndCubes ()
	{
		Assert.Equal (Cyan, Pixel (5, 5));
		Assert.Equal (Green, Pixel (cx + 100, cy));
		Assert.Equal (Blue, Pixel (cx, cy));
		Assert.Equal (Red, Pixel (cx, cy - 76));
	}

	[Fact]
	public void CameraOrbitsPansAndZooms ()
	{
		Func<Vector2> rot = () => Ui.Get<Vector2> (f, "m_CamRotation");
		Func<Vector3> target = () => Ui.Get<Vector3> (f, "m_CamTarget");
		Vector2 r0 = rot ();
		Press (MouseButtons.Right, 5, 5);
		Move (25, 15, MouseButtons.Right);
		Mouse ("Up", MouseButtons.Right, 25, 15);
		// Rotation moves 0.002 per pixel against the drag: 20 px right and 10 down give -0.04 and
		// -0.02.
		Assert.Equal (r0.X - 0.04f, rot ().X, 4);
		Assert.Equal (r0.Y - 0.02f, rot ().Y, 4);

		Ui.Get<ToolStripButton> (f, "btnReverseRot").Checked = true;
		Press (MouseButtons.Right, 5, 5);
		Move (25, 15, MouseButtons.Right);
		Mouse ("Up", MouseButtons.Right, 25, 15);
		// With reverse rotation on, the same drag turns back by as much, to the starting angles.
		Assert.Equal (r0.X, rot ().X, 4);
		Assert.Equal (r0.Y, rot ().Y, 4);

		Vector3 t0 = target ();
		Press (MouseButtons.Left, 5, 5);
		Move (5, 25, MouseButtons.Left);
		Mouse ("Up", MouseButtons.Left, 5, 25);
		// Dragging 20 px down with the left button pans the target by 0.1 scaled by the cosine of
		// the vertical angle.
		Assert.Equal (t0.Y + 0.1f * Math.Cos (r0.Y), target ().Y, 4);

		t0 = target ();
		// One wheel notch back (delta -120) moves the target by 0.1 times the cosine of the
		// vertical angle along X, and the level still shows at cx + 100.
		Mouse ("Wheel", MouseButtons.None, 5, 5, -120);
		Assert.Equal (t0.X + 0.1f * Math.Cos (r0.Y), target ().X, 4);
		Assert.NotEqual (Cyan, Pixel (cx + 100, cy));
	}

	[Fact]
	public void UncheckedModelPartsAreHidden ()
	{
		Model ().Nodes[0].Nodes[0].Checked = false;
		Assert.Equal (Cyan, Pixel (cx + 100, cy));
		Model ().Nodes[0].Nodes[0].Checked = true;
		Assert.Equal (Green, Pixel (cx + 100, cy));
		// Unchecking the parent hides its parts even though the child is checked again.
		Model ().Nodes[0].Checked = false;
		Assert.Equal (Cyan, Pixel (cx + 100, cy));
	}

	[Fact]
	public void DumpsATextureToPng ()
	{
		string folder = Directory.CreateDirectory (Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ())).FullName;
		string png = Path.Combine (folder, "grass.png");
		var dialog = Ui.Get<SaveFileDialog> (f, "texexport");
		// Mono's dialog opens in a folder of the test's own: in Desktop, which a new machine lacks,
		// its Save stops on a message, and over a temp folder of some hundred files it hangs.
		dialog.InitialDirectory = folder;
		Model ().SelectedNode = Model ().Nodes[0].Nodes[0];
		Ui.Modal (() => Ui.Click (f, "btnDumpTexture_Click"), d => Ui.Choose (dialog, png));
		using (var bmp = new Bitmap (png))
			Assert.Equal (Color.FromArgb (0, 255, 0).ToArgb (), bmp.GetPixel (1, 1).ToArgb ());
		Directory.Delete (folder, true);
		Assert.Equal ("Texture from 'walls/wall' successfully saved.", Status ());

		// This is called without Ui.Modal: a part with no texture gets only a status message, and
		// a dialog here would block the test.
		Model ().SelectedNode = Model ().Nodes[0].Nodes[1];
		Ui.Click (f, "btnDumpTexture_Click");
		Assert.Equal ("'walls/bare' has no texture associated.", Status ());
	}

	[Fact]
	public void SelectingInTheTreeFillsThePanelAndSelectionCube ()
	{
		Ui.Get<TabControl> (f, "tbcLeftPanel").SelectedIndex = 1;
		IPositionedObject obj = Objects ("Std", 1)[0];
		Tree ().SelectedNode = Tree ().Nodes[1].Nodes[0];
		Assert.Equal (0x30, ((ComboBox) Field (1)).SelectedIndex);
		Assert.Equal (4.5m, ((NumericUpDown) Field (5)).Value);
		Assert.Same (obj, Ui.Get<IPositionedObject> (Ui.Get<CGLG_ObjSelCube> (f, "m_SelCube"), "m_SelObject"));
		// Its column, drawn after the cube lists: yellow at alpha 0xD0 over the sky's cyan.
		Assert.Equal (0x2FFFD0u, Pixel (cx - 150, cy + 233) & 0xFFFFFF);

		// The second tab lists the simple objects.
		Ui.Get<TabControl> (f, "tbcObjTypeTabs").SelectedIndex = 1;
		Assert.Equal ("0020 - ", Tree ().Nodes[0].Nodes[0].Text);
	}

	[Fact]
	public void ClickingAnObjectInTheViewPicksIt ()
	{
		// The centre pixel is the blue simple cube, and picking it switches both tab controls to
		// it.
		Press (MouseButtons.Left, cx, cy);
		Mouse ("Up", MouseButtons.Left, cx, cy);
		Assert.Equal (1, Ui.Get<TabControl> (f, "tbcLeftPanel").SelectedIndex);
		Assert.Equal (1, Ui.Get<TabControl> (f, "tbcObjTypeTabs").SelectedIndex);
		Assert.Same (Objects ("Simple", 0)[0], Tree ().SelectedNode.Tag);
		Assert.Equal (0x20, ((ComboBox) Field (1)).SelectedIndex);
		// The pointer rests on it, so the hover cube is on it too: its column stays yellow
		// (alpha 0xD0 over the wall's green).
		Move (cx, cy);
		// Masking drops alpha. Red is 0xFF scaled by 0xD0/0xFF over green's zero red, green stays
		// 0xFF and blue stays 0.
		Assert.Equal (0x00FFD0u, Pixel (cx, cy + 40) & 0xFFFFFF);
	}

	[Fact]
	public void EditPanelChangesTheObjectAndItsCube ()
	{
		Press (MouseButtons.Left, cx, cy);
		Mouse ("Up", MouseButtons.Left, cx, cy);
		IPositionedObject obj = Objects ("Simple", 0)[0];
		((NumericUpDown) Field (7)).Value = 5.3m;
		Assert.Equal (5.3f, obj.ZPos);
		// The cube has moved off the centre, so the wall shows through.
		Assert.Equal (Green, Pixel (cx, cy));
		((ComboBox) Field (1)).SelectedIndex = 0x21;
		Assert.StartsWith ("0021", obj.GetDesc ());
	}

	[Fact]
	public void DraggingAndKeysMoveAndTurnTheObject ()
	{
		IPositionedObject obj = Objects ("Simple", 0)[0];
		Press (MouseButtons.Left, cx, cy);
		// A 20 px drag left moves the object along Z alone, and X and Y stay exactly 5.
		Move (cx - 20, cy, MouseButtons.Left);
		Assert.True (obj.ZPos > 5.03f && obj.XPos == 5 && obj.YPos == 5);
		// The wheel with the button held moves it in X and Y instead.
		Mouse ("Wheel", MouseButtons.Left, cx - 20, cy, -120);
		Assert.True (obj.XPos > 5 && obj.YPos > 5);
		Mouse ("Up", MouseButtons.Left, cx - 20, cy);
		Assert.Equal ((decimal) obj.ZPos, ((NumericUpDown) Field (7)).Value, 3);

		Press (MouseButtons.Right, cx - 20, cy);
		Move (cx, cy, MouseButtons.Right);
		Mouse ("Up", MouseButtons.Right, cx, cy);
		// 20 px of right-button drag turns it by exactly 1 unit of YRot.
		Assert.Equal (1f, obj.YRot, 4);

		float x = obj.XPos;
		float z = obj.ZPos;
		Ui.Call (f, "glc3DView_KeyDown", glc, new KeyEventArgs (Keys.D));
		Assert.True (obj.ZPos < z);
		Ui.Call (f, "glc3DView_KeyDown", glc, new KeyEventArgs (Keys.NumPad8));
		Assert.True (obj.XPos < x);
	}

	[Fact]
	public void StarLayerButtonsShowAndHideTheirObjects ()
	{
		Ui.Get<ToolStripButton> (f, "btnLayer0").PerformClick ();
		Assert.Equal ("Star 1", Tree ().Nodes[0].Text);
		Assert.Equal (Green, Pixel (cx, cy));
		Ui.Get<ToolStripButton> (f, "btnLayer1").PerformClick ();
		Assert.Equal ("Star 2", Tree ().Nodes[0].Text);
		Ui.Get<ToolStripButton> (f, "btnLayer0").PerformClick ();
		Assert.Equal ("All stars", Tree ().Nodes[0].Text);
		Assert.Equal (Blue, Pixel (cx, cy));
	}

	void SetBackground (int bg)
	{
		Ui.Modal (() => Ui.Click (f, "btnLevelSettings_Click"), d => {
			d.Controls.OfType<NumericUpDown> ().Single ().Value = bg;
			((Button) d.AcceptButton).PerformClick ();
		});
		Application.DoEvents ();
	}

	[Fact]
	public void LevelSettingsChangeTheSky ()
	{
		SetBackground (2);
		Assert.Equal (Magenta, Pixel (5, 5));
		SetBackground (9);
		// The name takes two digits, so 9 becomes vr09. When that fails to load, the sky clears to
		// opaque black.
		Assert.Equal ("Failed to load background 'data/vrbox/vr09.bmd'", Status ());
		Assert.Equal (0xFF000000, Pixel (5, 5));
	}

	[Fact]
	public void SavedChangesShowInANewEditor ()
	{
		Tree ().SelectedNode = Tree ().Nodes[0].Nodes[0];
		((NumericUpDown) Field (3)).Value = -1.25m;
		SetBackground (2);
		Ui.Click (f, "btnSaveLevel_Click");
		Assert.Equal ("Level saved", Status ());

		// A second editor reads the ROM file again, so the values below come from what the save
		// wrote.
		EditorMainForm again = Open ();
		Assert.Equal (-1.25f, Ui.Get<List<IPositionedObject>[]> (again, "m_StdObjects")[0][0].XPos);
		Assert.Equal (2, Ui.Get<CLevelSettings> (again, "m_LevelSettings").Background);
	}

	[Fact]
	public void ClosingReleasesTheEditor ()
	{
		f.Close ();
		Assert.True (f.IsDisposed);
		// Close disposes the form and removes it from the shared list.
		Assert.Empty (editors);
	}
}
