/*
 * A dialog built in code that shows the level's background number in a 0-99 box and writes it into
 * the given CLevelSettings only when OK is clicked; Cancel closes it without writing.
 */
using System;
using System.Windows.Forms;

namespace sm64ds_editor
{
	/// <summary>
	/// Edits a level's settings: OK stores them, Cancel leaves them as they were.
	/// </summary>
	public class LevelSettingsForm : Form
	{
		private CLevelSettings m_Settings;
		private NumericUpDown nudBackground;

		public LevelSettingsForm (CLevelSettings settings)
		{
			m_Settings = settings;

			Label label = new Label ();
			label.Text = "Background (0: none, N: data/vrbox/vrNN.bmd):";
			label.SetBounds (12, 15, 270, 20);

			nudBackground = new NumericUpDown ();
			nudBackground.Minimum = 0;
			nudBackground.Maximum = 99;
			// Setting Value outside Minimum..Maximum throws, so a stored number above 99 is shown
			// as 99; for example, 120 shows as 99 and becomes 99 if OK is then pressed.
			nudBackground.Value = Math.Min (settings.Background, (byte) 99);
			nudBackground.SetBounds (285, 12, 50, 20);

			Button btnOK = new Button ();
			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds (179, 45, 75, 23);
			// The button's DialogResult closes the dialog after this handler runs, so the value is
			// stored before ShowDialog returns OK.
			btnOK.Click += new EventHandler (btnOK_Click);

			Button btnCancel = new Button ();
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds (260, 45, 75, 23);

			Controls.AddRange (new Control[] { label, nudBackground, btnOK, btnCancel });
			// Enter acts as OK and Escape as Cancel.
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			ClientSize = new System.Drawing.Size (347, 80);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Level settings";
		}

		void btnOK_Click (object sender, EventArgs e)
		{
			// The box holds 0-99, which fits a byte.
			m_Settings.Background = (byte) nudBackground.Value;
		}
	}
}
