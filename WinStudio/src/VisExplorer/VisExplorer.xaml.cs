using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using VisTool;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using WinStudio.Menu;
using System.Windows.Media;
using WinStudio.Layout;


namespace WinStudio.VisExplorer
{
    /// <summary>
    /// Interaction logic for VisExplorer.xaml
    /// </summary>
    public partial class VisExplorer : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The TreeView that shows the project, its files and their templates
        /// </summary>
        private System.Windows.Forms.TreeView treeView;

        /// <summary>
        /// The context menu of the TreeView
        /// </summary>
        private System.Windows.Forms.ContextMenu contextMenu;

        /// <summary>
        /// The Controller that manages all components in the application.
        /// </summary>
        private Controller controller = Controller.Instance;
        
        /// <summary>
        /// Constructor
        /// The constructor is called to initialize all components and events of the application
        /// </summary>
        public VisExplorer()
        {
            // do not remove the next line
            InitializeComponent();
			
            // create your WinForms here

            treeView = new System.Windows.Forms.TreeView();
            // The WinForms TreeView is hosted inside WPF through WindowsFormsHost and placed in
            // the Container element from the XAML.
            WindowsFormsHost host = new WindowsFormsHost();
            host.Child = this.treeView;
            Container.Content = host;

            // Image order is fixed: 0 is the closed folder, 1 the open folder, 2 a document; the
            // node classes refer to these indices by number.
            ImageList imageList = new ImageList();
            imageList.Images.Add(WinStudio.Properties.Resources.NewFolderHS);
            imageList.Images.Add(WinStudio.Properties.Resources.openfolderHS);
            imageList.Images.Add(WinStudio.Properties.Resources.DocumentHS);

            this.treeView.ImageList = imageList;
            treeView.ImageIndex = 0;
            treeView.SelectedImageIndex = 1;

            // Both handlers run on every double click; each one acts only when the selected node
            // has its own type, so at most one of them does anything.
            this.treeView.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(FileViewNodeMouseDoubleClick);
            this.treeView.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(TemplateViewNodeMouseDoubleClick);
            // KeyPress is used rather than KeyDown so that Enter arrives as the character '\r'.
            this.treeView.KeyPress += new KeyPressEventHandler(FileViewKeyDown);
            this.treeView.KeyPress += new KeyPressEventHandler(TemplateViewKeyDown);

            contextMenu = new System.Windows.Forms.ContextMenu();
            // The menu items are rebuilt on every Popup, so the menu is always empty until it is
            // shown.
            contextMenu.Popup += new EventHandler(ContextMenuPopup);
            this.treeView.ContextMenu = contextMenu;
            this.treeView.MouseDown += new MouseEventHandler(TreeViewMouseDown);

            // These are static events and are never unsubscribed, so they keep this control alive
            // for as long as the program runs.
            VisExplorerMenu.DirectoryOpened += new EventHandler(OnDirectoryOpened);
            VisEngine.ShowForm += new EventHandler<DesignModeEventArgs>(OnShowForm);
        }

        /// <summary>
        /// Is called when a new Form is opened
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">Contains the Form that is opened</param>
        private void OnShowForm(object sender, DesignModeEventArgs e)
        {
            System.Windows.Forms.Form form = e.form;
            // The form's Tag must hold a FormInstance, or this cast throws.
            FormInstance formInstance = (FormInstance)form.Tag;
            // Removing the handler before adding it keeps a form that is shown again from being
            // subscribed twice.
            formInstance.FormsClosed -= OnFormsClosed;
            formInstance.FormsClosed += OnFormsClosed;

            ManageFiles();
            ManageTemplates();
        }

        /// <summary>
        /// Is called when a new directory is opened.
        /// </summary>
        /// <param name="sender">The sender or the event</param>
        /// <param name="e">Not used</param>
        private void OnDirectoryOpened(object sender, EventArgs e)
        {
            ManageFiles();
            ManageTemplates();
            // Nodes[0] is the project node that ManageFiles creates when the tree is empty.
            this.treeView.Nodes[0].Expand();
        }

