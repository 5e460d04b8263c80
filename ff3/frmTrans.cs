/*
 * Lets a user edit the texts of an .msd file in a grid and writes a rebuilt copy of the file.
 * Button4_Click reads the file into bFile, turns each 0xCC 0xCC pointer in its table into a row of
 * dtb, decodes each row's text up to the next row's address, and merges earlier edits from
 * xml\<name>.xml by row number. Button1_Click checks an edit against the line and character limits
 * and stores it in the current row, and dbgMain_CurrentCellChanged keeps both text boxes on the
 * selected row. Button5_Click saves dtb as XML, then copies the header, appends each row's bytes
 * and patches its pointer to the new offset. frmTrans_Load must run first, because it creates
 * dtb's columns.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;

namespace ff3
{
	[DesignerGenerated]
	public class frmTrans : Form
	{
		private IContainer components;

		[AccessedThroughProperty("txbThai")]
		private TextBox _txbThai;

		[AccessedThroughProperty("Button1")]
		private Button _Button1;

		[AccessedThroughProperty("txbJap")]
		private TextBox _txbJap;

		[AccessedThroughProperty("txbFile")]
		private TextBox _txbFile;

		[AccessedThroughProperty("dbgMain")]
		private DataGridView _dbgMain;

		[AccessedThroughProperty("Button4")]
		private Button _Button4;

		[AccessedThroughProperty("opf")]
		private OpenFileDialog _opf;

		[AccessedThroughProperty("Label1")]
		private Label _Label1;

		[AccessedThroughProperty("Button5")]
		private Button _Button5;

		[AccessedThroughProperty("nLimit")]
		private NumericUpDown _nLimit;

		[AccessedThroughProperty("nLine")]
		private NumericUpDown _nLine;

		[AccessedThroughProperty("Label2")]
		private Label _Label2;

		[AccessedThroughProperty("Label3")]
		private Label _Label3;

		[AccessedThroughProperty("btnLoad")]
		private Button _btnLoad;

		[AccessedThroughProperty("lstLine")]
		private ListBox _lstLine;

		[AccessedThroughProperty("Label4")]
		private Label _Label4;

		[AccessedThroughProperty("Original")]
		private Label _Original;

		[AccessedThroughProperty("Label5")]
		private Label _Label5;

		[AccessedThroughProperty("Label6")]
		private Label _Label6;

		/// <summary>
		/// Whole contents of the file last read, by Button4_Click or Export_File; Button5_Click
		/// copies header and unedited text bytes from it.
		/// </summary>
		private byte[] bFile;

		/// <summary>
		/// Font map that Button3_Click reads; btnName_Click searches its first table by the ascii
		/// column, so it must be filled before a name is built.
		/// </summary>
		private DataSet dtsMain;

		/// <summary>
		/// One row per pointer, in table order. The order matters: each text ends where the next
		/// row's address begins, both on load and on save.
		/// </summary>
		private DataTable dtb;

		/// <summary>
		/// Full path of the output file written by the last save.
		/// </summary>
		private string strOut;

		/// <summary>
		/// Address held by the first pointer, taken as the start of the text area: the table scan
		/// stops there, and bytes below it are copied unchanged on save.
		/// </summary>
		private long lStart;

		/// <summary>
		/// Edits saved earlier for the loaded file, read from its XML and matched to dtb rows by
		/// the row column.
		/// </summary>
		private DataSet dtsXml;

		private byte[] bFont10;

		private byte[] bFont8;

		private short iW10;

		private short iH10;

		/// <summary>
		/// Grid index whose texts the two boxes now show; -1 makes the next current row reload
		/// them.
		/// </summary>
		private int iCurrRow;

		internal virtual TextBox txbThai
		{
			[DebuggerNonUserCode]
			get
			{
				return this._txbThai;
			}
			[DebuggerNonUserCode, MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._txbThai = value;
			}
		}

		internal virtual Button Button1
		{
			[DebuggerNonUserCode]
			get
			{
				return this._Button1;
			}
			// Moving the Click handler from the old button to the new one keeps it attached to
			// exactly one control, once.
			[DebuggerNonUserCode, MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				if (this._Button1 != null)
				{
					this._Button1.Click -= this.Button1_Click;
				}
				this._Button1 = value;
				if (this._Button1 != null)
				{
					this._Button1.Click += this.Button1_Click;
				}
			}
		}

		internal virtual TextBox txbJap
		{
			[DebuggerNonUserCode]
			get
			{
				return this._txbJap;
			}
			[DebuggerNonUserCode, MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._txbJap = value;
			}
		}

		internal virtual TextBox txbFile
		{
			[DebuggerNonUserCode]
			get
			{
				return this._txbFile;
			}
			[DebuggerNonUserCode, MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._txbFile = value;
			}
		}

		internal virtual DataGridView dbgMain
		{
			[DebuggerNonUserCode]
			get
			{
				return this._dbgMain;
			}
			// The grid setter moves the CurrentCellChanged handler the same way, so replacing the
			// grid never leaves two handlers.
			[DebuggerNonUserCode, MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				if (this._dbgMain != null)
				{
					this._dbgMain.CurrentCellChanged -= this.dbgMain_CurrentCellChanged;
				}
				this._dbgMain = value;
				if (this._dbgMain != null)
				{
					this._dbgMain.CurrentCellChanged += this.dbgMain_CurrentCellChanged;
				}
			}
		}

		internal virtual Button Button4
		{
			[DebuggerNonUserCode]
			get
			{
				return this._Button4;
			}
			[DebuggerNonUserCode, MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				if (this._Button4 != null)
				{
					this._Button4.Click -= this.Button4_Click;
				}
				this._Button4 = value;
				if (this._Button4 != null)
				{
					this._Button4.Click += this.Button4_Click;
				}
			}
		}

		internal virtual OpenFileDialog opf
		{
			[DebuggerNonUserCode]
			get
			{
				return this._opf;
			}
			[DebuggerNonUserCode, MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._opf = value;
			}
		}

		internal virtual Label Label1
		{
			[DebuggerNonUserCode]
			get
			{
				return this._Label1;
			}
			[DebuggerNonUserCode, MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._Label1 = value;
			}
		}

		internal virtual Button Button5
		{
			[DebuggerNonUserCode]
			get
			{
				return this._Button5;
			}
			[DebuggerNonUserCode, MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				if (this._Button5 != null)
				{
					this._Button5.Click -= this.Button5_Click;
				}
				this._Button5 = value;
				if (this._Button5 != null)
				{
					this._Button5.Click += this.Button5_Click;
				}
			}
		}

		internal virtual NumericUpDown nLimit
		{
			[DebuggerNonUserCode]
			get
			{
				return this._nLimit;
			}
			[DebuggerNonUserCode, MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._nLimit = value;
			}
		}

		internal virtual NumericUpDown nLine
		{
			[DebuggerNonUserCode]
			get
			{
				return this._nLine;
			}
			[DebuggerNonUserCode, MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._nLine = value;
			}
		}

		internal virtual Label Label2
		{
			[DebuggerNonUserCode]
			get
			{
				return this._Label2;
			}
			[DebuggerNonUserCode, MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._Label2 = value;
			}
		}

		internal virtual Label Label3
		{
			[DebuggerNonUserCode]
			get
			{
				return this._Label3;
			}
			[DebuggerNonUserCode, MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._Label3 = value;
			}
		}

		internal virtual Button btnLoad
		{
			[DebuggerNonUserCode]
			get
			{
				return this._btnLoad;
			}
			[DebuggerNonUserCode, MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				if (this._btnLoad != null)
				{
					this._btnLoad.Click -= this.btnLoad_Click;
				}
				this._btnLoad = value;
				if (this._btnLoad != null)
				{
					this._btnLoad.Click += this.btnLoad_Click;
				}
			}
		}

		internal virtual ListBox lstLine
		{
			[DebuggerNonUserCode]
			get
			{
				return this._lstLine;
			}
			[DebuggerNonUserCode, MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._lstLine = value;
			}
		}

		internal virtual Label Label4
		{
			[DebuggerNonUserCode]
			get
			{
				return this._Label4;
			}
			[DebuggerNonUserCode, MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._Label4 = value;
			}
		}

		internal virtual Label Original
		{
			[DebuggerNonUserCode]
			get
			{
				return this._Original;
			}
			[DebuggerNonUserCode, MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._Original = value;
			}
		}

		internal virtual Label Label5
		{
			[DebuggerNonUserCode]
			get
			{
				return this._Label5;
			}
			[DebuggerNonUserCode, MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._Label5 = value;
			}
		}

		internal virtual Label Label6
		{
			[DebuggerNonUserCode]
			get
			{
				return this._Label6;
			}
			[DebuggerNonUserCode, MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._Label6 = value;
			}
		}

		/// <summary>
		/// Creates the data holders before InitializeComponent builds the controls; the grid is
		/// bound to dtb only later, in frmTrans_Load.
		/// </summary>
		public frmTrans()
		{
			this.Load += new EventHandler(this.frmTrans_Load);
			this.dtsMain = new DataSet();
			this.dtb = new DataTable();
			this.strOut = "";
			this.dtsXml = new DataSet();
			this.iW10 = 9;
			this.iH10 = 10;
			this.iCurrRow = 0;
			this.InitializeComponent();
		}

		[DebuggerNonUserCode]
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds and places the controls. nLimit starts at 25 and nLine at 3, the limits
		/// Button1_Click checks each edit against, and opf shows only .msd files.
		/// </summary>
		[DebuggerStepThrough]
		private void InitializeComponent()
		{
			this.txbThai = new TextBox();
			this.Button1 = new Button();
			this.txbJap = new TextBox();
			this.txbFile = new TextBox();
			this.dbgMain = new DataGridView();
			this.Button4 = new Button();
			this.opf = new OpenFileDialog();
			this.Label1 = new Label();
			this.Button5 = new Button();
			this.nLimit = new NumericUpDown();
			this.nLine = new NumericUpDown();
			this.Label2 = new Label();
			this.Label3 = new Label();
			this.btnLoad = new Button();
			this.lstLine = new ListBox();
			this.Label4 = new Label();
			this.Original = new Label();
			this.Label5 = new Label();
			this.Label6 = new Label();
			((ISupportInitialize)this.dbgMain).BeginInit();
			((ISupportInitialize)this.nLimit).BeginInit();
			((ISupportInitialize)this.nLine).BeginInit();
			base.SuspendLayout();
			this.txbThai.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.txbThai.Location = new Point(353, 468);
			this.txbThai.Multiline = true;
			this.txbThai.Name = "txbThai";
			this.txbThai.Size = new Size(303, 95);
			this.txbThai.TabIndex = 0;
			this.Button1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.Button1.Location = new Point(542, 426);
			this.Button1.Name = "Button1";
			this.Button1.Size = new Size(75, 23);
			this.Button1.TabIndex = 1;
			this.Button1.Text = "&Update";
			this.Button1.UseVisualStyleBackColor = true;
			this.txbJap.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.txbJap.Location = new Point(12, 468);
			this.txbJap.Multiline = true;
			this.txbJap.Name = "txbJap";
			this.txbJap.ReadOnly = true;
			this.txbJap.Size = new Size(335, 95);
			this.txbJap.TabIndex = 3;
			this.txbFile.Location = new Point(78, 4);
			this.txbFile.Name = "txbFile";
			this.txbFile.ReadOnly = true;
			this.txbFile.Size = new Size(571, 20);
			this.txbFile.TabIndex = 4;
			this.txbFile.Text = "C:\\Documents and Settings\\Administrator.WORKSTATION\\My Documents\\ff3\\dslazy\\NDS_UNPACK\\data\\t19_04.msd";
			this.dbgMain.AllowUserToAddRows = false;
			this.dbgMain.AllowUserToDeleteRows = false;
			this.dbgMain.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom);
			this.dbgMain.Location = new Point(12, 28);
			this.dbgMain.Name = "dbgMain";
			this.dbgMain.ReadOnly = true;
			this.dbgMain.Size = new Size(686, 379);
			this.dbgMain.TabIndex = 6;
			this.dbgMain.Text = "C1TrueDBGrid1";
			this.Button4.Location = new Point(655, 4);
			this.Button4.Name = "Button4";
			this.Button4.Size = new Size(43, 23);
			this.Button4.TabIndex = 8;
			this.Button4.Text = "Get";
			this.Button4.UseVisualStyleBackColor = true;
			this.opf.FileName = "DialogFile";
			this.opf.Filter = "msd file|*.msd";
			this.Label1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.Label1.AutoSize = true;
			this.Label1.Location = new Point(13, 410);
			this.Label1.Name = "Label1";
			this.Label1.Size = new Size(13, 13);
			this.Label1.TabIndex = 10;
			this.Label1.Text = "0";
			this.Button5.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.Button5.Location = new Point(623, 426);
			this.Button5.Name = "Button5";
			this.Button5.Size = new Size(75, 23);
			this.Button5.TabIndex = 11;
			this.Button5.Text = "&Save File";
			this.Button5.UseVisualStyleBackColor = true;
			this.nLimit.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.nLimit.Location = new Point(405, 426);
			this.nLimit.Name = "nLimit";
			this.nLimit.Size = new Size(58, 20);
			this.nLimit.TabIndex = 15;
			this.nLimit.Value = new decimal(new int[] { 25, 0, 0, 0 });
			this.nLine.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.nLine.Location = new Point(478, 426);
			this.nLine.Name = "nLine";
			this.nLine.Size = new Size(58, 20);
			this.nLine.TabIndex = 16;
			this.nLine.Value = new decimal(new int[] { 3, 0, 0, 0 });
			this.Label2.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.Label2.AutoSize = true;
			this.Label2.Location = new Point(402, 410);
			this.Label2.Name = "Label2";
			this.Label2.Size = new Size(57, 13);
			this.Label2.TabIndex = 17;
			this.Label2.Text = "Max Chars";
			this.Label3.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.Label3.AutoSize = true;
			this.Label3.Location = new Point(475, 410);
			this.Label3.Name = "Label3";
			this.Label3.Size = new Size(55, 13);
			this.Label3.TabIndex = 18;
			this.Label3.Text = "Max Lines";
			this.btnLoad.Location = new Point(12, 429);
			this.btnLoad.Name = "btnLoad";
			this.btnLoad.Size = new Size(66, 23);
			this.btnLoad.TabIndex = 19;
			this.btnLoad.Text = "Load";
			this.btnLoad.UseVisualStyleBackColor = true;
			this.btnLoad.Visible = false;
			this.lstLine.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.lstLine.FormattingEnabled = true;
			this.lstLine.Location = new Point(663, 468);
			this.lstLine.Name = "lstLine";
			this.lstLine.Size = new Size(35, 95);
			this.lstLine.TabIndex = 23;
			this.Label4.AutoSize = true;
			this.Label4.Location = new Point(13, 4);
			this.Label4.Name = "Label4";
			this.Label4.Size = new Size(52, 13);
			this.Label4.TabIndex = 24;
			this.Label4.Text = "File *.msd";
			this.Original.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.Original.AutoSize = true;
			this.Original.Location = new Point(13, 452);
			this.Original.Name = "Original";
			this.Original.Size = new Size(42, 13);
			this.Original.TabIndex = 25;
			this.Original.Text = "Original";
			this.Label5.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.Label5.AutoSize = true;
			this.Label5.Location = new Point(350, 452);
			this.Label5.Name = "Label5";
			this.Label5.Size = new Size(37, 13);
			this.Label5.TabIndex = 26;
			this.Label5.Text = "Edited";
			this.Label6.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.Label6.AutoSize = true;
			this.Label6.Location = new Point(660, 452);
			this.Label6.Name = "Label6";
			this.Label6.Size = new Size(35, 13);
			this.Label6.TabIndex = 27;
			this.Label6.Text = "Count";
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(710, 570);
			this.Controls.Add(this.Label6);
			this.Controls.Add(this.Label5);
			this.Controls.Add(this.Original);
			this.Controls.Add(this.Label4);
			this.Controls.Add(this.lstLine);
			this.Controls.Add(this.btnLoad);
			this.Controls.Add(this.Label3);
			this.Controls.Add(this.Label2);
			this.Controls.Add(this.nLine);
			this.Controls.Add(this.nLimit);
			this.Controls.Add(this.Button5);
			this.Controls.Add(this.Label1);
			this.Controls.Add(this.Button4);
			this.Controls.Add(this.dbgMain);
			this.Controls.Add(this.txbFile);
			this.Controls.Add(this.txbJap);
			this.Controls.Add(this.Button1);
			this.Controls.Add(this.txbThai);
			base.KeyPreview = true;
			this.Name = "frmTrans";
			this.Text = "frmTrans";
			((ISupportInitialize)this.dbgMain).EndInit();
			((ISupportInitialize)this.nLimit).EndInit();
			((ISupportInitialize)this.nLine).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		/// <summary>
		/// Creates the xml and output folders under the startup folder, which loading and saving
		/// write to, then defines dtb and binds it to the grid.
		/// </summary>
		private void frmTrans_Load(object sender, EventArgs e)
		{
			if (!Directory.Exists(Application.StartupPath + "\\xml"))
			{
				Directory.CreateDirectory(Application.StartupPath + "\\xml");
			}
			if (!Directory.Exists(Application.StartupPath + "\\output"))
			{
				Directory.CreateDirectory(Application.StartupPath + "\\output");
			}
			// Columns 0 and 1 are original_text and edited_text, the two that are widened to 300
			// below.
			this.dtb.Columns.Add("original_text");
			this.dtb.Columns.Add("edited_text");
			this.dtb.Columns.Add("edited_hex");
			this.dtb.Columns.Add("row", Type.GetType("System.Int32"));
			this.dtb.Columns.Add("at", Type.GetType("System.Int32"));
			this.dtb.Columns.Add("address", Type.GetType("System.Int32"));
			this.dtb.Columns.Add("address_hex");
			this.dbgMain.DataSource = this.dtb;
			this.dbgMain.Columns[0].Width = 300;
			this.dbgMain.Columns[1].Width = 300;
		}

		/// <summary>
		/// Checks the text in txbThai against nLine and nLimit and, if it passes, stores it as the
		/// current row's edited text and moves to the next row.
		/// </summary>
		private void Button1_Click(object sender, EventArgs e)
		{
			// lstLine gets one length per line, so the counts show even when the edit is refused.
			this.lstLine.Items.Clear();
			string edited = this.txbThai.Text.Trim();
			string message = "";
			// Lines end in "\r\n" (Windows) or "\n" alone (a line typed under Mono); a line's
			// length counts only its characters. For example, "ab\r\ncd" gives lengths 2 and 2.
			string[] lines = edited.Replace("\r\n", "\n").Split(new char[]
			{
				'\n'
			});
			// With nLine at 3, a four-line edit is refused before any line length is checked.
			if (decimal.Compare(new decimal(lines.Length), this.nLine.Value) > 0)
			{
				MessageBox.Show("Data cannot more than " + Conversions.ToString(this.nLine.Value) + " lines.");
				return;
			}
			for (int i = 0; i <= lines.GetUpperBound(0); i++)
			{
				this.lstLine.Items.Add(lines[i].Length.ToString());
				// Each line longer than nLimit adds its own entry, so every long line is reported
				// in one message.
				if (decimal.Compare(new decimal(lines[i].Length), this.nLimit.Value) > 0)
				{
					message = string.Concat(new string[]
					{
						message,
						"Line ",
						Conversions.ToString(checked(i + 1)),
						" has ",
						lines[i].Length.ToString(),
						" chars.\r\n"
					});
				}
			}
			if (message != "")
			{
				MessageBox.Show(message);
				return;
			}
			// The edit is stored only after both limits pass, and only into a loaded row.
			if (this.dbgMain.CurrentRow == null)
			{
				return;
			}
			DataRow dataRow = ((DataRowView)this.dbgMain.CurrentRow.DataBoundItem).Row;
			dataRow["edited_text"] = edited;
			// Index <= RowCount - 2 means a next row exists; on the last row the edit is stored
			// but the selection stays where it is.
			if (this.dbgMain.CurrentRow.Index <= checked(this.dbgMain.RowCount - 2))
			{
				// Setting CurrentCell raises dbgMain_CurrentCellChanged, which also fills both
				// boxes; the two lines below fill them again directly.
				this.dbgMain.CurrentCell = this.dbgMain[0, checked(this.dbgMain.CurrentRow.Index + 1)];
				this.txbJap.Text = Conversions.ToString(NewLateBinding.LateIndexGet(this.dbgMain.CurrentRow.DataBoundItem, new object[]
				{
					"original_text"
				}, null));
				this.txbThai.Text = Conversions.ToString(NewLateBinding.LateIndexGet(this.dbgMain.CurrentRow.DataBoundItem, new object[]
				{
					"edited_text"
				}, null));
			}
		}

		/// <summary>
		/// Turns a string of three-digit decimal codes into text with code page 874. For example,
		/// "161162" gives the bytes 161 and 162. The buffer holds up to 11 codes.
		/// </summary>
		private string Ascii_to_Str(string str)
		{
			byte[] bytes = new byte[11];
			short count = 0;
			Encoding encoding = Encoding.GetEncoding("windows-874");
			short last = checked((short)(str.Trim().Length - 3));
			for (short i = 0; i <= last; i = checked((short)(i + 3)))
			{
				bytes[count] = Conversions.ToByte(str.Trim().Trim().Substring(i, 3));
				count = checked((short)(count + 1));
			}
			return encoding.GetString(bytes, 0, count).Trim();
		}

		/// <summary>
		/// Returns the hex string split into space-separated pairs and fills b with their values.
		/// For "0A1B" it returns "0A 1B" and b holds 0x0A, 0x1B and one spare zero byte, since b
		/// has Round(4 / 2.0) + 1 = 3 slots. An odd last digit is never read.
		/// </summary>
		private string Add_Space(string str, ref byte[] b)
		{
			b = new byte[checked((int)Math.Round(str.Length / 2.0) + 1)];
			string spaced = "";
			int count = 0;
			short last = checked((short)(str.Length - 2));
			for (short i = 0; i <= last; i = checked((short)(i + 2)))
			{
				spaced = spaced + str.Substring(i, 2) + " ";
				b[count] = Conversions.ToByte("&h" + str.Substring(i, 2));
				count = checked(count + 1);
			}
			return spaced.Trim();
		}

		/// <summary>
		/// Reads the chosen file into bFile, rebuilds dtb from its pointer table and texts, merges
		/// saved edits and shows the first row.
		/// </summary>
		private void Button4_Click(object sender, EventArgs e)
		{
			checked
			{
				try
				{
					// A cancelled dialog keeps the last file name: with a file loaded, it must not
					// reload that file over the edits not yet saved.
					if (this.opf.ShowDialog() != DialogResult.OK & this.dtb.Rows.Count > 0)
					{
						return;
					}
					if (!File.Exists(this.opf.FileName))
					{
						MessageBox.Show("File .msd is not found");
					}
					else
					{
						this.txbFile.Text = this.opf.FileName.Trim();
						this.dtb.Rows.Clear();
						this.dtsXml.Tables.Clear();
						FileInfo fileInfo = new FileInfo(this.txbFile.Text.Trim());
						this.bFile = new byte[(int)(fileInfo.Length - 1L) + 1];
						FileStream fileStream = new FileStream(this.txbFile.Text.Trim(), FileMode.Open);
						fileStream.Read(this.bFile, 0, this.bFile.Length);
						fileStream.Close();
						this.lStart = 0L;
						int rowIndex = 0;
						int firstAt = 0;
						long length = this.bFile.Length;
						// The first scan looks for the first marker anywhere in the file; the
						// address it holds becomes lStart.
						for (long pos = 0L; pos <= length; pos += 1L)
						{
							if (this.bFile[(int)pos] == 204 & this.bFile[(int)(pos + 1L)] == 204)
							{
								DataRow dataRow = this.dtb.NewRow();
								// A pointer is the two bytes after the marker, little-endian. If
								// the bytes at pos+2 and pos+3 are 0x34 and 0x12, the hex is
								// "1234" and the address is 4660.
								dataRow["address_hex"] = Conversion.Hex(this.bFile[(int)(pos + 3L)]).Trim().PadLeft(2, '0') + Conversion.Hex(this.bFile[(int)(pos + 2L)]).Trim().PadLeft(2, '0');
								dataRow["address"] = Conversions.ToLong("&h" + Conversions.ToString(dataRow["address_hex"]));
								// at is the position of the pointer itself, which Button5_Click
								// overwrites with the rebuilt offset.
								dataRow["at"] = pos + 2L;
								firstAt = (int)(pos + 2L);
								dataRow["row"] = rowIndex;
								rowIndex++;
								if (this.lStart == 0L)
								{
									this.lStart = Conversions.ToLong(dataRow["address"]);
								}
								this.dtb.Rows.Add(dataRow);
								break;
							}
						}
						// firstAt is the marker position plus 2, so adding 10 lands on the next
						// 12-byte table entry's marker.
						long start = firstAt + 10;
						// Later markers are looked for only every 12 bytes. A slot without the
						// marker gives no row, but the scan still moves on by 12; it ends once pos
						// passes lStart, where text begins.
						for (long pos = start; pos <= length; pos += 12L)
						{
							if (pos > this.lStart)
							{
								break;
							}
							if (this.bFile[(int)pos] == 204 & this.bFile[(int)(pos + 1L)] == 204)
							{
								DataRow dataRow = this.dtb.NewRow();
								dataRow["address_hex"] = Conversion.Hex(this.bFile[(int)(pos + 3L)]).Trim().PadLeft(2, '0') + Conversion.Hex(this.bFile[(int)(pos + 2L)]).Trim().PadLeft(2, '0');
								dataRow["address"] = Conversions.ToLong("&h" + Conversions.ToString(dataRow["address_hex"]));
								dataRow["at"] = pos + 2L;
								dataRow["row"] = rowIndex;
								rowIndex++;
								this.dtb.Rows.Add(dataRow);
							}
						}
						if (File.Exists(Application.StartupPath + "\\xml\\" + fileInfo.Name + ".xml"))
						{
							this.dtsXml.ReadXml(Application.StartupPath + "\\xml\\" + fileInfo.Name + ".xml");
						}
						// Code page 10001 decodes every text read from the file.
						Encoding encoding = Encoding.GetEncoding(10001);
						rowIndex = 0;
						foreach (DataRow dataRow in this.dtb.Rows)
						{
							long textLength;
							// Each text runs from its address to two bytes before the next row's
							// address. Addresses 100 and 130 give 29 bytes, 100 to 128. The last
							// row's text runs to two bytes before the end of the file.
							if (rowIndex == this.dtb.Rows.Count - 1)
							{
								textLength = this.bFile.Length - Conversions.ToLong(dataRow["address"]) - 1L;
							}
							else
							{
								textLength = Conversions.ToLong(this.dtb.Rows[rowIndex + 1]["address"]) - Conversions.ToLong(dataRow["address"]) - 1L;
							}
							// Each \n becomes \r\n so the text boxes show line breaks; an edit is
							// turned back to \n when it is saved.
							dataRow["original_text"] = Strings.Replace(encoding.GetString(this.bFile, Conversions.ToInteger(dataRow["address"]), (int)textLength), "\n", "\r\n", 1, -1, CompareMethod.Binary);
							rowIndex++;
							dataRow["edited_text"] = "";
							dataRow["edited_hex"] = "";
							if (this.dtsXml.Tables.Count > 0)
							{
								// A saved edit goes to the row with the same row number, whatever
								// address that row now has.
								DataRow[] saved = this.dtsXml.Tables[0].Select("row = " + dataRow["row"].ToString().Trim());
								if (saved.Length > 0)
								{
									dataRow["edited_text"] = saved[0]["edited_text"];
									dataRow["edited_hex"] = saved[0]["edited_hex"];
								}
							}
						}
						this.Label1.Text = "File size = " + fileInfo.Length.ToString() + " | Rows = " + this.dtb.Rows.Count.ToString();
						this.iCurrRow = 0;
						this.dbgMain.CurrentCell = this.dbgMain[0, 0];
						this.txbJap.Text = Conversions.ToString(NewLateBinding.LateIndexGet(this.dbgMain.CurrentRow.DataBoundItem, new object[]
						{
							"original_text"
						}, null));
						this.txbThai.Text = Conversions.ToString(NewLateBinding.LateIndexGet(this.dbgMain.CurrentRow.DataBoundItem, new object[]
						{
							"edited_text"
						}, null));
					}
				}
				catch (Exception ex)
				{
					// A failed load clears dtb, so the grid never shows a half-built table.
					this.dtb.Rows.Clear();
					this.dbgMain.Refresh();
					MessageBox.Show(ex.Message);
				}
			}
		}

		private void Get_Data()
		{
		}

		/// <summary>
		/// Writes dtb with its schema to xml\&lt;name&gt;.xml, then builds the new file in
		/// output\&lt;name&gt; from bFile and the edits.
		/// </summary>
		private void Button5_Click(object sender, EventArgs e)
		{
			checked
			{
				DataSet dataSet = new DataSet();
				// A copy of dtb goes into a new DataSet, so dtb itself stays in no DataSet.
				dataSet.Tables.Add(this.dtb.Copy());
				FileInfo fileInfo = new FileInfo(this.txbFile.Text);
				dataSet.WriteXml(Application.StartupPath + "\\xml\\" + fileInfo.Name + ".xml", XmlWriteMode.WriteSchema);
				this.strOut = Application.StartupPath + "\\output\\" + fileInfo.Name;
				// The rebuilt file must fit in this fixed buffer. Only the first length bytes are
				// written out.
				byte[] output = new byte[100001];
				short rowIndex = 0;
				long length = this.lStart;
				// Bytes 0 to lStart - 1, which hold the pointer table, are copied unchanged; each
				// pointer in them is patched below.
				this.Dup_Byte(ref this.bFile, ref output, 0L, length - 1L, 0L);
				foreach (DataRow dataRow in this.dtb.Rows)
				{
					byte[] bSource;
					// An edit is encoded one byte per character through Strings.Asc and ends with
					// two zero bytes: "ab" becomes 97, 98, 0, 0.
					if (dataRow["edited_text"].ToString().Trim() != "")
					{
						char[] chars = Strings.Replace(Conversions.ToString(dataRow["edited_text"]), "\r\n", "\n", 1, -1, CompareMethod.Binary).ToString().ToCharArray();
						bSource = new byte[chars.Length + 1 + 1];
						long last = chars.Length - 1;
						for (long i = 0L; i <= last; i += 1L)
						{
							bSource[(int)i] = (byte)Strings.Asc(chars[(int)i]);
						}
						bSource[bSource.Length - 1] = 0;
						bSource[bSource.Length - 2] = 0;
					}
					else
					{
						// A row without an edit keeps its original bytes from its address up to
						// the byte before the next row's address, or to the file's last byte for
						// the last row.
						long end;
						if (rowIndex == this.dtb.Rows.Count - 1)
						{
							end = this.bFile.Length - 1;
						}
						else
						{
							end = Conversions.ToLong(Operators.SubtractObject(this.dtb.Rows[rowIndex + 1]["address"], 1));
						}
						// With addresses 100 and 130, end is 129 and the row keeps 30 bytes, its
						// own terminator included.
						bSource = new byte[Conversions.ToInteger(Operators.SubtractObject(end, dataRow["address"])) + 1];
						this.Dup_Byte(ref this.bFile, ref bSource, Conversions.ToLong(dataRow["address"]), end, 0L);
					}
					// The row's bytes go in at length, the running write offset.
					this.Dup_Byte(ref bSource, ref output, 0L, bSource.Length - 1, length);
					// Rewrites the pointer at this entry's table slot with the new start offset,
					// low byte first, in both bytes of the pointer even when the value is below
					// 256.
					this.Long_to_Byte(ref output, Conversions.ToInteger(dataRow["at"]), length);
					// length is both the next write offset and, at the end, the output length.
					length += bSource.Length;
					rowIndex = (short)(rowIndex + 1);
				}
				// FileMode.Create replaces any earlier output of the same name.
				FileStream fileStream = new FileStream(this.strOut, FileMode.Create);
				fileStream.Write(output, 0, (int)length);
				fileStream.Close();
				MessageBox.Show("save complete");
			}
		}

		/// <summary>
		/// Writes l into b from iStart in little-endian order. The hex form is padded to at least
		/// four digits, then to an even digit count. For example, 0x1A2 becomes "01A2", which
		/// writes 0xA2 at iStart and 0x01 at iStart+1, and 0x2C writes 0x2C and 0x00.
		/// </summary>
		private void Long_to_Byte(ref byte[] b, int iStart, long l)
		{
			string hex = Conversion.Hex(l).PadLeft(4, '0');
			checked
			{
				if (unchecked(hex.Length % 2) != 0)
				{
					hex = "0" + hex;
				}
				// Pairs are read from the right end of hex, so the low byte comes first. A value
				// over 0xFFFF writes more than two bytes: 0x12345 becomes "012345" and writes
				// 0x45, 0x23, 0x01.
				for (int i = hex.Length - 2; i >= 0; i += -2)
				{
					b[iStart] = Conversions.ToByte("&h" + hex.Substring(i, 2));
					iStart++;
				}
			}
		}

		/// <summary>
		/// Copies bSource[iFrom..iTo], inclusive at both ends, into bDest starting at iStartDest.
		/// Nothing is copied when iTo is below iFrom.
		/// </summary>
		private void Dup_Byte(ref byte[] bSource, ref byte[] bDest, long iFrom, long iTo, long iStartDest)
		{
			checked
			{
				for (long i = iFrom; i <= iTo; i += 1L)
				{
					bDest[(int)iStartDest] = bSource[(int)i];
					iStartDest += 1L;
				}
			}
		}

		/// <summary>
		/// Replaces dtsMain with fontmap.xml from the startup folder; btnName_Click searches its
		/// first table.
		/// </summary>
		private void Button3_Click(object sender, EventArgs e)
		{
			this.dtsMain.Tables.Clear();
			this.dtsMain.ReadXml(Application.StartupPath + "\\fontmap.xml");
		}

		/// <summary>
		/// On any answer but No, runs Export_File on each file matching e*.msd in the loaded file's
		/// folder, with the grid hidden while dtb is rebuilt for each file.
		/// </summary>
		private void Button7_Click(object sender, EventArgs e)
		{
			checked
			{
				if (MessageBox.Show("Do u want to export to excel?", "?", MessageBoxButtons.YesNo) != DialogResult.No)
				{
					this.dbgMain.Visible = false;
					FileInfo fileInfo = new FileInfo(this.txbFile.Text.Trim());
					DirectoryInfo directoryInfo = new DirectoryInfo(fileInfo.DirectoryName);
					foreach (FileInfo fInfo in directoryInfo.GetFiles("e*.msd"))
					{
						this.Export_File(fInfo);
					}
					MessageBox.Show("export complete");
					this.dbgMain.Visible = true;
				}
			}
		}

		/// <summary>
		/// Reads fInfo into bFile and dtb with the same marker scan and text slicing as
		/// Button4_Click, without merging saved edits or selecting a row.
		/// </summary>
		private void Export_File(FileInfo fInfo)
		{
			checked
			{
				this.Label1.Text = "Processing ... = " + fInfo.Name;
				this.Label1.Refresh();
				this.dtb.Rows.Clear();
				this.bFile = new byte[(int)(fInfo.Length - 1L) + 1];
				FileStream fileStream = new FileStream(fInfo.FullName, FileMode.Open);
				fileStream.Read(this.bFile, 0, this.bFile.Length);
				fileStream.Close();
				this.lStart = 0L;
				int rowIndex = 0;
				int firstAt = 0;
				long length = this.bFile.Length;
				for (long pos = 0L; pos <= length; pos += 1L)
				{
					if (this.bFile[(int)pos] == 204 & this.bFile[(int)(pos + 1L)] == 204)
					{
						DataRow dataRow = this.dtb.NewRow();
						dataRow["address_hex"] = Conversion.Hex(this.bFile[(int)(pos + 3L)]).Trim().PadLeft(2, '0') + Conversion.Hex(this.bFile[(int)(pos + 2L)]).Trim().PadLeft(2, '0');
						dataRow["address"] = Conversions.ToLong("&h" + Conversions.ToString(dataRow["address_hex"]));
						dataRow["at"] = pos + 2L;
						firstAt = (int)(pos + 2L);
						dataRow["row"] = rowIndex;
						rowIndex++;
						if (this.lStart == 0L)
						{
							this.lStart = Conversions.ToLong(dataRow["address"]);
						}
						this.dtb.Rows.Add(dataRow);
						break;
					}
				}
				long start = firstAt + 10;
				for (long pos = start; pos <= length; pos += 12L)
				{
					if (pos > this.lStart)
					{
						break;
					}
					if (this.bFile[(int)pos] == 204 & this.bFile[(int)(pos + 1L)] == 204)
					{
						DataRow dataRow = this.dtb.NewRow();
						dataRow["address_hex"] = Conversion.Hex(this.bFile[(int)(pos + 3L)]).Trim().PadLeft(2, '0') + Conversion.Hex(this.bFile[(int)(pos + 2L)]).Trim().PadLeft(2, '0');
						dataRow["address"] = Conversions.ToLong("&h" + Conversions.ToString(dataRow["address_hex"]));
						dataRow["at"] = pos + 2L;
						dataRow["row"] = rowIndex;
						rowIndex++;
						this.dtb.Rows.Add(dataRow);
					}
				}
				Encoding encoding = Encoding.GetEncoding(10001);
				rowIndex = 0;
				byte[] bSpace = new byte[]
				{
					129,
					64
				};
				foreach (DataRow dataRow in this.dtb.Rows)
				{
					long textLength;
					if (rowIndex == this.dtb.Rows.Count - 1)
					{
						textLength = this.bFile.Length - Conversions.ToLong(dataRow["address"]) - 1L;
					}
					else
					{
						textLength = Conversions.ToLong(this.dtb.Rows[rowIndex + 1]["address"]) - Conversions.ToLong(dataRow["address"]) - 1L;
					}
					dataRow["original_text"] = Strings.Replace(encoding.GetString(this.bFile, Conversions.ToInteger(dataRow["address"]), (int)textLength), "\n", "\r\n", 1, -1, CompareMethod.Binary);
					// On each pass, every run of text that the two bSpace bytes decode to in
					// txbJap is replaced by "@"; the texts stored in dtb are left as decoded.
					this.txbJap.Text = Strings.Replace(this.txbJap.Text, encoding.GetString(bSpace), "@", 1, -1, CompareMethod.Binary);
					rowIndex++;
					dataRow["edited_text"] = "";
					dataRow["edited_hex"] = "";
				}
			}
		}

		private void btnLoad_Click(object sender, EventArgs e)
		{
		}

		private void btnExpXls_Click(object sender, EventArgs e)
		{
		}

		private void btnExHtml_Click(object sender, EventArgs e)
		{
		}

		private void Get_Byte_Font()
		{
		}

		/// <summary>
		/// Builds a 94-byte name record for the text in txbThai from the font codes in dtsMain, and
		/// writes it to name\&lt;text&gt;.hot under the startup folder.
		/// </summary>
		private void btnName_Click(object sender, EventArgs e)
		{
			this.lstLine.Items.Clear();
			string name = this.txbThai.Text.Trim();
			string codes = "";
			string fontHex = "";
			string fontHexS = "";
			checked
			{
				short last = (short)(name.Length - 1);
				for (short i = 0; i <= last; i = (short)(i + 1))
				{
					// A character whose Strings.Asc code is 160 or less stops the build with a
					// message.
					if (Strings.Asc(name.Substring(i, 1)) <= 160)
					{
						MessageBox.Show("Thai only ja.");
						return;
					}
					// Each code is added as three digits, so the codes 161 and 212 give "161212".
					codes += Strings.Asc(name.Substring(i, 1)).ToString().PadLeft(3, '0');
					// A group closes before a character for which mdlFunction.Is_Level0 is true,
					// or at the last character, and its digits are then looked up as the ascii
					// column.
					if (((i < name.Length - 1) && Conversions.ToBoolean(mdlFunction.Is_Level0((byte)Strings.Asc(name.Substring(i + 1, 1))))) | (i == name.Length - 1))
					{
						DataRow[] found = this.dtsMain.Tables[0].Select("ascii = '" + codes + "'");
						if (found.Length > 0)
						{
							fontHex = Conversions.ToString(fontHex + found[0]["font_hex"]);
							fontHexS = Conversions.ToString(fontHexS + found[0]["font_hex_s"]);
						}
						else
						{
							// A group with no entry in the font map is shown through Ascii_to_Str
							// and stops the build.
							MessageBox.Show(this.Ascii_to_Str(codes));
							return;
						}
						codes = "";
					}
				}
				// The record layout needs exactly 44 bytes of font_hex and 28 bytes of font_hex_s,
				// that is 88 and 56 hex digits.
				if (fontHex.Length != 88 | fontHexS.Length != 56)
				{
					MessageBox.Show("Length is not correct");
				}
				else
				{
					// The character "ๅ" is removed from both the file name and the text stored at
					// the start of the record.
					string plainName = Strings.Replace(this.txbThai.Text.Trim(), "ๅ", "", 1, -1, CompareMethod.Binary);
					// Only the xml and output folders are created by frmTrans_Load; the name
					// folder is not created here.
					string path = Application.StartupPath + "\\name\\" + plainName + ".hot";
					// The record is 94 bytes. The name text is at 0, byte 10 is at 20 and 49,
					// fontHexS fills 21-48 (56 hex digits give 28 bytes), and fontHex fills 50-93
					// (88 hex digits give 44 bytes).
					byte[] record = new byte[94];
					record[20] = 10;
					record[49] = 10;
					this.Get_Name(ref record, plainName, 0, false);
					this.Get_Name(ref record, fontHexS, 21, true);
					this.Get_Name(ref record, fontHex, 50, true);
					FileStream stream = new FileStream(path, FileMode.Create);
					// The bytes are written straight to the base stream, so no text encoding is
					// applied to them.
					StreamWriter streamWriter = new StreamWriter(stream);
					streamWriter.BaseStream.Write(record, 0, record.Length);
					streamWriter.Close();
					stream.Close();
					MessageBox.Show("Naming completed.");
				}
			}
		}

		/// <summary>
		/// Writes str into b from iStart: with blnHex every two hex digits make one byte, otherwise
		/// each character becomes its Strings.Asc code. With blnHex, "0A1B" at 21 writes 0x0A at 21
		/// and 0x1B at 22.
		/// </summary>
		public void Get_Name(ref byte[] b, string str, short iStart, bool blnHex)
		{
			checked
			{
				string countText;
				if (blnHex)
				{
					countText = Conversions.ToString(str.Length / 2.0);
				}
				else
				{
					countText = Conversions.ToString(str.Length);
				}
				short last = (short)Math.Round(Conversions.ToDouble(countText) - 1.0);
				for (short i = 0; i <= last; i = (short)(i + 1))
				{
					if (blnHex)
					{
						b[(int)((short)unchecked(iStart + i))] = Conversions.ToByte("&H" + str.Substring(i * 2, 2));
					}
					else
					{
						b[(int)((short)unchecked(iStart + i))] = (byte)Strings.Asc(str.Substring(i, 1));
					}
				}
			}
		}

		/// <summary>
		/// Shows the current row's original and edited texts in the two boxes when the current row
		/// changes; any exception here is dropped.
		/// </summary>
		private void dbgMain_CurrentCellChanged(object sender, EventArgs e)
		{
			try
			{
				if (this.dtb.Rows.Count != 0)
				{
					// While the grid sorts there is no current row, and the row at the old index
					// then holds another text, so the next current row reloads the boxes.
					if (this.dbgMain.CurrentRow == null)
					{
						this.iCurrRow = -1;
						return;
					}
					// A change of column within the same row does not reload, so unsaved typing in
					// txbThai is kept.
					if (this.dbgMain.CurrentRow.Index != this.iCurrRow)
					{
						this.txbJap.Text = Conversions.ToString(NewLateBinding.LateIndexGet(this.dbgMain.CurrentRow.DataBoundItem, new object[]
						{
							"original_text"
						}, null));
						this.txbThai.Text = Conversions.ToString(NewLateBinding.LateIndexGet(this.dbgMain.CurrentRow.DataBoundItem, new object[]
						{
							"edited_text"
						}, null));
					}
					this.iCurrRow = this.dbgMain.CurrentRow.Index;
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
