/*
 * Hosts the editor window for one level of a Nintendo DS ROM: it reads the level's object tables
 * out of an overlay, lists the objects by type and star layer, and draws the level model, skybox
 * and object markers in an OpenTK view. Objects can be selected from the tree or by picking in the
 * view, then moved, rotated or edited through a generated panel of controls; every path ends by
 * refreshing the object's marker cube and the selection cube. A 32-bit ID ties the parts together:
 * the top four bits hold the category (0 standard, 1 simple, 2 extra, 0xF for sky or nothing), the
 * next four hold the layer, and the low 24 bits hold the index in that layer's list. Saving writes
 * the settings, every object and the overlay back between BeginRW and EndRW, then asks every open
 * editor to reload its overlay. Adding an object inserts a record into the overlay and shifts
 * every pointer that lies behind the insertion point.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace sm64ds_editor
{
	public partial class EditorMainForm : Form
	{
		// controls
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton btnSaveLevel;
		private System.Windows.Forms.ToolStripButton btnLevelSettings;
		/// <summary>
		/// OpenTK control that owns the GL context; its Paint and Resize handlers do nothing until
		/// glc3DView_Load has set m_GLLoaded.
		/// </summary>
		private OpenTK.GLControl glc3DView;
		private System.Windows.Forms.TreeView tvModelBlocks;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.TabControl tbcLeftPanel;
		private System.Windows.Forms.TabPage tbpModelBlox;
		private System.Windows.Forms.TabPage tbpObjects;
		private System.Windows.Forms.TabControl tbcObjTypeTabs;
		private System.Windows.Forms.TabPage tbpObj0Panel;
		private System.Windows.Forms.TabPage tbpObj1Panel;
		private System.Windows.Forms.SplitContainer scObjPanelContainer;
		private System.Windows.Forms.StatusStrip sbrStatus;
		private System.Windows.Forms.ToolStripStatusLabel sblStatusLabel;
		private System.Windows.Forms.TableLayoutPanel tlpObjEditPanel;
		private System.Windows.Forms.ToolStripButton btnLayer0;
		private System.Windows.Forms.ToolStripButton btnLayer1;
		private System.Windows.Forms.ToolStripButton btnLayer2;
		private System.Windows.Forms.ToolStripButton btnLayer3;
		private System.Windows.Forms.ToolStripButton btnLayer4;
		private System.Windows.Forms.ToolStripButton btnLayer5;
		private System.Windows.Forms.ToolStripButton btnLayer6;
		private System.Windows.Forms.ToolStripButton btnLayer7;
		private System.Windows.Forms.ToolStrip toolStrip2;
		/// <summary>
		/// One tree view serves all object-type tabs; tbcObjTypeTabs_SelectedIndexChanged moves it
		/// into whichever tab is selected.
		/// </summary>
		private System.Windows.Forms.TreeView tvObjectList;
		private System.Windows.Forms.ToolStripSplitButton btnAddObject;
		private System.Windows.Forms.TabPage tbpObj2Panel;
		private System.Windows.Forms.ToolStripMenuItem btnAddObj0;
		private System.Windows.Forms.ToolStripMenuItem btnAddObj1;
		private System.Windows.Forms.ToolStripMenuItem btnAddObj2;
		private System.Windows.Forms.ToolStripMenuItem btnAddObj3;
		private System.Windows.Forms.ToolStripMenuItem btnAddObj4;
		private System.Windows.Forms.ToolStripMenuItem btnAddObj5;
		private System.Windows.Forms.ToolStripMenuItem btnAddObj6;
		private System.Windows.Forms.ToolStripButton btnRemoveObject;
		private System.Windows.Forms.ToolStripMenuItem btnAddObj7;
		private System.Windows.Forms.ContextMenuStrip ctm3DOptions;
		private System.Windows.Forms.ToolStripMenuItem btnDumpTexture;
		private System.Windows.Forms.SaveFileDialog texexport;
		/// <summary>
		/// When checked, glc3DView_MouseMove negates both drag deltas before rotating the camera.
		/// </summary>
		private System.Windows.Forms.ToolStripButton btnReverseRot;
		private System.ComponentModel.IContainer components;

		// attributes
		List<EditorMainForm> m_EditorList;

		/// <summary>
		/// ROM shared with the other editors; it supplies object names, file IDs, the skybox files
		/// and the extra pointer tables that AddObject must patch.
		/// </summary>
		CNitroROM m_ROM;

		/// <summary>
		/// Returned by GetLevelID and passed to the ROM's FixTables so it can return the tables
		/// that belong to this level.
		/// </summary>
		int m_LevelID;

		/// <summary>
		/// Offset of the level header inside the overlay data; AddObject reads pointers at +0, +4
		/// and +0x10 and a layer-table count byte at +0x14.
		/// </summary>
		uint m_LevelOffset;
		/// <summary>
		/// Overlay holding the object tables; every object record and table is read from and
		/// written to its data.
		/// </summary>
		CNitroOverlay m_LevelOverlay;

		/// <summary>
		/// Pointers read from the overlay are RAM addresses; subtracting this value turns them into
		/// offsets in the overlay data, and adding it turns an offset back into a pointer.
		/// </summary>
		uint m_BaseRAMAddr;

		/// <summary>
		/// Edited by LevelSettingsForm; its Background value is compared with m_MyBackground on
		/// every form paint.
		/// </summary>
		CLevelSettings m_LevelSettings;
		/// <summary>
		/// Background number the current skybox was built for; 0 means no skybox.
		/// </summary>
		byte m_MyBackground;

		/// <summary>
		/// Each array is indexed by layer 0 to 7 (the three top bits of a table entry's type byte)
		/// and each list by the object's index, which is also the low 24 bits of its ID.
		/// </summary>
		List<IPositionedObject>[] m_StdObjects,
		                          m_SimpleObjects,
		                          m_ExtraObjects;
		/// <summary>
		/// Value of m_SelObjType and argument to SetupObjEditPanel meaning the edit panel is empty;
		/// no case in SetupObjEditPanel matches it.
		/// </summary>
		const int NO_OBJ_TYPE = -1;
		/// <summary>
		/// Category whose tree is shown (0 standard, 1 simple, 2 extra); also the list AddObject
		/// appends to.
		/// </summary>
		int m_CurObjType;
		/// <summary>
		/// Category whose controls are currently built in tlpObjEditPanel, so SetupObjEditPanel can
		/// skip rebuilding when the type does not change.
		/// </summary>
		int m_SelObjType;
		/// <summary>
		/// Bit i set means layer i gets a node in the object tree; bit 0 is the "All stars" layer,
		/// and btnAddObject_ButtonClick picks the lowest set bit.
		/// </summary>
		uint m_LayerMask;

		/// <summary>
		/// Stays null when background 0 is chosen or the file failed to load; BuildSkyboxGeometry
		/// then leaves both skybox lists empty.
		/// </summary>
		CBMD m_SkyboxModel;

		CBMD m_LevelModel;

		CKCL m_LevelCollMap;

		//OpenTK stuff
		float m_PixelFactorX, m_PixelFactorY;
		/// <summary>
		/// Nine pick IDs; the mouse handlers trust a pick only when entry 4 equals entries 1, 3, 5
		/// and 7, so a cursor on the edge between two objects picks nothing.
		/// </summary>
		uint [] m_PickingFrameBuffer;
		/// <summary>
		/// False until the GL view's Load event; guards Paint and Resize, which would otherwise
		/// issue GL calls without a context.
		/// </summary>
		bool m_GLLoaded;
		CClientStateCache m_CSCache;
		/// <summary>
		/// m_CamMatrix looks from m_CamPosition at m_CamTarget; m_SkyboxMatrix looks from the
		/// origin in the same direction, so the sky rotates with the camera but never moves.
		/// </summary>
		Matrix4 m_SkyboxMatrix, m_CamMatrix;
		/// <summary>
		/// X is the yaw and Y the pitch around the target, in radians.
		/// </summary>
		Vector2 m_CamRotation;
		/// <summary>
		/// Distance from the target to the camera along the orbit; only set once, to 1, in
		/// glc3DView_Load.
		/// </summary>
		float m_CamDistance;
		Vector3 m_CamPosition, m_CamTarget;
		/// <summary>
		/// Set by UpdateCamera when the pitch has passed a pole; the drag and key handlers then
		/// negate horizontal movement so it still follows the mouse.
		/// </summary>
		bool m_UpsideDown;

		/// <summary>
		/// O lists hold opaque parts and T lists translucent ones, split by IsTranslucent when the
		/// geometry is built.
		/// </summary>
		List<IGLGeometry> m_OSkyboxGeometry, m_TSkyboxGeometry,
						  m_OLevelGeometry, m_TLevelGeometry;
		/// <summary>
		/// Marker geometry per category and layer, keyed by the ID's top byte (for example
		/// 0x12000000 for simple objects on layer 2); Update takes the low 24 bits as the object
		/// index.
		/// </summary>
		Dictionary<uint, CGLG_ObjList> m_ObjCubesList;

		/// <summary>
		/// Both use the pick-ID encoding; 0xFFFFFFFF (category 0xF) means nothing selected or the
		/// sky under the cursor when the button went down.
		/// </summary>
		uint m_Selection, m_UnderCursor;
		/// <summary>
		/// Object that drags, wheel moves, keys and edit-panel changes act on; it is only read
		/// while m_Selection names an object.
		/// </summary>
		IPositionedObject m_SelectedObj;
		/// <summary>
		/// m_SelCube marks the selected object and m_HoverCube the one under an idle cursor;
		/// Update(null) hides either.
		/// </summary>
		CGLG_ObjSelCube m_SelCube, m_HoverCube;
		/// <summary>
		/// 0 while no button is held, 1 for a left drag and 2 for a right drag; a second button
		/// pressed during a drag is ignored.
		/// </summary>
		int m_MouseDown;
		/// <summary>
		/// Last cursor position, used by the wheel handler to offset a moved object toward the
		/// cursor.
		/// </summary>
		Point m_MouseCoords;

		/// <summary>
		/// Where the current press started; MouseUp compares against it to tell a click from a
		/// drag.
		/// </summary>
		Point m_LastMouseClick;
		/// <summary>
		/// Previous MouseMove position, so each move handles only the delta since the last event.
		/// </summary>
		Point m_LastMouseMove;

		/// <summary>
		/// Builds the controls before reading the level, so the data load can already use them; GL
		/// setup waits for the view's Load event.
		/// </summary>
		public EditorMainForm (List<EditorMainForm> editorlist,
		                       CNitroROM rom, int levelid)
		{
			m_MouseDown = 0;
			m_GLLoaded = false;
			InitializeComponent ();

			this.m_EditorList = editorlist;

			m_ROM = rom;

			m_LevelID = levelid;

			//Read level stuff, and make separate objects for each type
			LoadLevelData ();

			sblStatusLabel.Text = "Ready";
			m_CurObjType = 0;
			m_SelObjType = NO_OBJ_TYPE;
		}

		/// <summary>
		/// Called from Dispose; removing this form from the shared list keeps later saves in other
		/// editors from calling UpdateStuff on a closed window.
		/// </summary>
		void CleanUp ()
		{
			DeleteLevelData ();

			m_EditorList.Remove (this);

			if (components != null)
				components.Dispose ();
		}

#region Windows Form Designer generated code

		/// <summary>
		/// Designer-built layout; the handlers wired here are all defined further down in this
		/// class.
		/// </summary>
		void InitializeComponent ()
		{
			this.components = new System.ComponentModel.Container ();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof (EditorMainForm));
			// Placeholder nodes; PopulateObjList clears the tree and replaces them as soon as an
			// object tab is shown.
			System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode ("Common");
			System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode ("Layer blahblah");
			this.toolStrip1 = new System.Windows.Forms.ToolStrip ();
			this.btnSaveLevel = new System.Windows.Forms.ToolStripButton ();
			this.btnLevelSettings = new System.Windows.Forms.ToolStripButton ();
			this.btnLayer0 = new System.Windows.Forms.ToolStripButton ();
			this.btnLayer1 = new System.Windows.Forms.ToolStripButton ();
			this.btnLayer2 = new System.Windows.Forms.ToolStripButton ();
			this.btnLayer3 = new System.Windows.Forms.ToolStripButton ();
			this.btnLayer4 = new System.Windows.Forms.ToolStripButton ();
			this.btnLayer5 = new System.Windows.Forms.ToolStripButton ();
			this.btnLayer6 = new System.Windows.Forms.ToolStripButton ();
			this.btnLayer7 = new System.Windows.Forms.ToolStripButton ();
			this.glc3DView = new OpenTK.GLControl ();
			this.tvModelBlocks = new System.Windows.Forms.TreeView ();
			this.ctm3DOptions = new System.Windows.Forms.ContextMenuStrip (this.components);
			this.btnDumpTexture = new System.Windows.Forms.ToolStripMenuItem ();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer ();
			this.tbcLeftPanel = new System.Windows.Forms.TabControl ();
			this.tbpModelBlox = new System.Windows.Forms.TabPage ();
			this.tbpObjects = new System.Windows.Forms.TabPage ();
			this.scObjPanelContainer = new System.Windows.Forms.SplitContainer ();
			this.tbcObjTypeTabs = new System.Windows.Forms.TabControl ();
			this.tbpObj0Panel = new System.Windows.Forms.TabPage ();
			this.tvObjectList = new System.Windows.Forms.TreeView ();
			this.tbpObj1Panel = new System.Windows.Forms.TabPage ();
			this.tbpObj2Panel = new System.Windows.Forms.TabPage ();
			this.tlpObjEditPanel = new System.Windows.Forms.TableLayoutPanel ();
			this.toolStrip2 = new System.Windows.Forms.ToolStrip ();
			this.btnAddObject = new System.Windows.Forms.ToolStripSplitButton ();
			this.btnAddObj0 = new System.Windows.Forms.ToolStripMenuItem ();
			this.btnAddObj1 = new System.Windows.Forms.ToolStripMenuItem ();
			this.btnAddObj2 = new System.Windows.Forms.ToolStripMenuItem ();
			this.btnAddObj3 = new System.Windows.Forms.ToolStripMenuItem ();
			this.btnAddObj4 = new System.Windows.Forms.ToolStripMenuItem ();
			this.btnAddObj5 = new System.Windows.Forms.ToolStripMenuItem ();
			this.btnAddObj6 = new System.Windows.Forms.ToolStripMenuItem ();
			this.btnAddObj7 = new System.Windows.Forms.ToolStripMenuItem ();
			this.btnRemoveObject = new System.Windows.Forms.ToolStripButton ();
			this.btnReverseRot = new System.Windows.Forms.ToolStripButton ();
			this.sbrStatus = new System.Windows.Forms.StatusStrip ();
			this.sblStatusLabel = new System.Windows.Forms.ToolStripStatusLabel ();
			this.texexport = new System.Windows.Forms.SaveFileDialog ();
			System.Windows.Forms.ToolStripSeparator toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator ();
			System.Windows.Forms.ToolStripSeparator toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator ();
			System.Windows.Forms.ToolStripLabel toolStripLabel1 = new System.Windows.Forms.ToolStripLabel ();
			// Layout is suspended while properties are set and resumed at the end, so the form
			// lays itself out once instead of per change.
			this.toolStrip1.SuspendLayout ();
			this.ctm3DOptions.SuspendLayout ();
			this.splitContainer1.Panel1.SuspendLayout ();
			this.splitContainer1.Panel2.SuspendLayout ();
			this.splitContainer1.SuspendLayout ();
			this.tbcLeftPanel.SuspendLayout ();
			this.tbpModelBlox.SuspendLayout ();
			this.tbpObjects.SuspendLayout ();
			this.scObjPanelContainer.Panel1.SuspendLayout ();
			this.scObjPanelContainer.Panel2.SuspendLayout ();
			this.scObjPanelContainer.SuspendLayout ();
			this.tbcObjTypeTabs.SuspendLayout ();
			this.tbpObj0Panel.SuspendLayout ();
			this.toolStrip2.SuspendLayout ();
			this.sbrStatus.SuspendLayout ();
			this.SuspendLayout ();
			//
			// toolStripSeparator1
			//
			toolStripSeparator1.Name = "toolStripSeparator1";
			toolStripSeparator1.Size = new System.Drawing.Size (6, 25);
			//
			// toolStripSeparator2
			//
			toolStripSeparator2.Name = "toolStripSeparator2";
			toolStripSeparator2.Size = new System.Drawing.Size (6, 25);
			//
			// toolStripLabel1
			//
			toolStripLabel1.Name = "toolStripLabel1";
			toolStripLabel1.Size = new System.Drawing.Size (125, 22);
			toolStripLabel1.Text = "Show objects for stars:";
			//
			// toolStrip1
			//
			this.toolStrip1.Items.AddRange (new System.Windows.Forms.ToolStripItem[] {
				this.btnSaveLevel,
				toolStripSeparator1,
				this.btnLevelSettings,
				toolStripSeparator2,
				toolStripLabel1,
				this.btnLayer0,
				this.btnLayer1,
				this.btnLayer2,
				this.btnLayer3,
				this.btnLayer4,
				this.btnLayer5,
				this.btnLayer6,
				this.btnLayer7});
			this.toolStrip1.Location = new System.Drawing.Point (0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size (963, 25);
			this.toolStrip1.TabIndex = 0;
			this.toolStrip1.Text = "toolStrip1";
			//
			// btnSaveLevel
			//
			this.btnSaveLevel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnSaveLevel.Image = ((System.Drawing.Image) (resources.GetObject ("btnSaveLevel.Image")));
			this.btnSaveLevel.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnSaveLevel.Name = "btnSaveLevel";
			this.btnSaveLevel.Size = new System.Drawing.Size (35, 22);
			this.btnSaveLevel.Text = "Save";
			this.btnSaveLevel.ToolTipText = "don't forget to click\r\nme regularly if you\r\ndon't want to lose\r\nyour changes";
			this.btnSaveLevel.Click += new System.EventHandler (this.btnSaveLevel_Click);
			//
			// btnLevelSettings
			//
			this.btnLevelSettings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnLevelSettings.Image = ((System.Drawing.Image) (resources.GetObject ("btnLevelSettings.Image")));
			this.btnLevelSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnLevelSettings.Name = "btnLevelSettings";
			this.btnLevelSettings.Size = new System.Drawing.Size (82, 22);
			this.btnLevelSettings.Text = "Level settings";
			this.btnLevelSettings.ToolTipText = "change the sky and all that";
			this.btnLevelSettings.Click += new System.EventHandler (this.btnLevelSettings_Click);
			//
			// btnLayer0
			//
			this.btnLayer0.CheckOnClick = true;
			this.btnLayer0.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnLayer0.Image = ((System.Drawing.Image) (resources.GetObject ("btnLayer0.Image")));
			this.btnLayer0.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnLayer0.Name = "btnLayer0";
			this.btnLayer0.Size = new System.Drawing.Size (25, 22);
			// Layer buttons carry their layer number as a string in Tag; the Add-object menu items
			// do the same and btnAddObjN_Click parses it.
			this.btnLayer0.Tag = "0";
			this.btnLayer0.Text = "All";
			this.btnLayer0.Click += new System.EventHandler (this.btnLayer0_Click);
			//
			// btnLayer1
			//
			this.btnLayer1.CheckOnClick = true;
			this.btnLayer1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnLayer1.Image = ((System.Drawing.Image) (resources.GetObject ("btnLayer1.Image")));
			this.btnLayer1.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnLayer1.Name = "btnLayer1";
			this.btnLayer1.Size = new System.Drawing.Size (23, 22);
			this.btnLayer1.Tag = "1";
			this.btnLayer1.Text = "1";
			this.btnLayer1.Click += new System.EventHandler (this.btnLayerN_Click);
			//
			// btnLayer2
			//
			this.btnLayer2.CheckOnClick = true;
			this.btnLayer2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnLayer2.Image = ((System.Drawing.Image) (resources.GetObject ("btnLayer2.Image")));
			this.btnLayer2.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnLayer2.Name = "btnLayer2";
			this.btnLayer2.Size = new System.Drawing.Size (23, 22);
			this.btnLayer2.Tag = "2";
			this.btnLayer2.Text = "2";
			this.btnLayer2.Click += new System.EventHandler (this.btnLayerN_Click);
			//
			// btnLayer3
			//
			this.btnLayer3.CheckOnClick = true;
			this.btnLayer3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnLayer3.Image = ((System.Drawing.Image) (resources.GetObject ("btnLayer3.Image")));
			this.btnLayer3.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnLayer3.Name = "btnLayer3";
			this.btnLayer3.Size = new System.Drawing.Size (23, 22);
			this.btnLayer3.Tag = "3";
			this.btnLayer3.Text = "3";
			this.btnLayer3.Click += new System.EventHandler (this.btnLayerN_Click);
			//
			// btnLayer4
			//
			this.btnLayer4.CheckOnClick = true;
			this.btnLayer4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnLayer4.Image = ((System.Drawing.Image) (resources.GetObject ("btnLayer4.Image")));
			this.btnLayer4.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnLayer4.Name = "btnLayer4";
			this.btnLayer4.Size = new System.Drawing.Size (23, 22);
			this.btnLayer4.Tag = "4";
			this.btnLayer4.Text = "4";
			this.btnLayer4.Click += new System.EventHandler (this.btnLayerN_Click);
			//
			// btnLayer5
			//
			this.btnLayer5.CheckOnClick = true;
			this.btnLayer5.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnLayer5.Image = ((System.Drawing.Image) (resources.GetObject ("btnLayer5.Image")));
			this.btnLayer5.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnLayer5.Name = "btnLayer5";
			this.btnLayer5.Size = new System.Drawing.Size (23, 22);
			this.btnLayer5.Tag = "5";
			this.btnLayer5.Text = "5";
			this.btnLayer5.Click += new System.EventHandler (this.btnLayerN_Click);
			//
			// btnLayer6
			//
			this.btnLayer6.CheckOnClick = true;
			this.btnLayer6.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnLayer6.Image = ((System.Drawing.Image) (resources.GetObject ("btnLayer6.Image")));
			this.btnLayer6.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnLayer6.Name = "btnLayer6";
			this.btnLayer6.Size = new System.Drawing.Size (23, 22);
			this.btnLayer6.Tag = "6";
			this.btnLayer6.Text = "6";
			this.btnLayer6.Click += new System.EventHandler (this.btnLayerN_Click);
			//
			// btnLayer7
			//
			this.btnLayer7.CheckOnClick = true;
			this.btnLayer7.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnLayer7.Image = ((System.Drawing.Image) (resources.GetObject ("btnLayer7.Image")));
			this.btnLayer7.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnLayer7.Name = "btnLayer7";
			this.btnLayer7.Size = new System.Drawing.Size (23, 22);
			this.btnLayer7.Tag = "7";
			this.btnLayer7.Text = "7";
			this.btnLayer7.Click += new System.EventHandler (this.btnLayerN_Click);
			//
			// glc3DView
			//
			this.glc3DView.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.glc3DView.BackColor = System.Drawing.Color.Black;
			this.glc3DView.Location = new System.Drawing.Point (0, 28);
			this.glc3DView.Name = "glc3DView";
			this.glc3DView.Size = new System.Drawing.Size (719, 535);
			this.glc3DView.TabIndex = 3;
			this.glc3DView.VSync = false;
			// All mouse, key, paint and resize input for the 3D view goes through these handlers.
			this.glc3DView.Load += new System.EventHandler (this.glc3DView_Load);
			this.glc3DView.MouseWheel += new System.Windows.Forms.MouseEventHandler (this.glc3DView_MouseWheel);
			this.glc3DView.Paint += new System.Windows.Forms.PaintEventHandler (this.glc3DView_Paint);
			this.glc3DView.MouseMove += new System.Windows.Forms.MouseEventHandler (this.glc3DView_MouseMove);
			this.glc3DView.MouseDown += new System.Windows.Forms.MouseEventHandler (this.glc3DView_MouseDown);
			this.glc3DView.Resize += new System.EventHandler (this.glc3DView_Resize);
			this.glc3DView.MouseUp += new System.Windows.Forms.MouseEventHandler (this.glc3DView_MouseUp);
			this.glc3DView.KeyDown += new System.Windows.Forms.KeyEventHandler (this.glc3DView_KeyDown);
			//
			// tvModelBlocks
			//
			this.tvModelBlocks.CheckBoxes = true;
			this.tvModelBlocks.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvModelBlocks.Location = new System.Drawing.Point (0, 0);
			this.tvModelBlocks.Margin = new System.Windows.Forms.Padding (0);
			this.tvModelBlocks.Name = "tvModelBlocks";
			this.tvModelBlocks.Size = new System.Drawing.Size (232, 537);
			this.tvModelBlocks.TabIndex = 5;
			this.tvModelBlocks.AfterCheck += new System.Windows.Forms.TreeViewEventHandler (this.tvModelBlocks_AfterCheck);
			this.tvModelBlocks.MouseClick += new System.Windows.Forms.MouseEventHandler (this.tvModelBlocks_MouseClick);
			//
			// ctm3DOptions
			//
			this.ctm3DOptions.Items.AddRange (new System.Windows.Forms.ToolStripItem[] {
				this.btnDumpTexture});
			this.ctm3DOptions.Name = "ctm3DOptions";
			this.ctm3DOptions.Size = new System.Drawing.Size (147, 26);
			//
			// btnDumpTexture
			//
			this.btnDumpTexture.Name = "btnDumpTexture";
			this.btnDumpTexture.Size = new System.Drawing.Size (146, 22);
			this.btnDumpTexture.Text = "Dump texture";
			this.btnDumpTexture.Click += new System.EventHandler (this.btnDumpTexture_Click);
			//
			// splitContainer1
			//
			this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			// The left panel keeps its width when the form is resized; the 3D view takes the rest.
			this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.splitContainer1.Location = new System.Drawing.Point (0, 25);
			this.splitContainer1.Margin = new System.Windows.Forms.Padding (0);
			this.splitContainer1.Name = "splitContainer1";
			//
			// splitContainer1.Panel1
			//
			this.splitContainer1.Panel1.Controls.Add (this.tbcLeftPanel);
			//
			// splitContainer1.Panel2
			//
			this.splitContainer1.Panel2.Controls.Add (this.toolStrip2);
			this.splitContainer1.Panel2.Controls.Add (this.glc3DView);
			this.splitContainer1.Size = new System.Drawing.Size (963, 563);
			this.splitContainer1.SplitterDistance = 240;
			this.splitContainer1.TabIndex = 6;
			//
			// tbcLeftPanel
			//
			this.tbcLeftPanel.Alignment = System.Windows.Forms.TabAlignment.Bottom;
			// Tab 0 is the model tree and tab 1 the object lists; glc3DView_MouseDown and
			// tbcObjTypeTabs_SelectedIndexChanged rely on index 1 being Objects.
			this.tbcLeftPanel.Controls.Add (this.tbpModelBlox);
			this.tbcLeftPanel.Controls.Add (this.tbpObjects);
			this.tbcLeftPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tbcLeftPanel.Location = new System.Drawing.Point (0, 0);
			this.tbcLeftPanel.Margin = new System.Windows.Forms.Padding (0);
			this.tbcLeftPanel.Multiline = true;
			this.tbcLeftPanel.Name = "tbcLeftPanel";
			this.tbcLeftPanel.SelectedIndex = 0;
			this.tbcLeftPanel.Size = new System.Drawing.Size (240, 563);
			this.tbcLeftPanel.TabIndex = 0;
			this.tbcLeftPanel.SelectedIndexChanged += new System.EventHandler (this.tbcLeftPanel_SelectedIndexChanged);
			//
			// tbpModelBlox
			//
			this.tbpModelBlox.Controls.Add (this.tvModelBlocks);
			this.tbpModelBlox.Location = new System.Drawing.Point (4, 4);
			this.tbpModelBlox.Margin = new System.Windows.Forms.Padding (0);
			this.tbpModelBlox.Name = "tbpModelBlox";
			this.tbpModelBlox.Size = new System.Drawing.Size (232, 537);
			this.tbpModelBlox.TabIndex = 0;
			this.tbpModelBlox.Text = "3D model";
			this.tbpModelBlox.UseVisualStyleBackColor = true;
			//
			// tbpObjects
			//
			this.tbpObjects.Controls.Add (this.scObjPanelContainer);
			this.tbpObjects.Location = new System.Drawing.Point (4, 4);
			this.tbpObjects.Margin = new System.Windows.Forms.Padding (0);
			this.tbpObjects.Name = "tbpObjects";
			this.tbpObjects.Size = new System.Drawing.Size (232, 537);
			this.tbpObjects.TabIndex = 1;
			this.tbpObjects.Text = "Objects";
			this.tbpObjects.UseVisualStyleBackColor = true;
			//
			// scObjPanelContainer
			//
			this.scObjPanelContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.scObjPanelContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			this.scObjPanelContainer.Location = new System.Drawing.Point (0, 0);
			this.scObjPanelContainer.Margin = new System.Windows.Forms.Padding (0);
			this.scObjPanelContainer.Name = "scObjPanelContainer";
			this.scObjPanelContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
			//
			// scObjPanelContainer.Panel1
			//
			this.scObjPanelContainer.Panel1.Controls.Add (this.tbcObjTypeTabs);
			//
			// scObjPanelContainer.Panel2
			//
			this.scObjPanelContainer.Panel2.Controls.Add (this.tlpObjEditPanel);
			this.scObjPanelContainer.Size = new System.Drawing.Size (232, 537);
			this.scObjPanelContainer.SplitterDistance = 242;
			this.scObjPanelContainer.TabIndex = 3;
			//
			// tbcObjTypeTabs
			//
			this.tbcObjTypeTabs.Controls.Add (this.tbpObj0Panel);
			this.tbcObjTypeTabs.Controls.Add (this.tbpObj1Panel);
			this.tbcObjTypeTabs.Controls.Add (this.tbpObj2Panel);
			this.tbcObjTypeTabs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tbcObjTypeTabs.Location = new System.Drawing.Point (0, 0);
			this.tbcObjTypeTabs.Margin = new System.Windows.Forms.Padding (0);
			this.tbcObjTypeTabs.Name = "tbcObjTypeTabs";
			this.tbcObjTypeTabs.SelectedIndex = 0;
			this.tbcObjTypeTabs.Size = new System.Drawing.Size (232, 242);
			this.tbcObjTypeTabs.TabIndex = 2;
			this.tbcObjTypeTabs.SelectedIndexChanged += new System.EventHandler (this.tbcObjTypeTabs_SelectedIndexChanged);
			//
			// tbpObj0Panel
			//
			this.tbpObj0Panel.Controls.Add (this.tvObjectList);
			this.tbpObj0Panel.Location = new System.Drawing.Point (4, 22);
			this.tbpObj0Panel.Margin = new System.Windows.Forms.Padding (0);
			this.tbpObj0Panel.Name = "tbpObj0Panel";
			this.tbpObj0Panel.Size = new System.Drawing.Size (224, 216);
			this.tbpObj0Panel.TabIndex = 0;
			this.tbpObj0Panel.Text = "Standard";
			this.tbpObj0Panel.UseVisualStyleBackColor = true;
			//
			// tvObjectList
			//
			this.tvObjectList.Dock = System.Windows.Forms.DockStyle.Fill;
			// Node text is painted by tvObjectList_DrawNode; with HideSelection off, the selected
			// object stays highlighted while the 3D view has focus.
			this.tvObjectList.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
			this.tvObjectList.HideSelection = false;
			this.tvObjectList.Location = new System.Drawing.Point (0, 0);
			this.tvObjectList.Margin = new System.Windows.Forms.Padding (0);
			this.tvObjectList.Name = "tvObjectList";
			treeNode1.Name = "Noeud0";
			treeNode1.Text = "Common";
			treeNode2.Name = "Noeud1";
			treeNode2.Text = "Layer blahblah";
			this.tvObjectList.Nodes.AddRange (new System.Windows.Forms.TreeNode[] {
				treeNode1,
				treeNode2});
			this.tvObjectList.ShowLines = false;
			this.tvObjectList.Size = new System.Drawing.Size (224, 216);
			this.tvObjectList.TabIndex = 0;
			this.tvObjectList.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler (this.tvObjectList_DrawNode);
			this.tvObjectList.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler (this.tvObjectList_BeforeSelect);
			//
			// tbpObj1Panel
			//
			this.tbpObj1Panel.Location = new System.Drawing.Point (4, 22);
			this.tbpObj1Panel.Margin = new System.Windows.Forms.Padding (0);
			this.tbpObj1Panel.Name = "tbpObj1Panel";
			this.tbpObj1Panel.Size = new System.Drawing.Size (224, 216);
			this.tbpObj1Panel.TabIndex = 1;
			this.tbpObj1Panel.Text = "Simple";
			this.tbpObj1Panel.UseVisualStyleBackColor = true;
			//
			// tbpObj2Panel
			//
			this.tbpObj2Panel.Location = new System.Drawing.Point (4, 22);
			this.tbpObj2Panel.Name = "tbpObj2Panel";
			this.tbpObj2Panel.Size = new System.Drawing.Size (224, 216);
			this.tbpObj2Panel.TabIndex = 2;
			this.tbpObj2Panel.Text = "Extra";
			this.tbpObj2Panel.UseVisualStyleBackColor = true;
			//
			// tlpObjEditPanel
			//
			this.tlpObjEditPanel.ColumnCount = 2;
			// These row and column styles only describe the initial layout; SetupObjEditPanel
			// switches every row to AutoSize when it fills the panel.
			this.tlpObjEditPanel.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Absolute, 100F));
			this.tlpObjEditPanel.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle ());
			this.tlpObjEditPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tlpObjEditPanel.Location = new System.Drawing.Point (0, 0);
			this.tlpObjEditPanel.Name = "tlpObjEditPanel";
			this.tlpObjEditPanel.RowCount = 9;
			this.tlpObjEditPanel.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Percent, 100F));
			this.tlpObjEditPanel.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 235F));
			this.tlpObjEditPanel.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 20F));
			this.tlpObjEditPanel.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 20F));
			this.tlpObjEditPanel.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 20F));
			this.tlpObjEditPanel.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 20F));
			this.tlpObjEditPanel.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 20F));
			this.tlpObjEditPanel.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 20F));
			this.tlpObjEditPanel.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 20F));
			this.tlpObjEditPanel.Size = new System.Drawing.Size (232, 291);
			this.tlpObjEditPanel.TabIndex = 0;
			//
			// toolStrip2
			//
			this.toolStrip2.Items.AddRange (new System.Windows.Forms.ToolStripItem[] {
				this.btnAddObject,
				this.btnRemoveObject,
				this.btnReverseRot});
			this.toolStrip2.Location = new System.Drawing.Point (0, 0);
			this.toolStrip2.Name = "toolStrip2";
			this.toolStrip2.Size = new System.Drawing.Size (719, 25);
			this.toolStrip2.TabIndex = 4;
			this.toolStrip2.Text = "toolStrip2";
			//
			// btnAddObject
			//
			this.btnAddObject.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnAddObject.DropDownItems.AddRange (new System.Windows.Forms.ToolStripItem[] {
				this.btnAddObj0,
				this.btnAddObj1,
				this.btnAddObj2,
				this.btnAddObj3,
				this.btnAddObj4,
				this.btnAddObj5,
				this.btnAddObj6,
				this.btnAddObj7});
			// Starts disabled; glc3DView_Load also hides it and the remove button.
			this.btnAddObject.Enabled = false;
			this.btnAddObject.Image = ((System.Drawing.Image) (resources.GetObject ("btnAddObject.Image")));
			this.btnAddObject.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnAddObject.Name = "btnAddObject";
			this.btnAddObject.Size = new System.Drawing.Size (81, 22);
			this.btnAddObject.Text = "Add object";
			this.btnAddObject.ToolTipText = "this level lacks Goombas, clearly";
			this.btnAddObject.ButtonClick += new System.EventHandler (this.btnAddObject_ButtonClick);
			//
			// btnAddObj0
			//
			this.btnAddObj0.Name = "btnAddObj0";
			this.btnAddObj0.Size = new System.Drawing.Size (115, 22);
			// Tag "0" to "7" becomes the layer argument of AddObject.
			this.btnAddObj0.Tag = "0";
			this.btnAddObj0.Text = "All stars";
			this.btnAddObj0.Click += new System.EventHandler (this.btnAddObjN_Click);
			//
			// btnAddObj1
			//
			this.btnAddObj1.Name = "btnAddObj1";
			this.btnAddObj1.Size = new System.Drawing.Size (115, 22);
			this.btnAddObj1.Tag = "1";
			this.btnAddObj1.Text = "Star 1";
			this.btnAddObj1.Click += new System.EventHandler (this.btnAddObjN_Click);
			//
			// btnAddObj2
			//
			this.btnAddObj2.Name = "btnAddObj2";
			this.btnAddObj2.Size = new System.Drawing.Size (115, 22);
			this.btnAddObj2.Tag = "2";
			this.btnAddObj2.Text = "Star 2";
			this.btnAddObj2.Click += new System.EventHandler (this.btnAddObjN_Click);
			//
			// btnAddObj3
			//
			this.btnAddObj3.Name = "btnAddObj3";
			this.btnAddObj3.Size = new System.Drawing.Size (115, 22);
			this.btnAddObj3.Tag = "3";
			this.btnAddObj3.Text = "Star 3";
			this.btnAddObj3.Click += new System.EventHandler (this.btnAddObjN_Click);
			//
			// btnAddObj4
			//
			this.btnAddObj4.Name = "btnAddObj4";
			this.btnAddObj4.Size = new System.Drawing.Size (115, 22);
			this.btnAddObj4.Tag = "4";
			this.btnAddObj4.Text = "Star 4";
			this.btnAddObj4.Click += new System.EventHandler (this.btnAddObjN_Click);
			//
			// btnAddObj5
			//
			this.btnAddObj5.Name = "btnAddObj5";
			this.btnAddObj5.Size = new System.Drawing.Size (115, 22);
			this.btnAddObj5.Tag = "5";
			this.btnAddObj5.Text = "Star 5";
			this.btnAddObj5.Click += new System.EventHandler (this.btnAddObjN_Click);
			//
			// btnAddObj6
			//
			this.btnAddObj6.Name = "btnAddObj6";
			this.btnAddObj6.Size = new System.Drawing.Size (115, 22);
			this.btnAddObj6.Tag = "6";
			this.btnAddObj6.Text = "Star 6";
			this.btnAddObj6.Click += new System.EventHandler (this.btnAddObjN_Click);
			//
			// btnAddObj7
			//
			this.btnAddObj7.Name = "btnAddObj7";
			this.btnAddObj7.Size = new System.Drawing.Size (115, 22);
			this.btnAddObj7.Tag = "7";
			this.btnAddObj7.Text = "Star 7";
			this.btnAddObj7.Click += new System.EventHandler (this.btnAddObjN_Click);
			//
			// btnRemoveObject
			//
			this.btnRemoveObject.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnRemoveObject.Enabled = false;
			this.btnRemoveObject.Image = ((System.Drawing.Image) (resources.GetObject ("btnRemoveObject.Image")));
			this.btnRemoveObject.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnRemoveObject.Name = "btnRemoveObject";
			this.btnRemoveObject.Size = new System.Drawing.Size (100, 22);
			this.btnRemoveObject.Text = "Remove selected";
			//
			// btnReverseRot
			//
			this.btnReverseRot.CheckOnClick = true;
			this.btnReverseRot.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnReverseRot.Image = ((System.Drawing.Image) (resources.GetObject ("btnReverseRot.Image")));
			this.btnReverseRot.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnReverseRot.Name = "btnReverseRot";
			this.btnReverseRot.Size = new System.Drawing.Size (96, 22);
			this.btnReverseRot.Text = "Reverse rotation";
			//
			// sbrStatus
			//
			this.sbrStatus.Items.AddRange (new System.Windows.Forms.ToolStripItem[] {
				this.sblStatusLabel});
			this.sbrStatus.Location = new System.Drawing.Point (0, 588);
			this.sbrStatus.Name = "sbrStatus";
			this.sbrStatus.Size = new System.Drawing.Size (963, 22);
			this.sbrStatus.TabIndex = 7;
			this.sbrStatus.Text = "statusStrip1";
			//
			// sblStatusLabel
			//
			this.sblStatusLabel.Name = "sblStatusLabel";
			this.sblStatusLabel.Size = new System.Drawing.Size (84, 17);
			this.sblStatusLabel.Text = "junk goes here";
			//
			// texexport
			//
			this.texexport.DefaultExt = "png";
			this.texexport.Filter = "PNG image|*.png";
			this.texexport.RestoreDirectory = true;
			this.texexport.Title = "Save texture to...";
			//
			// EditorMainForm
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF (6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size (963, 610);
			this.Controls.Add (this.sbrStatus);
			this.Controls.Add (this.splitContainer1);
			this.Controls.Add (this.toolStrip1);
			this.Icon = ((System.Drawing.Icon) (resources.GetObject ("$this.Icon")));
			this.Name = "EditorMainForm";
			this.Text = "EditorMainForm";
			// Form repaints check whether the background setting changed and rebuild the skybox if
			// so.
			this.Paint += new System.Windows.Forms.PaintEventHandler (this.EditorMainForm_Paint);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler (this.EditorMainForm_FormClosed);
			this.toolStrip1.ResumeLayout (false);
			this.toolStrip1.PerformLayout ();
			this.ctm3DOptions.ResumeLayout (false);
			this.splitContainer1.Panel1.ResumeLayout (false);
			this.splitContainer1.Panel2.ResumeLayout (false);
			this.splitContainer1.Panel2.PerformLayout ();
			this.splitContainer1.ResumeLayout (false);
			this.tbcLeftPanel.ResumeLayout (false);
			this.tbpModelBlox.ResumeLayout (false);
			this.tbpObjects.ResumeLayout (false);
			this.scObjPanelContainer.Panel1.ResumeLayout (false);
			this.scObjPanelContainer.Panel2.ResumeLayout (false);
			this.scObjPanelContainer.ResumeLayout (false);
			this.tbcObjTypeTabs.ResumeLayout (false);
			this.tbpObj0Panel.ResumeLayout (false);
			this.toolStrip2.ResumeLayout (false);
			this.toolStrip2.PerformLayout ();
			this.sbrStatus.ResumeLayout (false);
			this.sbrStatus.PerformLayout ();
			this.ResumeLayout (false);
			this.PerformLayout ();
		}
#endregion

#region Object table loading

		/// <summary>
		/// Reads one object table given as a RAM pointer; the table's first word is its entry count
		/// and its second a pointer to 8-byte entries, each describing a run of records of one kind
		/// on one layer.
		/// </summary>
		void ReadObjTable (uint offset)
		{
			// A null pointer means the layer has no table.
			if (offset == 0)
				return;

			// From here on offset is a position in the overlay data, not a RAM address.
			offset -= m_BaseRAMAddr;

			byte bufobjtype, layer, tmp, comp;
			uint tmp32;

			uint nbobjsinfo = m_LevelOverlay.Read32 (offset);
			uint offsobjsinfo = m_LevelOverlay.Read32 (offset + 4) - m_BaseRAMAddr;

			for (uint i = 0; i < nbobjsinfo; i++)
			{
				// Entry layout: byte 0 is kind and layer, byte 1 the record count, and the word at
				// +4 the RAM pointer to the first record.
				uint offsobj = offsobjsinfo + i*8;
				bufobjtype = m_LevelOverlay.Read8 (offsobj);
				tmp = m_LevelOverlay.Read8 (offsobj + 1);
				tmp32 = m_LevelOverlay.Read32 (offsobj + 4) - m_BaseRAMAddr;

				// Low five bits give the kind, top three the layer; for example 0x45 is
				// 0b010_00101, kind 5 on layer 2.
				comp = (byte) (bufobjtype & 0b11111);
				layer = (byte) (bufobjtype >> 5);

				// Only kinds 0 and 5 are loaded; entries of any other kind are skipped, though
				// their records stay in the overlay.
				switch (comp)
				{
					case 0:
						// Standard records are 0x10 bytes apart, so record j of a run starts at
						// tmp32 + j*0x10; the current list length becomes the object's index,
						// keeping index equal to list position.
						for (byte j = 0; j < tmp; j++)
							m_StdObjects[layer].Add (new CStdObject (m_LevelOverlay, tmp32 + j*0x10u, layer, (uint) m_StdObjects[layer].Count, false));
					break;
						
					case 5:
						for (byte j = 0; j < tmp; j++)
							m_SimpleObjects[layer].Add (new CSimpleObject (m_LevelOverlay, tmp32 + j*8u, layer, (uint) m_SimpleObjects[layer].Count, false));
					break;
				}
			}
		}

		/// <summary>
		/// Adds delta to every pointer in an object table that is at or above fixstart: the
		/// header's entry-array pointer first, then each entry's record pointer.
		/// </summary>
		void FixObjectTable (uint offset, uint fixstart, int delta)
		{
			// Zero means no table, so there is nothing to patch.
			if (offset == 0)
				return;

			offset -= m_BaseRAMAddr;

			// The header pointer is patched before the entries are read, so the loop below walks
			// the array at its shifted position.
			uint tmp32 = m_LevelOverlay.Read32 (offset + 4);
			if (tmp32 >= fixstart)
			{
				tmp32 = (uint) ((int)tmp32 + delta);
				m_LevelOverlay.Write32 (offset + 4, tmp32);
			}

			// Re-reads the (possibly updated) pointer so the entries are found where the block
			// move placed them.
			uint nbobjsinfo = m_LevelOverlay.Read32 (offset);
			uint offsobjsinfo = m_LevelOverlay.Read32 (offset + 4) - m_BaseRAMAddr;

			for (uint i = 0; i < nbobjsinfo; i++)
			{
				uint offstmp = offsobjsinfo + i*8;
				tmp32 = m_LevelOverlay.Read32 (offstmp + 4);
				if (tmp32 >= fixstart)
				{
					tmp32 = (uint) ((int)tmp32 + delta);
					m_LevelOverlay.Write32 (offstmp + 4, tmp32);
				}
			}
		}
#endregion

		/// <summary>
		/// Appends one record of the given category to the first matching run on the given layer,
		/// opens a gap for it by moving the rest of the overlay, shifts every known pointer that
		/// lies past the gap, and then selects the new object as if it had been clicked.
		/// </summary>
		void AddObject (int type, int layer)
		{
			MessageBox.Show ("You are truly extraordinary to have managed to reach this place.\nHowever, this feature doesn't work, and your level is now most likely corrupted. Enjoy!",
			                 "SM64DS Editor - oops", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

			if (type < 0)
				return;

			// Only standard (0) and simple (1) objects can be added; each array is indexed by
			// type.
			const int NB_OBJ_TYPES = 2;

			byte[] objmagic;
			uint[] objsize;

			// I ain't implementing arrays of layer masks
			objmagic = new byte[NB_OBJ_TYPES] {0/*Std*/, 0b101/*Simple*/};
			// Record sizes match the strides ReadObjTable uses: 0x10 bytes for standard objects
			// and 8 for simple ones.
			objsize = new uint[NB_OBJ_TYPES] {0x10, 8};

			// Sentinel meaning no run with room has been found yet.
			uint addr = 0xFFFFFFFF;

			// Hunt for free space
			// Loop through all layers
			// If any layer already uses that object type with the same layer,
			//  the new object is appended to that group
			uint tableoffs = m_LevelOverlay.Read32 (m_LevelOffset + 0x10) - m_BaseRAMAddr;
			// The layer table has this many 12-byte entries, each starting with a RAM pointer to
			// an object table (or zero).
			byte nblayers = m_LevelOverlay.Read8 (m_LevelOffset + 0x14);

			for (byte j = 0; j < nblayers; j++)
			{
				// Entry j starts at j*12; only its first word, the object-table pointer, is used
				// here.
				uint ptr = m_LevelOverlay.Read32 (tableoffs + (uint)(j*12));
				if (ptr == 0)
					continue;
				ptr -= m_BaseRAMAddr;

				uint nbobjsinfo = m_LevelOverlay.Read32 (ptr);
				uint offsobjsinfo = m_LevelOverlay.Read32 (ptr + 4) - m_BaseRAMAddr;

				for (uint i = 0; i < nbobjsinfo; i++)
				{
					uint offsobj = offsobjsinfo + i*8;

					byte byType = m_LevelOverlay.Read8 (offsobj);
					byte byNumObjs = m_LevelOverlay.Read8 (offsobj + 1);
					uint offsData = m_LevelOverlay.Read32 (offsobj + 4) - m_BaseRAMAddr;

					byte comp = (byte) (byType & 0x1F);
					byte mask = (byte) (byType >> 5);

					// Only a run with the same kind code and layer can take the new record.
					if (comp != objmagic[type])
						continue;
					if (mask != layer)
						continue;
					// The count is one byte, so a run already holding 255 records cannot grow.
					if (byNumObjs == 255)
						continue;

					// The new record goes straight after the run's last one; for example, with
					// data at offset 0x1000 and three standard records it lands at 0x1000 + 0x10*3
					// = 0x1030.
					addr = offsData + objsize[type] * byNumObjs;

					// The count is raised before the data move; the entry itself sits in the
					// table, so its own position is fixed up by the pointer passes below if it
					// lies past the gap.
					m_LevelOverlay.Write8 (offsobj + 1, (byte)(byNumObjs + 1));

					break;
				}

				if (addr != 0xFFFFFFFF)
					break;
			}

			// Thrown when no layer has a run of this kind and layer with fewer than 255 records;
			// the overlay is unchanged at that point.
			if (addr == 0xFFFFFFFF)
				throw new Exception ("Failed to add object: no available space found.\nIf you see this, it means Tomas Brenk should get off his lazy fat ass.");

			// if got into here, it means free space found
			uint offs = objsize[type];
			// Copies everything from addr to the end of the data forward by one record size,
			// opening the gap at addr.
			m_LevelOverlay.WriteBlock (addr + offs, m_LevelOverlay.ReadBlock (addr, (uint) m_LevelOverlay.m_Data.Length - addr));

			uint bufaddr = m_BaseRAMAddr + addr;
			// Only pointers into [bufaddr, buffend) are shifted; buffend excludes the last
			// record-size bytes, since those bytes moved past the old end of the data.
			uint buffend = m_BaseRAMAddr + (uint) m_LevelOverlay.m_Data.Length - offs;

			// The three level-header pointers at +0, +4 and +0x10 are each checked and shifted if
			// they point into the moved range.
			uint test = m_LevelOverlay.Read32 (m_LevelOffset);
			if (test >= bufaddr && test < buffend)
			{
				test += offs;
				m_LevelOverlay.Write32 (m_LevelOffset, test);
			}
			test = m_LevelOverlay.Read32 (m_LevelOffset + 4);
			if (test >= bufaddr && test < buffend)
			{
				test += offs;
				m_LevelOverlay.Write32 (m_LevelOffset + 4, test);
			}
			test = m_LevelOverlay.Read32 (m_LevelOffset + 0x10);
			if (test >= bufaddr && test < buffend)
			{
				test += offs;
				m_LevelOverlay.Write32 (m_LevelOffset + 0x10, test);
			}

			// The table at header +4 is patched through FixObjectTable, which shifts its array and
			// record pointers by the same amount.
			FixObjectTable (m_LevelOverlay.Read32 (m_LevelOffset + 4), bufaddr, (int) offs);

			// Re-read after the header fix, because the layer table itself may have moved.
			tableoffs = m_LevelOverlay.Read32 (m_LevelOffset + 0x10) - m_BaseRAMAddr;

			for (byte j = 0; j < nblayers; j++)
			{
				test = m_LevelOverlay.Read32 (tableoffs + (uint)(j*12));
				if (test >= bufaddr && test < buffend)
				{
					test += offs;
					m_LevelOverlay.Write32 (tableoffs + (uint)(j*12), test);
				}

				FixObjectTable (m_LevelOverlay.Read32 (tableoffs + (uint)(j*12)), bufaddr, (int) offs);
			}

			// The ROM returns further tables tied to this level; for each one, the word at its
			// start and the words at offsets 32 to 0xA0 are shifted the same way (33 words).
			uint[] fixtables = m_LevelOverlay.m_ROM.FixTables (m_LevelID, bufaddr, (int) offs);
			foreach (uint e in fixtables)
			{
				uint eaddr = e - m_BaseRAMAddr;

				test = m_LevelOverlay.Read32 (eaddr);
				if (test >= bufaddr && test < buffend)
				{
					test += offs;
					m_LevelOverlay.Write32 (eaddr, test);
				}

				for (uint i = 32; i < 0xA4; i+=4)
				{
					test = m_LevelOverlay.Read32 (eaddr + i);
					if (test >= bufaddr && test < buffend)
					{
						test += offs;
						m_LevelOverlay.Write32 (eaddr + i, test);
					}
				}
			}

			// Add new object in lists, create list entry on form
			List<IPositionedObject>[][] cats = new List<IPositionedObject>[3][];
			// Category arrays indexed like the pick-ID's top nibble.
			cats[0] = m_StdObjects;
			cats[1] = m_SimpleObjects;
			cats[2] = m_ExtraObjects;

			IPositionedObject temp = null;
			// The new object is marked with true as the last argument, unlike objects built by
			// ReadObjTable; its index is the list's current length.
			switch (type)
			{
				case 0:
					temp = new CStdObject (m_LevelOverlay,
										         addr,
										         (byte) layer,
										         (uint) m_StdObjects[layer].Count, true );
					break;
				case 1:
					temp = new CSimpleObject (m_LevelOverlay,
										            addr,
										            (byte) layer,
										            (uint) m_SimpleObjects[layer].Count, true );
					break;
			}
			cats[m_CurObjType][layer].Add (temp);

			// Category node names are "cat_" plus the hex of category<<28 | layer<<24, for example
			// "cat_12000000" for simple objects on layer 2; Find returns matches, and the first is
			// used.
			TreeNode thistype = tvObjectList.Nodes.Find (String.Format ("cat_{0:X8}", m_CurObjType << 28 | layer << 24), true)[0];
			TreeNode tempnode = thistype.Nodes.Add (String.Format ("{0:X8}", temp.m_UniqueID), temp.GetDesc ());
			tempnode.Tag = temp;

			// Rebuilds the whole marker list for that category and layer, since a new entry was
			// added rather than one moved.
			m_ObjCubesList[(uint)(m_CurObjType << 28 | layer << 24)].UpdateAll ();

			// Select the new object, this will trigger some crucial updating stuff
			m_MouseDown = 1;
			// The selection state is set by hand in the same form glc3DView_MouseDown produces,
			// with m_MouseDown at 1 as if the left button were held.
			m_Selection = (uint)(m_CurObjType << 28 | layer << 24) | temp.m_UniqueID;
			m_UnderCursor = m_Selection;
			m_SelectedObj = temp;

			m_SelCube.Update (temp);
			SetupObjEditPanel (m_CurObjType);
			temp.FillEditPanel (tlpObjEditPanel, 0);

			tvObjectList.SelectedNode = tempnode;
			tvObjectList.SelectedNode.EnsureVisible ();
		}

		// Loads the object tree for the given object type
		void PopulateObjList (int type)
		{
			// A negative type (NO_OBJ_TYPE) leaves the tree as it is.
			if (type < 0)
			{
				return;
			}

			// Index i is the layer number and matches the captions of the layer and add-object
			// buttons.
			string[] layers =
			{
				"All stars",
				"Star 1", "Star 2", "Star 3", "Star 4", "Star 5", "Star 6", "Star 7"
			};
			List<IPositionedObject>[][] lists = new List<IPositionedObject>[3][];
			lists[0] = m_StdObjects;
			lists[1] = m_SimpleObjects;
			lists[2] = m_ExtraObjects;

			tvObjectList.Nodes.Clear ();
			// Only layers whose bit is set in m_LayerMask get a node; for mask 0b00000101 the tree
			// shows "All stars" and "Star 2".
			for (int i = 0; i < 8; i++)
			{
				if ((m_LayerMask & (1 << i)) == 0)
					continue;
				// The layer node's Tag is the layer number, while object nodes carry the object,
				// so tvObjectList_BeforeSelect tells them apart by node level.
				TreeNode layernode = tvObjectList.Nodes.Add (String.Format ("cat_{0:X8}", type << 28 | i << 24), layers[i]);
				layernode.Tag = (uint) i;
				foreach (IPositionedObject obj in lists[type][i])
				{
					TreeNode tempnode = layernode.Nodes.Add (String.Format ("{0:X8}", obj.m_UniqueID), obj.GetDesc ());
					tempnode.Tag = obj;
				}
				layernode.Expand ();
			}
			// With an empty mask the tree has no nodes, and Nodes[0] would not exist.
			if (m_LayerMask != 0)
				tvObjectList.Nodes[0].EnsureVisible ();

			// Rebuilding the tree drops the selection, so the selection cube is hidden too.
			m_Selection = 0xFFFFFFFF;
			if (m_SelCube != null)
				m_SelCube.Update (null);
		}

		/// <summary>
		/// Builds label and input pairs for a category; each input's position in Controls (always
		/// odd, after its label) is the index objParamChanged hands to UpdateFromEditPanel, so the
		/// order of the Add calls defines the field numbering.
		/// </summary>
		void SetupObjEditPanel (int type)
		{
			// Rebuilding for the same type is skipped, which keeps the controls and their
			// handlers; m_SelObjType must therefore reflect the panel's real contents.
			if (m_SelObjType == type)
				return;

			// NO_OBJ_TYPE matches no case below, so the panel is simply left empty.
			tlpObjEditPanel.Controls.Clear ();
			switch (type)
			{
				#region Standard object
				case 0:
					tlpObjEditPanel.RowCount = 8;
					// Rows size to their controls, replacing the fixed heights set by the
					// designer.
					foreach (RowStyle i in tlpObjEditPanel.RowStyles)
					{
						i.SizeType = SizeType.AutoSize;
					}

					// Row 0
					tlpObjEditPanel.Controls.Add (new Label (), 0, 0);
					tlpObjEditPanel.Controls[0].Text = "Object ID:";
					tlpObjEditPanel.Controls.Add (new ComboBox (), 1, 0);
					tlpObjEditPanel.Controls[1].Dock = DockStyle.Fill;
					// 512 entries, so the combo index equals the object ID; items read like "0000
					// - name" with the ID in four hex digits.
					for (int i = 0; i < 512; i++)
					{
						((ComboBox)tlpObjEditPanel.Controls[1]).Items.Add (String.Format ("{0:X4} - {1}",
						                                                            i,
						                                                            m_ROM.GetObjectName (i)));
					}
					((ComboBox)tlpObjEditPanel.Controls[1]).SelectedIndexChanged += new EventHandler (objParamChanged);

					// Row 1
					tlpObjEditPanel.Controls.Add (new Label (), 0, 1);
					tlpObjEditPanel.Controls[2].Text = "X position:";
					// Positions run from -32.768 to 32.767 in steps of 0.001.
					tlpObjEditPanel.Controls.Add (new NumericUpDown (), 1, 1);
					tlpObjEditPanel.Controls[3].Dock = DockStyle.Fill;
					((NumericUpDown)tlpObjEditPanel.Controls[3]).DecimalPlaces = 3;
					((NumericUpDown)tlpObjEditPanel.Controls[3]).Increment = (decimal) 0.001f;
					((NumericUpDown)tlpObjEditPanel.Controls[3]).Minimum = (decimal) -32.768f;
					((NumericUpDown)tlpObjEditPanel.Controls[3]).Maximum = (decimal) 32.767f;
					((NumericUpDown)tlpObjEditPanel.Controls[3]).ValueChanged += new EventHandler (objParamChanged);

					// Row 2
					tlpObjEditPanel.Controls.Add (new Label (), 0, 2);
					tlpObjEditPanel.Controls[4].Text = "Y position:";
					tlpObjEditPanel.Controls.Add (new NumericUpDown (), 1, 2);
					tlpObjEditPanel.Controls[5].Dock = DockStyle.Fill;
					((NumericUpDown)tlpObjEditPanel.Controls[5]).DecimalPlaces = 3;
					((NumericUpDown)tlpObjEditPanel.Controls[5]).Increment = (decimal) 0.001f;
					((NumericUpDown)tlpObjEditPanel.Controls[5]).Minimum = (decimal) -32.768f;
					((NumericUpDown)tlpObjEditPanel.Controls[5]).Maximum = (decimal) 32.767f;
					((NumericUpDown)tlpObjEditPanel.Controls[5]).ValueChanged += new EventHandler (objParamChanged);

					// Row 3
					tlpObjEditPanel.Controls.Add (new Label (), 0, 3);
					tlpObjEditPanel.Controls[6].Text = "Z position:";
					tlpObjEditPanel.Controls.Add (new NumericUpDown (), 1, 3);
					tlpObjEditPanel.Controls[7].Dock = DockStyle.Fill;
					((NumericUpDown)tlpObjEditPanel.Controls[7]).DecimalPlaces = 3;
					((NumericUpDown)tlpObjEditPanel.Controls[7]).Increment = (decimal) 0.001f;
					((NumericUpDown)tlpObjEditPanel.Controls[7]).Minimum = (decimal) -32.768f;
					((NumericUpDown)tlpObjEditPanel.Controls[7]).Maximum = (decimal) 32.767f;
					((NumericUpDown)tlpObjEditPanel.Controls[7]).ValueChanged += new EventHandler (objParamChanged);

					// Row 4
					tlpObjEditPanel.Controls.Add (new Label (), 0, 4);
					tlpObjEditPanel.Controls[8].Text = "Y rotation:";
					// The step is 360/65536 degrees, about 0.0055, so one turn has 65536 steps;
					// the upper bound stops one step short of 180 so -180 and 180 are not both
					// allowed.
					tlpObjEditPanel.Controls.Add( new NumericUpDown (), 1, 4);
					tlpObjEditPanel.Controls[9].Dock = DockStyle.Fill;
					((NumericUpDown)tlpObjEditPanel.Controls[9]).DecimalPlaces = 9;
					((NumericUpDown)tlpObjEditPanel.Controls[9]).Increment = (decimal) (360.0f/65536);
					((NumericUpDown)tlpObjEditPanel.Controls[9]).Minimum = (decimal) -180;
					((NumericUpDown)tlpObjEditPanel.Controls[9]).Maximum = (decimal) (180 - 360.0f/65536);
					((NumericUpDown)tlpObjEditPanel.Controls[9]).ValueChanged += new EventHandler (objParamChanged);

					// Row 5
					tlpObjEditPanel.Controls.Add (new Label (), 0, 5);
					tlpObjEditPanel.Controls[10].Text = "Parameter 1:";
					// Parameters are free text; the matching object parses them in
					// UpdateFromEditPanel.
					tlpObjEditPanel.Controls.Add (new TextBox (), 1, 5);
					tlpObjEditPanel.Controls[11].Dock = DockStyle.Fill;
					tlpObjEditPanel.Controls[11].TextChanged += new EventHandler (objParamChanged);

					// Row 6
					tlpObjEditPanel.Controls.Add (new Label (), 0, 6);
					tlpObjEditPanel.Controls[12].Text = "Parameter 2:";
					tlpObjEditPanel.Controls.Add (new TextBox (), 1, 6);
					tlpObjEditPanel.Controls[13].Dock = DockStyle.Fill;
					tlpObjEditPanel.Controls[13].TextChanged += new EventHandler (objParamChanged);

					// Row 7
					tlpObjEditPanel.Controls.Add (new Label (), 0, 7);
					tlpObjEditPanel.Controls[14].Text = "Parameter 3:";
					tlpObjEditPanel.Controls.Add (new TextBox (), 1, 7);
					tlpObjEditPanel.Controls[15].Dock = DockStyle.Fill;
					tlpObjEditPanel.Controls[15].TextChanged += new EventHandler (objParamChanged);
					break;
					#endregion

				#region Simple object
				// Simple objects have no rotation row, so their parameter boxes sit at control
				// indices 9 and 11 instead of 11, 13 and 15.
				case 1:
					tlpObjEditPanel.RowCount = 6;
					foreach (RowStyle i in tlpObjEditPanel.RowStyles)
					{
						i.SizeType = SizeType.AutoSize;
					}

					// Row 0
					tlpObjEditPanel.Controls.Add (new Label (), 0, 0);
					tlpObjEditPanel.Controls[0].Text = "Object ID:";
					tlpObjEditPanel.Controls.Add (new ComboBox (), 1, 0);
					tlpObjEditPanel.Controls[1].Dock = DockStyle.Fill;
					for (int i = 0; i < 512; i++)
					{
						((ComboBox)tlpObjEditPanel.Controls[1]).Items.Add (String.Format ("{0:X4} - {1}",
						                                                            i,
						                                                            m_ROM.GetObjectName (i)));
					}
					((ComboBox)tlpObjEditPanel.Controls[1]).SelectedIndexChanged += new EventHandler (objParamChanged);

					// Row 1
					tlpObjEditPanel.Controls.Add (new Label (), 0, 1);
					tlpObjEditPanel.Controls[2].Text = "X position:";
					tlpObjEditPanel.Controls.Add (new NumericUpDown (), 1, 1);
					tlpObjEditPanel.Controls[3].Dock = DockStyle.Fill;
					((NumericUpDown)tlpObjEditPanel.Controls[3]).DecimalPlaces = 3;
					((NumericUpDown)tlpObjEditPanel.Controls[3]).Increment = (decimal) 0.001f;
					((NumericUpDown)tlpObjEditPanel.Controls[3]).Minimum = (decimal) -32.768f;
					((NumericUpDown)tlpObjEditPanel.Controls[3]).Maximum = (decimal) 32.767f;
					((NumericUpDown)tlpObjEditPanel.Controls[3]).ValueChanged += new EventHandler (objParamChanged);

					// Row 2
					tlpObjEditPanel.Controls.Add (new Label (), 0, 2);
					tlpObjEditPanel.Controls[4].Text = "Y position:";
					tlpObjEditPanel.Controls.Add (new NumericUpDown (), 1, 2);
					tlpObjEditPanel.Controls[5].Dock = DockStyle.Fill;
					((NumericUpDown)tlpObjEditPanel.Controls[5]).DecimalPlaces = 3;
					((NumericUpDown)tlpObjEditPanel.Controls[5]).Increment = (decimal) 0.001f;
					((NumericUpDown)tlpObjEditPanel.Controls[5]).Minimum = (decimal) -32.768f;
					((NumericUpDown)tlpObjEditPanel.Controls[5]).Maximum = (decimal) 32.767f;
					((NumericUpDown)tlpObjEditPanel.Controls[5]).ValueChanged += new EventHandler (objParamChanged);

					// Row 3
					tlpObjEditPanel.Controls.Add (new Label (), 0, 3);
					tlpObjEditPanel.Controls[6].Text = "Z position:";
					tlpObjEditPanel.Controls.Add (new NumericUpDown (), 1, 3);
					tlpObjEditPanel.Controls[7].Dock = DockStyle.Fill;
					((NumericUpDown)tlpObjEditPanel.Controls[7]).DecimalPlaces = 3;
					((NumericUpDown)tlpObjEditPanel.Controls[7]).Increment = (decimal) 0.001f;
					((NumericUpDown)tlpObjEditPanel.Controls[7]).Minimum = (decimal) -32.768f;
					((NumericUpDown)tlpObjEditPanel.Controls[7]).Maximum = (decimal) 32.767f;
					((NumericUpDown)tlpObjEditPanel.Controls[7]).ValueChanged += new EventHandler (objParamChanged);

					// Row 4
					tlpObjEditPanel.Controls.Add( new Label(), 0, 4);
					tlpObjEditPanel.Controls[8].Text = "Parameter 1:";
					tlpObjEditPanel.Controls.Add (new TextBox (), 1, 4);
					tlpObjEditPanel.Controls[9].Dock = DockStyle.Fill;
					tlpObjEditPanel.Controls[9].TextChanged += new EventHandler (objParamChanged);

					// Row 5
					tlpObjEditPanel.Controls.Add( new Label(), 0, 5);
					tlpObjEditPanel.Controls[10].Text = "Parameter 2:";
					tlpObjEditPanel.Controls.Add (new TextBox (), 1, 5);
					tlpObjEditPanel.Controls[11].Dock = DockStyle.Fill;
					tlpObjEditPanel.Controls[11].TextChanged += new EventHandler (objParamChanged);
					break;
					#endregion

				#region 'Extra' object - currently unused
				case 2:
					tlpObjEditPanel.RowCount = 8;
					foreach (RowStyle i in tlpObjEditPanel.RowStyles)
					{
						i.SizeType = SizeType.AutoSize;
					}

					// Row 0
					tlpObjEditPanel.Controls.Add (new Label (), 0, 0);
					tlpObjEditPanel.Controls[0].Text = "Object ID:";
					tlpObjEditPanel.Controls.Add (new ComboBox (), 1, 0);
					tlpObjEditPanel.Controls[1].Dock = DockStyle.Fill;
					for (int i = 0; i < 512; i++)
					{
						((ComboBox)tlpObjEditPanel.Controls[1]).Items.Add (String.Format ("{0:X4} - {1}",
						                                                            i,
						                                                            m_ROM.GetObjectName (i)));
					}
					((ComboBox)tlpObjEditPanel.Controls[1]).SelectedIndexChanged += new EventHandler (objParamChanged);

					// Row 1
					tlpObjEditPanel.Controls.Add (new Label (), 0, 1);
					tlpObjEditPanel.Controls[2].Text = "X position:";
					tlpObjEditPanel.Controls.Add (new NumericUpDown (), 1, 1);
					tlpObjEditPanel.Controls[3].Dock = DockStyle.Fill;
					((NumericUpDown)tlpObjEditPanel.Controls[3]).DecimalPlaces = 3;
					((NumericUpDown)tlpObjEditPanel.Controls[3]).Increment = (decimal) 0.001f;
					((NumericUpDown)tlpObjEditPanel.Controls[3]).Minimum = (decimal) -32.768f;
					((NumericUpDown)tlpObjEditPanel.Controls[3]).Maximum = (decimal) 32.767f;
					((NumericUpDown)tlpObjEditPanel.Controls[3]).ValueChanged += new EventHandler (objParamChanged);

					// Row 2
					tlpObjEditPanel.Controls.Add (new Label (), 0, 2);
					tlpObjEditPanel.Controls[4].Text = "Y position:";
					tlpObjEditPanel.Controls.Add (new NumericUpDown (), 1, 2);
					tlpObjEditPanel.Controls[5].Dock = DockStyle.Fill;
					((NumericUpDown)tlpObjEditPanel.Controls[5]).DecimalPlaces = 3;
					((NumericUpDown)tlpObjEditPanel.Controls[5]).Increment = (decimal) 0.001f;
					((NumericUpDown)tlpObjEditPanel.Controls[5]).Minimum = (decimal) -32.768f;
					((NumericUpDown)tlpObjEditPanel.Controls[5]).Maximum = (decimal) 32.767f;
					((NumericUpDown)tlpObjEditPanel.Controls[5]).ValueChanged += new EventHandler (objParamChanged);

					// Row 3
					tlpObjEditPanel.Controls.Add (new Label (), 0, 3);
					tlpObjEditPanel.Controls[6].Text = "Z position:";
					tlpObjEditPanel.Controls.Add (new NumericUpDown (), 1, 3);
					tlpObjEditPanel.Controls[7].Dock = DockStyle.Fill;
					((NumericUpDown)tlpObjEditPanel.Controls[7]).DecimalPlaces = 3;
					((NumericUpDown)tlpObjEditPanel.Controls[7]).Increment = (decimal) 0.001f;
					((NumericUpDown)tlpObjEditPanel.Controls[7]).Minimum = (decimal) -32.768f;
					((NumericUpDown)tlpObjEditPanel.Controls[7]).Maximum = (decimal) 32.767f;
					((NumericUpDown)tlpObjEditPanel.Controls[7]).ValueChanged += new EventHandler (objParamChanged);

					// Row 4
					tlpObjEditPanel.Controls.Add (new Label (), 0, 4);
					tlpObjEditPanel.Controls[8].Text = "Y rotation:";
					tlpObjEditPanel.Controls.Add( new NumericUpDown (), 1, 4);
					tlpObjEditPanel.Controls[9].Dock = DockStyle.Fill;
					((NumericUpDown)tlpObjEditPanel.Controls[9]).DecimalPlaces = 9;
					((NumericUpDown)tlpObjEditPanel.Controls[9]).Increment = (decimal) (360.0f/65536);
					((NumericUpDown)tlpObjEditPanel.Controls[9]).Minimum = (decimal) -180;
					((NumericUpDown)tlpObjEditPanel.Controls[9]).Maximum = (decimal) (180 - 360.0f/65536);
					((NumericUpDown)tlpObjEditPanel.Controls[9]).ValueChanged += new EventHandler (objParamChanged);

					// Row 5
					tlpObjEditPanel.Controls.Add (new Label (), 0, 5);
					tlpObjEditPanel.Controls[10].Text = "Parameter 1:";
					tlpObjEditPanel.Controls.Add (new TextBox (), 1, 5);
					tlpObjEditPanel.Controls[11].Dock = DockStyle.Fill;
					tlpObjEditPanel.Controls[11].TextChanged += new EventHandler (objParamChanged);

					// Row 6
					tlpObjEditPanel.Controls.Add (new Label (), 0, 6);
					tlpObjEditPanel.Controls[12].Text = "Parameter 2:";
					tlpObjEditPanel.Controls.Add (new TextBox (), 1, 6);
					tlpObjEditPanel.Controls[13].Dock = DockStyle.Fill;
					tlpObjEditPanel.Controls[13].TextChanged += new EventHandler (objParamChanged);

					// Row 7
					tlpObjEditPanel.Controls.Add (new Label (), 0, 7);
					tlpObjEditPanel.Controls[14].Text = "Parameter 3:";
					tlpObjEditPanel.Controls.Add (new TextBox (), 1, 7);
					tlpObjEditPanel.Controls[15].Dock = DockStyle.Fill;
					tlpObjEditPanel.Controls[15].TextChanged += new EventHandler (objParamChanged);
					break;
					#endregion
			}
			// Recorded only after building, so the next call with the same type can skip the work.
			m_SelObjType = type;
		}

