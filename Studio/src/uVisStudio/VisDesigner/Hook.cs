using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Interop;
using VisTool;
using VisComponent = VisTool.ControlInstance;

namespace uVisStudio.VisDesigner
{
    /// <summary>
    /// Catches the mouse and key messages of the studio's thread before they are dispatched and
    /// hands the left button, mouse moves and keys to the current HookState, with the cursor's
    /// screen point. A message stays with the designer, and does not reach its window, when the
    /// state leaves Handled set.
    /// </summary>
    public static class Hook
    {
        public static HookState State = new HookNeutralState();
        /// <summary>
        /// Where the left button went down.
        /// </summary>
        public static Point StartPoint;
        public static bool Handled;
        /// <summary>
        /// The designed form the current state works on, and the control that holds the mouse
        /// capture during a move or resize.
        /// </summary>
        public static Form currentForm;
        public static Control mouseCapture;
        /// <summary>
        /// Raised when Escape goes down, for listeners that drop what a gesture left on the screen.
        /// </summary>
        public static event EventHandler CancelEvent;

        const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101, WM_MOUSEMOVE = 0x200, WM_LBUTTONDOWN = 0x201, WM_LBUTTONUP = 0x202;
        static bool started;

        [DllImport("user32.dll")]
        static extern IntPtr WindowFromPoint(Point point);
        [DllImport("user32.dll")]
        static extern short GetAsyncKeyState(int key);

        /// <summary>
        /// Starts catching the messages; a later call does nothing.
        /// </summary>
        public static void StartHook()
        {
            if (started) return;
            started = true;
            ComponentDispatcher.ThreadFilterMessage += FilterMessage;
        }

        static void FilterMessage(ref MSG msg, ref bool handled)
        {
            if (handled) return;
            Point point = Cursor.Position;
            Handled = true;
            switch (msg.message)
            {
                case WM_LBUTTONDOWN: StartPoint = point; State.MouseLeftButtonDown(point); break;
                case WM_MOUSEMOVE: State.MouseMove(point); break;
                case WM_LBUTTONUP: State.MouseLeftButtonUp(point); break;
                case WM_KEYDOWN:
                    if ((Keys)(int)msg.wParam == Keys.Escape && CancelEvent != null) CancelEvent(null, EventArgs.Empty);
                    State.KeyDown((Keys)(int)msg.wParam); break;
                case WM_KEYUP: State.KeyUp((Keys)(int)msg.wParam); break;
                default: Handled = false; break;
            }
            handled = Handled;
        }

        public static bool IsKeyPressed(Keys key)
        {
            return (GetAsyncKeyState((int)key) & 0x8000) != 0;
        }

        /// <summary>
        /// The designed form (a form of a FormInstance) under the screen point, or null.
        /// </summary>
        public static Form GetClickedForm(Point point)
        {
            Control control = Control.FromChildHandle(WindowFromPoint(point));
            Form form = control == null ? null : control.FindForm();
            return form != null && form.Tag is FormInstance ? form : null;
        }

        /// <summary>
        /// The form's instance and the instances on it whose control holds the screen point, outer
        /// ones first.
        /// </summary>
        public static List<VisComponent> GetClickedInstances(Form form, Point point)
        {
            List<VisComponent> instances = new List<VisComponent>();
            if (form.Tag is VisComponent) instances.Add((VisComponent)form.Tag);
            AddInstances(form, point, instances);
            return instances;
        }

        static void AddInstances(Control control, Point point, List<VisComponent> instances)
        {
            foreach (Control child in control.Controls)
                if (child.Visible && control.RectangleToScreen(child.Bounds).Contains(point))
                {
                    if (child.Tag is VisComponent) instances.Add((VisComponent)child.Tag);
                    AddInstances(child, point, instances);
                }
        }
    }
}
