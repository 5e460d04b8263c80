using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace ff3
{
	[DesignerGenerated()]
	public partial class uclFont : UserControl
	{
		private System.ComponentModel.IContainer components;
		[AccessedThroughProperty("txbIn")]
		private TextBox _txbIn;
		[AccessedThroughProperty("Panel1")]
		private Panel _Panel1;
		[AccessedThroughProperty("Button1")]
		private Button _Button1;
		[AccessedThroughProperty("txbOut")]
		private TextBox _txbOut;
		[AccessedThroughProperty("btnClear")]
		private Button _btnClear;
		[AccessedThroughProperty("_txbExam")]
		private TextBox __txbExam;
		[AccessedThroughProperty("btnInput")]
		private Button _btnInput;
		[AccessedThroughProperty("imgBox")]
		private PictureBox _imgBox;
		[DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		[DebuggerStepThrough()]
		private void InitializeComponent()
		{
			txbIn = new TextBox();
			Panel1 = new Panel();
			Button1 = new Button();
			txbOut = new TextBox();
			btnClear = new Button();
			_txbExam = new TextBox();
			btnInput = new Button();
			imgBox = new PictureBox();
			((System.ComponentModel.ISupportInitialize)imgBox).BeginInit();
			SuspendLayout();
			//
			//txbIn
			//
			txbIn.Location = new Point(59, 3);
			txbIn.Name = "txbIn";
			txbIn.Size = new Size(144, 20);
			txbIn.TabIndex = 0;
			//
			//Panel1
			//
			Panel1.Location = new Point(3, 29);
			Panel1.Name = "Panel1";
			Panel1.Size = new Size(147, 120);
			Panel1.TabIndex = 1;
			//
			//Button1
			//
			Button1.Location = new Point(156, 71);
			Button1.Name = "Button1";
			Button1.Size = new Size(47, 23);
			Button1.TabIndex = 2;
			Button1.Text = "Gen";
			Button1.UseVisualStyleBackColor = true;
			//
			//txbOut
			//
			txbOut.Location = new Point(3, 155);
			txbOut.Name = "txbOut";
			txbOut.ReadOnly = true;
			txbOut.Size = new Size(200, 20);
			txbOut.TabIndex = 4;
			//
			//btnClear
			//
			btnClear.Location = new Point(156, 126);
			btnClear.Name = "btnClear";
			btnClear.Size = new Size(47, 23);
			btnClear.TabIndex = 5;
			btnClear.Text = "Clear";
			btnClear.UseVisualStyleBackColor = true;
			//
			//_txbExam
			//
			_txbExam.Enabled = false;
			_txbExam.Location = new Point(3, 3);
			_txbExam.Name = "_txbExam";
			_txbExam.Size = new Size(40, 20);
			_txbExam.TabIndex = 6;
			//
			//btnInput
			//
			btnInput.Location = new Point(157, 97);
			btnInput.Name = "btnInput";
			btnInput.Size = new Size(46, 23);
			btnInput.TabIndex = 7;
			btnInput.Text = "Input";
			btnInput.UseVisualStyleBackColor = true;
			//
			//imgBox
			//
			imgBox.BackColor = Color.White;
			imgBox.Location = new Point(156, 29);
			imgBox.Name = "imgBox";
			imgBox.Size = new Size(42, 25);
			imgBox.TabIndex = 8;
			imgBox.TabStop = false;
			//
			//uclFont
			//
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			
			this.Controls.Add(btnInput);
			this.Controls.Add(_txbExam);
			this.Controls.Add(btnClear);
			this.Controls.Add(txbOut);
			this.Controls.Add(Button1);
			this.Controls.Add(Panel1);
			this.Controls.Add(txbIn);
			this.Controls.Add(imgBox);
			Name = "uclFont";
			Size = new Size(211, 181);
			((System.ComponentModel.ISupportInitialize)imgBox).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}

		internal virtual TextBox txbIn {
			[DebuggerNonUserCode()]
			get { return _txbIn; }
			[DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set { _txbIn = value; }
		}

		internal virtual Panel Panel1 {
			[DebuggerNonUserCode()]
			get { return _Panel1; }
			[DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set { _Panel1 = value; }
		}

		internal virtual Button Button1 {
			[DebuggerNonUserCode()]
			get { return _Button1; }
			[DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set {
				if (_Button1 != null) {
					_Button1.Click -= Button1_Click;
				}
				_Button1 = value;
				if (_Button1 != null) {
					_Button1.Click += Button1_Click;
				}
			}
		}

		internal virtual TextBox txbOut {
			[DebuggerNonUserCode()]
			get { return _txbOut; }
			[DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set {
				if (_txbOut != null) {
					_txbOut.Click -= txbOut_Click;
				}
				_txbOut = value;
				if (_txbOut != null) {
					_txbOut.Click += txbOut_Click;
				}
			}
		}

		internal virtual Button btnClear {
			[DebuggerNonUserCode()]
			get { return _btnClear; }
			[DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set {
				if (_btnClear != null) {
					_btnClear.Click -= btnClear_Click;
				}
				_btnClear = value;
				if (_btnClear != null) {
					_btnClear.Click += btnClear_Click;
				}
			}
		}

		public virtual TextBox _txbExam {
			[DebuggerNonUserCode()]
			get { return __txbExam; }
			[DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set { __txbExam = value; }
		}

		internal virtual Button btnInput {
			[DebuggerNonUserCode()]
			get { return _btnInput; }
			[DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set {
				if (_btnInput != null) {
					_btnInput.Click -= btnInput_Click;
				}
				_btnInput = value;
				if (_btnInput != null) {
					_btnInput.Click += btnInput_Click;
				}
			}
		}

		public virtual PictureBox imgBox {
			[DebuggerNonUserCode()]
			get { return _imgBox; }
			[DebuggerNonUserCode(), MethodImpl(MethodImplOptions.Synchronized)]
			set { _imgBox = value; }
		}
	}
}
