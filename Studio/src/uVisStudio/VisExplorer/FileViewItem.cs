/*
 * Tree node for one file that keeps the templates it shows in Templates, each matched by a
 * TemplateViewItem child. AddTemplate and RemoveTemplates update the list and the child nodes
 * together.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace uVisStudio.VisExplorer
{
public class FileViewItem : TreeNode
	{
		private string file;

		public List<VisTool.Template> Templates = new List<VisTool.Template>();

		public string File
		{
			get { return file; }
			set { file = value; }
		}

		public bool ContainsTemplate(VisTool.Template template)
		{
			return Templates.Contains(template);
		}

		public void AddTemplate(VisTool.Template template)
		{
			Templates.Add(template);
			TemplateViewItem item = new TemplateViewItem();
			// Index 2 is the document image in the explorer's image list.
			item.ImageIndex = 2;
			item.SelectedImageIndex = 2;
			item.Text = template.Name;
			item.Template = template;
			Nodes.Add(item);
		}

		public void RemoveTemplate(VisTool.Template template)
		{
			Templates.Remove(template);
			for (int i = 0; i < Nodes.Count; i++)
			{
				// Every child must be a TemplateViewItem, or this cast throws.
				TemplateViewItem item = (TemplateViewItem)Nodes[i];
				if (item.Template.Equals(template))
				{
					Nodes.Remove(item);
				}
			}
		}

		public void RemoveTemplates()
		{
			Templates.Clear();
			Nodes.Clear();
		}
	}
}