#region 3D MAP stuff

		/// <summary>
		/// Disposes the previous skybox parts, then builds new ones from m_SkyboxModel; called on
		/// every background change.
		/// </summary>
		void BuildSkyboxGeometry ()
		{
			// Parts that implement IDisposable are released before the lists are cleared, since
			// nothing else keeps a reference to them.
			foreach (IGLGeometry geo in m_OSkyboxGeometry)
			{
				IDisposable disp = geo as IDisposable;
				if (disp != null)
					disp.Dispose ();
			}
			foreach (IGLGeometry geo in m_TSkyboxGeometry)
			{
				IDisposable disp = geo as IDisposable;
				if (disp != null)
					disp.Dispose ();
			}
			m_OSkyboxGeometry.Clear ();
			m_TSkyboxGeometry.Clear ();

			IGLGeometry geometry = null;

			if (m_SkyboxModel == null)
				return;

			int nbmodelchunks = m_SkyboxModel.m_ModelChunks.Length;

			CBMD.CModelChunk modelchunk = null;
			CBMD.CMatPolyPair matpolypair = null;
			int nbmatpps;

			// The skybox is drawn at a smaller scale than the level (its scale factor divided by
			// 75).
			float scalefactor = m_SkyboxModel.m_ScaleFactor / 75;
			for (int i = 0; i < nbmodelchunks; i++)
			{
				modelchunk = m_SkyboxModel.m_ModelChunks[i];
				nbmatpps = modelchunk.m_MatPolyPairs.Length;

				for (int j = 0; j < nbmatpps; j++)
				{
					matpolypair = modelchunk.m_MatPolyPairs[j];
					geometry = new CGLG_BMDPart (m_CSCache, scalefactor, matpolypair);
					geometry.Toggle (true);
					// Each material and polygon pair becomes one part, filed as opaque or
					// translucent; skybox parts are always switched on, since they have no tree
					// nodes to toggle them.
					if (geometry.IsTranslucent ())
						m_TSkyboxGeometry.Add (geometry);
					else
						m_OSkyboxGeometry.Add (geometry);
				}
			}
		}


		/// <summary>
		/// Creates one part per material and polygon pair of the level model and mirrors the model
		/// in tvModelBlocks: a checked node per chunk with a checked child per pair, the child's
		/// Tag holding its geometry.
		/// </summary>
		void BuildLevelGeometry ()
		{
			IGLGeometry geometry = null;

			int nbmodelchunks = m_LevelModel.m_ModelChunks.Length;

			CBMD.CModelChunk modelchunk = null;
			CBMD.CMatPolyPair matpolypair = null;
			int nbmatpps;

			float scalefactor = m_LevelModel.m_ScaleFactor;

			for (int i = 0; i < nbmodelchunks; i++)
			{
				modelchunk = m_LevelModel.m_ModelChunks[i];
				nbmatpps = modelchunk.m_MatPolyPairs.Length;

				// Inserting at index i keeps node index equal to chunk index; btnDumpTexture_Click
				// relies on that to map a node back to its chunk and pair.
				tvModelBlocks.Nodes.Insert (i, String.Format ("[{0}] {1}", modelchunk.m_ID, modelchunk.m_Name));
				tvModelBlocks.Nodes[i].Checked = true;

				for (int j = 0; j < nbmatpps; j++)
				{
					matpolypair = modelchunk.m_MatPolyPairs[j];
					geometry = new CGLG_BMDPart (m_CSCache, scalefactor, matpolypair);

					tvModelBlocks.Nodes[i].Nodes.Insert (j, String.Format ("[{0}] {1}", matpolypair.m_ID, matpolypair.m_Name));
					// The Tag must be set before Checked, because setting Checked raises
					// AfterCheck, which calls Toggle on the node's Tag.
					tvModelBlocks.Nodes[i].Nodes[j].Tag = geometry;
					tvModelBlocks.Nodes[i].Nodes[j].Checked = true;
					if (geometry.IsTranslucent ())
						m_TLevelGeometry.Add (geometry);
					else
						m_OLevelGeometry.Add (geometry);
				}
			}
		}
