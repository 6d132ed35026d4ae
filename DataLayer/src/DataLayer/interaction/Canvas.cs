/*
 * Lets a shape live inside a container. A ContainedShape joins the ShapeCanvas of whatever it is
 * put in: the container's own canvas, or, when the container is itself a shape, that shape's
 * canvas, whose path then becomes the clip region. Canvas is a double-buffered ShapeCanvas that
 * applies its scroll position as a transform after painting.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using VisTool;

namespace DataLayer.interaction
{
    /// <summary>
    /// THis class is meant for containing shapes inside a container
    /// </summary>
    public class ContainedShape : Shape
    {
        #region properties
        public Region Clip;
        private ControlInstance container;

        /// <summary>
        /// Gets or sets the canvas/container for this rectangle
        /// </summary>
        public ControlInstance Container
        {
            get { return container; }
            set
            {
                // A canvas host takes the shape directly and leaves Clip unchanged. A shape host
                // passes on its canvas and its path becomes Clip. Any other host only updates the
                // stored container.
                if (value.guiInstance is ShapeCanvas)
                {
                    assignCanvas((ShapeCanvas)value.guiInstance);
                }
                else
                {
                    if (value.IsShape)
                    {
                        assignCanvas(value.Shape.Canvas);
                        Clip = new Region(value.Shape.Path);
                    }                    
                }

                container = value;
            }
        }

        /// <summary>
        /// Removes the shape from a different previous canvas, then adds it to newCanvas whichever
        /// branch runs, and repaints. Reassigning the same canvas therefore calls AddShape again.
        /// </summary>
        private void assignCanvas(ShapeCanvas newCanvas)
        {
            bool add = false;

            if (canvas != null)
            {
                if (canvas != newCanvas)
                    canvas.RemoveShape(this);

                add = true;
            }
            else
            {
                add = true;
            }


            canvas = newCanvas;
            if (add)
                canvas.AddShape(this);

            canvas.Invalidate();
        }
        #endregion

        #region Constructor
        public ContainedShape()
        {

        }
        #endregion
    }

    public class Canvas :  ShapeCanvas
    {
        public ControlInstance Instance;

        public Canvas()
        {
            DoubleBuffered = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            //Create scrolling matrix
            Matrix scrollTranslation = new Matrix(1, 0, 0, 1, AutoScrollPosition.X, AutoScrollPosition.Y);
            // Runs after base.OnPaint, so the Paint event handlers have already drawn when the
            // translation by AutoScrollPosition is set.
            e.Graphics.Transform = scrollTranslation;
        }
    }
}
