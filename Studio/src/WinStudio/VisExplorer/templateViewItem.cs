/*
 * Explorer tree node that points at the template it lists.
 */
namespace WinStudio.VisExplorer
{
  using System.Windows.Forms;
  using Properties;
  using VisTool;

  public class TemplateViewItem: TreeNode
  {
    public Template Template { get; set; }
  }
}