#endregion

		/// <summary>
		/// Lets other code find which level this editor has open.
		/// </summary>
		public int GetLevelID ()
		{
			return m_LevelID;
		}

		/// <summary>
		/// Called on every open editor after any of them saves.
		/// </summary>
		public void UpdateStuff ()
		{
			m_LevelOverlay.Update ();
		}

		/// <summary>
		/// Replaces the skybox with background bg and redraws; 0 removes the skybox, any other
		/// number loads "data/vrbox/vrNN.bmd" with two digits, such as vr03.bmd for 3.
		/// </summary>
		public void ChangeBackground (int bg)
		{
			// Recorded before loading, so a failed load is not retried on every form paint.
			m_MyBackground = (byte) bg;

			// Delete unmanaged references, just in case
			IDisposable oldskybox = m_SkyboxModel as IDisposable;
			if (oldskybox != null)
				oldskybox.Dispose ();

			// If selecting any background other than 0: none, load skybox data from ROM
			if (bg != 0)
			{
				try
				{
					// A missing file or a parse error lands in the catch, which leaves the level
					// without a skybox and reports it in the status bar.
					m_SkyboxModel = new CBMD (new CNitroFile (m_ROM, m_ROM.GetFileIDFromName (String.Format ("data/vrbox/vr{0:D2}.bmd", bg))));
				}
				catch (Exception)
				{
					sblStatusLabel.Text = String.Format ("Failed to load background 'data/vrbox/vr{0:D2}.bmd'", m_LevelSettings.Background);
					m_SkyboxModel = null;
				}
			}
			else
			{
				m_SkyboxModel = null;
			}
			// Rebuilt in both branches, so the old parts are disposed even when the new skybox is
			// null.
			BuildSkyboxGeometry ();
			glc3DView.Refresh ();
		}


		// Updates the current model-view matrix for rendering
		void UpdateCamera ()
		{
			// Places the camera on a sphere of radius m_CamDistance around m_CamTarget; with
			// rotation (0, pi/8) and distance 1 the camera sits about (0.924, 0.383, 0) from the
			// target.
			Vector3 up;
			// Once the pitch passes a pole, cos(pitch) turns negative and the up vector is flipped
			// so the view does not jump around.
			if ((float) Math.Cos (m_CamRotation.Y) < 0) // Upside down
			{
				m_UpsideDown = true;
				up = new Vector3 (0, -1, 0);
			}
			else // We're rollin' the right way ~
			{
				m_UpsideDown = false;
				up = new Vector3 (0, 1, 0);
			}

			m_CamPosition.X = (float) (m_CamDistance*Math.Cos (m_CamRotation.X)*Math.Cos (m_CamRotation.Y));
			m_CamPosition.Y = (float) (m_CamDistance*Math.Sin (m_CamRotation.Y));
			m_CamPosition.Z = (float) (m_CamDistance*Math.Sin (m_CamRotation.X)*Math.Cos (m_CamRotation.Y));

			Vector3 camTarget;

			// camTarget here is the unit view direction, the negation of the camera's offset from
			// the target.
			camTarget.X = (float) (-Math.Cos (m_CamRotation.X) * Math.Cos (m_CamRotation.Y));
			camTarget.Y = (float) (-Math.Sin (m_CamRotation.Y));
			camTarget.Z = (float) (-Math.Sin (m_CamRotation.X) * Math.Cos (m_CamRotation.Y));

			// The orbit offset becomes a world position by adding the target.
			Vector3.Add (ref m_CamPosition, ref m_CamTarget, out m_CamPosition);
			m_CamMatrix = Matrix4.LookAt (m_CamPosition, m_CamTarget, up);

			Vector3 skyboxPosition = new Vector3 (0, 0, 0);
			// Using the origin as the eye keeps the skybox centred on the viewer, whatever the
			// camera position.
			m_SkyboxMatrix = Matrix4.LookAt (skyboxPosition, camTarget, up);
		}