        /// <summary>
        /// Is called everytime a file is open, and then closed.
        /// This function will manage the templates in the TreeView again
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnFormsClosed(object sender, EventArgs eventArgs)
        {
            ManageFiles();
            ManageTemplates();
        }

        /// <summary>
        /// Manage the files in the TreeView.
        /// When files are added or removed in the application directory this function is called to handle it
        /// </summary>
        private void ManageFiles()
        {
            // Only the top level of the application directory is listed; subfolders are not
            // searched.
            string[] files = Directory.GetFiles(VisEngine.ApplicationDirectory);
            // The upper-case comparison lets .vis, .VIS and .Vism all match.
            IEnumerable<string> filtered = files.Where(x => (x.ToUpper().EndsWith(".VIS") || x.ToUpper().EndsWith(".VISM")));

            // The trailing separator turns the directory itself into FileInfo.Directory, so its
            // Name is the project folder's name.
            string projectName = new FileInfo(VisEngine.ApplicationDirectory + "\\").Directory.Name;

            // The tree always holds exactly one root, the project node, and it is reused across
            // refreshes.
            if (treeView.Nodes.Count == 0)
            {
                this.treeView.Nodes.Add(new ProjectViewItem());
            }
            ProjectViewItem projectViewItem = (ProjectViewItem)this.treeView.Nodes[0];

            // The label is reset only when the directory changes; the old file nodes are removed
            // by the loop below because their paths no longer match.
            if (projectViewItem.Directory != VisEngine.ApplicationDirectory)
            {
                projectViewItem.Text = projectName;
                projectViewItem.Directory = VisEngine.ApplicationDirectory;
                projectViewItem.ImageIndex = 0;
                projectViewItem.SelectedImageIndex = 1;
            }

            // Going backwards keeps the indices valid while nodes are removed.
            for (int i = projectViewItem.Nodes.Count - 1; i >= 0; i--)
            {
                FileViewItem fileViewItem = (FileViewItem)projectViewItem.Nodes[i];

                // This check is case-sensitive, unlike FindFileViewItem, so the same file written
                // in different case would be removed here and then added again.
                if (!filtered.Contains(fileViewItem.File))
                {
                    projectViewItem.Nodes.Remove(fileViewItem);
                }
            }

            foreach (string file in filtered)
            {
                FileViewItem fileViewItem = FindFileViewItem(file, projectViewItem);
                if (fileViewItem == null)
                {
                    fileViewItem = new FileViewItem();
                    fileViewItem.Text = Path.GetFileName(file);
                    fileViewItem.File = file;
                    fileViewItem.ImageIndex = 2;
                    fileViewItem.SelectedImageIndex = 2;
                    projectViewItem.Nodes.Add(fileViewItem);
                }
            }
        }

        /// <summary>
        /// Manage the templates in the TreeView.
        /// When templates are added, removed, or changed this function is called to handle it
        /// </summary>
        private void ManageTemplates()
        {
            if (treeView.Nodes.Count == 0)
            {
                return;
            }

            ProjectViewItem projectViewItem = (ProjectViewItem)this.treeView.Nodes[0];

            // Only .VIS files get template children; .VISM file nodes never have any.
            foreach (object fileObject in projectViewItem.Nodes)
            {
                FileViewItem fileViewItem = (FileViewItem)fileObject;
                if (fileViewItem.File.ToUpper().EndsWith(".VIS"))
                {
                    // The form key is the file name without its extension, so "Main.vis" is looked
                    // up as "Main".
                    string protopyteName = Path.GetFileNameWithoutExtension(fileViewItem.File);
                    if (VisEngine.Forms.ContainsKey(protopyteName))
                    {
                        FormTemplate formTemplate = VisEngine.Forms[protopyteName];
                        //only re-add if templates are changed: added, removed, replaced or renamed.
                        if (!formTemplate.Templates.Values.SequenceEqual(fileViewItem.Templates) || fileViewItem.Nodes.Cast<TemplateViewItem>().Any(n => n.Text != n.Template.Name))
                        {
                            fileViewItem.RemoveTemplates();
                            foreach (KeyValuePair<string, Template> pair in formTemplate.Templates)
                            {
                                Template template = pair.Value;
                                fileViewItem.AddTemplate(template);
                            }
                        }
                    }
                    else
                    {
                        // A file whose form is not loaded shows no templates.
                        fileViewItem.RemoveTemplates();
                    }
                }
            }
        }

