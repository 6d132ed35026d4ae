/*
 * Shows the open application directory as a tree: one project node, a node for each .vis or .vism
 * file under it, and template nodes under each .vis file whose form is loaded. A WinForms TreeView
 * is hosted inside the WPF control. ManageFiles rebuilds the file nodes and ManageTemplates then
 * fills them; this pair runs when a directory opens, a form is shown or a form closes.
 * Double-click or Enter opens a file node through the Controller or selects a template node. A
 * right-click menu offers Rename for files and Copy or Delete for files and templates.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Forms.Integration;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Shapes;
using System.Security;
using VisTool;
using Font = System.Drawing.Font;
using TreeView = System.Windows.Forms.TreeView;
using ContextMenu = System.Windows.Forms.ContextMenu;
using MenuItem = System.Windows.Forms.MenuItem;
using Path = System.IO.Path;

namespace uVisStudio.VisExplorer
{
    public partial class VisExplorer
    {
        private Controller controller = Controller.Instance;
		private TreeView treeView;
		private ContextMenu contextMenu;

        public VisExplorer()
        {
			StudioBase.Explorer = this;
			
            this.InitializeComponent();

			treeView = new TreeView();
			var wfh = new WindowsFormsHost {Child = treeView};
			Container.Content = wfh;

			// Image indexes are 0 NewFolderHS, 1 openfolderHS and 2 DocumentHS. Nodes default to
			// 0, and to 1 when selected, while file and template nodes use 2 in both states.
			ImageList imageList = new ImageList();
			imageList.Images.Add(Properties.Resources.NewFolderHS);
			imageList.Images.Add(Properties.Resources.openfolderHS);
			imageList.Images.Add(Properties.Resources.DocumentHS);
			treeView.ImageList = imageList;
			treeView.ImageIndex = 0;
			treeView.SelectedImageIndex = 1;
			// Both handlers of each event run, but each acts only when the selected node is of its
			// own type, so one node triggers one action.
			treeView.NodeMouseDoubleClick += FileViewNodeMouseDoubleClick;
			treeView.NodeMouseDoubleClick += TemplateViewNodeMouseDoubleClick;
			treeView.KeyPress += FileViewKeyPress;
			treeView.KeyPress += TemplateViewKeyPress;

			contextMenu = new ContextMenu();
			contextMenu.Popup += ContextMenuPopup;
			treeView.ContextMenu = contextMenu;
			treeView.MouseDown += TreeViewMouseDown;

			VisExplorerMenu.DirectoryOpened += OnDirectoryOpened;
			VisEngine.ShowForm += OnShowForm;
        }

		public void UpdateExplorer()
		{
			ManageFiles();
			ManageTemplates();
		}

		private void OnShowForm(object sender, DesignModeEventArgs e)
		{
			Form frm = e.form;
			// Removing the handler first keeps a form that is shown again from getting the close
			// handler twice.
			frm.FormClosed -= OnFormsClosed;
			frm.FormClosed += OnFormsClosed;

			ManageFiles();
			ManageTemplates();
		}

		private void OnDirectoryOpened(object sender, EventArgs e)
		{
			ManageFiles();
			ManageTemplates();

			// Nodes[0] exists here because ManageFiles always creates the project node.
			treeView.Nodes[0].Expand();
		}

		private void OnFormsClosed(object sender, EventArgs eventArgs)
		{
			ManageFiles();
			ManageTemplates();
		}


		private void ManageFiles()
		{
			// The paths are sorted with culture-aware CompareTo and kept when they end in .vis or
			// .vism, in any letter case.
			List<string> paths = Directory.GetFiles(VisEngine.ApplicationDirectory).ToList();
			paths.Sort((string a, string b) => a.CompareTo(b));
			IEnumerable<string> files = paths.Where(x => (x.ToUpper().EndsWith(".VIS") || x.ToUpper().EndsWith(".VISM")));


			// Appending a backslash makes FileInfo's Directory the application directory itself,
			// so its Name is the last folder name, for example Demo for a directory ending in
			// \Demo.
			String projectName = new System.IO.FileInfo(VisEngine.ApplicationDirectory + "\\").Directory.Name;

			if (treeView.Nodes.Count == 0) treeView.Nodes.Add(new ProjectViewItem());
			ProjectViewItem project = (ProjectViewItem)treeView.Nodes[0];
			// The project node's text and directory are rewritten only when the application
			// directory has changed.
			if (project.Directory != VisEngine.ApplicationDirectory)
			{
				project.Text = projectName;
				project.Directory = VisEngine.ApplicationDirectory;
				project.ImageIndex = 0;
				project.SelectedImageIndex = 1;
			}

			// GUI sync
			project.Nodes.Clear();
			// After the clear, each matching file gets a fresh node, in sorted order.
			FileViewItem fileViewItem;
			foreach (string file in files)
			{
				fileViewItem = FindFileViewItem(file, project);
				if (fileViewItem == null)
				{
					fileViewItem = new FileViewItem();
					fileViewItem.Text = Path.GetFileName(file);
					fileViewItem.File = file;
					fileViewItem.ImageIndex = 2;
					fileViewItem.SelectedImageIndex = 2;
					project.Nodes.Add(fileViewItem);
				}
			}
		}

		/// <summary>
		/// Lists the templates of each open form under its .vis file; a file whose form is not open
		/// has none.
		/// </summary>
		private void ManageTemplates()
		{
			if (treeView.Nodes.Count == 0) return;
			foreach (FileViewItem fileViewItem in treeView.Nodes[0].Nodes)
			{
				FormTemplate formTemplate;
				fileViewItem.RemoveTemplates();
				// Only .vis files are matched, using the file name without extension as the form
				// key: Main.vis looks up Main. .vism files stay empty.
				if (fileViewItem.File.ToUpper().EndsWith(".VIS") && VisEngine.Forms.TryGetValue(Path.GetFileNameWithoutExtension(fileViewItem.File), out formTemplate))
					foreach (VisTool.Template template in formTemplate.Templates.Values)
						fileViewItem.AddTemplate(template);
			}
		}

		/// <summary>
		/// Matches the full path ignoring case and returns null when no file node has it. Every
		/// child of the project node must be a FileViewItem, or the cast throws.
		/// </summary>
		private FileViewItem FindFileViewItem(string file, ProjectViewItem project)
		{
			foreach (TreeNode node in project.Nodes)
			{
				FileViewItem item = ((FileViewItem)node);
				string upperItem = item.File;
				upperItem = upperItem.ToUpper();
				if (upperItem.Equals(file.ToUpper()))
				{
					return item;
				}
			}
			return null;
		}

		private void TreeViewMouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				// A right-click first selects the node under the pointer so the menu acts on it;
				// on empty space the previous selection stays.
				TreeNode node = treeView.GetNodeAt(new System.Drawing.Point(e.X, e.Y));
				if (node != null)
				{
					treeView.SelectedNode = node;
				}
				contextMenu.Show(treeView, new System.Drawing.Point(e.X, e.Y));
			}
		}

		private void ContextMenuPopup(object sender, EventArgs e)
		{
			// The items are rebuilt on each popup so they are never added twice.
			contextMenu.MenuItems.Clear();
			MenuItem renameItem = new MenuItem("Rename", this.RenameItemClick);
			MenuItem copyItem = new MenuItem("Copy", this.CopyItemClick);
			MenuItem deleteItem = new MenuItem("Delete", this.DeleteItemClick);
			contextMenu.MenuItems.Add(renameItem);
			contextMenu.MenuItems.Add(copyItem);
			contextMenu.MenuItems.Add(deleteItem);
		}

		private void FileViewKeyPress(object sender, KeyPressEventArgs e)
		{
			// '\r' is Enter. Setting Handled stops further processing of the key once a file has
			// been opened.
			if (e.KeyChar == '\r')
			{
				FileViewItem node = treeView.SelectedNode as FileViewItem;
				if (node != null)
				{
					string file = node.File;
					controller.OpenFile(file);
					treeView.Focus();
					e.Handled = true;
				}
			}
		}

		private void TemplateViewKeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				TemplateViewItem node = treeView.SelectedNode as TemplateViewItem;
				if (node != null)
				{
					VisTool.Template template = node.Template;
					TemplateHandler.SelectTemplate(template);
					treeView.Focus();
					e.Handled = true;
				}
			}
		}
		
		private void FileViewNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			FileViewItem node = treeView.SelectedNode as FileViewItem;
			if (node != null)
			{
				string file = node.File;
				controller.OpenFile(file);
				treeView.Focus();
			}
		}

		private void TemplateViewNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			TemplateViewItem node = treeView.SelectedNode as TemplateViewItem;
			if (node != null)
			{
				VisTool.Template template = node.Template;
				TemplateHandler.SelectTemplate(template);
				treeView.Focus();
			}
		}

		private void RenameItemClick(object sender, EventArgs eventArgs)
		{
			FileViewItem node = treeView.SelectedNode as FileViewItem;
			if (node == null) return;

			RenameFileDialog dialog = new RenameFileDialog();
			dialog.Title = "Rename file";

			Screen screen = Screen.PrimaryScreen;
			int screenHeight = screen.Bounds.Height;
			int screenWidth = screen.Bounds.Width;
			// Centers the dialog on the primary screen: a 1920-wide screen and a 400-wide dialog
			// give Left 760.
			dialog.Left = (screenWidth - dialog.Width) / 2;
			dialog.Top = (screenHeight - dialog.Height) / 2;
			dialog.ResizeMode = ResizeMode.NoResize;
			dialog.SetFile(node.File);
			dialog.ShowDialog();
		}

		private void CopyItemClick(object sender, EventArgs eventArgs)
		{
			FileViewItem fileNode = treeView.SelectedNode as FileViewItem;
			if (fileNode != null)
			{
				controller.CopyFile(fileNode.File);
			}
			else
			{
				TemplateViewItem templateNode = treeView.SelectedNode as TemplateViewItem;
				// A template is copied in place, at its first instance, as a Ctrl-drag that does
				// not move; a form or a template without instances is not copied.
				if (templateNode != null && !(templateNode.Template is FormTemplate) && templateNode.Template.RowBundle != null && templateNode.Template.RowBundle.Instances.Count > 0)
				{
					ControlInstance cmp = templateNode.Template.RowBundle.Instances[0];
					VisDesigner.MoveTransaction move = new VisDesigner.MoveTransaction(cmp, cmp.Bundle.template.FormTpl);
					move.NewLeft = move.OldLeft;
					move.NewTop = move.OldTop;
					controller.CopyTemplates(new List<VisDesigner.MoveTransaction> { move });
				}
			}
		}

		private void DeleteItemClick(object sender, EventArgs eventArgs)
		{
			// A file node deletes the file and a template node deletes just that template; the
			// project node does nothing.
			FileViewItem fileNode = treeView.SelectedNode as FileViewItem;
			if (fileNode != null)
			{
				controller.DeleteFile(fileNode.File);
			}
			else
			{
				TemplateViewItem templateViewItem = treeView.SelectedNode as TemplateViewItem;
				if (templateViewItem != null)
				{
					VisTool.Template template = templateViewItem.Template;
					controller.DeleteTemplates(new List<VisTool.Template>{template});
				}
			}
		}
    }
}