#region Event handlers

		#region Open Level Settings window
		/// <summary>
		/// The dialog edits m_LevelSettings directly; Invalidate makes the form paint, where
		/// EditorMainForm_Paint picks up a new background.
		/// </summary>
		void btnLevelSettings_Click (object sender, EventArgs e)
		{
			using (var wnd = new LevelSettingsForm (m_LevelSettings))
				wnd.ShowDialog (this);
			Invalidate ();
		}
		#endregion

		#region Save level
		/// <summary>
		/// Writes settings, objects and the overlay in one BeginRW/EndRW bracket; EndRW runs even
		/// if a save throws, and the status only changes on success.
		/// </summary>
		void btnSaveLevel_Click (object sender, EventArgs e)
		{
			m_ROM.BeginRW ();
			try
			{
				m_LevelSettings.SaveChanges ();

				List<IPositionedObject>[][] lists = new List<IPositionedObject>[3][];
				lists[0] = m_StdObjects;
				lists[1] = m_SimpleObjects;
				lists[2] = m_ExtraObjects;

				// Goes through all three categories and all eight layers, so objects on layers
				// hidden from the tree are saved too.
				foreach (List<IPositionedObject>[] cat in lists)
				{
					for (int i = 0; i < 8; i++)
					{
						foreach (IPositionedObject obj in cat[i])
							obj.SaveChanges ();
					}
				}

				// The overlay is saved last, after every object's SaveChanges has run.
				m_LevelOverlay.SaveChanges ();
			}
			finally
			{
				m_ROM.EndRW ();
			}

			// Update all open editor windows
			foreach (EditorMainForm form in m_EditorList)
			{
				// This editor is in the list too, so it reloads its own overlay as well.
				form.UpdateStuff ();
			}

			sblStatusLabel.Text = "Level saved";
		}
		#endregion

		#region Form redraw
		/// <summary>
		/// Form paint is where a background change made in the settings dialog takes effect.
		/// </summary>
		void EditorMainForm_Paint (object sender, PaintEventArgs e)
		{
			if (m_LevelSettings.Background != m_MyBackground)
			{
				ChangeBackground (m_LevelSettings.Background);
			}
		}

		/// <summary>
		/// Draws the level with the view's own GL context made current, then swaps buffers.
		/// </summary>
		void glc3DView_Paint (object sender, PaintEventArgs e)
		{
			if (!m_GLLoaded)
				return;

			glc3DView.Context.MakeCurrent (glc3DView.WindowInfo);

			Render3DMap ();

			glc3DView.SwapBuffers ();
		}
		#endregion


		#region OpenTK canvas events (initialization, resizing, picking)
		/// <summary>
		/// One-time GL setup; it must come before any paint or resize, which is why those handlers
		/// test m_GLLoaded.
		/// </summary>
		void glc3DView_Load (object sender, EventArgs e)
		{
			// Until rendering fills it, every entry is zero, which passes the four-neighbour
			// agreement test.
			m_PickingFrameBuffer = new uint[9];
			m_Selection = 0xFFFFFFFF;
			m_UnderCursor = 0xFFFFFFFF;

			m_GLLoaded = true;

			// Setup viewport (has to be run again if resized)
			GL.Viewport (0, 0, glc3DView.Width, glc3DView.Height);

			// Setup projection matrix
			// Note that the math for picking relies upon these params. If changed, update them in resize too
			float aspectRatio = (float) glc3DView.Width/glc3DView.Height;
			// 70 degree vertical field of view with near plane 0.01 and far plane 1000; the pixel
			// factors below assume these values.
			GL.MatrixMode (MatrixMode.Projection);
			GL.LoadIdentity ();
			Matrix4 ProjMtx = Matrix4.CreatePerspectiveFieldOfView ((float) (70*Math.PI/180), aspectRatio, 0.01f, 1000f);
			GL.MultMatrix (ref ProjMtx);

			GL.Enable (EnableCap.DepthTest);

			// Setup modelview matrix
			m_CamRotation = new Vector2 (0, (float) Math.PI/8);
			m_CamTarget = new Vector3 (5, 5, 5);
			m_CamDistance = 1;
			UpdateCamera ();

			// Compute pixel factors for picking calculations
			m_PixelFactorX = (float)(2.0 * Math.Tan (70.0 * Math.PI / 180 / 2.0) * aspectRatio / glc3DView.Width);
			m_PixelFactorY = (float)(2.0 * Math.Tan (70.0 * Math.PI / 180 / 2.0) / glc3DView.Height);

			// Alpha maps n stuff
			GL.Enable (EnableCap.Blend);
			GL.BlendFunc (BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
			GL.Enable (EnableCap.AlphaTest);
			GL.AlphaFunc (AlphaFunction.Gequal, 0);
			GL.Enable (EnableCap.Texture2D);

			// Built only now, because creating GL geometry needs the context that exists from this
			// point on.
			BuildGeometry ();

			// Remove the "Extra" objects tab
			tbcObjTypeTabs.TabPages.RemoveAt (2);

			// Hide buttons
			btnAddObject.Visible = false;
			btnRemoveObject.Visible = false;
		}

		/// <summary>
		/// Redoes the viewport, projection and pixel factors for the new size, with the same
		/// parameters as glc3DView_Load.
		/// </summary>
		void glc3DView_Resize (object sender, EventArgs e)
		{
			if (!m_GLLoaded)
				return;

			glc3DView.Context.MakeCurrent (glc3DView.WindowInfo);

			// Setup viewport (has to be run again each time)
			GL.Viewport (0, 0, glc3DView.Width, glc3DView.Height);
			// Setup projection matrix
			// Note that the math for picking relies upon these params. If changed, update them in resize too
			float aspectRatio = (float) glc3DView.Width/glc3DView.Height;
			GL.MatrixMode (MatrixMode.Projection);
			GL.LoadIdentity ();
			Matrix4 ProjMtx = Matrix4.CreatePerspectiveFieldOfView ((float) (70*Math.PI/180), aspectRatio, 0.01f, 1000f);
			GL.MultMatrix (ref ProjMtx);

			// Compute pixel factors for picking calculations
			m_PixelFactorX = (float) (2.0*Math.Tan (70.0*Math.PI/180/2.0)*aspectRatio/glc3DView.Width);
			m_PixelFactorY = (float) (2.0*Math.Tan (70.0*Math.PI/180/2.0)/glc3DView.Height);
		}

		/// <summary>
		/// Cleanup happens in Dispose through CleanUp.
		/// </summary>
		void EditorMainForm_FormClosed (object sender, FormClosedEventArgs e)
		{
		}

		// Camera/selection manipulation
		void glc3DView_MouseDown (object sender, MouseEventArgs e)
		{
			// A press while another button is held is ignored, so a drag keeps its mode until its
			// own button is released.
			if (m_MouseDown != 0)
				return;

			// The pick is used only when the centre entry matches its four neighbours; otherwise
			// m_UnderCursor becomes "nothing" and the press acts on the camera.
			if (m_PickingFrameBuffer[1] == m_PickingFrameBuffer[4] &&
			    m_PickingFrameBuffer[3] == m_PickingFrameBuffer[4] &&
			    m_PickingFrameBuffer[5] == m_PickingFrameBuffer[4] &&
			    m_PickingFrameBuffer[7] == m_PickingFrameBuffer[4])
			{
				uint tmp = m_PickingFrameBuffer[4];
				// Decodes the ID; for example 0x12000005 is category 1 (simple), layer 2, index 5.
				uint cat = tmp >> 28;
				// Ignore the skybox
				if (cat != 0xF)
				{
					List<IPositionedObject>[][] lists = new List<IPositionedObject>[3][];
					lists[0] = m_StdObjects;
					lists[1] = m_SimpleObjects;
					lists[2] = m_ExtraObjects;

					//Select the new object
					IPositionedObject obj = lists[cat][(tmp >> 24) & 0xF][(int) (tmp & ~0xFF000000)];

					// Switching to the Objects tab fires tbcLeftPanel_SelectedIndexChanged, and
					// then the type tab change fires PopulateObjList, so the tree is rebuilt for
					// the right category before the node is searched for below.
					if (cat != m_Selection >> 28)
					{
						// Ensure we have the right object type
						switch (cat)
						{
							case 0:
								tbcLeftPanel.SelectedIndex = 1;
								tbcObjTypeTabs.SelectedIndex = 0;
								break;
							case 1:
								tbcLeftPanel.SelectedIndex = 1;
								tbcObjTypeTabs.SelectedIndex = 1;
								break;
							case 2:
								tbcLeftPanel.SelectedIndex = 1;
								tbcObjTypeTabs.SelectedIndex = 2;
								break;
						}
					}

					// PopulateObjList reset m_Selection during the tab switch, so the selection is
					// written only after it.
					m_SelectedObj = obj;
					m_SelCube.Update (obj);

					// Setup edit controls
					SetupObjEditPanel ((int) cat);

					// Fill them up
					obj.FillEditPanel (tlpObjEditPanel, 0);

					// Select the new object in the list
					tvObjectList.SelectedNode = tvObjectList.Nodes.Find (String.Format ("{0:X8}", tmp), true)[0];
					// Setting SelectedNode raises tvObjectList_BeforeSelect, which also sets the
					// selection and fills the panel for this object.
					tvObjectList.SelectedNode.EnsureVisible ();

					//set global selection
					m_Selection = tmp;
				}

				// Remembers what the press started on; MouseMove and MouseUp choose between camera
				// and object dragging with it.
				m_UnderCursor = tmp;
			}
			else
			{
				// An unstable pick counts as empty space, so dragging then moves the camera.
				m_UnderCursor = 0xFFFFFFFF;
			}

			// Only left and right buttons start a drag; any other button leaves m_MouseDown at 0
			// and the press positions unrecorded.
			if (e.Button == MouseButtons.Left)
			{
				m_MouseDown = 1;
			}
			else if (e.Button == MouseButtons.Right)
			{
				m_MouseDown = 2;
			}
			else
			{
				return;
			}

			m_LastMouseClick = e.Location;
			m_LastMouseMove = e.Location;
		}

		/// <summary>
		/// Ends a drag only when the released button is the one that started it; the other button's
		/// release is ignored.
		/// </summary>
		void glc3DView_MouseUp (object sender, MouseEventArgs e)
		{
			if (m_MouseDown == 1 && e.Button == MouseButtons.Left ||
			    m_MouseDown == 2 && e.Button == MouseButtons.Right)
			{
				// A click on empty space clears the selection only if it moved less than 3 pixels
				// in each axis; a press at (100,100) released at (102,101) deselects, one released
				// at (104,100) does not.
				if (m_Selection >> 28 != 0xF && m_UnderCursor >> 28 == 0xF)
				{
					if (Math.Abs (e.Location.X - m_LastMouseClick.X) < 3)
					{
						if (Math.Abs (e.Location.Y - m_LastMouseClick.Y) < 3)
						{
							m_Selection = 0xFFFFFFFF;
							m_SelCube.Update (null);
							SetupObjEditPanel (NO_OBJ_TYPE);
							tvObjectList.SelectedNode = null;
						}
					}
				}

				m_MouseDown = 0;
			}
		}

		void glc3DView_MouseMove (object sender, MouseEventArgs e)
		{
			// Change relative mouse position
			float dx = e.X - m_LastMouseMove.X,
			      dy = e.Y - m_LastMouseMove.Y;

			// Updated on every move, so the next event's delta is measured from here, whether or
			// not a button is held.
			m_MouseCoords = e.Location;
			m_LastMouseMove = e.Location;

			// While a button is held the drag edits the camera or the selected object; with no
			// button held the move only updates the hover cube.
			if (m_MouseDown != 0)
			{
				// A drag that began on empty space moves the camera; one that began on an object
				// moves that object.
				if (m_UnderCursor >> 28 == 0xF)
				{
					if (m_MouseDown == 2)
					{
						if (btnReverseRot.Checked)
						{
							dx = -dx;
							dy = -dy;
						}
						if (m_UpsideDown)
							dx = -dx;

						// 0.002 radians per pixel, so a 500-pixel drag turns the view about one
						// radian.
						m_CamRotation.X = m_CamRotation.X - dx*0.002f;
						m_CamRotation.Y = m_CamRotation.Y - dy*0.002f;
						Helper.ClampRotation (ref m_CamRotation.X, (float)(Math.PI*2));
						Helper.ClampRotation (ref m_CamRotation.Y, (float)(Math.PI*2));
					}
					else if (m_MouseDown == 1)
					{
						// Left drag pans the target within the view plane at 0.005 units per
						// pixel, whatever the distance.
						dx *= 0.005f;
						dy *= 0.005f;

						m_CamTarget.X -= (float)(dx * Math.Sin (m_CamRotation.X));
						m_CamTarget.X -= (float)(dy * Math.Cos (m_CamRotation.X) * Math.Sin (m_CamRotation.Y));

						m_CamTarget.Y += (float)(dy * Math.Cos (m_CamRotation.Y));

						m_CamTarget.Z += (float)(dx * Math.Cos (m_CamRotation.X));
						m_CamTarget.Z -= (float)(dy * Math.Sin (m_CamRotation.X) * Math.Sin (m_CamRotation.Y));
					}
					UpdateCamera ();
				}
				else
				{
					if (m_MouseDown == 2)
					{
						if (m_UpsideDown)
							dx = -dx;
						
						// Right drag spins the object at 0.05 per pixel; the value wraps into [-8,
						// 8), so 7.98 plus one pixel gives 8.03 and becomes -7.97.
						m_SelectedObj.YRot = m_SelectedObj.YRot + dx*0.05f;
						if (m_SelectedObj.YRot >= 8)
							m_SelectedObj.YRot = -16 + m_SelectedObj.YRot;
						else if (m_SelectedObj.YRot < -8)
							m_SelectedObj.YRot = 16 + m_SelectedObj.YRot;

						m_ObjCubesList[m_SelectedObj.m_UniqueID & 0xFF000000].Update ((int) (m_SelectedObj.m_UniqueID & 0xFFFFFF));

						m_SelCube.Update (m_SelectedObj);
						m_SelectedObj.FillEditPanel (tlpObjEditPanel, 1);
					}
					else if (m_MouseDown == 1)
					{
						// Left drag moves the object in a plane facing the camera, so it follows
						// the cursor.
						Vector3 objpos = new Vector3(m_SelectedObj.XPos,
						                             m_SelectedObj.YPos,
						                             m_SelectedObj.ZPos);
						Vector3 dist;
						Vector3.Subtract (ref m_CamPosition, ref objpos, out dist);

						// Depth is the object's distance along the viewing direction; world units
						// per pixel grow with it, so the object keeps up with the cursor whether
						// near or far.
						float depth = (float)((dist.X*Math.Cos(m_CamRotation.X) +
						                      dist.Z*Math.Sin(m_CamRotation.X)) *
						                      Math.Cos(m_CamRotation.Y) +
						                      dist.Y*Math.Sin(m_CamRotation.Y));

						// At depth 10 with a factor of 0.00262 one pixel is about 0.026 units;
						// screen Y grows downward, hence the negative sign.
						dx *= m_PixelFactorX*depth;
						dy *= -m_PixelFactorY*depth;

						float deltaX, deltaZ, deltaY;

						// Turns the screen-space step into world axes using the camera's yaw and
						// pitch; Z is subtracted below to match that frame.
						deltaX = dx*(float)Math.Sin(m_CamRotation.X) -
								 dy*(float)Math.Sin(m_CamRotation.Y)*(float)Math.Cos(m_CamRotation.X);
						deltaY = dy*(float)Math.Cos(m_CamRotation.Y);
						deltaZ = dx*(float)Math.Cos(m_CamRotation.X) +
								 dy*(float)Math.Sin(m_CamRotation.Y)*(float)Math.Sin(m_CamRotation.X);

						m_SelectedObj.XPos = m_SelectedObj.XPos + deltaX;
						m_SelectedObj.YPos = m_SelectedObj.YPos + deltaY;
						m_SelectedObj.ZPos = m_SelectedObj.ZPos - deltaZ;

						// After any change the object's marker, the selection cube and the edit
						// panel are all refreshed from the object.
						m_ObjCubesList[m_SelectedObj.m_UniqueID & 0xFF000000].Update ((int) (m_SelectedObj.m_UniqueID & 0xFFFFFF));

						m_SelCube.Update (m_SelectedObj);
						m_SelectedObj.FillEditPanel (tlpObjEditPanel, 1);
					}
				}
			}
			else
			{
				// Hover uses the same stability test as picking; if it fails, the hover cube keeps
				// its previous target.
				if (m_PickingFrameBuffer[1] == m_PickingFrameBuffer[4] &&
				    m_PickingFrameBuffer[3] == m_PickingFrameBuffer[4] &&
				    m_PickingFrameBuffer[5] == m_PickingFrameBuffer[4] &&
				    m_PickingFrameBuffer[7] == m_PickingFrameBuffer[4])
				{
					uint tmp = m_PickingFrameBuffer[4];
					if (tmp >> 28 == 0xF)
					{
						// Hover skybox
						m_HoverCube.Update (null);
					}
					else
					{
						List<IPositionedObject>[][] lists = new List<IPositionedObject>[3][];
						lists[0] = m_StdObjects;
						lists[1] = m_SimpleObjects;
						lists[2] = m_ExtraObjects;
						m_HoverCube.Update (lists[tmp >> 28][(tmp >> 24) & 0xF][(int) (tmp & ~0xFF000000)]);
					}
				}
			}
			glc3DView.Refresh ();
		}

		/// <summary>
		/// With a left drag on a selected object, the wheel pushes the object along the view
		/// direction; otherwise it moves the camera forward or back.
		/// </summary>
		void glc3DView_MouseWheel (object sender, MouseEventArgs e)
		{
			// The wheel moves the object only while the left button is held on it; otherwise it
			// always moves the camera.
			if (m_MouseDown == 1 && m_Selection >> 28 != 0xF)
			{
				// Cubing keeps the sign and speeds up fast scrolls: one notch (Delta 120) gives
				// -0.05, a 240 event gives -8*0.05 = -0.4.
				float deltaZ = -((float) e.Delta /120);
				deltaZ = (float)(Math.Pow (deltaZ, 3) * 0.05f);

				// Moves along the camera-offset direction; a positive wheel delta pushes the
				// object away from the camera.
				m_SelectedObj.XPos = (float)(m_SelectedObj.XPos + deltaZ * Math.Cos (m_CamRotation.X) * Math.Cos (m_CamRotation.Y));
				m_SelectedObj.YPos = (float)(m_SelectedObj.YPos + deltaZ * Math.Sin (m_CamRotation.Y));
				m_SelectedObj.ZPos = (float)(m_SelectedObj.ZPos + deltaZ * Math.Sin (m_CamRotation.X) * Math.Cos (m_CamRotation.Y));

				// A second shift, proportional to the cursor's offset from the view centre, keeps
				// the object under the cursor as its depth changes.
				float deltaX = (float) (deltaZ * (m_MouseCoords.X - glc3DView.Width/2.0) * m_PixelFactorX);
				float deltaY = (float) (deltaZ * (m_MouseCoords.Y - glc3DView.Height/2.0) * m_PixelFactorY);

				m_SelectedObj.XPos = (float)(m_SelectedObj.XPos - (deltaX*Math.Sin(m_CamRotation.X) +
				                             deltaY*Math.Sin(m_CamRotation.Y) *Math.Cos(m_CamRotation.X)));
				m_SelectedObj.YPos = (float)(m_SelectedObj.YPos + deltaY*Math.Cos(m_CamRotation.Y));
				m_SelectedObj.ZPos = (float)(m_SelectedObj.ZPos + deltaX*Math.Cos(m_CamRotation.X) -
				                             deltaY*Math.Sin(m_CamRotation.Y) *Math.Sin(m_CamRotation.X));

				m_ObjCubesList[m_SelectedObj.m_UniqueID & 0xFF000000].Update ((int) (m_SelectedObj.m_UniqueID & 0xFFFFFF));

				m_SelCube.Update (m_SelectedObj);
				m_SelectedObj.FillEditPanel (tlpObjEditPanel, 1);
			}
			else
			{
				// 0.1 units per notch; scrolling up (positive Delta) moves the target, and the
				// camera with it, forward along the view.
				float delta = -((float) e.Delta/120*.1f);
				m_CamTarget.X = (float)(m_CamTarget.X + delta*Math.Cos(m_CamRotation.X)*Math.Cos(m_CamRotation.Y));
				m_CamTarget.Y = (float)(m_CamTarget.Y+delta*Math.Sin(m_CamRotation.Y));
				m_CamTarget.Z = (float)(m_CamTarget.Z+delta*Math.Sin(m_CamRotation.X)*Math.Cos(m_CamRotation.Y));
				UpdateCamera ();
			}
			glc3DView.Refresh ();
		}
		#endregion

		/// <summary>
		/// A part is shown only when both its node and its chunk node are checked, so unticking a
		/// chunk hides its parts without clearing their own ticks.
		/// </summary>
		void tvModelBlocks_AfterCheck (object sender, TreeViewEventArgs e)
		{
			// TreeView update logic, don't read this stuff
			if (e.Node.Level == 0)
			{
				// A chunk node checked while it has no children, as during BuildLevelGeometry,
				// loops over nothing.
				foreach (TreeNode node in e.Node.Nodes)
				{
					(node.Tag as IGLGeometry).Toggle (e.Node.Checked && node.Checked);
				}
			}
			// A part node re-checked under an unchecked chunk stays hidden.
			if (e.Node.Level == 1)
			{
				(e.Node.Tag as IGLGeometry).Toggle (e.Node.Checked && e.Node.Parent.Checked);
			}

			glc3DView.Refresh ();
		}

		// Update an object from changed edit fields
		void objParamChanged (object sender, EventArgs e)
		{
			// The sender's position in the panel's Controls identifies the changed field, as fixed
			// by the Add order in SetupObjEditPanel.
			int index = tlpObjEditPanel.Controls.IndexOf ((Control)sender);

			m_SelectedObj.UpdateFromEditPanel (tlpObjEditPanel, index);

			m_ObjCubesList[m_SelectedObj.m_UniqueID & 0xFF000000].Update ((int) (m_SelectedObj.m_UniqueID & 0xFFFFFF));

			m_SelCube.Update (m_SelectedObj);

			glc3DView.Refresh ();
		}

		// Get ready to show an object's parameters
		void tvObjectList_BeforeSelect (object sender, TreeViewCancelEventArgs e)
		{
			IPositionedObject tmp = null;

			// Level 0 nodes are layer headers, so selecting one clears the object selection and
			// the panel.
			if (e.Node.Level != 1)
			{
				SetupObjEditPanel (NO_OBJ_TYPE);

				m_Selection = 0xFFFFFFFF;
				m_SelCube.Update (null);
				return;
			}

			tmp = (IPositionedObject) e.Node.Tag;
			m_Selection = tmp.m_UniqueID;
			m_SelectedObj = tmp;

			// Setup edit panel depending on level of the node
			int type = (int) (m_Selection >> 28);
			// The category comes from the ID's top nibble, so the panel matches the object even
			// when it differs from the shown tab.
			m_SelCube.Update (tmp);
			SetupObjEditPanel (type);

			tmp.FillEditPanel (tlpObjEditPanel, 0);

			tlpObjEditPanel.Refresh ();
			glc3DView.Refresh ();
		}

		/// <summary>
		/// Paints node text with the system highlight colours when selected or focused, and with
		/// the window colours otherwise.
		/// </summary>
		void tvObjectList_DrawNode (object sender, DrawTreeNodeEventArgs e)
		{
			Font nodeFont = e.Node.NodeFont;
			if (nodeFont == null)
				nodeFont = tvObjectList.Font;
			Color foreColor, backColor;
			// Either state gets the highlight, so the selected node stays visible while the 3D
			// view has focus.
			if ((e.State&(TreeNodeStates.Focused | TreeNodeStates.Selected)) != 0)
			{
				foreColor = SystemColors.HighlightText;
				backColor = SystemColors.Highlight;
			}
			else
			{
				foreColor = SystemColors.WindowText;
				backColor = SystemColors.Window;
			}

			using (SolidBrush backBrush = new SolidBrush (backColor), foreBrush = new SolidBrush (foreColor))
			{
				e.Graphics.FillRectangle (backBrush, e.Bounds); // clears the node first
				e.Graphics.DrawString (e.Node.Text, nodeFont, foreBrush, e.Bounds.X, e.Bounds.Y + 1);
			}
		}

		/// <summary>
		/// Builds the object list for the chosen tab and moves the shared tree view into that tab.
		/// </summary>
		private void tbcObjTypeTabs_SelectedIndexChanged (object sender, EventArgs e)
		{
			int tmp = NO_OBJ_TYPE;
			// Ignored while the model tab is shown, so tab changes made there do not rebuild the
			// list.
			if (tbcLeftPanel.SelectedIndex != 1)
				return;
			switch (tbcObjTypeTabs.SelectedIndex)
			{
				case 0:
					tmp = 0;
					break;
				case 1:
					tmp = 1;
					break;
				case 2:
					tmp = 2;
					break;
			}
			m_CurObjType = tmp;
			PopulateObjList (tmp);
			// Reparenting moves the one tree view into the visible tab; without it the other tabs
			// would look empty.
			tvObjectList.Parent = tbcObjTypeTabs.SelectedTab;
		}

		/// <summary>
		/// Switching left tabs always returns the object tabs to Standard.
		/// </summary>
		void tbcLeftPanel_SelectedIndexChanged (object sender, EventArgs e)
		{
			tbcObjTypeTabs.SelectedIndex = 0;
		}

		// Object management
		void btnAddObject_ButtonClick (object sender, EventArgs e)
		{
			// Defaults to the lowest layer whose bit is set in m_LayerMask: for mask 0b00000110
			// the new object goes on layer 1; an empty mask falls back to layer 0.
			int layer = 0;

			if ((m_LayerMask & 1) == 0)
			{
				// The loop stops at 8, and the next check turns that into 0.
				while (((int) m_LayerMask & 1 << layer) == 0 && layer < 8)
					layer++;
				if (layer > 7)
					layer = 0;
			}

			AddObject (m_CurObjType, layer);
		}

		/// <summary>
		/// The menu item's Tag holds the layer number as a string, for example "3" adds to layer 3.
		/// </summary>
		void btnAddObjN_Click (object sender, EventArgs e)
		{
			AddObject (m_CurObjType, int.Parse (((ToolStripMenuItem)sender).Tag as string));
		}

		// Key shortcuts
		void glc3DView_KeyDown (object sender, KeyEventArgs e)
		{
			// Keys only act on a selected object.
			if (m_Selection >> 28 == 0xF)
				return;

			float dx = 0, dy = 0;
			bool moved = false;
			float rotcw = 0;

			// D/A and numpad 6/4 move 5 pixels horizontally; W/S and numpad 8/2 move 5 pixels
			// vertically, screen Y growing downward.
			if (e.KeyCode == Keys.D || e.KeyCode == Keys.NumPad6)
				dx = 5;
			else if (e.KeyCode == Keys.A || e.KeyCode == Keys.NumPad4)
				dx = -5;
			else if (e.KeyCode == Keys.W || e.KeyCode == Keys.NumPad8)
				dy = -5;
			else if (e.KeyCode == Keys.S || e.KeyCode == Keys.NumPad2)
				dy = 5;

			else if (e.KeyCode == Keys.E || e.KeyCode == Keys.NumPad9)
				rotcw = -0.05f;
			else if (e.KeyCode == Keys.Z || e.KeyCode == Keys.NumPad1)
				rotcw = 0.05f;

			// The step goes through the same depth-scaled screen-to-world conversion as a
			// left-button drag of 5 pixels.
			if (dx != 0 || dy != 0)
			{
				if (m_UpsideDown)
					dx = -dx;

				Vector3 objpos = new Vector3 (m_SelectedObj.XPos,
				                              m_SelectedObj.YPos,
				                              m_SelectedObj.ZPos);
				Vector3 dist;
				Vector3.Subtract (ref m_CamPosition, ref objpos, out dist);

				float depth = (float)((dist.X*Math.Cos (m_CamRotation.X) +
				                      dist.Z*Math.Sin (m_CamRotation.X))*
				                      Math.Cos (m_CamRotation.Y) +
				                      dist.Y*Math.Sin (m_CamRotation.Y));

				// Scaled by the object's depth, so a key press moves it by 5 screen pixels at any
				// distance.
				dx *= m_PixelFactorX*depth;
				dy *= -m_PixelFactorY*depth;

				float deltaX, deltaZ, deltaY;

				deltaX = (float)(dx * Math.Sin (m_CamRotation.X)
				                        - dy * Math.Sin (m_CamRotation.Y) * Math.Cos (m_CamRotation.X));
				deltaY = (float)(dy * Math.Cos (m_CamRotation.Y));
				deltaZ = (float)(dx * Math.Cos (m_CamRotation.X)
				                        + dy * Math.Sin (m_CamRotation.Y) * Math.Sin (m_CamRotation.X));

				m_SelectedObj.XPos = m_SelectedObj.XPos + deltaX;
				m_SelectedObj.YPos = m_SelectedObj.YPos + deltaY;
				m_SelectedObj.ZPos = m_SelectedObj.ZPos - deltaZ;

				moved = true;
			}
			if (moved)
			{
				m_ObjCubesList[m_SelectedObj.m_UniqueID & 0xFF000000].Update ((int) (m_SelectedObj.m_UniqueID & 0xFFFFFF));

				m_SelCube.Update (m_SelectedObj);
				m_SelectedObj.FillEditPanel (tlpObjEditPanel, 1);
			}
		}
		#endregion

		#region Context menu stuff
		/// <summary>
		/// Saves the texture of the material and polygon pair selected in the model tree as a PNG,
		/// after asking for a file name.
		/// </summary>
		void btnDumpTexture_Click (object sender, EventArgs e)
		{
			CBMD.CModelChunk modelchunk = null;
			CBMD.CMatPolyPair matpolypair = null;

			// Only part nodes (level 1) have a texture; chunk nodes and empty selections are
			// ignored.
			if (tvModelBlocks.SelectedNode == null ||
			    tvModelBlocks.SelectedNode.Level != 1)
				return;

			// Node indices equal chunk and pair indices because BuildLevelGeometry inserts the
			// nodes in model order.
			int mcid = tvModelBlocks.SelectedNode.Parent.Index;
			int mppid = tvModelBlocks.SelectedNode.Index;

			modelchunk = m_LevelModel.m_ModelChunks[mcid];
			matpolypair = modelchunk.m_MatPolyPairs[mppid];

			if (matpolypair.m_Texture == null)
			{
				sblStatusLabel.Text = "'" + modelchunk.m_Name + "/" + matpolypair.m_Name + "' has no texture associated.";
				return;
			}

			texexport.Title = "Save texture '" + matpolypair.m_TexName + "' from '" + modelchunk.m_Name + "/" + matpolypair.m_Name + "'";
			texexport.FileName = matpolypair.m_TexName + ".png";
			if (texexport.ShowDialog (this) != DialogResult.OK)
				return;

			// Four bytes per pixel; a 64 by 32 texture needs 8192 bytes.
			IntPtr pixels = Marshal.AllocHGlobal ((int) (matpolypair.m_TexWidth*4*matpolypair.m_TexHeight));

			Marshal.Copy (matpolypair.m_Texture, 0, pixels, matpolypair.m_Texture.Length);

			// Stride is width*4 bytes, matching the 32-bit ARGB layout of the buffer; 256 bytes
			// per row for a 64-pixel-wide texture.
			Bitmap pic = new Bitmap ((int) matpolypair.m_TexWidth,
		                         	(int) matpolypair.m_TexHeight,
		                         	(int) matpolypair.m_TexWidth*4,
		                         	PixelFormat.Format32bppArgb,
		                         	pixels);
			// The Bitmap wraps the unmanaged buffer without copying it, so the bitmap must be
			// disposed before the memory is freed, also when the save fails.
			try
			{
				pic.Save (texexport.FileName, ImageFormat.Png);
			}
			finally
			{
				pic.Dispose ();
				Marshal.FreeHGlobal (pixels);
			}

			sblStatusLabel.Text = "Texture from '" + modelchunk.m_Name + "/" + matpolypair.m_Name + "' successfully saved.";
		}

		/// <summary>
		/// Right click selects the node under the cursor first, so btnDumpTexture_Click acts on the
		/// clicked node; the menu only opens for part nodes.
		/// </summary>
		void tvModelBlocks_MouseClick (object sender, MouseEventArgs e)
		{
			TreeViewHitTestInfo info;

			if (e.Button == MouseButtons.Right)
			{
				info = tvModelBlocks.HitTest (e.Location);
				// A click on empty space clears the selection, since info.Node is then null.
				tvModelBlocks.SelectedNode = info.Node;
				if (info.Node != null && info.Node.Level == 1)
					ctm3DOptions.Show (tvModelBlocks, e.Location);
			}
		}

#endregion

		/// <summary>
		/// With disposing set, CleanUp releases the level data, leaves the editor list and disposes
		/// the components before the base class disposes the form.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (disposing)
			{
				try
				{
   					CleanUp ();
				}
				finally
				{
					// Runs in finally so the form is still disposed if CleanUp throws.
					base.Dispose (true);
				}
			}
			else

				base.Dispose (false);
		}
	}
}
