/*
 * Dialog for picking a hot key: the HotKeySelector holds the key and the Windows-key flag. OK
 * closes it with DialogResult.OK, and Clear sets the key to Keys.None without closing it. Callers
 * read the result through KeyPressed and WinPressed.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace TrayRunner
{
	/// <summary>
	/// Summary description for HotKeyForm.
	/// </summary>
	public class HotKeyForm : System.Windows.Forms.Form
	{
		private TrayRunner.HotKeySelector hotKey;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button clearButton;


		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public HotKeyForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// this() runs InitializeComponent first, so these seeded values replace the designer
		/// defaults of Keys.None and false.
		/// </summary>
		public HotKeyForm(Keys keyPressed, bool winPressed) : this()
		{
			hotKey.KeyPressed = keyPressed;
			hotKey.WinPressed = winPressed;
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		public bool WinPressed
		{
			get
			{
				return this.hotKey.WinPressed;
			}
		}

		public Keys KeyPressed
		{
			get
			{
				return this.hotKey.KeyPressed;
			}
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.hotKey = new TrayRunner.HotKeySelector();
			this.okButton = new System.Windows.Forms.Button();
			this.clearButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// hotKey
			// 
			this.hotKey.KeyPressed = System.Windows.Forms.Keys.None;
			this.hotKey.Location = new System.Drawing.Point(8, 8);
			this.hotKey.Name = "hotKey";
			this.hotKey.Size = new System.Drawing.Size(280, 20);
			this.hotKey.TabIndex = 0;
			this.hotKey.Text = "";
			this.hotKey.WinPressed = false;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(65, 32);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			// 
			// clearButton
			// 
			this.clearButton.Location = new System.Drawing.Point(153, 32);
			this.clearButton.Name = "clearButton";
			this.clearButton.TabIndex = 2;
			this.clearButton.Text = "Clear";
			this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
			// 
			// HotKeyForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 62);
			this.Controls.Add(this.clearButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.hotKey);
			this.Name = "HotKeyForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "HotKeyForm";
			this.ResumeLayout(false);

		}
		#endregion

		private void clearButton_Click(object sender, System.EventArgs e)
		{
			this.hotKey.KeyPressed = Keys.None;
		}
	}
}
