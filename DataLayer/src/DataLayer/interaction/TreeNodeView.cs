/*
 * Draws one node of an expandable tree as a WinForms control that sizes itself to its content,
 * with child nodes nested as child controls so no scrolling is needed. Adding or removing a child
 * control keeps the Nodes list in step and calls LayoutMyChildren, which stacks expanded children
 * under the node's text box and grows the node and its parent to fit. Text changes measure the
 * text and push width changes up through every TreeNodeView ancestor. Clicking the expand or
 * collapse icon flips expandIconVisible and collapseIconVisible, which decide the next layout, and
 * each paint re-lays children and redraws connector lines and icons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using VisTool;
using CheckBox = System.Windows.Forms.CheckBox;

namespace DataLayer.interaction
{
    /// <summary>
    /// A tree view that extends control. This is a control that expands as needed so that no scrolling is required for a TreeNodeView.
    /// </summary>
    public class TreeNodeView : Control
    {
        public delegate void TopChanged(object sender, EventArgs e);
        /// <summary>
        /// Raised by each set of the hiding Top property and by TriggerTopChanged, so a layout pass
        /// that repositions children raises it once per child.
        /// </summary>
        public event TopChanged? TopChange;
        public event EventHandler? Collapse;
        public event EventHandler? Expand;
        private bool selected = false;
        /// <summary>
        /// Lowest level node
        /// </summary>
        public bool Recursive = false;

        /// <summary>
        /// Hides Control.Top, so only assignments made through a TreeNodeView reference raise
        /// TopChange; assignments through a Control reference bypass it.
        /// </summary>
        public new int Top
        {
            get => base.Top;
            set
            {
                base.Top = value;
                TopChange(this, new EventArgs());
            }
        }
        public bool Layout = false;
        private bool layout = false;
        /// <summary>
        /// Child nodes in the order they were added, kept in step with Controls by OnControlAdded
        /// and OnControlRemoved. LayoutMyChildren places the last entry topmost and Nodes[0] at the
        /// bottom.
        /// </summary>
        public List<TreeNodeView> Nodes = new List<TreeNodeView>();
        /// <summary>
        /// Extra horizontal space added to LeftMargin and the widest child when sizing a node with
        /// children; with LeftMargin 4 and a 100-pixel child the node is at least 119 wide.
        /// </summary>
        private int offset = 15;
        private Image? nodeIcon = null;
        private Color lineColor;
        private DashStyle lineStyle;
        private Image? expandIcon;
        private Image? collapseIcon;
        private bool showCheckBox = false;
        private string? text = null;
        private Color textBackColor;
        private object? id = null;
        private TextBox textBox;
        private CheckBox checkBox;
        /// <summary>
        /// Set by the parent's LayoutMyChildren; decides which connector segments OnPaint draws for
        /// this node.
        /// </summary>
        private LineDrawing lineDrawing;
        /// <summary>
        /// expandIconVisible true means the node is collapsed, and collapseIconVisible true means
        /// it is expanded with children; both false means a leaf, as LayoutMyChildren sets them.
        /// </summary>
        private bool expandIconVisible;
        private bool collapseIconVisible;
        /// <summary>
        /// Hit area of the expand or collapse icon in this control's coordinates, recomputed on
        /// each paint to match where the icon was drawn.
        /// </summary>
        private Rectangle imageRectangle;
        private Color selectedBackColor;
        private Color selectedForeColor;
        private int topMargin;
        private int leftMargin;
        private int distanceBetweenNodes;

        public Color LineColor { get => lineColor; set => lineColor = value; }
        public DashStyle LineStyle { get => lineStyle; set => lineStyle = value; }
        public bool Selected => selected;

        [Category("Appearance")]
        [Description("The expansion icon that is shown on the left of the root node")]
        public Image ExpandIcon
        {
            get => expandIcon;
            set => expandIcon = value;
        }

        [Category("Appearance")]
        [Description("The collapse icon that is shown on the left of the root node")]
        public Image CollapseIcon
        {
            get => collapseIcon;
            set => collapseIcon = value;
        }

        [Category("Appearance")]
        [Description("An otptional node icon")]
        public Image? NodeIcon
        {
            get => nodeIcon;
            set
            {
                nodeIcon = value;
                layoutControls();
            }
        }

        [Category("Appearance")]
        [Browsable(true)]
        [DefaultValue(typeof(Color), "Red")]
        [Description("The back color of the selected item")]
        public Color SelectedBackColor { get => selectedBackColor; set => selectedBackColor = value; }

        [Category("Appearance")]
        [Browsable(true)]
        [DefaultValue(typeof(Color), "White")]
        [Description("The forecolor of the selected item")]
        public Color SelectedForeColor { get => selectedForeColor; set => selectedForeColor = value; }

        [Category("Appearance")]
        [Browsable(true)]
        [Description("Whether you want to show a checkbox next to the node item")]
        public bool CheckBox
        {
            get => showCheckBox;
            set
            {
                showCheckBox = value;
                adjustCheckBox();
            }
        }

        [Category("Appearance")]
        [Browsable(true)]
        [Description("Node's text")]
        public string? NodeText
        {
            get => text;
            set
            {
                text = value;
                adjustText();
            }
        }

        [Category("Appearance")]
        [Browsable(true)]
        [DefaultValue("Yellow")]
        [Description("Node's BackColor")]
        public Color TextBackColor
        {
            get => textBackColor;
            set
            {
                textBackColor = value;
                adjustBackColor();
            }
        }

        [Category("Behavior")]
        [Browsable(true)]
        [Description("Node's expansion status")]
        public TreeNodeViewExpansionStatus ExpansionStatus
        {
            // Reports Collapsed only while the expand icon is shown; a leaf, with neither icon,
            // reads as Expanded.
            get
            {
                if (expandIconVisible)
                    return TreeNodeViewExpansionStatus.Collapsed;
                else
                    return TreeNodeViewExpansionStatus.Expanded;
            }
        }

        [Category("Behavior")]
        [Browsable(true)]
        [Description("The level of the treenodeview")]
        public int Level
        {
            // Counts TreeNodeView ancestors, so a node whose parent is not a TreeNodeView is level
            // 0 and its children are level 1.
            get
            {
                TreeNodeView parent = this;
                int level = 0;
                while (parent.Parent is TreeNodeView)
                {
                    parent = (TreeNodeView)parent.Parent;
                    level++;
                }

                return level;
            }
        }

        [Category("Behavior")]
        [Browsable(true)]
        [Description("The TreeNodeView's ID")]
        public string ID
        {
            // Returns the string form of the stored ID, or an empty string when none is set.
            get
            {
                if (id == null)
                    return "";
                else
                    return id.ToString();
            }
            set => id = value;
        }

        [Category("Behavior")]
        [Browsable(true)]
        [Description("Indicates whether the node is collapsed")]
        public bool Collapsed
        {
            // True when any TreeNodeView ancestor is collapsed; the walk stops at the first
            // ancestor that is not a TreeNodeView. The node's own state is not consulted, so a
            // collapsed node under expanded ancestors reports false.
            get
            {
                if (Parent != null)
                {
                    TreeNodeView p;
                    Control c = Parent;

                    while (c is TreeNodeView)
                    {
                        p = (TreeNodeView)c;
                        if (p.expandIconVisible)
                            return true;

                        if (c.Parent != null)
                            c = c.Parent;
                        else
                            break;
                    }

                    return false;
                }
                else
                    return false;
            }
        }

        public override Color ForeColor { 
            get => base.ForeColor;
            set
            {
                base.ForeColor = value;
                // Mirrors the color onto the text box, and SelectNode(false) restores this value
                // after a selection.
                textBox.ForeColor = value;
            }
        }

        /// <summary>
        /// Based on Nodes rather than Controls, so only TreeNodeView children count.
        /// </summary>
        public bool HasTreeNodeChildren
        {
            get
            {
                if (Nodes.Count > 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Adds each ancestor's Y to this node's Y, up to but not including the nearest Form; with
        /// no Form among the ancestors the whole chain is summed.
        /// </summary>
        [Category("Behavior")]
        [Browsable(true)]
        [Description("The TreeNodeView's Absolute Top, relative to the Tree Panel")]
        public int ATop
        {
            get => getATop();
        }

        [Category("Behavior")]
        [Description("The TreeNodeView's Absolute Left, relative to the Tree Panel")]
        [Browsable(true)]
        public int ALeft
        {
            get => getALeft();
        }

        [Category("Behavior")]
        [Browsable(true)]
        [Description("The TreeNodeView's Absolute Right, relative to the Tree Panel")]
        public int ARight
        {
            get => getARight();
        }

        [Category("Behavior")]
        [Browsable(true)]
        [Description("The TreeNodeView's Absolute Bottom, relative to the Tree Panel")]
        public int ABottom
        {
            get => getABottom();
        }

        /// <summary>
        /// Vertical center of the text box in this node's own coordinates; OnPaint uses it to place
        /// connector lines.
        /// </summary>
        public int MidPoint
        {
            get => (textBox.Top + textBox.Bottom) / 2;
        }

        public int DistanceBetweenNodes { get => distanceBetweenNodes; set => distanceBetweenNodes = value; }

        /// <summary>
        /// Moves the text box at once; later layouts that read textBox.Top and textBox.Bottom pick
        /// up the change.
        /// </summary>
        public int TopMargin { get => topMargin; 
            set
            {
                topMargin = value;
                textBox.Top = value;
            }
        }

        public int LeftMargin { get => leftMargin; set => leftMargin = value; }

        /// <summary>
        /// Width needed for the node's own row: the text box's right edge plus 2, the same value
        /// adjustWidth assigns.
        /// </summary>
        public int VirtualWidth { get => textBox.Right + 2; }

        public void SetLineDrawing(LineDrawing value)
        {
            lineDrawing = value;
        }
        #region Constructor
        /// <summary>
        /// Regular constructor
        /// </summary>
        public TreeNodeView()
        {
            // The text box and check box are created first because layoutControls and the
            // ForeColor override use them.
            textBox = new TextBox();
            checkBox = new CheckBox();

            //Defaults
            textBox.Height = 20;
            textBox.Width = 20;
            textBox.Margin = new Padding(0,0,0,0);
            Padding = new Padding(0,0,0,0);
            Margin = new Padding(0, 0, 0, 0);
            textBox.BorderStyle = BorderStyle.None;
            // Image.FromFile throws if either icon file is missing or unreadable, so construction
            // fails in that case.
            ExpandIcon = Image.FromFile(System.IO.Path.Combine(VisEngine.CurrentDirectory, "expand.PNG"));
            CollapseIcon = Image.FromFile(System.IO.Path.Combine(VisEngine.CurrentDirectory, "collapse.PNG"));
            DistanceBetweenNodes = 2;
            leftMargin = 4;

            checkBox.Height = 15;
            checkBox.Width = 13;
            // Starting x of the checkbox; adjustCheckBox moves it to 30 when a NodeIcon is set.
            checkBox.Left = 18;
            checkBox.Top = textBox.Top;

            Height = 20;

            // Runs before the child controls are added, setting the text box's color, text and
            // position relative to the checkbox.
            layoutControls();

            SelectedBackColor = Color.DarkBlue;
            SelectedForeColor = Color.White;

            Controls.Add(textBox);
            Controls.Add(checkBox);

            textBox.TextChanged += onTextBoxTextChanged;
            textBox.MouseDown += onMouseDown;

            MouseDown += onTreeNodeViewMouseDown;

            // Initial hit area, used until the first paint replaces it with the drawn icon's
            // position.
            imageRectangle = new Rectangle(0, 2, ExpandIcon.Width, ExpandIcon.Height);
            // Subscribing these empty handlers gives each event a delegate, so the raises in Top,
            // TriggerCollapse, TriggerExpand and TriggerTopChanged, made without a null check,
            // have a handler to call.
            TopChange += onTopChanged;
            Collapse += onCollapse;
            Expand += onExpand;
        }

        protected void onTopChanged(object sender, EventArgs e) { }
        protected void onCollapse(object sender, EventArgs e) { }
        protected void onExpand(object sender, System.EventArgs e) { }
        #endregion

        #region Private Methods

        /// <summary>
        /// Y position obtained by summing this node's offset and each ancestor's offset up to the
        /// nearest Form.
        /// </summary>
        private int getATop()
        {
            int y = Location.Y;
            Control? curCtl = null;

            if (Parent != null)
                curCtl = Parent;

            while (curCtl != null)
            {
                if (curCtl is Form)
                    break;

                y = y + curCtl.Location.Y;
                curCtl = curCtl.Parent;
            }

            return y;
        }

        /// <summary>
        /// Same walk as getATop, summing Left offsets instead.
        /// </summary>
        private int getALeft()
        {
            int x = Left;
            Control? curCtl = null;

            if (Parent != null)
                curCtl = Parent;

            while (curCtl != null)
            {
                if (curCtl is Form)
                    break;

                x = x + curCtl.Left;
                curCtl = curCtl.Parent;
            }

            return x;
        }

        /// <summary>
        /// Ancestor Left offsets are added here, so the result is the same as ALeft plus Width.
        /// </summary>
        private int getARight()
        {
            int x = Right;
            Control? curCtl = null;

            if (Parent != null)
                curCtl = Parent;

            while (curCtl != null)
            {
                if (curCtl is Form)
                    break;

                x = x + curCtl.Left;
                curCtl = curCtl.Parent;
            }

            return x;
        }

        /// <summary>
        /// Adds ancestors' Top to this node's Bottom, so the result equals ATop plus Height.
        /// </summary>
        private int getABottom()
        {
            int y = Bottom;
            Control? curCtl = null;

            if (Parent != null)
                curCtl = Parent;

            while (curCtl != null)
            {
                if (curCtl is Form)
                    break;

                y = y + curCtl.Top;
                curCtl = curCtl.Parent;
            }

            return y;
        }

        /// <summary>
        /// Only adds to Controls; OnControlAdded then appends to Nodes and re-lays out. A child
        /// already in Nodes is ignored.
        /// </summary>
        public void AddNode(TreeNodeView child)
        {
            if (!Nodes.Contains(child))
                Controls.Add(child);
        }

        /// <summary>
        /// Removing from Controls lets OnControlRemoved drop the child from Nodes and shrink this
        /// node.
        /// </summary>
        public void RemoveNode(TreeNodeView child)
        {
            if (Nodes.Contains(child))
                Controls.Remove(child);
        }

        /// <summary>
        /// Compares string forms with string.Compare, which is case-sensitive and culture-aware;
        /// returns false whenever no ID is set.
        /// </summary>
        public bool IsID(object ID)
        {
            if (id != null)
                if (string.Compare(id.ToString(), ID.ToString()) == 0)
                    return true;

            return false;
        }

        /// <summary>
        /// Depth-first search in Nodes order that tests each child before its descendants; this
        /// node itself is not tested. Returns null when nothing matches or there are no children.
        /// </summary>
        public TreeNodeView? FindNode(object ID)
        {
            TreeNodeView? result = null;

            if (Nodes != null)
            {
                foreach (TreeNodeView node in Nodes)
                {
                    if (node.IsID(ID))
                        return node;

                    result = node.FindNode(ID);
                    if (result != null)
                        return result;
                }
            }

            return result;
        }

        private void adjustBackColor()
        {
            textBox.BackColor = textBackColor;
        }

        /// <summary>
        /// Sizes the node to its own row only, ignoring children; later child layouts can widen it
        /// again.
        /// </summary>
        private void adjustWidth()
        {
            Width = textBox.Right + 2;
        }

        /// <summary>
        /// Setting the text re-lays children only when the node has children and no collapsed
        /// ancestor.
        /// </summary>
        private void adjustText()
        {
            textBox.Text = text;
            updatePositions();
        }

        /// <summary>
        /// A shown checkbox puts the text box 3 pixels to its right; a hidden one leaves the text
        /// box at the checkbox's left. For example, with no NodeIcon the text starts at x 18 when
        /// hidden and at 18 + 13 + 3 = 34 when shown.
        /// </summary>
        private void adjustCheckBox()
        {
            // NodeIcon is drawn starting at leftMargin, and the checkbox moves to x 30 beside it.
            if (NodeIcon != null)
                checkBox.Left = 30;

            if (CheckBox)
            {
                checkBox.Visible = true;
                checkBox.Top = textBox.Top;
                textBox.Left = checkBox.Right + 3;
            }
            else
            {
                checkBox.Visible = false;
                textBox.Left = checkBox.Left;
            }

            adjustWidth();
        }

        /// <summary>
        /// Applies the back color, then the text, which may re-lay children, and last the checkbox
        /// and text box positions and the node width.
        /// </summary>
        private void layoutControls()
        {
            adjustBackColor();
            adjustText();
            adjustCheckBox();
        }

        /// <summary>
        /// Sizes the text box to the measured text minus 4 pixels, then grows this node and each
        /// TreeNodeView ancestor to fit before raising TextChanged on the node.
        /// </summary>
        private void onTextBoxTextChanged(object? sender, EventArgs e)
        {
            textBox.Width = TextRenderer.MeasureText(textBox.Text, textBox.Font).Width - 4;
            adjustWidth();

            RefreshTreeNodeViewParent();
            OnTextChanged(e);
        }

        /// <summary>
        /// Precondition: the parent holds at least one TreeNodeView control, because Max on an
        /// empty list throws. RefreshTreeNodeViewParent checks HasTreeNodeChildren first, and
        /// LayoutMyChildren passes the node's own parent.
        /// </summary>
        private void adjustParentWidth(TreeNodeView parent)
        {
            TreeNodeView childNode = null;
            List<int> widths = new List<int>();

            foreach (Control row in parent.Controls)
            {
                if (row is TreeNodeView)
                {
                    
                    childNode = (TreeNodeView)row;
                    childNode.layout = false;
                    widths.Add(childNode.Width);
                }
            }

            // Width becomes the larger of the parent's own row and the widest child plus
            // LeftMargin and offset. For LeftMargin 4, offset 15, a widest child of 100 and
            // VirtualWidth 80, the width is 119. Unlike LayoutMyChildren, this can also shrink the
            // parent.
            if (parent.VirtualWidth > parent.LeftMargin + offset + widths.Max())
                parent.Width = parent.VirtualWidth;
            else
                parent.Width = parent.LeftMargin + offset + widths.Max();

            widths = null;
        }

        /// <summary>
        /// Walks from this node up to the topmost TreeNodeView, recomputing each level's width from
        /// its children, so a longer label widens each ancestor in turn.
        /// </summary>
        public void RefreshTreeNodeViewParent()
        {
            TreeNodeView myParent = this;

            while (true)
            {
                if (myParent.HasTreeNodeChildren)
                    adjustParentWidth(myParent);

                if (myParent.Parent is TreeNodeView)
                {
                    myParent = (TreeNodeView)myParent.Parent;
                    myParent.layout = false;
                }
                else
                    return;
            }          
        }

        /// <summary>
        /// Deselecting restores TextBackColor and the node's ForeColor.
        /// </summary>
        public void SelectNode(bool select)
        {
            if (select)
            {
                selected = true;
                textBox.BackColor = SelectedBackColor;
                textBox.ForeColor = SelectedForeColor;
            }
            else
            {
                selected = false;
                textBox.BackColor = TextBackColor;
                textBox.ForeColor = ForeColor;
            }
        }

        /// <summary>
        /// With Ctrl held, the click adds this node to the selection; otherwise every other node in
        /// the same tree is deselected.
        /// </summary>
        private void onMouseDown(object sender, MouseEventArgs e)
        {
            bool CTRLPressed = ((Control.ModifierKeys & Keys.Control) == Keys.Control);

            SelectNode(true);
            if (!CTRLPressed)
                unselectAllNodesExcept(this);
        }

        /// <summary>
        /// Finds the topmost TreeNodeView ancestor and clears selection over the whole tree below
        /// it, keeping this node.
        /// </summary>
        private void unselectAllNodesExcept(TreeNodeView node)
        {
            TreeNodeView root = this;
            while (root.Parent is TreeNodeView)
                root = (TreeNodeView)root.Parent;

            unselectAllNodesExcept(this, root);
        }

        /// <summary>
        /// Recursive pre-order walk over Nodes; only nodes that are selected and are not node
        /// change.
        /// </summary>
        private void unselectAllNodesExcept(TreeNodeView node, TreeNodeView root)
        {
            if (root != node && root.Selected)
                root.SelectNode(false);

            foreach (TreeNodeView child in root.Nodes)
                unselectAllNodesExcept(node, child);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
        }

        private void TriggerCollapse()
        {
            Collapse(this, new EventArgs());
        }

        private void TriggerExpand()
        {
            Expand(this, new EventArgs());
        }

        /// <summary>
        /// Clicks on the node's own surface, outside the text box, restore normal text colors, then
        /// toggle the state if they fall inside imageRectangle.
        /// </summary>
        private void onTreeNodeViewMouseDown(object sender, MouseEventArgs e)
        {
            textBox.BackColor = TextBackColor;
            textBox.ForeColor = ForeColor;

            EventArgs ea = new EventArgs();

            // Invalidating this node and its parent lets their next OnPaint run LayoutMyChildren,
            // which applies the new height and restacks siblings around it.
            if (collapseIconVisible)
            {
                if (imageRectangle.Contains(e.Location))
                {
                    expandIconVisible = true;
                    collapseIconVisible = false;
                    Invalidate();

                    if (Parent is TreeNodeView)
                        Parent.Invalidate();

                    TriggerCollapse();
                    collapseChildren(this);
                }
            }
            else if (expandIconVisible)
            {
                if (imageRectangle.Contains(e.Location))
                {
                    expandIconVisible = false;
                    collapseIconVisible = true;
                    Invalidate();

                    if (Parent is TreeNodeView)
                        Parent.Invalidate();

                    TriggerExpand();

                    expandChildren(this);
                }
            }
        }

        private void collapseChildren(TreeNodeView root)
        {            
            if(root.Nodes != null)
                if (root.Nodes.Count != 0)
                {
                    foreach (TreeNodeView node in root.Nodes)
                        collapseChildren(node);
                }                
        }

        private void expandChildren(TreeNodeView root)
        {
            if (root.Nodes != null)
                if (root.Nodes.Count != 0)
                {
                    foreach (TreeNodeView node in root.Nodes)
                        expandChildren(node);
                }
        }

        public void TriggerTopChanged()
        {
            TopChange(this, new EventArgs());
        }

        /// <summary>
        /// Keeps Nodes in step with Controls; a node left with no children shrinks back to its text
        /// box height before relayout.
        /// </summary>
        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);

            if (e.Control is TreeNodeView)
                Nodes.Remove((TreeNodeView)e.Control);

            if (!HasTreeNodeChildren)
                Height = textBox.Height;

            LayoutMyChildren();
        }

        /// <summary>
        /// New TreeNodeView children are appended to Nodes, so after LayoutMyChildren the newest
        /// child sits directly under the text.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            layout = false;
            if (e.Control is TreeNodeView)
                Nodes.Add((TreeNodeView)e.Control);

            LayoutMyChildren();
        }

        /// <summary>
        /// Picks one of three cases. An expanded node with children stacks them and shows the
        /// collapse icon. A collapsed one shrinks to its text row at VirtualWidth. A leaf shrinks
        /// to its text row and clears both icons.
        /// </summary>
        public void LayoutMyChildren()
        {
            int top;
            int left;
            
            if (HasTreeNodeChildren && !expandIconVisible)
            {
                top = textBox.Bottom;
                left = leftMargin; 
                int i;
                List<int> rowWidths = new List<int>();

                // Iterates from the last child down, so Nodes[0] lands at the bottom with
                // DRAWLAST. For a text box ending at 20 and two children of height 20, Nodes[1]
                // goes at 20, Nodes[0] at 40, and the node's Height becomes 60.
                for (i = Nodes.Count - 1; i >= 0; i--)
                {
                    if (i == 0)
                        Nodes[i].SetLineDrawing(LineDrawing.DRAWLAST);
                    else
                        Nodes[i].SetLineDrawing(LineDrawing.DRAWMIDDLE);

                    // Setting Top through the TreeNodeView type raises each child's TopChange.
                    Nodes[i].Top = top;
                    Nodes[i].Left = left;

                    if (Nodes[i].NodeText == null)
                        Nodes[i].NodeText = Nodes[i].Name; //Apparently I need to do this to handle cascading collapses when the tree is built manually

                    // Nested children are laid out first, so their Height is final before it is
                    // added to top.
                    if (Nodes[i].HasTreeNodeChildren)
                    {
                        Nodes[i].layout = false;
                        Nodes[i].LayoutMyChildren();
                    }
                    top = top + Nodes[i].Height;
                    rowWidths.Add(Nodes[i].Width);
                }

                Height = top;

                //Adjust width
                if ((Width) < (LeftMargin  + offset + rowWidths.Max()))
                    Width = LeftMargin  + offset + rowWidths.Max();

                // Adjust your parent's width
                if (Parent is TreeNodeView)
                    adjustParentWidth((TreeNodeView)Parent);

                collapseIconVisible = true;
            }
            else if (HasTreeNodeChildren && expandIconVisible)
            {
                // Collapsed: only the text row is kept. Children stay in Controls but lie below
                // the shrunken bounds, so they are not shown.
                Height = textBox.Height+textBox.Top;
                collapseIconVisible = false;
                Width = VirtualWidth;
            }
            else if (!HasTreeNodeChildren)
            {
                Height = textBox.Height + textBox.Top;
                collapseIconVisible = false;
                expandIconVisible = false;
            }
        }

        private void updatePositions()
        {
            if (HasTreeNodeChildren && !Collapsed)
                LayoutMyChildren();
        }

        /// <summary>
        /// Layout runs on every paint of an expanded node with no collapsed ancestor, so geometry
        /// changed since the last paint is applied before lines are drawn.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Pen pen = null;

            if (HasTreeNodeChildren && !Collapsed)
                LayoutMyChildren();

            //Draw line
            pen = new Pen(LineColor);
            pen.DashStyle = LineStyle;

            // A child node always gets its connector; a top-level node only when its text is
            // non-empty.
            bool drawLine = false;
            if (Parent is TreeNodeView)
                drawLine = true;
            else if (!(Parent is TreeNodeView) && (NodeText != null && NodeText != ""))
                drawLine = true;

            int x1 = leftMargin;
            int x2 = textBox.Left;
            int y = (textBox.Top + textBox.Bottom) / 2;

            // The horizontal stub runs from leftMargin to the text box at text mid-height.
            // DRAWFIRST and DRAWMIDDLE extend a line down to the bottom edge, and DRAWLAST and
            // DRAWMIDDLE up past the top edge, so Nodes[0], the bottom child, joins only upward.
            if (drawLine)
            {
                if (lineDrawing != LineDrawing.DONTDRAW)
                    e.Graphics.DrawLine(pen, x1, y, x2, y);

                if (lineDrawing == LineDrawing.DRAWFIRST || lineDrawing == LineDrawing.DRAWMIDDLE)
                    e.Graphics.DrawLine(pen, x1, y, x1, Height);

                if (lineDrawing == LineDrawing.DRAWLAST || lineDrawing == LineDrawing.DRAWMIDDLE)
                    e.Graphics.DrawLine(pen, x1, y, x1, -1);

            }

            //Draw little lines for all child items
            if (Nodes.Count != 0)
            {
                // Because of the reverse stacking, lastNode is the topmost child and firstNode the
                // bottom one; the vertical line is drawn at x lastNode.Left + lastNode.LeftMargin.
                TreeNodeView lastNode = Nodes[Nodes.Count - 1];
                TreeNodeView firstNode = Nodes[0];

                int vertX = lastNode.Left + lastNode.LeftMargin;
                int top = lastNode.MidPoint - 5;
                int bottom = firstNode.MidPoint + firstNode.Top;

                pen.Color = LineColor;

                e.Graphics.DrawLine(pen, vertX, top, vertX, bottom);//vertical line
            }

            if (Parent is TreeNodeView)
            {
                TreeNodeView parent = (TreeNodeView)Parent;
                if (parent.Parent is TreeNodeView)
                {
                    TreeNodeView grandParent = (TreeNodeView)parent.Parent;

                    // When the parent is not the grandparent's bottom child (Nodes[0]), a line in
                    // the parent's style along this node's left edge carries a vertical connector
                    // down past this node.
                    if (grandParent.Nodes.IndexOf(parent) != 0)
                        e.Graphics.DrawLine(new Pen(parent.LineColor) { DashStyle = parent.LineStyle }, 0, 0, 0, Height);
                }
                         
            }

            // Icons are drawn at leftMargin - 5, and imageRectangle is moved to the same spot so a
            // later click is tested where the icon appeared. Exceptions while drawing images are
            // swallowed, so base.OnPaint still runs.
            try
            {
                if (NodeIcon != null)
                    e.Graphics.DrawImage(NodeIcon, new Point(x1, textBox.Top));

                if (collapseIconVisible)
                {
                    e.Graphics.DrawImage(CollapseIcon, new Point(x1 - 5, textBox.Top + 2));
                    imageRectangle = new Rectangle(x1 - 5, textBox.Top + 2, CollapseIcon.Width,CollapseIcon.Height);
                }
                else if (expandIconVisible)
                {
                    e.Graphics.DrawImage(ExpandIcon, new Point(x1 - 5, textBox.Top + 2));
                    imageRectangle = new Rectangle(x1 - 5, textBox.Top + 2, ExpandIcon.Width, ExpandIcon.Height);
                }
            }
            catch (Exception)
            {

            }           
            base.OnPaint(e);
        }
        #endregion
    }
}
