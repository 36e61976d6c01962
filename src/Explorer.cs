/*
 * A user control that shows the device file system as a lazily filled tree, offers cut, copy,
 * paste, delete, rename, new folder and properties through a context menu, and reports the chosen
 * paths through FileName. The constructor lists the root's folders and preloads one level below
 * them; BeforeExpand fills one more level each time a node opens, and AfterCheck loads a folder's
 * whole subtree and copies its check state downward. Tree node paths become disk paths through
 * FormatPath, which relies on tv.PathSeparator matching _PathSeparator. Copy and Cut store a
 * source path and a flag that Paste later reads. _FileName holds the selection, filled by
 * AfterSelect in single-select mode and rebuilt from checked nodes in multi-select mode.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using OpenNETCF.Win32;  // Required to use Registry

namespace PPCC
{
	/// <summary>
	/// Summary description for Explorer.
	/// </summary>
	public class Explorer : System.Windows.Forms.UserControl
	{
	    #region Pinvoke
		/// <summary>
		/// Used by GetFileIcon, which passes 0 as the large-icon argument and asks for a single
		/// icon.
		/// </summary>
		[DllImport("coredll.dll",SetLastError=true)]
		private static extern IntPtr ExtractIconEx(string fileName,int index,int hIconLarge,ref IntPtr hIconSmall,uint nIcons);
		#endregion

		#region Public Variables
        public bool ShowSystemFiles = false;
        #endregion

		#region Private Components
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TreeView tv;
		private System.Windows.Forms.TextBox txtFileName;
		private System.Windows.Forms.Label lblFileName;
		private System.Windows.Forms.ContextMenu cm;
		private System.Windows.Forms.MenuItem miCut;
		private System.Windows.Forms.MenuItem miCopy;
		private System.Windows.Forms.MenuItem miPaste;
		private System.Windows.Forms.MenuItem miDelete;
		private System.Windows.Forms.MenuItem miRename;
		private System.Windows.Forms.MenuItem miNewFolder;
		private System.Windows.Forms.ImageList il;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem miProperties;
		private System.Windows.Forms.MenuItem menuItem2;
		#endregion

		#region Private Variables
		/// <summary>
		/// True after Copy, false after Cut; Paste deletes the source only when this is false.
		/// </summary>
		private bool _Copy;
		/// <summary>
		/// Mirrors the tree's checkbox mode and decides whether FileName is rebuilt from checked
		/// nodes or left as the single path stored by AfterSelect.
		/// </summary>
		private bool _MultiSelect;
		private bool _ShowFiles;
		/// <summary>
		/// Rooted paths of the current selection, built with FormatPath.
		/// </summary>
		private ArrayList _FileName;
		/// <summary>
		/// Rooted path stored by Cut or Copy and consumed by Paste.
		/// </summary>
		private string _SourceToBeCopied;
		/// <summary>
		/// The platform directory separator as a one-character string, used both to join path parts
		/// and as the root directory itself.
		/// </summary>
		private string _PathSeparator;
		/// <summary>
		/// Wildcard pattern passed to GetFiles; only file nodes depend on it, folders are always
		/// listed.
		/// </summary>
		private string _Filter;
		#endregion

		#region Private Methods
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		/// <summary>
		/// Image list order matters: index 0 is a folder, 1 a selected folder and 2 a file, as set
		/// by AddDirectories, AddFiles and Paste. Paste and Properties start disabled until
		/// Cut/Copy or the selection of a file enables them.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Explorer));
			this.tv = new System.Windows.Forms.TreeView();
			this.cm = new System.Windows.Forms.ContextMenu();
			this.miCut = new System.Windows.Forms.MenuItem();
			this.miCopy = new System.Windows.Forms.MenuItem();
			this.miPaste = new System.Windows.Forms.MenuItem();
			this.miDelete = new System.Windows.Forms.MenuItem();
			this.miRename = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.miNewFolder = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.miProperties = new System.Windows.Forms.MenuItem();
			this.il = new System.Windows.Forms.ImageList();
			this.txtFileName = new System.Windows.Forms.TextBox();
			this.lblFileName = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// tv
			// 
			this.tv.Anchor = ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.tv.CheckBoxes = true;
			this.tv.ContextMenu = this.cm;
			this.tv.ImageIndex = 0;
			this.tv.ImageList = this.il;
			this.tv.Indent = 16;
			this.tv.Location = new System.Drawing.Point(0, 27);
			this.tv.Name = "tv";
			this.tv.PathSeparator = "\\\\";
			this.tv.SelectedImageIndex = 0;
			this.tv.Size = new System.Drawing.Size(188, 129);
			this.tv.TabIndex = 1;
			this.tv.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tv_AfterCheck);
			this.tv.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tv_BeforeExpand);
			this.tv.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tv_AfterSelect);
			// 
			// cm
			// 
			this.cm.MenuItems.Add(this.miCut);
			this.cm.MenuItems.Add(this.miCopy);
			this.cm.MenuItems.Add(this.miPaste);
			this.cm.MenuItems.Add(this.miDelete);
			this.cm.MenuItems.Add(this.miRename);
			this.cm.MenuItems.Add(this.menuItem1);
			this.cm.MenuItems.Add(this.miNewFolder);
			this.cm.MenuItems.Add(this.menuItem2);
			this.cm.MenuItems.Add(this.miProperties);
			// 
			// miCut
			// 
			this.miCut.Text = "Cut";
			this.miCut.Click += new System.EventHandler(this.miCut_Click);
			// 
			// miCopy
			// 
			this.miCopy.Text = "Copy";
			this.miCopy.Click += new System.EventHandler(this.miCopy_Click);
			// 
			// miPaste
			// 
			this.miPaste.Enabled = false;
			this.miPaste.Text = "Paste";
			this.miPaste.Click += new System.EventHandler(this.miPaste_Click);
			// 
			// miDelete
			// 
			this.miDelete.Text = "Delete";
			this.miDelete.Click += new System.EventHandler(this.miDelete_Click);
			// 
			// miRename
			// 
			this.miRename.Text = "Rename";
			this.miRename.Click += new System.EventHandler(this.miRename_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "-";
			// 
			// miNewFolder
			// 
			this.miNewFolder.Text = "New Folder";
			this.miNewFolder.Click += new System.EventHandler(this.miNewFolder_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "-";
			// 
			// miProperties
			// 
			this.miProperties.Enabled = false;
			this.miProperties.Text = "Properties";
			this.miProperties.Click += new System.EventHandler(this.miProperties_Click);
			// 
			// il
			// 
			this.il.Images.Clear();
			this.il.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			this.il.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
			this.il.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
			// 
			// txtFileName
			// 
			this.txtFileName.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.txtFileName.Location = new System.Drawing.Point(65, 3);
			this.txtFileName.Name = "txtFileName";
			this.txtFileName.Size = new System.Drawing.Size(120, 21);
			this.txtFileName.TabIndex = 4;
			// 
			// lblFileName
			// 
			this.lblFileName.Location = new System.Drawing.Point(1, 5);
			this.lblFileName.Name = "lblFileName";
			this.lblFileName.Size = new System.Drawing.Size(63, 16);
			this.lblFileName.Text = "File Name:";
			// 
			// Explorer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.tv);
			this.Controls.Add(this.lblFileName);
			this.Controls.Add(this.txtFileName);
			this.Name = "Explorer";
			this.Size = new System.Drawing.Size(188, 156);
			this.ResumeLayout(false);

		}

		#region Event Handlers
		/// <summary>
		/// Runs for both checking and unchecking a node, but only acts on folders: it loads the
		/// folder's full contents from disk, then gives every descendant the folder's own check
		/// state, so a checked folder puts all of its files into FileName.
		/// </summary>
		private void tv_AfterCheck(object sender, TreeViewEventArgs e)
		{
			if(System.IO.Directory.Exists(FormatPath(e.Node.FullPath)) == true)
			{
				System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
				tv.BeginUpdate();
				System.IO.DirectoryInfo sd = new System.IO.DirectoryInfo(FormatPath(e.Node.FullPath));
				// The node's own files are added here because RecurseAddFilesAndFolders only fills
				// the node's children.
				AddFiles(sd,e.Node);
				RecurseAddFilesAndFolders(sd,e.Node);
				// Runs after loading so that the nodes just added also receive the check state.
				RecurseCheckNodes(e.Node,e.Node.Checked);
				tv.EndUpdate();
				System.Windows.Forms.Cursor.Current = Cursors.Default;
			}
		}
        
		private void tv_AfterSelect(object sender, TreeViewEventArgs e)
		{
			try
			{
				if(e.Node.IsSelected == true)
				{
					tv.BeginUpdate();
					// In multi-select mode the list is left alone, since the FileName getter
					// rebuilds it from check marks.
					if(_MultiSelect == false)
					{
						_FileName.Clear();
						_FileName.Add(FormatPath(e.Node.FullPath));
					}
					txtFileName.Text = System.IO.Path.GetFileName(e.Node.FullPath);
					// Properties is enabled only when the selected node is a file, not a folder.
					miProperties.Enabled = System.IO.File.Exists(FormatPath(e.Node.FullPath));
					tv.EndUpdate();
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message,"AfterSelect");
			}
		}

		/// <summary>
		/// Fills the tree one level ahead of what is shown: each child folder gets its subfolders
		/// and files so it can show its own expand button, and the opened node gets its files.
		/// Nodes already present are skipped by name, so opening a node again adds only entries
		/// that are new on disk.
		/// </summary>
		private void tv_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			tv.BeginUpdate();
			for(int i=0;i<e.Node.Nodes.Count;i++)
			{
				if(Directory.Exists(FormatPath(e.Node.Nodes[i].FullPath)))
				{
					AddDirectories(new DirectoryInfo(FormatPath(e.Node.Nodes[i].FullPath)),e.Node.Nodes[i]);
					AddFiles(new DirectoryInfo(FormatPath(e.Node.Nodes[i].FullPath)),e.Node.Nodes[i]);
				}
			}
			AddFiles(new DirectoryInfo(FormatPath(e.Node.FullPath)),e.Node);
			tv.EndUpdate();
			Cursor.Current = System.Windows.Forms.Cursors.Default;
		}

		private void miRename_Click(object sender, System.EventArgs e)
		{
            try
            {
                // TextInputDialog's Name property carries the text: it is pre-filled with the
                // current name and read back as the new one.
                if(tv.SelectedNode.Equals(null) == false)
                {
                    if(Directory.Exists(FormatPath(tv.SelectedNode.FullPath)) == true)
                    {
                        TextInputDialog t = new TextInputDialog();
                        t.Text = "Rename Folder:";
                        t.Name = tv.SelectedNode.Text;
                        if(t.ShowDialog() == DialogResult.OK)
                        {
                            if(t.Name.Length > 0)
                            {
                                // The new folder name is built next to the old one under the same
                                // parent node, or under the root for a top-level folder.
                                string newDir = (tv.SelectedNode.Parent == null ? "" : tv.SelectedNode.Parent.FullPath) + _PathSeparator + t.Name;
                                // The rename is refused if a folder with the new name already
                                // exists beside the old one.
                                if(Directory.Exists(FormatPath(newDir)) == false)
                                {
                                    Directory.Move(FormatPath(tv.SelectedNode.FullPath),FormatPath(newDir));
                                    tv.SelectedNode.Text = t.Name;
                                    txtFileName.Text = tv.SelectedNode.Text;
                                }
                                else
                                {
                                    MessageBox.Show("This folder already exists?","Error Renaming",MessageBoxButtons.OK,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
                                    return;
                                }
                            }
                        }
                    }
                    else if(File.Exists(FormatPath(tv.SelectedNode.FullPath)) == true)
                    {
                        TextInputDialog t = new TextInputDialog();
                        t.Text = "Rename File:";
                        t.Name = tv.SelectedNode.Text;
                        if(t.ShowDialog() == DialogResult.OK)
                        {
                            if(t.Name.Length > 0)
                            {

                                // File nodes are only added under folder nodes, so Parent is set
                                // for any file node.
                                if(File.Exists(FormatPath(tv.SelectedNode.Parent.FullPath + _PathSeparator + t.Name)) == false)
                                {
                                    File.Move(FormatPath(tv.SelectedNode.FullPath),FormatPath(tv.SelectedNode.Parent.FullPath + _PathSeparator + t.Name));
                                    tv.SelectedNode.Text = t.Name;
                                    txtFileName.Text = tv.SelectedNode.Text;
                                }
                                else
                                {
                                    MessageBox.Show("This file already exists?","Error Renaming",MessageBoxButtons.OK,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
                                    return;
                                }

                            }
                        }
                    }
                }

            }
            catch(Exception)
            {
                MessageBox.Show("Unable to rename","Error Renaming");
            }
            finally
            {
                // Any rename attempt drops a pending cut or copy.
                miPaste.Enabled = false;
            }
		}

		private void miDelete_Click(object sender, System.EventArgs e)
		{
			try
			{
				if(File.Exists(FormatPath(tv.SelectedNode.FullPath)) == true)
				{
					if(MessageBox.Show("Delete File: \n" + tv.SelectedNode.Text + "?","Confirm Delete",MessageBoxButtons.OKCancel,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1) == DialogResult.OK)
					{
						// Clearing the attributes first lets read-only or system files be deleted;
						// if the user cancels the warning, nothing is deleted.
						if(SetFileAttributesNormal(FormatPath(tv.SelectedNode.FullPath),true) == true)
						{
							File.Delete(FormatPath(tv.SelectedNode.FullPath));
							tv.SelectedNode.Remove();
						}
					}
				}
				else if(Directory.Exists(FormatPath(tv.SelectedNode.FullPath)) == true)
				{
					if(MessageBox.Show("Delete Folder: \n" + tv.SelectedNode.Text + " and contents?","Confirm Delete",MessageBoxButtons.OKCancel,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1) == DialogResult.OK)
					{
						// All files below the folder are cleared, each with its own warning; a
						// cancel stops the deletion, but files already processed keep their Normal
						// attributes.
						if(RecurseSetFileAttributesNormal(FormatPath(tv.SelectedNode.FullPath),true) == true)
						{
							DirectoryInfo od = new DirectoryInfo(FormatPath(tv.SelectedNode.FullPath));
							od.Delete(true);
							tv.SelectedNode.Remove();
						}
					}
				}
			}
			catch(Exception)
			{
				MessageBox.Show("Unable to delete","Delete:");
			}
			finally
			{
				miPaste.Enabled = false;
			}
		}

		private void miNewFolder_Click(object sender, System.EventArgs e)
		{
			TextInputDialog t = new TextInputDialog();
			t.Text = "New Folder:";
			t.Name = "New Folder";
			try
			{
				if(t.ShowDialog() == DialogResult.OK)
				{
					if(t.Name.Length > 0)
					{
						// With a file selected, the new folder is made beside it in the file's
						// folder; for example, file node "Windows\a.txt" and name "X" create
						// "\Windows\X" and add the node under "Windows".
						if(tv.SelectedNode != null && System.IO.File.Exists(FormatPath(tv.SelectedNode.FullPath)) == true)
						{
							System.IO.Directory.CreateDirectory(FormatPath(tv.SelectedNode.Parent.FullPath + _PathSeparator + t.Name));
							TreeNode newNode = new TreeNode(t.Name);
							tv.SelectedNode.Parent.Nodes.Add(newNode);
							tv.SelectedNode = newNode;
						}
						else
						{
                            // With a folder selected, the new folder goes inside it; with nothing
                            // selected, it goes directly under the root.
                            if (tv.SelectedNode != null)
                            {
                                System.IO.Directory.CreateDirectory(FormatPath(tv.SelectedNode.FullPath) + _PathSeparator + t.Name);
                            }
                            else
                            {
                                System.IO.Directory.CreateDirectory(_PathSeparator + t.Name);
                            }
                            TreeNode newNode = new TreeNode(t.Name);
							(tv.SelectedNode != null ? tv.SelectedNode.Nodes : tv.Nodes).Add(newNode);
							tv.SelectedNode = newNode;
						}
					}
				}
			}
			catch(Exception)
			{
				MessageBox.Show("Unable to create","New Folder");
			}
		}

		/// <summary>
		/// The node leaves the tree at once, but the file or folder stays on disk until Paste
		/// copies it and then deletes the source.
		/// </summary>
		private void miCut_Click(object sender, System.EventArgs e)
		{
			if(tv.SelectedNode == null)
			{
				return;
			}
			_SourceToBeCopied = FormatPath(tv.SelectedNode.FullPath);
			_Copy = false;
			miPaste.Enabled = true;
			tv.SelectedNode.Remove();
		}

		private void miCopy_Click(object sender, System.EventArgs e)
		{
			if(tv.SelectedNode == null)
			{
				return;
			}
			_SourceToBeCopied = FormatPath(tv.SelectedNode.FullPath);
			_Copy = true;
			miPaste.Enabled = true;
		}

		private void miPaste_Click(object sender, System.EventArgs e)
		{
			try
			{
				bool file=true;
				// The target is the selected folder, or the folder that holds the selected file,
				// with a "Copy of " prefix added while the name is taken.
				string npath = GetUniqueFileFolderName(_SourceToBeCopied,FormatPath(tv.SelectedNode.FullPath));
				// Checks for pasting a folder onto itself or anywhere below it, which only applies
				// when the source is a folder and no file exists at the target.
				if(File.Exists(npath) == false && File.Exists(_SourceToBeCopied) == false)
				{
					// Trailing separators make the test work on whole path segments: pasting
					// "\Docs" onto "\Docs\Sub" is refused because "\Docs\Sub\" starts with
					// "\Docs\", while "\Docs2\" does not.
					if((FormatPath(tv.SelectedNode.FullPath) + _PathSeparator).StartsWith(_SourceToBeCopied + _PathSeparator) == true)
					{
						MessageBox.Show("Source and Destination are the same","Paste",MessageBoxButtons.OK,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
						return;
					}
				}
				if(File.Exists(_SourceToBeCopied) == true)
					File.Copy(_SourceToBeCopied,npath,true);
				else if(Directory.Exists(_SourceToBeCopied) == true)
				{
					CopyDirectory(_SourceToBeCopied,npath,true);
					file = false;
				}

				// The node takes the final name, which may carry the "Copy of " prefix.
				TreeNode newNode = new TreeNode(Path.GetFileName(npath));
				if(file == true)
				{
					newNode.ImageIndex = 2;
					newNode.SelectedImageIndex = 2;
				}
				else
				{
					newNode.ImageIndex = 0;
					newNode.SelectedImageIndex = 1;
				}
				// Pasting onto a file puts the new node beside that file, matching where
				// GetUniqueFileFolderName placed it on disk.
				if(File.Exists(FormatPath(tv.SelectedNode.FullPath)) == true)
				{
					tv.SelectedNode.Parent.Nodes.Add(newNode);
				}
				else
				{
					tv.SelectedNode.Nodes.Add(newNode);
					if(File.Exists(_SourceToBeCopied) == true)
					{
						// The new node's name is already among the parent's children, so this call
						// adds only other files that are missing from the tree.
						AddFiles(new DirectoryInfo(FormatPath(newNode.Parent.FullPath)),newNode.Parent);
					}
					else
					{
						AddDirectories(new DirectoryInfo(FormatPath(newNode.Parent.FullPath)),newNode.Parent);
						// The pasted folder's files are listed under its new node.
						AddFiles(new DirectoryInfo(FormatPath(newNode.FullPath)),newNode);
					}
				}
				// A cut removes the source only after the copy has finished; an exception earlier
				// leaves the source in place and shows the error message.
				if(_Copy == false)
				{
					if(file == true)
					{
						System.IO.File.Delete(_SourceToBeCopied);
					}
					else
					{
						System.IO.Directory.Delete(_SourceToBeCopied,true);
					}
				}
				miPaste.Enabled = false;
				return;
			}
			catch(Exception)
			{
				MessageBox.Show("Unable to paste","Paste");
			}
		}
		#endregion

		/// <summary>
		/// Tree paths have no leading separator, so one is added to make them rooted:
		/// "Windows\Fonts" becomes "\Windows\Fonts", while an already rooted path is returned
		/// unchanged.
		/// </summary>
		private string FormatPath(string s)
		{
			if(s.StartsWith(_PathSeparator) == false)
			{
				return _PathSeparator + s;
			}
			else
			{
				return s;
			}
		}

		#region File Icon functions
		/// <summary>
		/// Follows the registry from the file extension to its type key, then reads DefaultIcon,
		/// expected as "file,index". A file name without a leading separator is looked for in
		/// \Windows; for example "icons.dll,3" gives "\Windows\icons.dll" and index 3. The
		/// extracted icon is appended to the image list and returned. A missing key or value raises
		/// an exception that is caught, so the result is null.
		/// </summary>
		Icon GetFileIcon(string FileName)
		{
			string iconPath;
			int iconIndex;
			try
			{
                RegistryKey hkFileType = Registry.ClassesRoot.OpenSubKey(Path.GetExtension(FileName));
                RegistryKey hkIcon = Registry.ClassesRoot.OpenSubKey(hkFileType.GetValue("Default").ToString());
				RegistryKey hkIconPath = hkIcon.OpenSubKey("DefaultIcon");
				iconPath = hkIconPath.GetValue("Default").ToString();
				if(iconPath != null)
				{
					if(iconPath.IndexOfAny(new char[]{','}) > -1)
					{
						string iconFile = iconPath.Substring(0,iconPath.IndexOf(','));
						if(iconFile.StartsWith(_PathSeparator) == false)
						{
							iconFile = "\\Windows\\" + iconFile;
						}
						iconIndex = System.Convert.ToInt32(iconPath.Substring(iconPath.IndexOf(',')+1,iconPath.Length-iconPath.IndexOf(',')-1));
						IntPtr hIconSmall = IntPtr.Zero;
						IntPtr hIcon = ExtractIconEx(iconFile,iconIndex,0,ref hIconSmall,1);
						il.Images.Add(Icon.FromHandle(hIcon));
						return Icon.FromHandle(hIcon);
					}
				}
			}
			catch(Exception)
			{

			}
			return null;
		}
		#endregion

        private void miProperties_Click(object sender, System.EventArgs e)
        {
			if(tv.SelectedNode == null)
			{
				return;
			}
			FilePropertiesDialog fp = new FilePropertiesDialog(FormatPath(tv.SelectedNode.FullPath));
			fp.ShowDialog();
        }
		#endregion

		#region Get/Set Properties
		/// <summary>
		/// Gets the _FileName value of the FileName property. 
		/// </summary>
		public ArrayList FileName
		{
			// In multi-select mode the list is rebuilt on every read by walking all checked nodes
			// depth-first, parents before children; a checked folder and its checked contents are
			// all listed.
			get 
			{
				if(_MultiSelect == true)
				{
					_FileName.Clear();
					foreach(TreeNode t in tv.Nodes)
					{
						if(t.Checked == true)
						{
							_FileName.Add(FormatPath(t.FullPath));
						}
						RecurseStoreCheckedFiles(t);
					}
				}
				return _FileName;
			}
			set 
			{
			}
		}

		/// <summary>
		/// Gets the _MultiSelect value of the MultiSelect property. 
		/// </summary>
		public bool MultiSelect
		{
			get 
			{
				return _MultiSelect;
			}
			// Changing the mode collapses the tree and turns the checkboxes on or off to match.
			set 
			{
				if(_MultiSelect.Equals(value) == false)
				{
					_MultiSelect = value;
					tv.BeginUpdate();
					tv.CollapseAll();
					tv.CheckBoxes = _MultiSelect;
					tv.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Gets the Filter value of the Filter property. 
		/// </summary>
		public string Filter
		{
			get 
			{
				return _Filter;
			}
			// The tree is rebuilt only when files are shown, because folder nodes do not depend on
			// the filter; expanded nodes are lost in the rebuild.
			set 
			{
				if(_Filter.Equals(value) == false)
				{
					_Filter = value;
					if(_ShowFiles == true)
						InitializeDirectoryTree();
				}
			}
		}

		/// <summary>
		/// Gets the _ShowFiles value of the ShowFiles property. 
		/// </summary>
		public bool ShowFiles
		{
			get 
			{
				return _ShowFiles;
			}
			set 
			{
				if(_ShowFiles.Equals(value) == false)
				{
					tv.BeginUpdate();
					_ShowFiles = value;
					// With files shown, the tree leaves the top 27 pixels for the file name label
					// and box; otherwise it fills the whole control.
					if(_ShowFiles == true)
					{
						tv.Location = new System.Drawing.Point(0, 27);
						tv.Size = new System.Drawing.Size(this.Width, this.Height-27);
					}
					else
					{
						tv.Location = new System.Drawing.Point(0, 0);
						tv.Size = new System.Drawing.Size(this.Width, this.Height);
					}
					// Rebuilding adds or drops the file nodes to match the new setting.
					InitializeDirectoryTree();
					tv.EndUpdate();
				}
			}
		}
		#endregion

		#region Constructor,Overrides,Initializers
		/// <summary>
		/// The order matters: the separator and filter must be set before InitializeDirectoryTree
		/// reads them, and _FileName must exist before any selection event adds to it. By default
		/// checkboxes are on and files are shown.
		/// </summary>
		public Explorer() : base()
		{	
			_MultiSelect = true;
			_ShowFiles = true;
			_PathSeparator = Path.DirectorySeparatorChar.ToString();
			_Filter = "*.*";
			// Required for Windows Form Designer support
			InitializeComponent();
			// Overrides the designer value so that FullPath joins node names with the same
			// separator FormatPath and the file calls expect.
			tv.PathSeparator = _PathSeparator;
			_FileName = new ArrayList();
			InitializeDirectoryTree();
		}

		/// <summary>
		/// Clears the tree and adds one node per root folder, sorted by name, each preloaded with
		/// its subfolders and files so it can be expanded. Files lying directly in the root are not
		/// listed. Errors are shown in a message box.
		/// </summary>
		private void InitializeDirectoryTree()
		{
			try
			{
				tv.Nodes.Clear();
				tv.BeginUpdate();
				DirectoryInfo sd = new DirectoryInfo(_PathSeparator);
				DirectoryInfo[] ts = sd.GetDirectories();
				ArrayList s = new ArrayList();
				for(int i=0;i<=ts.GetUpperBound(0);i++)
				{
					s.Add(ts[i].Name);
				}
				s.Sort();
				for(int i=0;i < s.Count; i++)
				{
					TreeNode tn = new TreeNode(s[i].ToString());
					tn.ImageIndex = 0;
					tn.SelectedImageIndex = 1;
					tv.Nodes.Add(tn);
					AddDirectories(new DirectoryInfo(FormatPath(s[i].ToString())),tn);
					AddFiles(new DirectoryInfo(FormatPath(s[i].ToString())),tn);
				}
				tv.EndUpdate();
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}
		#endregion

		#region Filesystem functions
		/// <summary>
		/// Loads the entire subtree below tn: each child folder gets its files and subfolders, then
		/// is walked in turn, so the recursion goes as deep as the folder structure.
		/// </summary>
		private void RecurseAddFilesAndFolders(DirectoryInfo d,TreeNode tn)
		{
			// Recurse all child nodes and check if Exists
			try
			{
				for(int i=0;i < tn.Nodes.Count;i++)
				{
					if(System.IO.Directory.Exists(FormatPath(tn.Nodes[i].FullPath)) == true)
					{
						DirectoryInfo sd = new DirectoryInfo(FormatPath(tn.Nodes[i].FullPath));
						AddFiles(sd,tn.Nodes[i]);
						AddDirectories(sd,tn.Nodes[i]);
						RecurseAddFilesAndFolders(sd,tn.Nodes[i]);
					}
				}

			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message,"RecurseAddFilesAndFolders");
			}
		}

		/// <summary>
		/// Adds only subfolders whose names are not yet children of tn, sorted among themselves and
		/// appended after the existing children. Errors such as an unreadable folder are shown and
		/// the call adds nothing further.
		/// </summary>
		private void AddDirectories(DirectoryInfo d,TreeNode tn)
		{
			ArrayList s = new ArrayList();
			try
			{
				DirectoryInfo[] ts = d.GetDirectories();
				for(int i=0;i<=ts.GetUpperBound(0);i++)
				{
					if(ChildDirNodeExists(ts[i].Name,tn) == false)
						s.Add(ts[i].Name);
				}
				s.Sort();
				for(int i=0;i < s.Count; i++)
				{
					TreeNode stn = new TreeNode(s[i].ToString());
					stn.ImageIndex = 0;
					stn.SelectedImageIndex = 1;
					tn.Nodes.Add(stn);
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message,"AddDirectories");
			}
		}

		/// <summary>
		/// Does nothing while files are hidden. Matching files not yet present are sorted and
		/// appended after the existing children, so whether files appear before or after folders
		/// depends on which of this method and AddDirectories runs first.
		/// </summary>
		private void AddFiles(DirectoryInfo d,TreeNode tn)
		{
			if(_ShowFiles == true)
			{
				ArrayList s = new ArrayList();
				try
				{
					FileInfo[] ts = d.GetFiles(_Filter);
					for(int i=0;i<=ts.GetUpperBound(0);i++)
					{
						if(ChildFileNodeExists(ts[i].Name,tn) == false)
						{
							s.Add(ts[i].Name);
						}
					}
					s.Sort();
					for(int i=0;i < s.Count; i++)
					{
						TreeNode tn2 = new TreeNode(s[i].ToString());
						tn2.ImageIndex = 2;
						tn2.SelectedImageIndex = 2;
						tn.Nodes.Add(tn2);
					}
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.Message,"AddFiles");
				}
			}
		}

		/// <summary>
		/// Depth-first, giving every descendant the same state, not only the direct children.
		/// </summary>
		private void RecurseCheckNodes(TreeNode tn,bool check)
		{
			for(int z=0;z < tn.Nodes.Count; z++)
			{
				tn.Nodes[z].Checked = check;
				RecurseCheckNodes(tn.Nodes[z],check);
			}
		}

		/// <summary>
		/// Clears the attributes of every file under DirectoryPath so the folder can then be
		/// deleted. If ShowWarnings is true, the user must confirm each file whose attributes are
		/// not exactly Normal or Archive. Returns false if the user cancels or an error occurs,
		/// also inside a subfolder.
		/// </summary>
		private bool RecurseSetFileAttributesNormal(string DirectoryPath,bool ShowWarnings)
		{
			try
			{
				DirectoryInfo d = new DirectoryInfo(DirectoryPath);
				FileInfo[] f = d.GetFiles();
				foreach(FileInfo t in f)
				{
					if(ShowWarnings == true)
					{
						// Any attribute value other than exactly Normal or exactly Archive
						// triggers a warning; for example, ReadOnly combined with Archive is equal
						// to neither and asks the user.
						if((t.Attributes.Equals(FileAttributes.Normal) ||
							t.Attributes.Equals(FileAttributes.Archive)) ==
							false || 
							(t.Attributes.Equals(FileAttributes.Hidden) ||
							t.Attributes.Equals(FileAttributes.ReadOnly) ||
							t.Attributes.Equals(FileAttributes.System)) == true)
						{
							if(MessageBox.Show(t.Name + " is a " + t.Attributes.ToString() + " file \n Continue?","Confirm Delete",MessageBoxButtons.OKCancel,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1) == DialogResult.OK)
							{
								t.Attributes = FileAttributes.Normal;
							}
							else
							{
								return false;
							}
						}
						else
						{
							t.Attributes = FileAttributes.Normal;
						}
					}
					else
					{
						t.Attributes = FileAttributes.Normal;
					}
				}
				DirectoryInfo[] ds = d.GetDirectories();
				foreach(DirectoryInfo dst in ds)
				{
					if(RecurseSetFileAttributesNormal(FormatPath(dst.FullName),ShowWarnings) == false)
					{
						return false;
					}
				}
			}
				
			catch(Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Single-file form of the rule in RecurseSetFileAttributesNormal: warns unless the
		/// attributes are exactly Normal or Archive, sets them to Normal, and returns false if the
		/// user cancels or an error occurs.
		/// </summary>
		private bool SetFileAttributesNormal(string FilePath,bool ShowWarnings)
		{
			try
			{
				FileInfo f = new FileInfo(FilePath);
				if(ShowWarnings == true)
				{
					if((f.Attributes.Equals(FileAttributes.Normal) ||
						f.Attributes.Equals(FileAttributes.Archive)) ==
						false || 
						(f.Attributes.Equals(FileAttributes.Hidden) ||
						f.Attributes.Equals(FileAttributes.ReadOnly) ||
						f.Attributes.Equals(FileAttributes.System)) == true)
					{
						if(MessageBox.Show(f.Name + " is a " + f.Attributes.ToString() + " file \n Continue?","Confirm Delete",MessageBoxButtons.OKCancel,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1) == DialogResult.OK)
						{
							f.Attributes = FileAttributes.Normal;
						}
						else
						{
							return false;
						}
					}
					else
					{
						f.Attributes = FileAttributes.Normal;
					}
				}
				else
				{
					f.Attributes = FileAttributes.Normal;
				}
			}
				
			catch(Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Adds the rooted path of every checked descendant, parent before children.
		/// </summary>
		private void RecurseStoreCheckedFiles(TreeNode t)
		{
			foreach(TreeNode tn in t.Nodes)
			{
				if(tn.Checked == true)
				{
					_FileName.Add(FormatPath(tn.FullPath));
				}
				RecurseStoreCheckedFiles(tn);
			}
		}

		/// <summary>
		/// Creates the destination if needed and copies each entry into it, overwriting existing
		/// files. With recurse, subfolders are copied the same way; without it, only the files at
		/// the top level are copied.
		/// </summary>
		private void CopyDirectory(string sourcePath,string destinationPath,bool recurse)
		{
			if(destinationPath[destinationPath.Length-1].Equals(_PathSeparator) == false)
			{
				destinationPath += _PathSeparator;
			}
			if(Directory.Exists(destinationPath) == false)
			{
				Directory.CreateDirectory(destinationPath);
			}
			string[] files = Directory.GetFileSystemEntries(sourcePath);
			foreach(string element in files)
			{
				if(recurse == true)
				{
					if(Directory.Exists(element) == true)
					{
						// recursive step
						CopyDirectory(element, destinationPath + Path.GetFileName(element),recurse);
					}
					else
					{
						File.Copy(element, destinationPath + Path.GetFileName(element),true);       
					}
				}
				else
				{
					if(Directory.Exists(element) == false)
					{
						File.Copy(element, destinationPath + Path.GetFileName(element),true);
					}
				}
			}
		}

		/// <summary>
		/// Matching is exact and case-sensitive on node text and looks at all children, files and
		/// folders alike.
		/// </summary>
		private bool ChildDirNodeExists(string s,TreeNode tn)
		{
			for(int i=0;i<tn.Nodes.Count;i++)
			{
				if(s.Equals(tn.Nodes[i].Text) == true)
				{
					return true;
				}
			}
			return false;
		}

		private bool ChildFileNodeExists(string s,TreeNode tn)
		{
			for(int i=0;i<tn.Nodes.Count;i++)
			{
				if(s.Equals(tn.Nodes[i].Text) == true)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The destination folder is DestinationPath itself when it is a folder, otherwise the
		/// folder that holds it. While the name is taken, "Copy of " is prefixed again: pasting
		/// "a.txt" where "a.txt" exists gives "Copy of a.txt", and if that exists too, "Copy of
		/// Copy of a.txt".
		/// </summary>
		private string GetUniqueFileFolderName(string SourcePath,string DestinationPath)
		{
			string file = "";
			string dest = "";
			file = Path.GetFileName(SourcePath);
			if(Directory.Exists(DestinationPath) == true)
			{
				dest = DestinationPath + _PathSeparator;
			}
			else
			{
				dest = Path.GetDirectoryName(DestinationPath) + _PathSeparator;
			}
			if(File.Exists(dest + file) == true)
			{
				while(File.Exists(dest + file) == true)
				{
					file = "Copy of " + file;
					if(File.Exists(dest + file) == false)
					{
						return dest + file;
					}
				}
			}
			else if(Directory.Exists(dest + file) == true)
			{
				while(Directory.Exists(dest + file) == true)
				{
					file = "Copy of " + file;
					if(Directory.Exists(dest + file) == false)
					{
						return dest + file;
					}
				}
			}
			return dest + file;
		}
		#endregion
	}
}
