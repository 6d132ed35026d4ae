using System.Windows.Forms;


namespace WinStudio.VisExplorer
{
    /// <summary>
    /// A TreeNode that represents a project in the TreeView
    /// </summary>
    public class ProjectViewItem : TreeNode
    {
        /// <summary>
        /// The directory the TreeNode represents
        /// </summary>
        public string Directory { get; set; }
    }
}
