/*
 * Extension helpers shared across the studio. They convert a GDI+ bitmap into a WPF BitmapImage
 * and run a command's Execute or Undo while catching and tracing any exception. They also give a
 * VisComponent one set of coordinate, size and form lookups, whether it is a drawn shape or a
 * hosted WinForms control. Shapes have no control of their own, so their calls recurse to the
 * owning Canvas and offset by the shape's Left and Top. LookUp returns a template only when its
 * form is open in VisEngine.Forms, and otherwise throws StudioException.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using VisLibrary;
using VisTool;

namespace WinStudio
{
    public static class ExtensionMethods
    {
        public static BitmapImage GetImage(this System.Drawing.Bitmap image)
        {
            var bitmap = new BitmapImage();
            var stream = new MemoryStream();
            image.Save(stream, ImageFormat.Png);
            // Save leaves the stream positioned at its end, so it is rewound to let BitmapImage
            // read the PNG from the start.
            stream.Position = 0;
            bitmap.BeginInit();
            bitmap.StreamSource = stream;
            bitmap.EndInit();
            return bitmap;
        }

        public static void TryExecute(this WinStudio.ICommand command)
        {
            try
            {
                command.Execute();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Studio Error:");
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.ToString());
                // After a failure both the undo history and the redo stack are emptied, so no
                // later undo or redo runs against state the failed command may have left partly
                // changed.
                UndoManager.PoppedCommands.Clear();
                UndoManager.Commands.Clear();
            }
        }

        public static void TryUndo(this WinStudio.ICommand command)
        {
            try
            {
                command.Undo();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Studio Error:");
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.ToString());
                // A failed undo discards all undo and redo history in the same way as TryExecute.
                UndoManager.PoppedCommands.Clear();
                UndoManager.Commands.Clear();
            }
        }

        public static Form FindForm(this VisComponent instance)
        {
            // A shape is forwarded to its canvas, which may itself be a shape, so the call
            // recurses until it reaches a component that has a real control.
            return instance.IsShape ? FindForm(instance.Canvas) : instance.guiInstance.FindForm();
        }

        public static Point PointToScreen(this VisComponent instance, Point point)
        {
            if (instance.IsShape)
            {
                // Example: a shape at Left 10, Top 20 maps local (5,5) to canvas (15,25), and the
                // canvas then converts that point to screen coordinates.
                var newPoint = new Point(point.X + instance.Left, point.Y + instance.Top);
                return PointToScreen(instance.Canvas, newPoint);
            }
            return instance.guiInstance.PointToScreen(point);
        }
        
        public static Point PointToClient(this VisComponent instance, Point point)
        {
            if (instance.IsShape)
            {
                // Works as the inverse of PointToScreen: the point is converted to canvas
                // coordinates first, then the shape's offset is subtracted.
                var canvasPoint = PointToClient(instance.Canvas, point);
                return new Point(canvasPoint.X - instance.Left, canvasPoint.Y - instance.Top);
            }
            return instance.guiInstance.PointToClient(point);
        }

        public static int GetWidth(this VisComponent instance)
        {
            if (instance.IsShape)
            {
                return instance.Width;
            }
            // Controls report the width of their client area, which excludes borders, rather than
            // their outer Width.
            return instance.guiInstance.ClientRectangle.Width;
        }
        
        public static int GetHeight(this VisComponent instance)
        {
            if (instance.IsShape)
            {
                return instance.Height;
            }
            return instance.guiInstance.ClientRectangle.Height;
        }

        public static Template LookUp(this Template template)
        {
            var formTemplate = template.FormTpl;
            // Only the owning form's name is checked, and the template itself is returned
            // unchanged.
            if (VisEngine.Forms.ContainsKey(formTemplate.Name))
            {
                return template;
            }
            throw new StudioException("Template: " + template.Name + " is not open");
        }
    }
}
