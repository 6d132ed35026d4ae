/*
 * Explorer tree node for one file that keeps its Templates list in step with its child
 * TemplateViewItem nodes; the add and remove methods update both.
 */
namespace WinStudio.VisExplorer
{
  using System.Collections.Generic;
  using System.Windows.Forms;
  using VisTool;

  public class FileViewItem : TreeNode
  {
    public string File { get; set; }

    public List<Template> Templates = new List<Template>();

    public bool ContainsTemplate(Template template) {
      return Templates.Contains(template);
    }

    public void AddTemplate(Template template) {
      Templates.Add(template);
      var item = new TemplateViewItem();
      // Index 2 is DocumentHS in the explorer's image list.
      item.ImageIndex = 2;
      item.SelectedImageIndex = 2;
      item.Text = template.Name;
      item.Template = template;
      Nodes.Add(item);
    }

    public void RemoveTemplate(Template template) {
      Templates.Remove(template);
      for (int i=0; i<Nodes.Count;i++) {
        // Each child is cast to TemplateViewItem, so no other node type may be added under a file.
        var node = (TemplateViewItem) Nodes[i];
        if(node.Template.Equals(template))
          Nodes.Remove(node);
      }
    }

    public void RemoveTemplates() {
      Templates.Clear();
      Nodes.Clear();
    }
  }
}
