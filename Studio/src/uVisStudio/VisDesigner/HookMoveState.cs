/*
 * Drives a drag of the current selection. MouseMove shifts every selected box by the same offset
 * and picks a copy or hand cursor. KeyDown and KeyUp refresh that cursor as Ctrl changes. On
 * release it picks a destination container and form, builds transactions with GetMoves, and copies
 * or moves them using the cursor's rule. The form field carries the form last under the pointer
 * from MouseMove to the key handlers.
 */
using System.Collections.Generic;
using VisTool;
using VisForm = VisTool.FormInstance;
using System.Windows.Forms;
using System.Drawing;

namespace uVisStudio.VisDesigner
{
    public class HookMoveState : HookState
    {
        private Form form;
        /// <summary>
        /// Both cursors load once, from the Icons folder under VisEngine.CurrentDirectory, when the
        /// class is first used.
        /// </summary>
        public static Cursor cCopy = new Cursor(VisEngine.CurrentDirectory + "\\Icons\\compCopy.cur");
        public static Cursor cForm = new Cursor(VisEngine.CurrentDirectory + "\\Icons\\form.cur");

        public override void MouseMove(Point point)
        {
            form = Hook.GetClickedForm(point);
            if ((Hook.IsKeyPressed(Keys.ControlKey) && !(SelectionBox.selected.cmp is VisForm)) ||
                form != null && form != SelectionBox.selected.form)
                Cursor.Current = cCopy;
            else
                Cursor.Current = Cursors.Hand;

            // Pointer x 300, drag offset 20 and primary box left 250 give dx 30; every box moves
            // 30, so their relative layout is kept.
            int dx = point.X - SelectionBox.dragOffsetX - SelectionBox.selected.blueBox.Left;
            int dy = point.Y - SelectionBox.dragOffsetY - SelectionBox.selected.blueBox.Top;

            BlueBox boxCtrl;
            foreach (KeyValuePair<Template, SelectionBox> pair in SelectionBox.selections)
            {
                boxCtrl = pair.Value.blueBox;
                boxCtrl.Left += dx;
                boxCtrl.Top += dy;
                boxCtrl.Invalidate();
            }
        }

        public override void KeyDown(Keys key)
        {
            // This only switches to the copy cursor; turning it back to the hand cursor is left to
            // KeyUp.
            if ((Hook.IsKeyPressed(Keys.ControlKey) && !(SelectionBox.selected.cmp is VisForm)) ||
                form != null && form != SelectionBox.selected.form)
                Cursor.Current = cCopy;
            Hook.Handled = false;
        }

        public override void KeyUp(Keys key)
        {
            // The hand cursor returns only when Ctrl is up and the pointer's form is the
            // selection's own form.
            if (!Hook.IsKeyPressed(Keys.ControlKey) && form == SelectionBox.selected.form)
                Cursor.Current = Cursors.Hand;
            Hook.Handled = false;
        }

        public override void MouseLeftButtonUp(Point point)
        {
            ControlInstance cont = null;
            VisForm frmto = null;
            // A dragged form gets no destination, so cont and frmto stay null, and no form it was
            // dragged over makes it a copy.
            if (SelectionBox.selected.cmp is VisForm)
                form = null;
            else
            {
                form = Hook.GetClickedForm(point);
                // Dropped outside any form, the destination is the control's current parent
                // container and form.
                if (form == null)
                {
                    cont = SelectionBox.selected.cmp.guiInstance.Parent.Tag as ControlInstance;
                    frmto = SelectionBox.selected.frm;
                }
                else
                {
                    frmto = form.Tag as VisForm;
                    cont = FindContainer(frmto, point);
                }
            }

            List<MoveTransaction> list = GetMoves(cont, frmto);

            //if the destination container is one of the moved instances, we cannot drop there.
            foreach (MoveTransaction t in list)
            {
                if (t.Instance == cont)
                {
                    cont = cont.guiInstance.Parent.Tag as ControlInstance;
                    list = GetMoves(cont, frmto);
                    break;
                }
            }

            Hook.State = new HookNeutralState();

            // This is the same test as the cursor, so the action matches what the cursor showed. A
            // selected form always moves, because form is null and the Ctrl clause excludes forms.
            if ((Hook.IsKeyPressed(Keys.ControlKey) && !(SelectionBox.selected.cmp is VisForm)) ||
                form != null && form != SelectionBox.selected.form)
                //copy
                Controller.Instance.CopyTemplates(list);
            else
                //move
                Controller.Instance.MoveTemplates(list);
        }
    }
}
