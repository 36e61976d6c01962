/*
 * xUnit makes a new instance for each test, so the constructor builds a fresh folder tree and
 * shows a new Example form, and Dispose removes both. A Windows Forms timer keeps ticking inside a
 * modal dialog's message loop, so it answers dialogs that menu clicks open synchronously and logs
 * each one into said. Tests find nodes with Node and Texts and drive the context menu through
 * Click. Parallel runs are off so one test's timer never answers another test's forms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PPCC.Tests
{
	/// <summary>
	/// Drives the control hosted in the example's shown Form over a fresh folder under /tmp:
	/// dir/a/b/deep.txt, dir/a/one.txt, dir/c/, dir/two.log. A timer answers every modal form
	/// with Answer and records what it said.
	/// </summary>
	public class ExplorerTests : IDisposable
	{
		/// <summary>
		/// Node strips the leading "/tmp/" by position, so this prefix must stay exactly five
		/// characters long.
		/// </summary>
		private string dir = "/tmp/ppcc-" + Guid.NewGuid().ToString("N");
		private Form host;
		private Timer timer = new Timer();
		/// <summary>
		/// HashSet.Add in the tick's filter returns false for a form seen before, so each dialog is
		/// answered once even if it stays open across ticks.
		/// </summary>
		private HashSet<Form> answered = new HashSet<Form>();
		private List<string> said = new List<string>();
		/// <summary>
		/// Cancel by default. Click replaces this only when given an answer, so an answer stays in
		/// force for every later click in the same test.
		/// </summary>
		private Func<Form, DialogResult> Answer = f => DialogResult.Cancel;
		private Explorer explorer;
		private TreeView tv;

		public ExplorerTests()
		{
			Directory.CreateDirectory(dir + "/a/b");
			Directory.CreateDirectory(dir + "/c");
			File.WriteAllText(dir + "/a/b/deep.txt", "deep");
			File.WriteAllText(dir + "/a/one.txt", "1");
			File.WriteAllText(dir + "/two.log", "22");
			timer.Interval = 50;
			timer.Tick += delegate
			{
				// ToList takes a snapshot first, because setting DialogResult closes a modal form
				// and so changes OpenForms.
				foreach(Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && answered.Add(f)).ToList())
				{
					FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					// The text comes from a private msgbox_text field when the form has one,
					// otherwise from its controls' texts; entries read "Title: text".
					said.Add(f.Text + ": " + (text == null ? string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text)) : text.GetValue(f)));
					f.DialogResult = Answer(f);
				}
			};
			timer.Start();
			host = new Example();
			host.Show();
			explorer = host.Controls.OfType<Explorer>().Single();
			tv = explorer.Controls.OfType<TreeView>().Single();
		}

		public void Dispose()
		{
			timer.Stop();
			host.Dispose();
			// Attributes are reset first so the read-only file left by the delete test cannot stop
			// the recursive delete.
			foreach(string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
				File.SetAttributes(f, FileAttributes.Normal);
			Directory.Delete(dir, true);
		}

		/// <summary>The node of dir, or of a path below it, expanding tmp and each folder on the way.</summary>
		private TreeNode Node(string path = "")
		{
			TreeNode n = tv.Nodes.Cast<TreeNode>().Single(t => t.Text == "tmp");
			// For path "/a/b" the names walked are the folder's own name, then "a", then "b"; each
			// node is expanded before its child is searched.
			foreach(string name in (dir.Substring(5) + path).Split('/'))
			{
				n.Expand();
				n = n.Nodes.Cast<TreeNode>().Single(t => t.Text == name);
			}
			return n;
		}

		private static string[] Texts(TreeNode n)
		{
			return n.Nodes.Cast<TreeNode>().Select(t => t.Text).ToArray();
		}

		/// <summary>Clicks the menu item on the node of path, or on the selection as it is where path is null.</summary>
		private void Click(string item, string path, Func<Form, DialogResult> answer = null)
		{
			// With a null path the current selection, which may itself be null, is left as it is.
			if(path != null)
				tv.SelectedNode = Node(path);
			Answer = answer ?? Answer;
			// PerformClick runs the handler synchronously, and the timer answers any dialog it
			// opens before this returns.
			tv.ContextMenu.MenuItems.Cast<MenuItem>().Single(m => m.Text == item).PerformClick();
		}

		/// <summary>
		/// Used as an answer: it fills every text box of the dialog, such as the name box of
		/// TextInputDialog, and accepts it with OK.
		/// </summary>
		private static DialogResult Type(Form f, string text)
		{
			foreach(TextBox t in f.Controls.OfType<TextBox>())
				t.Text = text;
			return DialogResult.OK;
		}

		#region Tree
		[Fact]
		public void ShowsRootFoldersSortedAndLoadsChildrenOnExpand()
		{
			string[] names = new DirectoryInfo("/").GetDirectories().Select(i => i.Name).ToArray();
			Array.Sort(names);
			Assert.Equal(names, tv.Nodes.Cast<TreeNode>().Select(t => t.Text));
			TreeNode d = Node();
			Assert.Equal(new[] { "a", "c", "two.log" }, Texts(d));
			// The first child's nodes stay empty until its parent is expanded, so nodes load one
			// level ahead of what is shown.
			Assert.Empty(Texts(d.Nodes[0]));
			d.Expand();
			Assert.Equal(new[] { "b", "one.txt" }, Texts(d.Nodes[0]));
			// Folders use image 0, or 1 when selected, and files use image 2.
			Assert.Equal(new[] { 0, 1, 2 }, new[] { d.Nodes[0].ImageIndex, d.Nodes[0].SelectedImageIndex, d.Nodes[2].ImageIndex });
		}

		[Fact]
		public void SelectingFillsFileNameAndEnablesPropertiesForFilesOnly()
		{
			explorer.MultiSelect = false;
			MenuItem properties = tv.ContextMenu.MenuItems.Cast<MenuItem>().Single(m => m.Text == "Properties");
			tv.SelectedNode = Node("/two.log");
			Assert.Equal(new[] { dir + "/two.log" }, explorer.FileName.Cast<string>());
			Assert.Equal("two.log", explorer.Controls.OfType<TextBox>().Single().Text);
			Assert.True(properties.Enabled);
			tv.SelectedNode = Node("/c");
			// Properties is enabled only while a file is selected.
			Assert.False(properties.Enabled);
		}

		[Fact]
		public void CheckingAFolderChecksItsWholeSubtree()
		{
			Node("/a").Checked = true;
			Assert.True(Node("/a/b/deep.txt").Checked);
			string[] expected = { "/a", "/a/b", "/a/b/deep.txt", "/a/one.txt" };
			// The paths are sorted ordinally so the check does not depend on the order of
			// FileName.
			Assert.Equal(expected.Select(p => dir + p), explorer.FileName.Cast<string>().OrderBy(p => p, StringComparer.Ordinal));
		}

		[Fact]
		public void FilterAndShowFilesReloadTheTree()
		{
			explorer.Filter = "*.txt";
			// The filter hides two.log but keeps folders, and one.txt still shows under a.
			Assert.Equal(new[] { "a", "c" }, Texts(Node()));
			Assert.Equal(new[] { "b", "one.txt" }, Texts(Node("/a")));
			explorer.ShowFiles = false;
			// With files hidden, the tree moves to the top of the control.
			Assert.Equal(0, tv.Top);
			Assert.Equal(new[] { "b" }, Texts(Node("/a")));
			explorer.ShowFiles = true;
			Assert.Equal(new[] { "b", "one.txt" }, Texts(Node("/a")));
		}

		[Fact]
		public void SwitchingMultiSelectCollapsesAndTurnsCheckBoxesOff()
		{
			TreeNode d = Node();
			explorer.MultiSelect = false;
			Assert.False(tv.CheckBoxes);
			// d.Parent is tmp, which Node expanded and the switch collapsed.
			Assert.False(d.Parent.IsExpanded);
		}
		#endregion

		#region Context menu
		[Fact]
		public void CopyPastesIntoAFolderAndBesideItself()
		{
			Click("Copy", "/a/one.txt");
			Click("Paste", "/c");
			Assert.Equal("1", File.ReadAllText(dir + "/c/one.txt"));
			Assert.Contains("one.txt", Texts(Node("/c")));
			Click("Copy", "/a/one.txt");
			// Pasting onto a file puts the copy in that file's folder; one.txt already exists
			// there, so the copy is named "Copy of one.txt".
			Click("Paste", "/a/one.txt");
			Assert.True(File.Exists(dir + "/a/Copy of one.txt"));
			Assert.Contains("Copy of one.txt", Texts(Node("/a")));
			Assert.Empty(said);
		}

		[Fact]
		public void CutMovesAFolderWithItsContents()
		{
			Click("Cut", "/a");
			tv.SelectedNode = null;
			// Paste with no selection shows "Unable to paste", answered OK. The Cut and Copy with
			// no selection that follow raise nothing and leave the cut of /a pending, as the move
			// into /c shows.
			Click("Paste", null, f => DialogResult.OK);
			Click("Cut", null);
			Click("Copy", null);
			Click("Paste", "/c");
			Assert.True(File.Exists(dir + "/c/a/b/deep.txt"));
			Assert.False(Directory.Exists(dir + "/a"));
			Assert.Equal(new[] { "c", "two.log" }, Texts(Node()));
			Assert.Equal(new[] { "one.txt" }, Texts(Node("/c/a")).Where(t => t.EndsWith(".txt")));
			Assert.Equal(new[] { "Paste: Unable to paste" }, said);
		}

		[Fact]
		public void PastingAFolderOntoItselfOrBelowIsRefused()
		{
			Click("Copy", "/c");
			// Both pastes are refused: one onto the folder itself, one onto b below a. The OK
			// answer set here also answers the second.
			Click("Paste", "/c", f => DialogResult.OK);
			Click("Copy", "/a");
			Click("Paste", "/a/b");
			Assert.Equal(new[] { "Paste: Source and Destination are the same", "Paste: Source and Destination are the same" }, said);
			Assert.Empty(Directory.GetFileSystemEntries(dir + "/c"));
			Assert.Equal(new[] { "deep.txt" }, Directory.GetFileSystemEntries(dir + "/a/b").Select(Path.GetFileName));
		}

		[Fact]
		public void DeleteRemovesAfterConfirmingAndAsksAgainForAReadOnlyFile()
		{
			Directory.CreateDirectory(dir + "/c/e");
			File.WriteAllText(dir + "/c/e/ro.txt", "");
			File.SetAttributes(dir + "/c/e/ro.txt", FileAttributes.ReadOnly);
			// Confirmations get OK and read-only warnings get Cancel. Deleting two.log and a each
			// confirms. Deleting c confirms, then warns about ro.txt; that warning is cancelled,
			// so c stays. Deleting ro.txt confirms and warns again. That makes six dialogs, with
			// the two warnings at said[3] and said[5].
			Click("Delete", "/two.log", f => said.Last().Contains("ReadOnly") ? DialogResult.Cancel : DialogResult.OK);
			Click("Delete", "/a");
			Click("Delete", "/c");
			Click("Delete", "/c/e/ro.txt");
			Assert.Equal(new[] { "c" }, Texts(Node()));
			Assert.Equal(new[] { "c", "ro.txt" }, Directory.GetFileSystemEntries(dir).Concat(Directory.GetFiles(dir + "/c/e")).Select(Path.GetFileName));
			Assert.Equal(6, said.Count);
			Assert.All(new[] { said[3], said[5] }, s => Assert.StartsWith("Confirm Delete: ro.txt is a ReadOnly file", s));
		}

		[Fact]
		public void RenameRenamesFilesAndFoldersButNotOntoAnExistingName()
		{
			Click("Rename", "/a/one.txt", f => Type(f, "renamed.txt"));
			Click("Rename", "/c", f => Type(f, "d"));
			Assert.True(File.Exists(dir + "/a/renamed.txt"));
			Assert.True(Directory.Exists(dir + "/d"));
			Assert.Equal(new[] { "b", "renamed.txt" }, Texts(Node("/a")));
			// Renaming onto an existing sibling name shows an error and leaves both folders in
			// place.
			Click("Rename", "/a", f => Type(f, "d"));
			Assert.Equal("Error Renaming: This folder already exists?", said.Last());
			Assert.True(Directory.Exists(dir + "/a"));
			Assert.Equal(new[] { "a", "d", "two.log" }, Texts(Node()));
			tv.SelectedNode = Node().Parent;
			// tmp is a root node, so giving it another root folder's name hits the same error.
			Click("Rename", null, f => Type(f, tv.Nodes.Cast<TreeNode>().First(t => t.Text != "tmp").Text));
			Assert.Equal("Error Renaming: This folder already exists?", said.Last());
		}

		[Fact]
		public void NewFolderGoesInsideAFolderOrBesideAFile()
		{
			Click("New Folder", "/c", f => Type(f, "n1"));
			// New Folder on a file creates the folder beside the file, in dir; each of the two
			// input dialogs is logged.
			Click("New Folder", "/two.log", f => Type(f, "n2"));
			Assert.True(Directory.Exists(dir + "/c/n1"));
			Assert.True(Directory.Exists(dir + "/n2"));
			Assert.Equal(new[] { "n1" }, Texts(Node("/c")));
			Assert.Contains("n2", Texts(Node()));
			Assert.Equal(2, said.Count);
		}

		[Fact]
		public void PropertiesShowsTheSelectedFile()
		{
			// two.log holds "22", so its size reads 2 bytes.
			Click("Properties", "/two.log", f => DialogResult.OK);
			Assert.Contains("Size: 2 bytes", Assert.Single(said));
			Click("Cut", "/two.log");
			tv.SelectedNode = null;
			// With nothing selected, Properties opens no dialog, so said still holds one entry.
			Click("Properties", null);
			Assert.Single(said);
		}
		#endregion
	}
}
