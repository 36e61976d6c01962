/*
 * Builds a fixed summary of one file: the constructor reads a FileInfo for the given path once and
 * writes six labelled lines into one label, and OK closes the dialog with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace PPCC
{
	/// <summary>
	/// Shows a file's name, folder, size, dates and attributes, read from its path. Nothing is
	/// editable; OK closes it.
	/// </summary>
	public class FilePropertiesDialog : System.Windows.Forms.Form
	{
		#region Private Components
		private System.Windows.Forms.Label lblProperties;
		private System.Windows.Forms.Button btnOK;
		#endregion

		public FilePropertiesDialog(string path)
		{
			InitializeComponent();
			FileInfo f = new FileInfo(path);
			// FileInfo.Length throws FileNotFoundException when the path is missing or names a
			// folder, so only an existing file can be shown; a two-byte file reads "Size: 2
			// bytes".
			lblProperties.Text = "Name: " + f.Name +
				"\nFolder: " + f.DirectoryName +
				"\nSize: " + f.Length + " bytes" +
				"\nCreated: " + f.CreationTime +
				"\nModified: " + f.LastWriteTime +
				"\nAttributes: " + f.Attributes;
		}

		private void InitializeComponent()
		{
			this.lblProperties = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblProperties
			// 
			this.lblProperties.Location = new System.Drawing.Point(8, 8);
			this.lblProperties.Size = new System.Drawing.Size(224, 96);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(157, 110);
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 0;
			this.btnOK.Text = "OK";
			// 
			// FilePropertiesDialog
			// 
			this.AcceptButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(240, 141);
			this.Controls.Add(this.lblProperties);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Properties";
			this.ResumeLayout(false);
		}
	}
}
