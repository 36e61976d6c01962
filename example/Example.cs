/*
 * Opens a window with the Explorer control filling it above a docked OK button; OK prints whatever
 * explorer.FileName holds, one entry per line, and Main runs the form on a single-threaded
 * apartment.
 */
using System;
using System.Windows.Forms;

namespace PPCC
{
	/// <summary>
	/// Hosts the Explorer control. OK writes each entry of Explorer.FileName to standard output,
	/// one a line.
	/// </summary>
	public class Example : System.Windows.Forms.Form
	{
		#region Private Components
		private PPCC.Explorer explorer;
		private System.Windows.Forms.Button btnOK;
		#endregion

		public Example()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.explorer = new PPCC.Explorer();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// explorer
			// 
			this.explorer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.explorer.TabIndex = 0;
			// 
			// btnOK
			// 
			this.btnOK.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// Example
			// 
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.Controls.Add(this.explorer);
			this.Controls.Add(this.btnOK);
			this.Text = "PPCC Explorer";
			this.ResumeLayout(false);
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			foreach(string s in explorer.FileName)
			{
				Console.WriteLine(s);
			}
		}

		[STAThread]
		static void Main()
		{
			Application.Run(new Example());
		}
	}
}
