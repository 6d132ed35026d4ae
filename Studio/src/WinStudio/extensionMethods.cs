/*
 * Extension helpers. They convert a System.Drawing bitmap to a WPF BitmapImage through an
 * in-memory PNG, and they run command execute and undo so that any failure wipes the undo and redo
 * history. Point and size helpers fall back to canvas-relative arithmetic when a component has no
 * GUI control.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using VisTool;

namespace WinStudio {
  public static class ExtensionMethods {
    public static BitmapImage GetImage(this System.Drawing.Bitmap image) {
      var img = new BitmapImage();
      var mStream = new MemoryStream();
      image.Save(mStream, System.Drawing.Imaging.ImageFormat.Png);
      // Rewinds after writing so the decoder reads the PNG from its start.
      mStream.Position = 0;
      img.BeginInit();
      img.StreamSource = mStream;
      img.EndInit();
      return img;
    }

    public static void TryExecute(this ICommand command)    {
      // The exception is swallowed and both stacks are cleared, so nothing is left to undo or
      // redo, including a command Controller registered just before.
      try {
        command.Execute();
      } catch (Exception)       {
        UndoManager.PoppedCommands.Clear();
        UndoManager.Commands.Clear();
      }
    }

    public static void TryUndo(this ICommand command)    {
      try {
        command.Undo();
        SystemItems.Refresh();
      } catch (Exception){
        UndoManager.PoppedCommands.Clear();
        UndoManager.Commands.Clear();
      }
    }

    public static Form FindForm(this VisComponent instance) {
      VisComponent top = instance;
      // Climbs Bundle.Parent to the root component; the result is null when its GUI instance is
      // not a Form.
      while(top.Bundle.Parent != null)
        top = top.Bundle.Parent;
      return top.GuiInstance as Form;
    }

    public static System.Drawing.Point PointToScreen(this VisComponent cmp, System.Drawing.Point point) {
      try {
        if(cmp.GuiInstance == null) {
          // Windowless components add their canvas offset, e.g. point (5,5) with RelativeX 100 and
          // RelativeY 40 becomes (105,45) before the canvas converts it; any exception returns the
          // input point unchanged.
          System.Drawing.Point absPoint = new System.Drawing.Point(point.X + cmp.RelativeX(cmp.Left), point.Y + cmp.RelativeY(cmp.Top));
          return cmp.Canvas.PointToScreen(absPoint);
        } else
          return cmp.GuiInstance.PointToScreen(point);
      } catch(Exception) { 
        return point;
      }
    }



    public static System.Drawing.Point PointToClient(this VisComponent instance, System.Drawing.Point point) {
      if(instance.GuiInstance == null) {
        System.Drawing.Point relPoint = instance.Canvas.PointToClient(point);
        return new System.Drawing.Point(relPoint.X - instance.RelativeX(instance.Left), relPoint.Y - instance.RelativeY(instance.Top));
      } else
        return instance.GuiInstance.PointToClient(point);
    }


    public static int GetWidth(this VisComponent instance) {
      if(instance.GuiInstance == null)
        return instance.width;
      else
        return instance.GuiInstance.ClientRectangle.Width;
    }

    public static int GetHeight(this VisComponent instance) {
      if(instance.GuiInstance == null)
        return instance.height;
      else
        return instance.GuiInstance.ClientRectangle.Height;
    }

    public static Template LookUp(this Template template) {
      FormTemplate form = template.FormTpl;

      // Returns the template unchanged when its form's name is a key of VisEngine.Forms; otherwise
      // throws StudioException.
      if(VisEngine.Forms.ContainsKey(form.Name))
        return template;
      else
        throw new StudioException("Template: " + template.Name + " is not open");
    }
  }
}
