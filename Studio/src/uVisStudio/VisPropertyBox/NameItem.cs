/*
 * NameItem holds the display data for one entry of a name list, such as icon, prefix, dot
 * operator, description and tooltip. Its prefix color comes from whether the prefix is needed.
 * CategoryData groups StudioProperty entries under a category name.
 */
using System.Collections.Generic;
using System.Windows.Media;
using VisTool;

namespace uVisStudio.VisPropertyBox
{
    public class NameItem
    {
        public bool PrefixNeeded;
        public bool insertPossible;
        public int pos;

        public ImageSource Icon { get; set; }
        public string dotOperator { get; set; }
        public string Prefix { get; set; }
        public string PrefixColor { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ToolTipText { get; set; }

        public NameItem(ImageSource icon, string dot, string prefix, bool prefixNeeded, string name, bool insertPossible, string description, string tooltipText, int pos)
        {
            Icon = icon;
            dotOperator = dot;
            Prefix = prefix;
            PrefixNeeded = prefixNeeded;
            // The color is kept as a color name string: "Black" when the prefix is needed, "Gray"
            // otherwise.
            PrefixColor = (prefixNeeded) ? "Black" : "Gray";
            Name = name;
            this.insertPossible = insertPossible;
            Description = description;
            ToolTipText = tooltipText;
            this.pos = pos;
        }
    }

    /// <summary>
    /// Class that represent a category structure with a list of its properties.
    /// </summary>
    /// 
    public class CategoryData
    {
        public string Name;
        /// <summary>
        /// Starts empty; callers fill it after construction.
        /// </summary>
        public List<StudioProperty> Properties = new List<StudioProperty>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the category.</param>
        public CategoryData(string name)
        {
            this.Name = name;
        }
    }
}
