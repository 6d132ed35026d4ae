/*
 * Lays out a set of components as an indented tree with dotted connector lines and expand/collapse
 * icons, where each level is the bundle reached through the one non-excluded Find property of the
 * parent's template. Tree evaluates its settings lazily through property getters. UpdateTree then
 * walks from Root through UpdateSubTree and NextLevel, keeping running positions in shared fields
 * (lastBottom, lastLeft, lastConnectorBottom, maxRight). Each node's layout is kept in a TreeNode
 * stored in the tag of its BundleRef. The treeUpdated flag makes layout run once until
 * ResetUpdated clears it, and HPos, VPos and Expanded hand the results to other components'
 * formulas, while TreeNode paints connectors and toggles its expanded flag on click.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System;

namespace VisTool
{

[VisClassAtt(ToolboxCategory="Control", Icon="tree.png", ShortHelp="Arranges bundles of components as a tree with expand/collapse icons.")]
public class Tree : VisComponent
    {
    /// <summary>
    /// Padding added to the icon size for the tree's own initial size; HPos and VPos also return it
    /// when their argument is not a tree node.
    /// </summary>
    private const int iconSpacing = 10;
    /// <summary>
    /// Top of the most recent visible node; hidden descendants reuse it as their nodeTop.
    /// </summary>
    private int lastTop;
    /// <summary>
    /// Next free vertical position; each visible node is placed at or below it.
    /// </summary>
    private int lastBottom;
    private int lastLeft;
    /// <summary>
    /// Vertical position where the next sibling's connector line starts, which is the previous
    /// sibling's horizontal connector.
    /// </summary>
    private int lastConnectorBottom;
    /// <summary>
    /// Rightmost edge of any visible node, used to compute Width and Right.
    /// </summary>
    private int maxRight;
    /// <summary>
    /// Static, so it is shared by every Tree and rewritten by each constructor: an icon 16 pixels
    /// wide gives 16/2 + 10 = 18.
    /// </summary>
    public static int levelIndent;
    /// <summary>
    /// Holds the root's TreeNode in its tag across layout passes, so the root's expanded state
    /// survives a relayout.
    /// </summary>
    private BundleRef rootRef;
    /// <summary>
    /// Indexes into propertyValues and tpl.valPropArray for the Root and Exclude properties.
    /// </summary>
    public static int RootID, ExcludeID;
    public BundleRef[] exclude;
    public static int VerticalSpacingID, ExpandInitiallyID, IndentFirstID;
    private bool treeUpdated = false;
    public VisComponent root = null;
    private int verticalSpacing = 0;
    private bool expandInitially = true;
    private int indentFirst = 5;

    /// <summary>
    /// Starts with the size of one icon plus padding and a ZOrder of -2, so the connector layer
    /// sits behind the node components.
    /// </summary>
    public Tree(int targetCount, DataRow row, Template tpl) : base(targetCount, row, tpl)
        {
        height = CollapseImage.Height + iconSpacing;
        width = CollapseImage.Width + iconSpacing;
        ZOrder = -2;
        levelIndent = CollapseImage.Width/2 + iconSpacing;
        rootRef = new BundleRef(null, 0, null);
        }

    /// <summary>
    /// Clearing the flag lets the next UpdateTree call redo the whole layout.
    /// </summary>
    public override void ResetUpdated()
        {
        treeUpdated = false;
        base.ResetUpdated();
        }

    public override void ComponentUpdated()
        {
        // Lays out the tree at once after the base update, so positions are ready before other
        // formulas ask for them.
        base.ComponentUpdated();  // Must call in all Containers
        UpdateTree(0);
        }

    [VisPropAtt(PropertyCategory="Special", ReadOnly=false, ShowInitially=true,
        ShortHelp = "The root component I start with. The next level matches components that refer to Root with a Find property, and so on.", Position = 1)]
    public VisComponent Root
        {
        get
            {
            // A state above Busy means the value was already evaluated in this update cycle, so
            // the cached field is returned.
            CmpProp prop = propertyValues[RootID];
            if (prop.state > State.Busy) return root;
            object val = EvalProp(RootID, null);
            // Assigning through the setter marks the property updated; a value that is not a
            // VisComponent leaves root null and is logged below.
            Root = val as VisComponent;
            if (root == null && val != null)
                {
                ErrorLogging.Log(ErrorMode.SemanticError, Priority.High, tpl, tpl.valPropArray[RootID],
                    "This is not a component", tpl.valPropArray[RootID].startChain, Index());
                }
            return root;
            }
        set
            {
            root = value;
            SetUpdated(ref propertyValues[RootID]);
            }
        }

    [VisPropAtt(PropertyCategory="Special", ReadOnly=false, ShowInitially=true,
        ShortHelp = "I will ignore these Find properties, e.g. \"lblActivity !Start\" or \"lblActivity !Start, lblActivity !End\".", Position = 2)]
    public BundleRef[] Exclude
        {
        get
            {
            CmpProp prop = propertyValues[ExcludeID];
            if (prop.state > State.Busy) return exclude;
            TplProperty tplProp = tpl.valPropArray[ExcludeID];
            // Evaluates the list formula, with an empty array as default; each entry is checked on
            // its own.
            object[] obj = EvalListProp(tplProp, prop, new BundleRef[] {});
            exclude = new BundleRef [obj.Length];
            for (int i=0; i<exclude.Length; i++)
                {
                // Entries that are not BundleRefs are logged and stored as null, and NextLevel
                // skips null entries.
                if (obj[i] != null && !(obj[i] is BundleRef))
                    {
                    ErrorLogging.Log(ErrorMode.SemanticError, Priority.High, VisEngine.curTemplate, tpl.valPropArray[ExcludeID],
                        "This is not a Find-property", tpl.valPropArray[ExcludeID].startChain, Index());
                        exclude[i] = null;
                    }
                else
                    exclude[i] = obj[i] as BundleRef;
                }
            Exclude = exclude;
            return exclude;
            }
        set
            {
            SetUpdated(ref propertyValues[ExcludeID]);
            }
        }

    [VisPropAtt(PropertyCategory="Special", ReadOnly=false, ShowInitially=true,
        ShortHelp = "The vertical spacing between the nodes. Default 0.", Position = 3)]
    public virtual int VerticalSpacing
        {
        get
            {
            CmpProp prop = propertyValues[VerticalSpacingID];
            if (prop.state > State.Busy) return verticalSpacing;
            // Negative or invalid values fall back to the default 0 through toPosInt32.
            VerticalSpacing = toPosInt32(EvalProp(VerticalSpacingID, 0), 0);
            return verticalSpacing;
            }
        set
            {
            verticalSpacing = value;
            SetUpdated(ref propertyValues[VerticalSpacingID]);
            }
        }

    [VisPropAtt(PropertyCategory="Special", ReadOnly=false, ShowInitially=true,
        ShortHelp = "Expand the root node initially. Default true.", Position = 4)]
    public virtual bool ExpandInitially
        {
        get
            {
            CmpProp prop = propertyValues[ExpandInitiallyID];
            if (prop.state > State.Busy) return expandInitially;
            ExpandInitially = toBool(EvalProp(ExpandInitiallyID, true), true);
            return expandInitially;
            }
        set
            {
            expandInitially = value;
            SetUpdated(ref propertyValues[ExpandInitiallyID]);
            }
        }

    [VisPropAtt(PropertyCategory="Special", ReadOnly=false, ShowInitially=true,
        ShortHelp = "Indent first level this number of pixels. Default 5.", Position = 5)]
    public virtual int IndentFirst
        {
        get
            {
            CmpProp prop = propertyValues[IndentFirstID];
            if (prop.state > State.Busy) return indentFirst;
            IndentFirst = toPosInt32(EvalProp(IndentFirstID, 5), 5);
            return indentFirst;
            }
        set
            {
            indentFirst = value;
            SetUpdated(ref propertyValues[IndentFirstID]);
            }
        }

    [VisPropAtt(VisPropAtt.PropertyType.Function, null, ShowInitially=false, ShortHelp=
        "(Find_property) Suggested left position for me in the Find property tree. Example: myTree ! HPos(Me !target)"
        )]
    public int HPos(object cmp)
        {
        // Runs layout first so the BundleRef's tag holds a TreeNode with current positions.
        UpdateTree(0);
        BundleRef bundleRef = cmp as BundleRef;
        TreeNode node = null;
        if (bundleRef != null)
            node = bundleRef.tag as TreeNode;
        // The argument must be a BundleRef whose tag was filled by layout; anything else is logged
        // and the fallback is returned.
        if (node == null)
            {
            ErrorLogging.Log(ErrorMode.SemanticError, Priority.High, VisEngine.curTemplate,  VisEngine.curTplProp,
                "The parameter doesn't refer to the tree.",  VisEngine.curExprToken, 0);
            return iconSpacing;
            }
        return node.nodeLeft;
        }

    [VisPropAtt(VisPropAtt.PropertyType.Function, null, ShowInitially=false, ShortHelp=
        "(Find_property) Suggested top position for me in the Find property tree. Example: myTree ! VPos(Me !target)"
        )]
    public int VPos(object cmp)
        {
        UpdateTree(0);
        BundleRef bundleRef = cmp as BundleRef;
        TreeNode node = null;
        if (bundleRef != null)
            node = bundleRef.tag as TreeNode;
        if (node == null)
            {
            ErrorLogging.Log(ErrorMode.SemanticError, Priority.High, VisEngine.curTemplate,  VisEngine.curTplProp,
                "The parameter doesn't refer to the tree.",  VisEngine.curExprToken, 0);
            return iconSpacing;
            }
        return node.nodeTop;
        }

    [VisPropAtt(VisPropAtt.PropertyType.Function, null, ShowInitially=false, ShortHelp=
        "(Find_property) True if all ancestors of me in the Find_property tree are expanded. " +
        "If false, I am invisible, but have the same top as my parent.")]
    public bool Expanded(object cmp)
        {
        // As in HPos, layout runs before the tag is read.
        UpdateTree(0);
        BundleRef bundleRef = cmp as BundleRef;
        TreeNode node = null;
        if (bundleRef != null)
            node = bundleRef.tag as TreeNode;
        if (node == null)
            {
            ErrorLogging.Log(ErrorMode.SemanticError, Priority.High, VisEngine.curTemplate,  VisEngine.curTplProp,
                "The parameter doesn't refer to the tree.",  VisEngine.curExprToken, 0);
            // Returns true for a bad argument, so the caller stays visible.
            return true;
            }
        return node.ancestorsExpanded;
        }

    [VisPropAtt(default(VisPropAtt.PropertyType), "' Height of the entire tree (Internal formula)",
        PropertyCategory="Common", ReadOnly=true,  ShowInitially=false, ShortHelp="Height of the entire tree.",
        Position=6)]
    public override int Height
        {get {UpdateTree(VisComponent.HeightID); return height;}}

    [VisPropAtt(default(VisPropAtt.PropertyType), "' Bottom of the entire tree (Internal formula).",
        PropertyCategory="Common", ReadOnly=true, ShowInitially=false, ShortHelp="Bottom of the entire tree.",
        Position=7)]
    public override int Bottom
        {get {UpdateTree(VisComponent.BottomID); return bottom;}}

    [VisPropAtt(default(VisPropAtt.PropertyType), "' Width of the entire tree (Internal formula).",
        PropertyCategory="Common", ReadOnly=true,  ShowInitially=false, ShortHelp="Width of the entire tree.",
        Position=9)]
    public override int Width
        {get {UpdateTree(VisComponent.WidthID); return width;}}

    [VisPropAtt(default(VisPropAtt.PropertyType), "' Right of the entire tree (Internal formula)",
        PropertyCategory="Common", ReadOnly=true, ShowInitially=false, ShortHelp="Right of the entire tree.",
        Position=10)]
    public override int Right
        {get {UpdateTree(VisComponent.RightID); return right;}}

    public override int zOrderDefault{get{return -2;}}

    [VisPropAtt(PropertyCategory="Common", ReadOnly=false, ShowInitially=false, Position=16,
        ShortHelp="On my canvas, I am behind components with higher ZOrder. Default -2 to be behind normal tree node components.")]
    public override int ZOrder{
        // Only a getter is overridden here; the default comes from zOrderDefault.
        get {return zOrder;}
        }

    public static Image ExpandImage = Image.FromFile(VisEngine.ProgramDirectory + @"\Icons\treeview_expand.png");
    public static Image CollapseImage = Image.FromFile(VisEngine.ProgramDirectory + @"\Icons\treeview_collapse.png");

    public void UpdateTree(int sourceID)
        {
        // Once laid out, the stored positions are reused until ResetUpdated.
        if (treeUpdated) return;
        CmpProp prop = propertyValues[sourceID];
        // ID 0 comes from internal calls and is not marked Busy; if no setter moves the marked
        // property past Busy during layout, it goes back to Undefined at the end.
        if (sourceID != 0)
            prop.state = State.Busy;
        object tv;
        // Reading the getters evaluates and caches the settings, because UpdateSubTree reads only
        // the backing fields verticalSpacing, expandInitially and indentFirst.
        tv = VerticalSpacing;  // Needed for the effect of updating
        tv = ExpandInitially;  // Needed for the effect of updating
        tv = IndentFirst;
        // The first node goes at the tree's top, one levelIndent to the right of its left edge,
        // leaving room for the icon.
        lastBottom = Top;
        lastLeft = Left + levelIndent;
        maxRight = lastLeft;
        VisComponent root = Root;
        // With no usable Root, a single placeholder node with an icon is drawn at the tree's
        // top-left corner.
        if (root == null)
            {  // The Root is undefined or Find property.
            TreeNode node = new TreeNode(Form());
            rootRef.tag = node;
            node.expanded = true;
            node.top = Top; node.Height = CollapseImage.Height + iconSpacing; node.bottom = node.top + node.height;
            node.Left = Left; node.Width = CollapseImage.Width + iconSpacing; node.right = node.left + node.width;
            node.drawExpandCollapse = true;
            node.AddToCanvas(Canvas);
            }
        else
            {
            // Example: Top 100, root height 20, VerticalSpacing 4 and one child of height 20 give
            // a root nodeTop of 100 and lastBottom 120, then a child nodeTop of 124 and lastBottom
            // 144, so Height becomes 144 - 100 = 44.
            UpdateSubTree(root, rootRef, true, 0);
            Height = lastBottom - top;
            Bottom = lastBottom;
            Width = maxRight - left;
            Right = maxRight;
            }
        treeUpdated = true;
        if (prop.state == State.Busy)
            prop.state = State.Undefined;
        }

    private void UpdateSubTree(VisComponent cmp, BundleRef bdl, bool ancestorsExpanded, int level)
        {
        // Saved so the indentation is restored after this node's children are laid out.
        int oldLeft = lastLeft;
        TreeNode node = bdl.tag as TreeNode;
        // The TreeNode is reused across passes, which keeps a user's expand or collapse choice; a
        // new node starts expanded only when it is the root and ExpandInitially is true.
        if (node == null)
            {
            node = new TreeNode(cmp);
            bdl.tag = node;
            if (cmp == root && expandInitially)
                node.expanded = true; // The root node
            }
        node.bottom = node.top + node.height;
        node.right = node.left + node.width;
        node.ancestorsExpanded = ancestorsExpanded;
        // Node graphics sit one step above the tree itself.
        node.zOrder = zOrder + 1;
        if (ancestorsExpanded)
            {
            if (cmp != null)
                cmp.Visible = true;
            node.AddToCanvas(Canvas);
            // The root sits directly at lastBottom; every other node gets VerticalSpacing above
            // it.
            node.nodeTop = lastBottom;
            if (cmp == root)
                node.isRoot = true;
            else
                node.nodeTop += verticalSpacing;
            lastTop = node.nodeTop;
            node.nodeLeft = lastLeft;
            if (node.nodeLeft + cmp.Width > maxRight)
                maxRight = node.nodeLeft + cmp.width;
            // When the component's Index() is 0, its vertical line starts at lastBottom, the
            // bottom of the parent. Later siblings start at the previous sibling's connector: a
            // sibling at nodeTop 124 and height 20 has its connector at 134, so the next line
            // starts at 134.
            node.connectorTop = cmp.Index() == 0 ? lastBottom : lastConnectorBottom;
            node.connectorBottom = lastConnectorBottom = node.nodeTop + cmp.Height/2;
            lastBottom = node.nodeTop + cmp.height;
            node.drawExpandCollapse = true;
            // The icon is centred on the connector line, one levelIndent left of the node. With a
            // connector at 134 and an icon 16 high, the icon's top is 126.
            node.top = node.connectorBottom - ExpandImage.Height/2;
            node.height = ExpandImage.Height;
            node.left = node.nodeLeft - levelIndent;
            node.width = ExpandImage.Width;
            }
        else
            {
            // A hidden node takes the top of the last visible node, normally its collapsed
            // ancestor, and does not move lastBottom.
            node.nodeTop = lastTop;
            node.nodeLeft = lastLeft;
            cmp.Visible = false;
            }
        Bundle childBundle;
        if (NextLevel(cmp, level, out childBundle))
            {
            level++;
            // Children of the root are indented by IndentFirst; deeper levels are indented by
            // levelIndent.
            if (node.isRoot)
                lastLeft += indentFirst;
            else
                lastLeft += levelIndent;
            foreach (CmpProp prop in childBundle.Instances)
                {
                // A child is visible only when every ancestor is visible and this node is
                // expanded.
                UpdateSubTree(prop.cmp, prop.Value as BundleRef, ancestorsExpanded && node.expanded, level);
                }
            // Done with this nesting level   
            lastConnectorBottom = node.connectorBottom;
            lastLeft = oldLeft;
            }
        else
            {
            // Nodes below the root that have no children lose the icon; the root keeps it even
            // when empty.
            if (level > 0)
                node.drawExpandCollapse = false;
            }
        }

    private bool NextLevel(VisComponent cmp, int level, out Bundle bundle)
        {
        bundle = null;
        level++;

        BundleRef bundleRef;

        // Find next level property
        TplProperty tplProp = null;
        int idx = 0;
        int cnt = 0;
        // Counts the template's Find properties that no Exclude entry refers to. When several are
        // left, the last one and its index are kept.
        for (int i=0; i<cmp.tpl.findProperties.Count; i++)
            {
            TplProperty fp = cmp.tpl.findProperties[i];
            bool external = false;
            for (int j = 0; j < Exclude.Length; j++)
                {
                BundleRef br = exclude[j];
                if (br == null || br.bundle == null)
                    continue;
                if (br.bundle.tplProp == fp)
                    {
                    external = true;
                    break;
                    }
                }
            if (external)
                continue;
            cnt++;
            tplProp = fp;
            idx = i;
            }

        // The error lists every Find property of the template, excluded ones too, but layout goes
        // on with the last one kept.
        if (cnt > 1)
            {
            string list = "";
            for (int i=0; i<cmp.tpl.findProperties.Count; i++)
                {
                TplProperty fp = cmp.tpl.findProperties[i];
                list += (i == 0 ? "" : ", ") + fp.tpl.Name + "!" + fp.Name;
                }
            ErrorLogging.Log(ErrorMode.SemanticError, Priority.High, tpl, "Root",
                "More than one Find bundle to use. Exclude the irrelevant ones: " + list, null, -1);
            }

        if (tplProp == null)
            return false;

        // The template holding the Find property must have instances before its value can be read.
        if (!tplProp.tpl.Updated)
            VisEngine.CreateInstances(tplProp.tpl);
        List <CmpProp> props = tplProp.tpl.RowBundle.Instances;
        if (props.Count == 0)
            return false;
        VisComponent refCmp = props[0].cmp;
        bool updated;
        // Reading the value from the first instance forces the Find property to be evaluated; if
        // the engine then reports a circular reference, descent stops here.
        object reference = VisEngine.GetValue(refCmp, tplProp.Name, out updated);
        bundleRef = reference as BundleRef;
        if (VisEngine.circularRef != null)
            {
            VisEngine.circularLevel++;
            ErrorLogging.Log(ErrorMode.SemanticError, Priority.High, VisEngine.curTemplate, VisEngine.curTplProp,
                "Circular reference with Tree, level " + VisEngine.circularLevel, tplProp.startChain, cmp.Index());
            return false;
            }

        if (cmp.childBundles == null)
            return false;
        // The child bundle is taken at the same index as the chosen Find property; a missing or
        // empty bundle ends this branch.
        bundle = cmp.childBundles[idx];
        if (bundle == null)
            return false;

        return bundle.Instances.Count > 0;
        }
    }

/// <summary>
/// Layout and painting record for one tree node; it shares the template and the propertyValues
/// array of the component it was built from.
/// </summary>
public class TreeNode : VisComponent
    {
    public int nodeTop;
    public int nodeLeft;
    public int connectorTop; 
    public int connectorBottom; 
    public int lineDistance;
    public bool expanded = false;
    public bool ancestorsExpanded = false;
    public bool isRoot = false;
    public bool drawExpandCollapse = false;
    public bool drawCollapse = false;

    public TreeNode(VisComponent cmp)
        {
        Anonymous = true;
        tpl = cmp.tpl;
        propertyValues = cmp.propertyValues;
        }
    public override void Click(System.Object sender, System.EventArgs e)
        {
        // Only nodes that show an icon toggle; the form refresh shows the new state.
        if (drawExpandCollapse)
            {
            expanded = !expanded;
            VisEngine.FormRefresh(tpl.FormTpl);
            }
        }

    public override void Paint(PaintEventArgs e)
        {
        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
        Pen pen = new Pen(Brushes.Gray);
        pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
        pen.Width = 2;
        // Connectors meet at the icon's horizontal centre.
        int centerX = left + width/2;
        PointF fromLeft = new PointF(RelativeX(nodeLeft), RelativeY(connectorBottom));
        PointF toLeft = new PointF(RelativeX(centerX), RelativeY(connectorBottom));
        PointF fromUp;
        PointF[] linePoints;
        // The root gets only the horizontal stub; other nodes also get a vertical segment up to
        // connectorTop, and DrawLines joins the points in order.
        if (isRoot)
            linePoints = new PointF [] { fromLeft, toLeft };
        else
            {
            fromUp = new PointF(RelativeX(centerX), RelativeY(connectorTop));
            linePoints = new PointF [] { fromLeft, toLeft, fromUp };
            }
        e.Graphics.DrawLines(pen, linePoints);; 
        if (drawExpandCollapse)
            {
            // A collapse image is shown while expanded, an expand image while collapsed.
            e.Graphics. DrawImage(expanded ? Tree.CollapseImage : Tree.ExpandImage, 
                new Point(RelativeX(left), RelativeY(top)));
            }
        }
    }


}
