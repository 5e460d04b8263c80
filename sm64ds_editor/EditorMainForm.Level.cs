using System;
using System.Collections.Generic;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace sm64ds_editor
{
	/// <summary>
	/// The level's data and its 3D view: loading and releasing them, building the geometry and
	/// drawing it. The layout read here is written down in README.md.
	/// </summary>
	public partial class EditorMainForm
	{
		/// <summary>
		/// Level N lives in overlay 103 + N. The overlay's first word points to the level header:
		/// +0 a pointer kept as is, +4 the object table of all stars, +0x10 the star-layer table
		/// (12-byte entries, an object table pointer first) with its entry count at +0x14, +0x18
		/// the file ID of the level model and +0x1C the background (CLevelSettings).
		/// </summary>
		void LoadLevelData ()
		{
			m_LevelOverlay = new CNitroOverlay (m_ROM, (uint) (103 + m_LevelID));
			m_BaseRAMAddr = m_LevelOverlay.m_RAMAddr;
			m_LevelOffset = m_LevelOverlay.Read32 (0) - m_BaseRAMAddr;
			m_LevelSettings = new CLevelSettings (m_LevelOverlay, m_LevelOffset);

			m_StdObjects = new List<IPositionedObject>[8];
			m_SimpleObjects = new List<IPositionedObject>[8];
			m_ExtraObjects = new List<IPositionedObject>[8];
			for (int i = 0; i < 8; i++)
			{
				m_StdObjects[i] = new List<IPositionedObject> ();
				m_SimpleObjects[i] = new List<IPositionedObject> ();
				m_ExtraObjects[i] = new List<IPositionedObject> ();
			}

			ReadObjTable (m_LevelOverlay.Read32 (m_LevelOffset + 4));
			uint layertable = m_LevelOverlay.Read32 (m_LevelOffset + 0x10) - m_BaseRAMAddr;
			byte nblayers = m_LevelOverlay.Read8 (m_LevelOffset + 0x14);
			for (uint j = 0; j < nblayers; j++)
				ReadObjTable (m_LevelOverlay.Read32 (layertable + j*12));

			m_LevelModel = new CBMD (new CNitroFile (m_ROM, m_LevelOverlay.Read16 (m_LevelOffset + 0x18)));

			m_OSkyboxGeometry = new List<IGLGeometry> ();
			m_TSkyboxGeometry = new List<IGLGeometry> ();
			m_OLevelGeometry = new List<IGLGeometry> ();
			m_TLevelGeometry = new List<IGLGeometry> ();
			m_ObjCubesList = new Dictionary<uint, CGLG_ObjList> ();

			m_LayerMask = 0xFF;
			foreach (ToolStripButton btn in new ToolStripButton[] { btnLayer0, btnLayer1, btnLayer2, btnLayer3, btnLayer4, btnLayer5, btnLayer6, btnLayer7 })
				btn.Checked = true;
			PopulateObjList (m_CurObjType);
		}

		/// <summary>
		/// Releases every piece of the 3D view with its GL objects, in the view's context.
		/// </summary>
		void DeleteLevelData ()
		{
			if (!m_GLLoaded || glc3DView.Context == null)
				return;
			glc3DView.Context.MakeCurrent (glc3DView.WindowInfo);

			var pieces = new List<IGLGeometry> ();
			pieces.AddRange (m_OSkyboxGeometry);
			pieces.AddRange (m_TSkyboxGeometry);
			pieces.AddRange (m_OLevelGeometry);
			pieces.AddRange (m_TLevelGeometry);
			pieces.AddRange (m_ObjCubesList.Values);
			pieces.Add (m_SelCube);
			pieces.Add (m_HoverCube);
			foreach (IGLGeometry geo in pieces)
				((IDisposable) geo).Dispose ();
			m_OSkyboxGeometry.Clear ();
			m_TSkyboxGeometry.Clear ();
			m_OLevelGeometry.Clear ();
			m_TLevelGeometry.Clear ();
			m_ObjCubesList.Clear ();
			m_GLLoaded = false;
		}

		/// <summary>
		/// The level, a cube list for each category and star layer (standard objects red, simple
		/// ones blue), and the selection (yellow) and hover (white) cubes. The sky comes with the
		/// first paint, through ChangeBackground.
		/// </summary>
		void BuildGeometry ()
		{
			m_CSCache = new CClientStateCache ();
			BuildLevelGeometry ();

			List<IPositionedObject>[][] lists = { m_StdObjects, m_SimpleObjects, m_ExtraObjects };
			uint[] colors = { 0xFF0000FF, 0xFFFF0000, 0xFF00FF00 };
			for (int cat = 0; cat < 3; cat++)
			{
				for (int layer = 0; layer < 8; layer++)
				{
					CGLG_ObjList cubes = new CGLG_ObjList (m_CSCache, lists[cat][layer], colors[cat]);
					cubes.Toggle (true);
					m_ObjCubesList[(uint) (cat << 28 | layer << 24)] = cubes;
				}
			}

			m_SelCube = new CGLG_ObjSelCube (m_CSCache, 0x0000FFFF);
			m_SelCube.Toggle (true);
			m_HoverCube = new CGLG_ObjSelCube (m_CSCache, 0x00FFFFFF);
			m_HoverCube.Toggle (true);
		}

		/// <summary>
		/// Two passes. The picking pass draws the sky and the level in white (0xFFFFFFFF) and each
		/// object cube in the colour of its unique ID, and reads the 3x3 pixels around the mouse
		/// into m_PickingFrameBuffer (index 4 under the mouse). The visible pass then draws the sky,
		/// the level (opaque parts before translucent ones), the cubes of the shown star layers and
		/// the selection and hover cubes. The selection cube comes first, so on an object that is
		/// both selected and under the pointer it stays yellow.
		/// </summary>
		void Render3DMap ()
		{
			GL.MatrixMode (MatrixMode.Modelview);

			GL.Disable (EnableCap.Blend);
			GL.Disable (EnableCap.Dither);
			GL.Disable (EnableCap.Texture2D);
			GL.ClearColor (1f, 1f, 1f, 1f);
			GL.Clear (ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit | ClearBufferMask.StencilBufferBit);
			GL.LoadMatrix (ref m_CamMatrix);
			GL.Color4 ((byte) 255, (byte) 255, (byte) 255, (byte) 255);
			foreach (IGLGeometry geo in m_OLevelGeometry)
				geo.RenderPicking ();
			foreach (IGLGeometry geo in m_TLevelGeometry)
				geo.RenderPicking ();
			foreach (CGLG_ObjList cubes in ShownCubes ())
				cubes.RenderPicking ();
			GL.ReadPixels (m_MouseCoords.X - 1, glc3DView.Height - m_MouseCoords.Y - 2, 3, 3,
			               PixelFormat.Rgba, PixelType.UnsignedByte, m_PickingFrameBuffer);

			GL.Enable (EnableCap.Blend);
			GL.Enable (EnableCap.Dither);
			GL.Enable (EnableCap.Texture2D);
			GL.ClearColor (0f, 0f, 0f, 1f);
			GL.Clear (ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit | ClearBufferMask.StencilBufferBit);

			// The sky turns with the camera but never comes nearer: it is drawn first, without
			// depth, behind everything.
			GL.LoadMatrix (ref m_SkyboxMatrix);
			GL.DepthMask (false);
			foreach (IGLGeometry geo in m_OSkyboxGeometry)
				geo.Render ();
			foreach (IGLGeometry geo in m_TSkyboxGeometry)
				geo.Render ();
			GL.DepthMask (true);

			GL.LoadMatrix (ref m_CamMatrix);
			foreach (IGLGeometry geo in m_OLevelGeometry)
				geo.Render ();
			foreach (IGLGeometry geo in m_TLevelGeometry)
				geo.Render ();
			foreach (CGLG_ObjList cubes in ShownCubes ())
				cubes.Render ();
			m_SelCube.Render ();
			m_HoverCube.Render ();
		}

		/// <summary>
		/// The cube lists of every category for the star layers in m_LayerMask.
		/// </summary>
		IEnumerable<CGLG_ObjList> ShownCubes ()
		{
			for (int layer = 0; layer < 8; layer++)
			{
				if ((m_LayerMask & (1 << layer)) == 0)
					continue;
				for (int cat = 0; cat < 3; cat++)
					yield return m_ObjCubesList[(uint) (cat << 28 | layer << 24)];
			}
		}

		/// <summary>
		/// "All": the objects that every star shows (layer 0).
		/// </summary>
		void btnLayer0_Click (object sender, EventArgs e)
		{
			btnLayerN_Click (sender, e);
		}

		/// <summary>
		/// Shows or hides the objects of the button's star layer (its tag) in the tree and the view.
		/// </summary>
		void btnLayerN_Click (object sender, EventArgs e)
		{
			ToolStripButton btn = (ToolStripButton) sender;
			uint bit = 1u << int.Parse ((string) btn.Tag);
			if (btn.Checked)
				m_LayerMask |= bit;
			else
				m_LayerMask &= ~bit;

			PopulateObjList (m_CurObjType);
			glc3DView.Refresh ();
		}
	}
}
