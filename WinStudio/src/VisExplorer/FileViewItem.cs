using System;
using System.Collections.Generic;
using System.Linq;
using VisTool;
using System.Windows.Forms;

namespace WinStudio.VisExplorer
{
    /// <summary>
    /// A TreeNode that represents a file in the TreeView
    /// </summary>
    public class FileViewItem : TreeNode
    {
        /// <summary>
        /// The file the TreeNode represents
        /// </summary>
        public string File { get; set; }

        /// <summary>
        /// Contains a list of all templates in the file
        /// This list is needed to keep track of changes in the file's templates
        /// </summary>
        public List<Template> Templates = new List<Template>();

        /// <summary>
        /// Check wether this TreeNode contains the Template
        /// </summary>
        /// <param name="template">The Template</param>
        /// <returns>Returns true if Template is present, else false</returns>
        public bool ContainsTemplate(Template template)
        {
            // Uses reference equality unless Template overrides Equals, so a reloaded copy of the
            // same template is not found here.
            return Templates.Contains(template);
        }

        /// <summary>
        /// Add a Template to this TreeNode and create a child Node representing it
        /// </summary>
        /// <param name="template">The Template to add</param>
        public void AddTemplate(Template template)
        {
            // Templates and the child nodes are kept in step one to one; ManageTemplates compares
            // Templates and the node texts with the form's templates to decide whether to rebuild.
            Templates.Add(template);
            TemplateViewItem templateViewItem = new TemplateViewItem();
            // Index 2 is the document image that VisExplorer loads third into the tree's
            // ImageList.
            templateViewItem.ImageIndex = 2;
            templateViewItem.SelectedImageIndex = 2;
            templateViewItem.Text = template.Name;
            templateViewItem.Template = template;
            Nodes.Add(templateViewItem);
        }

        /// <summary>
        /// Remove a Template from this TreeNode and the child Node representing it
        /// </summary>
        /// <param name="template"></param>
        public void RemoveTemplate(Template template)
        {
            Templates.Remove(template);
            // Every child node is cast to TemplateViewItem, so only template nodes may be added
            // under a file node.
            for (int i = 0; i < Nodes.Count; i++)
            {
                TemplateViewItem templateViewItem = (TemplateViewItem)Nodes[i];
                if (templateViewItem.Template.Equals(template))
                {
                    Nodes.Remove(templateViewItem);
                }
            }
        }

        /// <summary>
        /// Remove all Templates and Nodes of this TreeNode
        /// </summary>
        public void RemoveTemplates()
        {
            // Both collections are cleared together so the comparison in ManageTemplates stays
            // meaningful.
            Templates.Clear();
            Nodes.Clear();
        }


    }
}
