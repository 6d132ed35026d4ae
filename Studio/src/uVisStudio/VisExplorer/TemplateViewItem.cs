/*
 * Tree node that carries the template it lists, so that template can be selected or deleted.
 */
using System.Windows.Forms;
using VisTool;

namespace uVisStudio.VisExplorer
{
	public class TemplateViewItem : TreeNode
	{
		private Template template;
		public Template Template
		{
			get { return template; }
			set { template = value; }
		}
	}
}
