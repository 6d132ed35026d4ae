using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;

namespace VisTool
{
    /// <summary>
    /// Panel that paints its shapes in list order and routes each mouse event only to the
    /// last-added shape that contains the cursor, so later shapes sit on top.
    /// </summary>
    public class ShapeCanvas : Panel
    {
        public List<Shape> Shapes;//keeps track of shapes on this "canvass"
        private Shape activeShape;
        public ShapeCanvas()
        {
            // Double buffering avoids flicker, since every shape color or location change repaints
            // the whole panel.
            DoubleBuffered = true;
        }

        /// <summary>
        /// Adds the shape to this "canvass" and "hooks into" the shape's event to handle the updating of graphics
        /// </summary>
        /// <param name="Shape">The shape to be added to this canvas</param>
        public void AddShape(Shape Shape)
        {
            // The list is created lazily, so Shapes stays null until the first AddShape; every
            // reader checks for null.
            if(Shapes == null)
                Shapes = new List<Shape>();

            // Duplicates are not rejected; adding the same shape twice hooks its events twice and
            // paints it twice.
            Shapes.Add(Shape);
            Shape.BackColorChange += onShapeBackColorChanged;
            Shape.LocationChange += new EventHandler(onShapeLocationChanged);

        }
        /// <summary>
        /// Removes the Shape from this canvas and "unhooks out" from its events
        /// </summary>
        /// <param name="Shape">The shape to be removed from this canvas</param>
        public void RemoveShape(Shape Shape)
        {
            // Removing a shape that was never added, or from an empty canvas, does nothing.
            if(Shapes!=null)
                if (Shapes.Contains(Shape))
                {
                    Shapes.Remove(Shape);
                    Shape.BackColorChange -= onShapeBackColorChanged;
                    Shape.LocationChange -= onShapeLocationChanged;
                }
        }

        void onShapeBackColorChanged(object sender, EventArgs e)
        {
            Invalidate();
        }
        void onShapeLocationChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        //overriden to paint the shapes
        protected override void OnPaint(PaintEventArgs e)
        {
            // Shapes are painted in list order, so later entries draw over earlier ones; hit
            // testing walks the list in reverse to match.
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
            if (Shapes != null)
            foreach (Shape S in Shapes)
            {
                S.Paint(e);
            }
        }

        //Mouse Events Overriden
        //Listen for the mouse events and route them and alert the Shape that caused it.
 

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // The list holds at most one shape, and it is empty when the cursor is over no shape.
            List<Shape> TriggeredShapes = getTriggeredShapes(e);
            foreach (Shape S in TriggeredShapes)
                S.TriggerMouseUp(e);
        }
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);


            List<Shape> TriggeredShapes = getTriggeredShapes(e);
            foreach (Shape S in TriggeredShapes)
               S.TriggerDoubleClick(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            List<Shape> TriggeredShapes = getTriggeredShapes(e);
            if (activeShape != null && !TriggeredShapes.Contains(activeShape))
                activeShape.TriggerMouseLeave(e);
            activeShape = TriggeredShapes.Count > 0 ? TriggeredShapes[0] : null;
            foreach (Shape S in TriggeredShapes)
                 S.TriggerMouseMove(e);
            
        }
        /// <summary>
        /// Returns the topmost shape under the mouse, or an empty list. With three shapes, index 2
        /// is tested first and the walk stops at the first hit.
        /// </summary>
        private List<Shape> getTriggeredShapes(MouseEventArgs e)
        {
            List<Shape> TriggeredShapes = new List<Shape>();
            int j = 0;
            if(Shapes!=null)
            if (Shapes.Count > 0)
            {
                j = Shapes.Count - 1;
                for (; j >= 0; j--)
                {
                    // A shape whose pen has not been created yet, because it has never been
                    // painted, never registers a hit.
                    if(Shapes[j].IsVisible(new Point(e.X,e.Y)))
                    {
                        TriggeredShapes.Add(Shapes[j]);
                        break;//only trigger the item on the "top" in z order
                    }
                }
            }
            return TriggeredShapes;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            List<Shape> TriggeredShapes = getTriggeredShapes(e);
            foreach(Shape S in TriggeredShapes)
            {
                S.TriggerClick(e);
                S.TriggerMouseClick(e);
            }

        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            List<Shape> TriggeredShapes = getTriggeredShapes(e);
            foreach (Shape S in TriggeredShapes)
                S.TriggerMouseDown(e);
            
        }

    }
}
