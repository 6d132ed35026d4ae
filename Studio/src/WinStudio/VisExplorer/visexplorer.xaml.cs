/*
 * WPF panel hosting a WinForms tree of the application directory: a root ProjectViewItem, a
 * FileViewItem for each .vis or .vism file, and TemplateViewItem children for the templates of
 * open .vis forms. Refreshes run ManageFiles before ManageTemplates, because the second walks the
 * file nodes that the first creates or prunes. Double-click, Enter and the context menu send file
 * actions to Controller and template selection to TemplateHandler. The constructor registers the
 * panel as StudioBase.Explorer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using VisTool;
using WinStudio.Properties;
using Control = System.Windows.Forms.Control;
using TreeView = System.Windows.Forms.TreeView;
using ContextMenu = System.Windows.Forms.ContextMenu;
using MenuItem = System.Windows.Forms.MenuItem;

namespace WinStudio.VisExplorer {
  public partial class VisExplorer {
    private TreeView treeView;
    private ContextMenu contextMenu;
    private Controller controller = Controller.Instance;

    public VisExplorer() {
      StudioBase.Explorer = this;
      InitializeComponent();
      treeView = new TreeView();
      var winFormsHost = new WindowsFormsHost {Child = treeView};
      Container.Content = winFormsHost;

      // Insertion order sets the node image indexes: 0 NewFolderHS, 1 openfolderHS, 2 DocumentHS.
      var imageList = new ImageList();
      imageList.Images.Add(Resources.NewFolderHS);
      imageList.Images.Add(Resources.openfolderHS);
      imageList.Images.Add(Resources.DocumentHS);
      treeView.ImageList = imageList;

      treeView.ImageIndex = 0;
      treeView.SelectedImageIndex = 1;
      // File and template handlers share these events, and each acts only when the selected node
      // has its own type, so one event triggers at most one of them. KeyPress is used, so Enter
      // arrives as '\r'.
      treeView.NodeMouseDoubleClick += FileViewNodeMouseDoubleClick;
      treeView.NodeMouseDoubleClick += TemplateViewNodeMouseDoubleClick;
      treeView.KeyPress+=FileViewKeyDown;
      treeView.KeyPress+=TemplateViewKeyDown;

      contextMenu = new ContextMenu();
      contextMenu.Popup += ContextMenuPopup;
      treeView.ContextMenu = contextMenu;
      treeView.MouseDown += TreeViewMouseDown;
      
      VisExplorerMenu.DirectoryOpened += OnDirectoryOpened;
    }

    public void UpdateExplorer() {
      ManageFiles();
      ManageTemplates();
    }

    private void OnShowForm(object sender, DesignModeEventArgs e) {
      var form = e.form;
      var visForm = (VisForm)form.Tag;
      // Unsubscribing first keeps repeated shows of the same form from attaching the close handler
      // twice.
      visForm.FormClosed -= OnFormsClosed;
      visForm.FormClosed += OnFormsClosed;
      ManageFiles();
      ManageTemplates();
    }

    private void OnDirectoryOpened(object sender, EventArgs e) {
      ManageFiles();
      ManageTemplates();
      // ManageFiles has just ensured that a root node exists, so index 0 is valid.
      treeView.Nodes[0].Expand();
    }

    private void OnFormsClosed(object sender, EventArgs eventArgs) {
      ManageFiles();
      ManageTemplates();
    }

    private void ManageFiles() {
      var files = Directory.GetFiles(VisEngine.ApplicationDirectory);
      // Lazy query that matches extensions case-insensitively; it is evaluated again each time it
      // is used below.
      var visFiles = files.Where(x => x.ToUpper().EndsWith(".VIS") || x.ToUpper().EndsWith(".VISM"));
      // The trailing separator makes FileInfo.Directory the application directory itself, so its
      // Name is the last folder name, e.g. a directory ending in Shop gives the root text Shop.
      var fileInfo = new FileInfo(VisEngine.ApplicationDirectory + "\\");
      var projectName = fileInfo.Directory.Name;

      if(treeView.Nodes.Count == 0)
        treeView.Nodes.Add(new ProjectViewItem());

      var project = (ProjectViewItem) treeView.Nodes[0];

      // The root's text and icons are reset only when the application directory changes.
      if(project.Directory != VisEngine.ApplicationDirectory) {
        project.Text = projectName;
        project.Directory = VisEngine.ApplicationDirectory;
        project.ImageIndex = 0;
        project.SelectedImageIndex = 1;
      }

      // Walks backwards so a removal does not shift nodes not yet checked. A node stays only if
      // its path matches a listed path exactly, case included.
      for(var i = project.Nodes.Count - 1; i >= 0; i--) {
        var node = (FileViewItem)project.Nodes[i];
        if(!visFiles.Contains(node.File))
          project.Nodes.Remove(node);
      }

      foreach(var file in visFiles) {
        var existing = FindFileViewItem(file, project);
        // Existing file nodes are left as they are, so this pass keeps their template children.
        if(existing == null) {
          var item = new FileViewItem();
          item.Text = Path.GetFileName(file);
          item.File = file;
          item.ImageIndex = 2;
          item.SelectedImageIndex = 2;
          project.Nodes.Add(item);
        }
      }
    }

    private void ManageTemplates() {
      if(treeView.Nodes.Count == 0)
        return;
      var project = (ProjectViewItem)treeView.Nodes[0];

      foreach(var p in project.Nodes) {
        var item = (FileViewItem)p;
        // .vism files get no template children.
        if(!item.File.ToUpper().EndsWith(".VIS"))
          continue;
        var name = Path.GetFileNameWithoutExtension(item.File);
        // The form name is the file name without its extension, e.g. Main.vis looks up form Main.
        var form = VisEngine.GetFormTemplate(name, -1);
        // Children are rebuilt whenever the form is open; a form that is not open leaves the
        // file with no template nodes.
        if(form != null) {
          item.RemoveTemplates();
          foreach(var template in form.Templates) {
            var t = template.Value;
            item.AddTemplate(t);
          }
        } else item.RemoveTemplates();
      }
    }

    /// <summary>
    /// Compares full paths case-insensitively; returns null when no file node matches.
    /// </summary>
    private FileViewItem FindFileViewItem(string file, ProjectViewItem project)    {
      foreach(var p in project.Nodes) {
        var item = (FileViewItem)p;
        var file2 = item.File.ToUpper();
        if(file2.Equals(file.ToUpper()))
          return item;
      }

      return null;
    }

    private void TreeViewMouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
      // A right-click first selects the node under the pointer so menu actions apply to it; over
      // empty space the previous selection stays.
      if(e.Button == MouseButtons.Right)       {
        var treeNode = treeView.GetNodeAt(e.X, e.Y);
        if(treeNode != null)
          treeView.SelectedNode = treeNode;
        contextMenu.Show(treeView, new System.Drawing.Point(e.X, e.Y));
      }
    }
    
    /// <summary>
    /// Items are rebuilt on each popup. Rename and Edit act only on file nodes; Copy and Delete
    /// also handle template nodes.
    /// </summary>
    private void ContextMenuPopup(object sender, EventArgs e)    {
        contextMenu.MenuItems.Clear();
        var renameItem = new MenuItem("Rename", RenameItemClick);
        var divider = new MenuItem("-");
        var editItem = new MenuItem("Edit", EditItemClick);
        var copyItem = new MenuItem("Copy", CopyItemClick);
        var deleteItem = new MenuItem("Delete", DeleteItemClick);
        contextMenu.MenuItems.Add(renameItem);
        contextMenu.MenuItems.Add(divider);
        contextMenu.MenuItems.Add(editItem);
        contextMenu.MenuItems.Add(copyItem);
        contextMenu.MenuItems.Add(deleteItem);
    }

    private void FileViewKeyDown(object sender, KeyPressEventArgs e) {
      if(e.KeyChar == '\r') {
        var item = treeView.SelectedNode as FileViewItem;
        if(item != null)  {
          var file = item.File;
          controller.OpenFile(file);
          treeView.Focus();
          e.Handled = true;
        }
      }
    }

    private void TemplateViewKeyDown(object sender, KeyPressEventArgs e) {
      if(e.KeyChar=='\r') {
        var item = treeView.SelectedNode as TemplateViewItem;
        if(item != null) {
          var template = item.Template;
          TemplateHandler.SelectTemplate(template);
          treeView.Focus();
          e.Handled = true;
        }
      }
    }

    private void FileViewNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e) {
      var item = treeView.SelectedNode as FileViewItem;
      if(item != null)  {
        var file = item.File;
        controller.OpenFile(file);
        treeView.Focus();
      }
    }

    private void TemplateViewNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e) {
      var item = treeView.SelectedNode as TemplateViewItem;
      if(item != null) {
        var template = item.Template;
        TemplateHandler.SelectTemplate(template);
        treeView.Focus();
      }
    }

    private void RenameItemClick(object sender, EventArgs eventArgs)    {
      var item = treeView.SelectedNode as FileViewItem;
      if(item == null) return;
      var dialog = new RenameFileDialog();
      dialog.Title = "Rename file";

      var p = Screen.PrimaryScreen;
      var h = p.Bounds.Height;
      var w = p.Bounds.Width;
      // Centres on the primary screen, e.g. a 1920 by 1080 screen and a 400 by 200 dialog give
      // Left 760 and Top 440.
      dialog.Left = (w - dialog.Width) / 2;
      dialog.Top = (h - dialog.Height) / 2;
      dialog.ResizeMode = System.Windows.ResizeMode.NoResize;

      dialog.SetFile(item.File);
      dialog.ShowDialog();
    }

    private void EditItemClick(object sender, EventArgs eventArgs)    {
      var item = treeView.SelectedNode as FileViewItem;
      if(item == null)
        return;
      controller.EditFile(item.File);
    }

    private void CopyItemClick(object sender, EventArgs eventArgs)    {
      var fileViewItem = treeView.SelectedNode as FileViewItem;
      if(fileViewItem != null) {
        controller.CopyFile(fileViewItem.File);
        return;
      }

      var templateViewItem = treeView.SelectedNode as TemplateViewItem;
      if(templateViewItem != null) {
        controller.CopyTemplate(templateViewItem.Template);
      }
    }

    private void DeleteItemClick(object sender, EventArgs eventArgs)    {
      var item = treeView.SelectedNode as FileViewItem;
      if(item != null) {
        // File deletion goes straight to disk with no undo step, while template deletion below is
        // undoable as a one-element list.
        controller.DeleteFile(item.File);
        return;
      } 
      var templateViewItem = treeView.SelectedNode as TemplateViewItem;
      if (templateViewItem != null) {
        var template = templateViewItem.Template;
        controller.DeleteTemplates(new List<Template>(){template});
      }

    }
  }
}
