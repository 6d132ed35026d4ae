/*
 * Root explorer node that remembers which project directory it shows.
 */
namespace WinStudio.VisExplorer
{
  using System.Windows.Forms;

  public class ProjectViewItem : TreeNode
  {
    public string Directory { get; set; }
  }
}
