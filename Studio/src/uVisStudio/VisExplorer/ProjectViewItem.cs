/*
 * Tree node for the project root that remembers the directory it shows.
 */
using System.Windows.Forms;

namespace uVisStudio.VisExplorer
{
	public class ProjectViewItem : TreeNode
	{
		private string directory;
		public string Directory
		{
			get { return directory; }
			set { directory = value; }
		}
	}
}
