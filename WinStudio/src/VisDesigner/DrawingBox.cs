/*
 * Shows a rectangle outline on a form while something is being drawn, built from four thin panels
 * owned by one shared instance. Draw converts a screen rectangle to the form's client coordinates,
 * lays the panels along its edges and adds them to the form in front of its other controls.
 * EndDraw takes them off whichever form holds them. A Hook.CancelEvent ends the drawing the same
 * way.
 */
using System;
using System.Windows;
using System.Windows.Forms;

namespace uVisStudio.VisDesigner
{
    public class DrawingBox
    {
        /// <summary>
        /// Created once with the class; the private constructor is the only place the panels are
        /// made and the only place that subscribes to Hook.CancelEvent.
        /// </summary>
        private static DrawingBox instance = new DrawingBox();

        public static DrawingBox Instance()
        {
            return instance;
        }

        Panel LSide, TSide, RSide, BSide;

        private DrawingBox()
        {
            LSide = new Panel();
            RSide = new Panel();
            TSide = new Panel();
            BSide = new Panel();
            // Each edge is SelectionBox.BorderWidth thick; the other dimension is set for each
            // rectangle in Draw.
            LSide.Width = SelectionBox.BorderWidth;
            RSide.Width = SelectionBox.BorderWidth;
            TSide.Height = SelectionBox.BorderWidth;
            BSide.Height = SelectionBox.BorderWidth;

            LSide.BackColor = System.Drawing.Color.CornflowerBlue;
            RSide.BackColor = System.Drawing.Color.CornflowerBlue;
            TSide.BackColor = System.Drawing.Color.CornflowerBlue;
            BSide.BackColor = System.Drawing.Color.CornflowerBlue;

            Hook.CancelEvent += this.OnCancelEvent;
        }

        public void Draw(System.Windows.Forms.Form form, System.Drawing.Rectangle rectangle)
        {
            System.Drawing.Rectangle clientRect = form.RectangleToClient(rectangle);

            LSide.Left = clientRect.Left;
            LSide.Top = clientRect.Top;
            LSide.Height = clientRect.Height;

            RSide.Left = clientRect.Right;
            RSide.Top = clientRect.Top;
            // The extra BorderWidth lets the right edge also cover the bottom-right corner, which
            // BSide stops short of: for client rect (10,20,100,50), RSide spans y 20 to 72 at x
            // 110, while BSide spans y 70 to 72 from x 10 to 110.
            RSide.Height = clientRect.Height + SelectionBox.BorderWidth;

            TSide.Left = clientRect.Left;
            TSide.Top = clientRect.Top;
            TSide.Width = clientRect.Width;

            BSide.Left = clientRect.Left;
            BSide.Top = clientRect.Bottom;
            BSide.Width = clientRect.Width;

            // The Contains checks keep a panel from being added twice; a panel still on another
            // form is moved by Add, since a control has only one parent. Child index 0 puts the
            // panel in front, so the form's controls do not hide the outline.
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

        public void EndDraw()
        {
            // FindForm returns null when the panels are on no form, so calling EndDraw again does
            // nothing.
            System.Windows.Forms.Form form = LSide.FindForm();
            if (form != null)
            {
                form.Controls.Remove(LSide);
                form.Controls.Remove(TSide);
                form.Controls.Remove(RSide);
                form.Controls.Remove(BSide);
            }
        }

        private void OnCancelEvent(object sender, EventArgs e)
        {
            EndDraw();
        }
    }
}