        /// <summary>
        /// Search a FileViewItem in the project ProjectViewItem
        /// </summary>
        /// <param name="file">The name of the file</param>
        /// <param name="project">The ProjectViewItem to search in</param>
        /// <returns>Returns the found FileViewItem, else null</returns>
        private FileViewItem FindFileViewItem(string file, ProjectViewItem project)
        {
            foreach (object fileObject in project.Nodes)
            {
                FileViewItem fileViewItem = (FileViewItem)fileObject;
                string f = fileViewItem.File.ToUpper();
                // Paths are compared without regard to case, matching the case-insensitive
                // extension filter.
                if (f.Equals(file.ToUpper()))
                {
                    return fileViewItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Is called when the mouse is clicked on the TreeView.
        /// It check wether there is a right click is done. If so, show the context menu
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">Contains the default values of the event</param>
        private void TreeViewMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Right-clicking a node selects it first, so the menu actions work on that node
                // and not on the earlier selection.
                TreeNode node = treeView.GetNodeAt(e.X, e.Y);
                if (node != null)
                {
                    treeView.SelectedNode = node;
                }

                // The menu is also shown on empty space; in that case its actions work on whatever
                // node was already selected.
                contextMenu.Show(treeView, new System.Drawing.Point(e.X, e.Y));
            }
        }

        /// <summary>
        /// Is called when the contextmenu is shown.
        /// This function fills the context menu of the selected item or project
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">Contains the defaut values of the event</param>
        private void ContextMenuPopup(object sender, EventArgs e)
        {
            this.contextMenu.MenuItems.Clear();
            System.Windows.Forms.MenuItem rename = new System.Windows.Forms.MenuItem("Rename", new EventHandler(RenameItemClick));
            System.Windows.Forms.MenuItem separator = new System.Windows.Forms.MenuItem("-");
            System.Windows.Forms.MenuItem edit = new System.Windows.Forms.MenuItem("Edit", new EventHandler(EditItemClick));
            System.Windows.Forms.MenuItem copy = new System.Windows.Forms.MenuItem("Copy", new EventHandler(CopyItemClick));
            System.Windows.Forms.MenuItem delete = new System.Windows.Forms.MenuItem("Delete", new EventHandler(DeleteItemClick));
            this.contextMenu.MenuItems.Add(rename);
            this.contextMenu.MenuItems.Add(separator);
            this.contextMenu.MenuItems.Add(edit);
            this.contextMenu.MenuItems.Add(copy);
            this.contextMenu.MenuItems.Add(delete);
        }


        /// <summary>
        /// Is called when a FileViewItem is selected for editing and a keyboard key wast pressed.
        /// If the key is 'enter', the file is selected for editing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">The key and default values of the keypress</param>
        private void FileViewKeyDown(object sender, KeyPressEventArgs e)
        {
            // '\r' is the character that the Enter key produces in KeyPress.
            if (e.KeyChar == '\r')
            {
                FileViewItem selected = treeView.SelectedNode as FileViewItem;
                if (selected != null)
                {
                    string file = selected.File;
                    this.controller.OpenFile(file);
                    this.treeView.Focus();
                    // Setting Handled stops the TreeView from processing the Enter key itself.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Is called when a TemplateViewItem is selected and a keyboard key wast pressed.
        /// If the key is 'enter', the template is selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">The key and default values of the keypress</param>
        private void TemplateViewKeyDown(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                TemplateViewItem selected = treeView.SelectedNode as TemplateViewItem;
                if (selected != null)
                {
                    Template template = selected.Template;
                    TemplateHandler.SelectTemplate(template);
                    this.treeView.Focus();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Is called when a FileViewItems label is clicked twice with the mouse
        /// If the item is a file, the file is selected for editing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">The TreeView and default values</param>
        private void FileViewNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            FileViewItem selected = treeView.SelectedNode as FileViewItem;
            if (selected != null)
            {
                string file = selected.File;
                this.controller.OpenFile(file);
                this.treeView.Focus();
            }
        }

        /// <summary>
        /// Is called when a TemplateViewItem is clicked twice with the mouse
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">The TreeView and default values</param>
        private void TemplateViewNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            TemplateViewItem selected = treeView.SelectedNode as TemplateViewItem;
            if (selected != null)
            {
                Template template = selected.Template;
                TemplateHandler.SelectTemplate(template);
                this.treeView.Focus();
            }
        }

        /// <summary>
        /// Is called when the context menu rename is clicked
        /// The FileViewItem selected will be renamed
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="eventArgs">The default values of the event</param>
        private void RenameItemClick(object sender, EventArgs eventArgs)
        {
            FileViewItem selected = treeView.SelectedNode as FileViewItem;
            if (selected == null)
            {
                return;
            }
            RenameFileDialog renameFileDialog = new RenameFileDialog();
            renameFileDialog.Title = "Rename file";
            // The dialog is centred on the primary screen by hand, using the dialog's own Width
            // and Height.
            System.Drawing.Rectangle resolution = Screen.PrimaryScreen.Bounds;
            int height = resolution.Height;
            int width = resolution.Width;
            renameFileDialog.Left = (width - renameFileDialog.Width) / 2;
            renameFileDialog.Top = (height - renameFileDialog.Height) / 2;
            renameFileDialog.ResizeMode = System.Windows.ResizeMode.NoResize;
            renameFileDialog.SetFile(selected.File);
            // This is modal; the tree is updated later through the engine and directory events,
            // not here.
            renameFileDialog.ShowDialog();
        }

        /// <summary>
        /// Is called when the context menu edit is clicked
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="eventArgs">The default values of the event</param>
        private void EditItemClick(object sender, EventArgs eventArgs)
        {
            FileViewItem selected = treeView.SelectedNode as FileViewItem;
            if (selected != null)
            {
                this.controller.EditFile(selected.File);
            }
        }

        /// <summary>
        /// Is called when the context menu copy is clicked.
        /// Copy the selected item
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="eventArgs">The default values of the event</param>
        private void CopyItemClick(object sender, EventArgs eventArgs)
        {
            FileViewItem selected = treeView.SelectedNode as FileViewItem;
            if (selected != null)
            {
                this.controller.CopyFile(selected.File);
            }
            else
            {
                TemplateViewItem selected2 = treeView.SelectedNode as TemplateViewItem;
                if (selected2 != null)
                {
                    this.controller.CopyTemplate(selected2.Template);
                }
            }

        }

        /// <summary>
        /// Is called when the context menu delete is clicked.
        /// Delete the selected item
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="eventArgs">The default values of the event</param>
        private void DeleteItemClick(object sender, EventArgs eventArgs)
        {
            // A file node is checked before a template node; the project node matches neither, so
            // Delete does nothing on it.
            FileViewItem selected = treeView.SelectedNode as FileViewItem;
            if (selected != null)
            {
                this.controller.DeleteFile(selected.File);
            }
            else
            {
                TemplateViewItem selected2 = treeView.SelectedNode as TemplateViewItem;
                if (selected2 != null)
                {
                    Template template = selected2.Template;
                    // DeleteTemplates takes a list, so a single template is wrapped in a
                    // one-element list.
                    List<Template> templates = new List<Template>() { template };
                    this.controller.DeleteTemplates(templates);
                }
            }
        }
    }
}
