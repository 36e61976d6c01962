using System;
using System.Drawing;
using System.Windows.Forms;

namespace PPCC
{
	/// <summary>
	/// Asks for one line of text. Text is the prompt; Name stands for the text box, which the
	/// caller sets as the default before ShowDialog and reads back after OK.
	/// </summary>
	public class TextInputDialog : System.Windows.Forms.Form
	{
		#region Private Components
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		#endregion

		public TextInputDialog()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.txtName = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(8, 8);
			this.txtName.Size = new System.Drawing.Size(224, 21);
			this.txtName.TabIndex = 0;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(76, 36);
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(157, 36);
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			// 
			// TextInputDialog
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(240, 67);
			this.Controls.Add(this.txtName);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		#region Get/Set Properties
		/// <summary>
		/// Gets or sets the text typed in the box.
		/// </summary>
		public new string Name
		{
			get 
			{
				return txtName.Text;
			}
			set 
			{
				txtName.Text = value;
			}
		}
		#endregion
	}
}
