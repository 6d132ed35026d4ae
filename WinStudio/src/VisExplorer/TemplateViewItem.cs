using VisTool;
using System.Windows.Forms;

namespace WinStudio.VisExplorer
{
    /// <summary>
    /// A TreeNode that represents a Template in the TreeView
    /// </summary>
    public class TemplateViewItem : TreeNode
    {
        /// <summary>
        /// The VisTool.Template the TreeNode represents
        /// </summary>
        public Template Template { get; set; }
    }
}
