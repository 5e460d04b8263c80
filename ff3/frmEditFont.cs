/*
 * Loads two font files whole into byte arrays and lists character codes 33 to 255, minus six
 * special codes, in a grid with a preview of each code's glyph from both files. Each row stores
 * the byte offset of its glyph in each array. Selecting a row loads those glyphs into two editor
 * controls, and Update copies the edited bytes back into the arrays at the same offsets. Save
 * writes both arrays over the loaded paths. Load must run first, because it fills the arrays, the
 * rows and the paths that the other handlers read.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace ff3
{
    [Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public class frmEditFont : Form
    {
        public frmEditFont()
        {
            Load += new EventHandler(frmEditFont_Load);
            //This call is required by the designer.
            InitializeComponent();
        }

        /// <summary>
        /// Preselects a default name in the shared dialog. The text box changes only when the
        /// dialog is confirmed with a non-empty name.
        /// </summary>
        private void btnFile1_Click(object sender, EventArgs e)
        {
            opf.FileName = "EUREKA8.NFTR";
            if (opf.ShowDialog() == DialogResult.OK && opf.FileName != "")
                txbFile1.Text = opf.FileName;
        }

        private void btnFile2_Click(object sender, EventArgs e)
        {
            opf.FileName = "EUREKA10.NFTR";
            if (opf.ShowDialog() == DialogResult.OK && opf.FileName !=  "")
                txbFile2.Text = opf.FileName;
        }

        /// <summary>
        /// These stay empty until Load passes both existence checks, and Save refuses to write
        /// while either is empty.
        /// </summary>
        string strFile8 = "";
        string strFile10 = "";
        /// <summary>
        /// Byte offset of the glyph for code 33 in each file. The glyphs that follow are packed
        /// back to back.
        /// </summary>
        int iStart8 = 0x44;		//68
        int iStart10 = 0x4b;	//75
        /// <summary>
        /// Bytes per glyph: 8x8 pixels is 64 bits, or 8 bytes, and 10x12 pixels is 120 bits, or 15
        /// bytes, matching the sizes passed to imgFont.
        /// </summary>
        Int16 iLength8 = 8;
        Int16 iLength10 = 15;

        /// <summary>
        /// Grid row index whose glyphs the editors hold. A value of -1 means none, so the next
        /// current row reloads.
        /// </summary>
        Int16 iCurrRow = 0;

        /// <summary>
        /// Rebuilds every row from the freshly read files. Any edits in memory that were not saved
        /// are discarded.
        /// </summary>
        private void tbnLoad_Click(object sender, EventArgs e)
        {
            long i, k;
            Int16 b;
            byte[] b8, b10;
            strFile8 = "";
            strFile10 = "";

            if (!File.Exists(txbFile1.Text.Trim()))
            {
                MessageBox.Show("File " + txbFile1.Text.Trim() + " is not found.");
                return;
            }

            if (!File.Exists(txbFile2.Text.Trim()))
            {
                MessageBox.Show("File " + txbFile2.Text.Trim() + " is not found.");
                return;
            }

            strFile8 = txbFile1.Text.Trim();
            strFile10 = txbFile2.Text.Trim();

            dtbMain.Rows.Clear();

            bFont8 = File.ReadAllBytes(strFile8);
            bFont10 = File.ReadAllBytes(strFile10);

            b8 = new byte[iLength8];
            b10 = new byte[iLength10];
            i = iStart8;
            k = iStart10;
            // b is Int16, so the test can fail at 256. A byte counter would wrap to 0 and never
            // stop. The offsets advance only for codes that get a row, so the special codes take
            // no slot: code 126 sits at 68 + 93*8 = 812 and code 128 at 820. The loop yields 223 -
            // 6 = 217 rows.
            for (b = 33; b <= 255; b += 1)
            {
                if (Is_Special(b) == false)
                {
                    Array.Copy(bFont8, i, b8, 0, iLength8);
                    Array.Copy(bFont10, k, b10, 0, iLength10);
                    DataRow dr = dtbMain.NewRow();
                    imgFont img8, img10;
                    img8 = new imgFont(8, 8, b8);
                    img10 = new imgFont(10, 12, b10);
                    dr["ascii"] = b;
                    dr["char"] = Strings.Chr(b);
                    dr["img8"] = img8.Image;
                    dr["img10"] = img10.Image;
                    dr["off8"] = i;
                    dr["off10"] = k;

                    dtbMain.Rows.Add(dr);
                    i += iLength8;
                    k += iLength10;
                }
            }
            // Setting the current cell to row 0 while iCurrRow is already 0 does not reload the
            // editors, so the first glyph is loaded explicitly below.
            iCurrRow = 0;
            dgvMain.CurrentCell = dgvMain[0, 0];

            //Show first char image
            ucl8._Gen_Input(bFont8, Convert.ToInt64(((DataRowView)dgvMain.CurrentRow.DataBoundItem)["off8"]));
            ucl10._Gen_Input(bFont10, Convert.ToInt64(((DataRowView)dgvMain.CurrentRow.DataBoundItem)["off10"]));
            dgvMain.Refresh();
        }

        /// <summary>
        /// Marks the six codes in the switch; they get no grid row and no slot in either file.
        /// </summary>
        private bool Is_Special(Int16 i)
        {
            bool functionReturnValue = false;
            switch (i)
            {
                case 0x7f:		//127
                case 0x81:		//129
                case 0x8d:		//141
                case 0x8f:		//143
                case 0x90:		//144
                case 0x9d:		//157
                    {
                        functionReturnValue = true;
                        break;
                    }
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Writes the whole arrays, including changes applied by Update. Changes still sitting only
        /// in the editors are not saved.
        /// </summary>
        private void tbnSave_Click(object sender, EventArgs e)
        {
            if (strFile8 == "" | strFile10 == "")
            {
                MessageBox.Show("Data is not loaded.");
                return;
            }

            File.WriteAllBytes(strFile8, bFont8);
            File.WriteAllBytes(strFile10, bFont10);
            MessageBox.Show("Save complete.");
        }

        /// <summary>
        /// Builds the table schema once. The grid columns below are addressed by index 0 to 5 in
        /// the order the columns are added here, and the two offset columns stay hidden.
        /// </summary>
        private void frmEditFont_Load(object sender, EventArgs e)
        {
            dtsMain.Tables.Add(dtbMain);
            dtbMain.Columns.Add("ascii", typeof(Int16));
            dtbMain.Columns.Add("char", typeof(string));
            dtbMain.Columns.Add("img8", typeof(Bitmap));
            dtbMain.Columns.Add("img10", typeof(Bitmap));
            dtbMain.Columns.Add("off8", typeof(Int64));
            dtbMain.Columns.Add("off10", typeof(Int64));

            dgvMain.DataSource = dtbMain;
            dgvMain.Columns[0].HeaderText = "ascii";
            dgvMain.Columns[1].HeaderText = "Original";
            dgvMain.Columns[2].HeaderText = "Font 8";
            dgvMain.Columns[3].HeaderText = "Font 10";
            dgvMain.Columns[0].Width = 80;
            dgvMain.Columns[1].Width = 80;
            dgvMain.Columns[2].Width = 80;
            dgvMain.Columns[3].Width = 80;
            dgvMain.Columns[4].Visible = false;
            dgvMain.Columns[5].Visible = false;

            // Sets the byte length Update uses when copying editor output back into the arrays.
            ucl8._iByteLength = iLength8;
            ucl10._iByteLength = iLength10;
        }

        /// <summary>
        /// Reloads the editors only when the row index differs from iCurrRow. Moving between cells
        /// of the same row therefore keeps unapplied edits.
        /// </summary>
        private void dgvMain_CurrentCellChanged(object sender, EventArgs e)
        {
            if (dtbMain.Rows.Count == 0) return;
            // While the grid sorts there is no current row, and the row at the old index then
            // holds another character, so the next current row reloads the editors.
            if (dgvMain.CurrentRow == null)
            {
                iCurrRow = -1;
                return;
            }
            if (dgvMain.CurrentRow.Index != iCurrRow)
            {
                //Show font on uclEditFont
                ucl8._Gen_Input(bFont8, Convert.ToInt64(((DataRowView)dgvMain.CurrentRow.DataBoundItem)["off8"]));
                ucl10._Gen_Input(bFont10, Convert.ToInt64(((DataRowView)dgvMain.CurrentRow.DataBoundItem)["off10"]));

            }

            iCurrRow = (Int16)dgvMain.CurrentRow.Index;
        }

        /// <summary>
        /// Writes at the offsets stored in the current row, not ones derived from its index, so the
        /// write stays correct after the grid is sorted. The previews are then rebuilt from the
        /// same bytes.
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            if (dtbMain.Rows.Count <= 0)
                return;
            DataRow dr = ((DataRowView)dgvMain.CurrentRow.DataBoundItem).Row;
            byte[] b8, b10;
            imgFont img8, img10;
            //Get 8 Font Data
            b8 = ucl8._Gen_Out();
            //Write 8 Font Data
            Array.Copy(b8, 0, bFont8, (Int64)dr["off8"], ucl8._iByteLength);
            //Get 10 Font Data
            b10 = ucl10._Gen_Out();
            //Write 10 Font Data
            Array.Copy(b10, 0, bFont10, (Int64)dr["off10"], ucl10._iByteLength);
            //Update image
            img8 = new imgFont(8, 8, b8);
            img10 = new imgFont(10, 12, b10);
            dr["img8"] = img8.Image;
            dr["img10"] = img10.Image;
            dgvMain.Refresh();
        }

        //Form overrides dispose to clean up the component list.
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            // Releases the designer's component container before the base form is disposed.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Required by the Visual Basic Form Designer
        private System.ComponentModel.IContainer components;

        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmEditFont));
            txbFile1 = new TextBox();
            txbFile2 = new TextBox();
            btnFile1 = new Button();
            btnFile1.Click += btnFile1_Click;
            btnFile2 = new Button();
            btnFile2.Click += btnFile2_Click;
            opf = new OpenFileDialog();
            ToolStrip1 = new ToolStrip();
            tbnLoad = new ToolStripButton();
            tbnLoad.Click += tbnLoad_Click;
            tbnSave = new ToolStripButton();
            tbnSave.Click += tbnSave_Click;
            Label1 = new Label();
            Label2 = new Label();
            dgvMain = new DataGridView();
            dgvMain.CurrentCellChanged += dgvMain_CurrentCellChanged;
            btnUpdate = new Button();
            btnUpdate.Click += btnUpdate_Click;
            ucl10 = new uclEditFont();
            ucl8 = new uclEditFont();
            ToolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dgvMain).BeginInit();
            SuspendLayout();
            //txbFile1
            txbFile1.Location = new System.Drawing.Point(139, 36);
            txbFile1.Name = "txbFile1";
            txbFile1.Size = new System.Drawing.Size(499, 20);
            txbFile1.TabIndex = 0;
            //txbFile2
            txbFile2.Location = new System.Drawing.Point(139, 62);
            txbFile2.Name = "txbFile2";
            txbFile2.Size = new System.Drawing.Size(499, 20);
            txbFile2.TabIndex = 1;
            //btnFile1
            btnFile1.Location = new System.Drawing.Point(644, 36);
            btnFile1.Name = "btnFile1";
            btnFile1.Size = new System.Drawing.Size(24, 23);
            btnFile1.TabIndex = 2;
            btnFile1.Text = "...";
            btnFile1.UseVisualStyleBackColor = true;
            //btnFile2
            btnFile2.Location = new System.Drawing.Point(644, 62);
            btnFile2.Name = "btnFile2";
            btnFile2.Size = new System.Drawing.Size(24, 23);
            btnFile2.TabIndex = 3;
            btnFile2.Text = "...";
            btnFile2.UseVisualStyleBackColor = true;
            //ToolStrip1
            ToolStrip1.Items.AddRange(new ToolStripItem[] { tbnLoad, tbnSave });
            ToolStrip1.Location = new System.Drawing.Point(0, 0);
            ToolStrip1.Name = "ToolStrip1";
            ToolStrip1.Size = new System.Drawing.Size(680, 25);
            ToolStrip1.TabIndex = 4;
            ToolStrip1.Text = "ToolStrip1";
            //tbnLoad
            tbnLoad.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tbnLoad.Image = (Image)resources.GetObject("tbnLoad.Image");
            tbnLoad.ImageTransparentColor = Color.Magenta;
            tbnLoad.Name = "tbnLoad";
            tbnLoad.Size = new System.Drawing.Size(34, 22);
            tbnLoad.Text = "Load";
            //tbnSave
            tbnSave.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tbnSave.Image = (Image)resources.GetObject("tbnSave.Image");
            tbnSave.ImageTransparentColor = Color.Magenta;
            tbnSave.Name = "tbnSave";
            tbnSave.Size = new System.Drawing.Size(35, 22);
            tbnSave.Text = "Save";
            //Label1
            Label1.AutoSize = true;
            Label1.Location = new System.Drawing.Point(12, 39);
            Label1.Name = "Label1";
            Label1.Size = new System.Drawing.Size(89, 13);
            Label1.TabIndex = 5;
            Label1.Text = "EUREKA8.NFTR";
            //Label2
            Label2.AutoSize = true;
            Label2.Location = new System.Drawing.Point(12, 62);
            Label2.Name = "Label2";
            Label2.Size = new System.Drawing.Size(95, 13);
            Label2.TabIndex = 6;
            Label2.Text = "EUREKA10.NFTR";
            //dgvMain
            dgvMain.AllowUserToAddRows = false;
            dgvMain.AllowUserToDeleteRows = false;
            dgvMain.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvMain.Location = new System.Drawing.Point(15, 97);
            dgvMain.Name = "dgvMain";
            dgvMain.ReadOnly = true;
            dgvMain.Size = new System.Drawing.Size(399, 410);
            dgvMain.TabIndex = 7;
            //btnUpdate
            btnUpdate.Location = new System.Drawing.Point(442, 472);
            btnUpdate.Name = "btnUpdate";
            btnUpdate.Size = new System.Drawing.Size(211, 23);
            btnUpdate.TabIndex = 10;
            btnUpdate.Text = "Update";
            btnUpdate.UseVisualStyleBackColor = false;
            //ucl10
            ucl10._iBitSize = 10;
            ucl10._iHeight = 12;
            ucl10._iWidth = 10;
            ucl10._strHead = "Font Size 10";
            ucl10.BorderStyle = BorderStyle.FixedSingle;
            ucl10.Location = new System.Drawing.Point(442, 284);
            ucl10.Name = "ucl10";
            ucl10.Size = new System.Drawing.Size(211, 181);
            ucl10.TabIndex = 9;
            //ucl8
            ucl8._iBitSize = 10;
            ucl8._iHeight = 8;
            ucl8._iWidth = 8;
            ucl8._strHead = "Font Size 8";
            ucl8.BorderStyle = BorderStyle.FixedSingle;
            ucl8.Location = new System.Drawing.Point(442, 97);
            ucl8.Name = "ucl8";
            ucl8.Size = new System.Drawing.Size(211, 181);
            ucl8.TabIndex = 8;
            //frmEditFont
            AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(680, 519);
            Controls.Add(btnUpdate);
            Controls.Add(ucl10);
            Controls.Add(ucl8);
            Controls.Add(dgvMain);
            Controls.Add(Label2);
            Controls.Add(Label1);
            Controls.Add(ToolStrip1);
            Controls.Add(btnFile2);
            Controls.Add(btnFile1);
            Controls.Add(txbFile2);
            Controls.Add(txbFile1);
            Name = "frmEditFont";
            Text = "FF3 Edit Font by www.fonttools.example";
            ToolStrip1.ResumeLayout(false);
            ToolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)dgvMain).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        internal TextBox txbFile1;
        internal TextBox txbFile2;
        internal Button btnFile1;

        internal Button btnFile2;

        internal OpenFileDialog opf;
        internal ToolStrip ToolStrip1;
        internal ToolStripButton tbnLoad;

        internal ToolStripButton tbnSave;
        internal Label Label1;
        internal Label Label2;
        internal DataGridView dgvMain;

        /// <summary>
        /// Glyph editors that receive a whole array plus an offset and return the edited glyph
        /// bytes.
        /// </summary>
        internal uclEditFont ucl8;
        internal uclEditFont ucl10;
        internal Button btnUpdate;


        /// <summary>
        /// Whole file contents, null until Load runs. Update and row changes read and write them in
        /// place.
        /// </summary>
        byte[] bFont8, bFont10;
        /// <summary>
        /// Holds dtbMain once the load handler adds it.
        /// </summary>
        DataSet dtsMain = new DataSet();
        DataTable dtbMain = new DataTable();
    }
}
