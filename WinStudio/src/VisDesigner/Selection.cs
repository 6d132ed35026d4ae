/*
 * Tracks and draws design-time selections on forms. SelectionBox plays two roles: one instance
 * from Instance() holds outlines and listens to VisEngine.ShowForm, while per-component boxes made
 * by the public constructor live in the static selections dictionary, at most one per template.
 * Each Selection outlines one component with four LinePanel edges placed on that component's form.
 * On each UpdateSelection it finds its component again through a stored ControlAddress, because a
 * refreshed form holds new component objects. Hit tests take screen points and convert them to
 * form client coordinates; a handle (SPoint) under the point takes precedence over both moving and
 * resizing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using VisTool;
using VisComponent = VisTool.ControlInstance;
using VisForm = VisTool.FormInstance;

namespace uVisStudio.VisDesigner
{
    public class SelectionBox
    {
        /// <summary>
        /// Built during static initialization; this is the only object that subscribes to
        /// VisEngine.ShowForm, so OnShowForm always runs on it.
        /// </summary>
        private static SelectionBox instance = new SelectionBox();

        public static SelectionBox Instance()
        {
            return instance;
        }

        /// <summary>
        /// Thickness in pixels of every outline edge here and in DrawingBox; ResizeMode also
        /// derives the width of its grab bands from it.
        /// </summary>
        public const int BorderWidth = 2;

        /// <summary>
        /// The singleton's list is what ShowInstances, Reset and the hit tests work on, while each
        /// component box holds the single outline made in its constructor.
        /// </summary>
        List<Selection> outlines = new List<Selection>();

        /// <summary>
        /// Created only by the private constructor, so SetSelection and EndSelection work on the
        /// singleton.
        /// </summary>
        Panel LSide, TSide, RSide, BSide;

        private SelectionBox()
        {
            LSide = new Panel();
            RSide = new Panel();
            TSide = new Panel();
            BSide = new Panel();
            LSide.Width = BorderWidth;
            RSide.Width = BorderWidth;
            TSide.Height = BorderWidth;
            BSide.Height = BorderWidth;

            LSide.BackColor = System.Drawing.Color.CornflowerBlue;
            RSide.BackColor = System.Drawing.Color.CornflowerBlue;
            TSide.BackColor = System.Drawing.Color.CornflowerBlue;
            BSide.BackColor = System.Drawing.Color.CornflowerBlue;

            VisEngine.ShowForm += this.OnShowForm;
        }

        /// <summary>
        /// The box of each selected template, the box last clicked or made, the components under
        /// the last design click (clickedStack, latestIndex the one chosen), the grab point's
        /// offset in a drag and the box drawn while a new component is drawn.
        /// </summary>
        public static Dictionary<Template, SelectionBox> selections = new Dictionary<Template, SelectionBox>();
        public static SelectionBox selected;
        public static List<VisComponent> clickedStack = new List<VisComponent>();
        public static int latestIndex, dragOffsetX, dragOffsetY;
        public static BlueBox DrawingBox;

        /// <summary>
        /// A selected component, its template, its form (as control and as instance), the frame that
        /// follows a drag or resize, the frame's offset from the form's corner, and where the
        /// component is, to find it again when a refresh makes it anew.
        /// </summary>
        public VisComponent cmp;
        public Template tpl;
        public Form form;
        public VisForm frm;
        public BlueBox blueBox;
        public int relativeX, relativeY;
        VisEngine.ControlAddress address;

        /// <summary>
        /// Selects a component: outlines it on its form and puts its box into selections in place of
        /// an earlier box of its template. The frame covers the component, or a form's inside.
        /// </summary>
        public SelectionBox(VisComponent cmp)
        {
            this.cmp = cmp;
            tpl = cmp.Bundle.template;
            form = cmp.FindForm();
            frm = form.Tag as VisForm;
            // PointToScreen of (0,0) gives the screen position of the component's top-left corner.
            System.Drawing.Point origin = cmp.guiInstance.PointToScreen(new System.Drawing.Point());
            blueBox = new BlueBox(origin, cmp is VisForm ? form.ClientSize : cmp.guiInstance.Size);
            // Offset from the form's outer top-left corner: a form at (100,50) and a component at
            // screen (130,90) give 30 and 40.
            relativeX = origin.X - form.Left;
            relativeY = origin.Y - form.Top;
            address = new VisEngine.ControlAddress(cmp);
            outlines.Add(new Selection(cmp));
            // Dropping the template's earlier box closes its frame and outline, and clears
            // selected if it was that box; this constructor never sets selected itself.
            DeleteBox(tpl);
            selections[tpl] = this;
        }

        /// <summary>
        /// Removes every box.
        /// </summary>
        public static void DeleteAll()
        {
            // The keys are copied because DeleteBox removes entries, and changing a Dictionary
            // while it is being enumerated throws.
            foreach (Template t in new List<Template>(selections.Keys))
                DeleteBox(t);
        }

        /// <summary>
        /// Removes the template's box with its outline and its frame.
        /// </summary>
        public static void DeleteBox(Template tpl)
        {
            SelectionBox box;
            if (!selections.TryGetValue(tpl, out box))
                return;
            selections.Remove(tpl);
            // Reset takes the outline panels off their form and empties outlines before the frame
            // is closed.
            box.Reset();
            box.blueBox.Close();
            if (selected == box)
                selected = null;
        }

        /// <summary>
        /// The box whose outline or inside holds the screen point, or null.
        /// </summary>
        public static SelectionBox SelectionClicked(System.Drawing.Point point)
        {
            // Dictionary order is not defined, so when boxes overlap, whichever one is met first
            // is returned.
            foreach (SelectionBox box in selections.Values)
                if (box.ResizeMode(point) != HookResizeMode.Nothing || box.IsMoveable(point))
                    return box;
            return null;
        }

        /// <summary>
        /// returns all the instances being selected currently
        /// </summary>
        public List<VisComponent> GetInstances()
        {
            List<VisComponent> instances = new List<VisComponent>();

            foreach (Selection selection in outlines)
            {
                VisComponent instance = selection.Instance;
                // Outlines whose component could not be found again are skipped, so the result can
                // be shorter than outlines.
                if (instance != null)
                    instances.Add(instance);
            }

            return instances;
        }

        /// <summary>
        /// Sets the selection so that it shows only the instances given
        /// </summary>
        public void ShowInstances(List<VisComponent> instances)
        {
            // An empty list leaves the selection as it is instead of clearing it.
            if (instances.Count <= 0)
                return;

            bool reset = false;

            List<VisComponent> newInstances = new List<VisComponent>(instances);

            //Determines if a full reset needs to be done, or just a partial one
            foreach (Selection selection in outlines)
            {
                VisComponent instance = selection.Instance;
                // If any current outline is missing from the list, everything is rebuilt;
                // otherwise only the missing instances are added. With outlines {A,B}, given
                // {A,B,C} only C is added; given {A,C}, B forces a reset and A and C are both made
                // anew.
                if (!instances.Contains(instance))
                    reset = true;
                else
                    newInstances.Remove(instance);
            }

            if (reset)
            {
                Reset();
                // After Reset, outlines is empty, so every given instance needs a new outline, not
                // only the ones left over.
                newInstances = new List<VisComponent>(instances);
            }

            foreach (VisComponent instance in newInstances)
            {
                Selection selection = new Selection(instance);
                outlines.Add(selection);
            }

            // Positions are recomputed for all outlines, old and new.
            UpdateSelection();
        }

        public void SetSelection(System.Windows.Forms.Form form, System.Drawing.Rectangle rectangle)
        {
            // The rectangle arrives in screen coordinates and is turned into the form's client
            // coordinates, which child controls use.
            System.Drawing.Rectangle clientSelectionArea = form.RectangleToClient(rectangle);

            LSide.Left = clientSelectionArea.Left;
            LSide.Top = clientSelectionArea.Top;
            LSide.Height = clientSelectionArea.Height;

            // Here the right edge is exactly as tall as the area, so for area (10,20,100,50) it
            // spans y 20 to 70 at x 110.
            RSide.Left = clientSelectionArea.Right;
            RSide.Top = clientSelectionArea.Top;
            RSide.Height = clientSelectionArea.Height;

            TSide.Left = clientSelectionArea.Left;
            TSide.Top = clientSelectionArea.Top;
            TSide.Width = clientSelectionArea.Width;

            BSide.Left = clientSelectionArea.Left;
            BSide.Top = clientSelectionArea.Bottom;
            BSide.Width = clientSelectionArea.Width;

            // The same handling as DrawingBox.Draw: no panel is added twice, one on another form
            // is moved over, and each is placed in front.
            if (!form.Controls.Contains(LSide))
            {
                form.Controls.Add(LSide);
                form.Controls.SetChildIndex(LSide, 0);
            }
            if (!form.Controls.Contains(TSide))
            {
                form.Controls.Add(TSide);
                form.Controls.SetChildIndex(TSide, 0);
            }
            if (!form.Controls.Contains(RSide))
            {
                form.Controls.Add(RSide);
                form.Controls.SetChildIndex(RSide, 0);
            }
            if (!form.Controls.Contains(BSide))
            {
                form.Controls.Add(BSide);
                form.Controls.SetChildIndex(BSide, 0);
            }
        }

        public void EndSelection()
        {
            // Null when the panels are on no form, and then nothing is removed.
            System.Windows.Forms.Form form = LSide.FindForm();
            if (form != null)
            {
                form.Controls.Remove(LSide);
                form.Controls.Remove(TSide);
                form.Controls.Remove(RSide);
                form.Controls.Remove(BSide);
            }
        }

        public void Reset()
        {
            foreach (Selection selection in outlines)
            {
                Form form = selection.Form;
                // Unhooking SizeChanged keeps a cleared outline from moving its panels when the
                // form is resized later.
                form.SizeChanged -= selection.OnFormSizeChanged;
                foreach (Panel panel in selection.Lines)
                {
                    form.Controls.Remove(panel);
                }
                foreach (SPoint sPoint in selection.SPoints)
                {
                    form.Controls.Remove(sPoint);
                }
            }

            outlines.Clear();

            UpdateSelection();
        }

        /// <summary>
        /// True when the screen point lies on a handle of any outline.
        /// </summary>
        public bool IsPointClicked(System.Drawing.Point point)
        {
            foreach (Selection selection in outlines)
            {
                if (selection.IsPointClicked(point))
                {
                    return true;
                }
            }
            return false;
        }

        public void Click(System.Drawing.Point point)
        {
            // Every outline receives the point, so each handle under it toggles, not just the
            // first one found.
            foreach(Selection selection in outlines)
            {
                selection.Click(point);
            }
        }

        /// <summary>
        /// Returns true if one of the forms containing selections is focused
        /// </summary>
        public bool IsFocused()
        {
            foreach (Selection selection in outlines)
            {
                // ContainsFocus is true when the form or any control on it has the input focus.
                if (selection.Form.ContainsFocus)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when some outline's inside, not counting its handles, holds the point.
        /// </summary>
        public bool IsMoveable(System.Drawing.Point point)
        {
            foreach (Selection selection in outlines)
            {
                if (selection.IsMoveable(point))
                {
                    return true;
                }
            }
            return false;
        }

        public HookResizeMode ResizeMode(System.Drawing.Point point)
        {
            // The first outline with a band under the point decides the mode.
            foreach (Selection selection in outlines)
            {
                HookResizeMode resizeMode = selection.ResizeMode(point);
                if (resizeMode != HookResizeMode.Nothing)
                    return resizeMode;
            }

            return HookResizeMode.Nothing;
        }

        public void UpdateSelection()
        {
            foreach (Selection selection in outlines)
            {
                selection.UpdateSelection();
            }
        }

        /// <summary>
        /// Removes all selections whose component no longer belongs to a template. The form was
        /// refreshed, which makes its components anew: each box on it is made again for the
        /// component now at its address, or dropped when there is none.
        /// </summary>
        void OnShowForm(object sender, DesignModeEventArgs e)
        {
            // The values are copied because DeleteBox and the new box's constructor both change
            // selections during this loop.
            foreach (SelectionBox box in new List<SelectionBox>(selections.Values))
            {
                if (box.form != e.form) continue;
                // Read before DeleteBox, which sets selected to null when it removes that box.
                bool wasSelected = box == selected;
                DeleteBox(box.tpl);
                VisComponent current = box.address.GetControl();
                if (current == null) continue;
                // The constructor stores the new box under the same template; the loop does not
                // visit it because it walks the copy.
                SelectionBox newBox = new SelectionBox(current);
                if (wasSelected) selected = newBox;
            }

            // Walking backwards keeps the indices of outlines not yet visited valid while items
            // are removed.
            for (int i = outlines.Count - 1; i >= 0; i--)
            {
                Selection selection = outlines[i];
                Form form = selection.Form;

                // An outline is dropped when its component's bundle no longer has a template, and
                // its panels leave the form with it.
                bool inScope = selection.Instance.Bundle.template != null;

                if (!inScope)
                {
                    foreach (Panel panel in selection.Lines)
                    {
                        form.Controls.Remove(panel);
                    }
                    foreach (SPoint sPoint in selection.SPoints)
                    {
                        form.Controls.Remove(sPoint);
                    }
                    outlines.Remove(selection);
                }
            }

            UpdateSelection();
        }
    }

    /// <summary>
    /// One outline around a single component: four LinePanel edges on the component's form and four
    /// SPoint handles placed at the edge midpoints, with hit tests done in that form's client
    /// coordinates.
    /// </summary>
    public class Selection
    {
        /// <summary>
        /// Half the side of a handle; SPoint builds an 8 by 8 control from it.
        /// </summary>
        private const int EllipseRadius = 4;

        public System.Windows.Forms.Form Form;
        public System.Drawing.Rectangle SelectionArea;
        /// <summary>
        /// Lines holds the four edges; the constructor adds to the form whatever SPoints holds at
        /// that moment.
        /// </summary>
        public List<Panel> Lines = new List<Panel>();
        public List<SPoint> SPoints = new List<SPoint>();
        public VisComponent Instance;
        /// <summary>
        /// Lets UpdateSelection find the component again after the form makes it anew.
        /// </summary>
        VisEngine.ControlAddress instanceAddress;

        Panel LLine = new LinePanel(LinePanel.Alignment.Vertical);
        Panel TLine = new LinePanel(LinePanel.Alignment.Horizontial);
        Panel RLine = new LinePanel(LinePanel.Alignment.Vertical);
        Panel BLine = new LinePanel(LinePanel.Alignment.Horizontial);
        SPoint LPoint = new SPoint(new System.Drawing.Point(0, 0), EllipseRadius);
        SPoint TPoint = new SPoint(new System.Drawing.Point(0, 0), EllipseRadius);
        SPoint RPoint = new SPoint(new System.Drawing.Point(0, 0), EllipseRadius);
        SPoint BPoint = new SPoint(new System.Drawing.Point(0, 0), EllipseRadius);

        public Selection(VisComponent instance)
        {
            this.Instance = instance;
            this.Form = instance.FindForm();
            this.instanceAddress = new VisEngine.ControlAddress(instance);
            // SetSize runs before the panels are added, so they arrive on the form already in
            // place.
            SetSize();

            LLine.Width = SelectionBox.BorderWidth;
            TLine.Height = SelectionBox.BorderWidth;
            RLine.Width = SelectionBox.BorderWidth;
            BLine.Height = SelectionBox.BorderWidth;

            Lines.Add(LLine);
            Lines.Add(TLine);
            Lines.Add(RLine);
            Lines.Add(BLine);

            foreach (Panel panel in Lines)
            {
                Form.Controls.Add(panel);
                // Index 0 brings each edge to the front so components do not cover it.
                Form.Controls.SetChildIndex(panel, 0);
            }
            foreach (SPoint sPoint in SPoints)
            {
                Form.Controls.Add(sPoint);
                Form.Controls.SetChildIndex(sPoint, 0);
            }

            //Remove handlers before we add them again.
            //This prevents two copies being added at the same time
            Form.SizeChanged -= OnFormSizeChanged;
            Form.SizeChanged += OnFormSizeChanged;
            Form.Disposed -= OnFormDisposed;
            Form.Disposed += OnFormDisposed;
        }

        void OnFormDisposed(object sender, EventArgs e)
        {
            // The outline unhooks itself from the disposed form, then clears all of the
            // singleton's outlines through Reset, not only its own.
            Form.SizeChanged -= OnFormSizeChanged;
            Form.Disposed -= OnFormDisposed;
            SelectionBox.Instance().Reset();
        }

        internal void OnFormSizeChanged(object sender, EventArgs e)
        {
            UpdateSelection();
        }

        public void UpdateSelection()
        {
            LLine.Focus();
            // The component is looked up again first, because a refresh replaces the component
            // objects; SetSize and SetPoints then measure the one now at the address.
            Instance = instanceAddress.GetControl();
            SetSize();
            SetPoints();
        }

        public bool IsPointClicked(System.Drawing.Point point)
        {
            // Points arrive in screen coordinates, while handle bounds are in the form's client
            // coordinates.
            System.Drawing.Point p = this.Form.PointToClient(point);
            
            foreach (SPoint sPoint in SPoints)
            {
                if (sPoint.Bounds.Contains(p))
                {
                    return true;
                }
            }

            return false;
        }

        public void Click(System.Drawing.Point point)
        {
            System.Drawing.Point p = this.Form.PointToClient(point);

            foreach (SPoint sPoint in SPoints)
            {
                if (sPoint.Bounds.Contains(p))
                {
                    sPoint.Clicked();
                }
            }
        }

        /// <summary>
        /// A point on a handle counts as not moveable even inside the area; Rectangle.Contains
        /// excludes the right and bottom edges.
        /// </summary>
        public bool IsMoveable(System.Drawing.Point point)
        {
            System.Drawing.Point p = this.Form.PointToClient(point);
   
            foreach (SPoint sPoint in SPoints)
            {
                if (sPoint.Bounds.Contains(p))
                {
                    return false;
                }
            }

            if (SelectionArea.Contains(p))
            {
                return true;
            }

            return false;
        }

        public HookResizeMode ResizeMode(System.Drawing.Point point)
        {
            System.Drawing.Point p = this.Form.PointToClient(point);

            // Each band is 2*BorderWidth wide and centered on its edge. For area (10,20,100,50):
            // left band x 8 to 11, top band y 18 to 21, right band x 108 to 111, bottom band y 68
            // to 71.
            int x = SelectionBox.BorderWidth;
            System.Drawing.Rectangle leftBand = new System.Drawing.Rectangle(SelectionArea.Left - x, SelectionArea.Top, x * 2, SelectionArea.Height);
            System.Drawing.Rectangle topBand = new System.Drawing.Rectangle(SelectionArea.Left, SelectionArea.Top - x, SelectionArea.Width, x*2);
            System.Drawing.Rectangle rightBand = new System.Drawing.Rectangle(SelectionArea.Right - x, SelectionArea.Top, x * 2, SelectionArea.Height);
            System.Drawing.Rectangle bottomBand = new System.Drawing.Rectangle(SelectionArea.Left, SelectionArea.Bottom - x, SelectionArea.Width, x * 2);

            foreach (SPoint sPoint in SPoints)
            {
                if (sPoint.Bounds.Contains(p))
                {
                    return HookResizeMode.Nothing;
                }
            }
            // Bands overlap near the corners, and the first match wins in West, North, East, South
            // order: (10,20) lies in both the left and top bands and gives West.
            if (leftBand.Contains(p))
                return HookResizeMode.West;
            if (topBand.Contains(p))
                return HookResizeMode.North;
            if (rightBand.Contains(p))
                return HookResizeMode.East;
            if (bottomBand.Contains(p))
                return HookResizeMode.South;
            return HookResizeMode.Nothing;
        }

        private void SetSize()
        {
            // Position relative to the client area of the component's own form, taken from its
            // screen position; this uses Instance.FindForm, not the stored Form.
            System.Drawing.Point screenPoint = Instance.guiInstance.PointToScreen(new System.Drawing.Point());
            System.Drawing.Point formPoint = Instance.FindForm().PointToClient(screenPoint);

            // The area is two pixels smaller than the component in each direction.
            int width = Instance.GetWidth() - 2;
            int height = Instance.GetHeight() - 2;

            this.SelectionArea = new System.Drawing.Rectangle(formPoint.X, formPoint.Y, width, height);

            LLine.Left = SelectionArea.Left;
            LLine.Top = SelectionArea.Top;
            LLine.Height = SelectionArea.Height;

            // The right line's extra BorderWidth covers the bottom-right corner. For a component
            // at (40,30) sized 100 by 24, the area is (40,30,98,22), RLine sits at x 138 spanning
            // y 30 to 54, and BLine sits at y 52 from x 40 to 138.
            RLine.Left = SelectionArea.Right;
            RLine.Top = SelectionArea.Top;
            RLine.Height = SelectionArea.Height + SelectionBox.BorderWidth;

            TLine.Left = SelectionArea.Left;
            TLine.Top = SelectionArea.Top;
            TLine.Width = SelectionArea.Width;

            BLine.Left = SelectionArea.Left;
            BLine.Top = SelectionArea.Bottom;
            BLine.Width = SelectionArea.Width;
        }

        private void SetPoints()
        {
            // Handles are centered on each edge's midpoint by subtracting the radius. For area
            // (40,30,98,22): top = 30+11-4 = 37 and left = 40+49-4 = 85, so LPoint is at (36,37),
            // RPoint at (134,37), TPoint at (85,26) and BPoint at (85,48).
            int top = SelectionArea.Top + SelectionArea.Height / 2 - EllipseRadius;
            int left = SelectionArea.Left + SelectionArea.Width / 2 - EllipseRadius;

            LPoint.UpdatePosition(new System.Drawing.Point(SelectionArea.Left - EllipseRadius, top));
            RPoint.UpdatePosition(new System.Drawing.Point(SelectionArea.Right - EllipseRadius, top));

            TPoint.UpdatePosition(new System.Drawing.Point(left, SelectionArea.Top - EllipseRadius));
            BPoint.UpdatePosition(new System.Drawing.Point(left, SelectionArea.Bottom - EllipseRadius));
        }
    }

    /// <summary>
    /// A panel that paints a blue dashed line along its left edge when Vertical, or its top edge
    /// otherwise; Selection uses these for its outline edges.
    /// </summary>
    public class LinePanel : Panel
    {
        public enum Alignment { Horizontial, Vertical };

        Alignment alignment;

        public LinePanel(Alignment alignment)
        {
            this.alignment = alignment;
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);

            System.Drawing.Graphics g = e.Graphics;
            if (alignment == Alignment.Vertical)
            {
                // A 3 pixel dashed pen drawn at x 0 from top to bottom; Selection makes the panel
                // itself BorderWidth wide.
                System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Brushes.CornflowerBlue, 3);
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                g.DrawLine(pen, 0, 0, 0, this.Height);
            }
            else
            {
                System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Brushes.CornflowerBlue, 3);
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                g.DrawLine(pen, 0, 0, this.Width, 0);
            }
        }
    }

    /// <summary>
    /// A square handle control that paints a gradient fill with a white border, and changes the
    /// fill when hovered or when toggled by Clicked.
    /// </summary>
    public class SPoint : System.Windows.Forms.UserControl
    {
        private int radius;
        private bool mouseInside = false;
        private bool clicked = false;

        public SPoint(System.Drawing.Point point, int radius)
        {
            this.radius = radius;

            this.Left = point.X;
            this.Top = point.Y;
            // The size is twice the radius, so radius 4 gives an 8 by 8 control.
            this.Width = radius * 2;
            this.Height = radius * 2;
        }

        public void UpdatePosition(System.Drawing.Point point)
        {
            this.Left = point.X;
            this.Top = point.Y;
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);
            System.Drawing.Graphics g = e.Graphics;

            // Fill and border use radius*2-1: for radius 4 the fill covers pixels 0 to 6, and the
            // 7 by 7 border outline reaches pixel 7, the control's last.
            System.Drawing.Rectangle rectangle = new System.Drawing.Rectangle(0, 0, radius * 2 - 1, radius * 2 - 1);
            System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(rectangle, System.Drawing.Color.LightBlue, System.Drawing.Color.Blue, System.Drawing.Drawing2D.LinearGradientMode.Vertical);
            System.Drawing.Drawing2D.LinearGradientBrush selectedBrush = new System.Drawing.Drawing2D.LinearGradientBrush(rectangle, System.Drawing.Color.Blue, System.Drawing.Color.LightBlue, System.Drawing.Drawing2D.LinearGradientMode.Vertical);
            System.Drawing.Drawing2D.LinearGradientBrush clickedBrush = new System.Drawing.Drawing2D.LinearGradientBrush(rectangle, System.Drawing.Color.Yellow, System.Drawing.Color.Orange, System.Drawing.Drawing2D.LinearGradientMode.Vertical);

            int width = radius * 2 - 1;
            // Clicked takes precedence over hover, so a toggled handle keeps its yellow-orange
            // fill while the mouse is over it.
            if (clicked)
            {
                g.FillRectangle(clickedBrush, 0, 0, width, width);
            }
            else if (mouseInside)
            {
                g.FillRectangle(selectedBrush, 0, 0, width, width);
            }
            else
            {
                g.FillRectangle(brush, 0, 0, width, width);
            }

            g.DrawRectangle(new System.Drawing.Pen(System.Drawing.Brushes.White), 0, 0, width, width);
        }

        public void Clicked()
        {
            // The state toggles, so a second click returns the handle to its normal look; Refresh
            // repaints it at once.
            clicked = !clicked;
            this.Refresh();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // The hover state selects the reversed gradient in OnPaint.
            mouseInside = true;
            this.Refresh();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            mouseInside = false;
            this.Refresh();
        }
    }
}
