/*
 * Keeps two static stacks of ICommand objects for undo and redo. AddCommand pushes a new command,
 * Undo moves the newest command to the redo list before undoing it, and Redo moves it back before
 * executing it again.
 */
using System;
using System.Collections.Generic;
using VisTool;

namespace WinStudio
{
    public class StudioException : Exception
    {
        public string Info = String.Empty;
        public StudioException(string info)
        {
            Info = info;
        }
    }

    public class UndoManager
    {
        public static List<ICommand> Commands = new List<ICommand>();
        public static List<ICommand> PoppedCommands = new List<ICommand>();

        public static void AddCommand(ICommand command)
        {
            // Any new action empties the redo history, so commands undone earlier can no longer be
            // redone.
            PoppedCommands.Clear();
            Commands.Add(command);
        }

        public static void Undo()
        {
            if (Commands.Count > 0)
            {
                ICommand command = Commands[Commands.Count - 1];
                PoppedCommands.Add(command);
                Commands.Remove(command);
                command.TryUndo();
            }
        }

        public static void Redo()
        {
            if (PoppedCommands.Count > 0)
            {
                ICommand command = PoppedCommands[PoppedCommands.Count - 1];
                Commands.Add(command);
                PoppedCommands.Remove(command);
                command.TryExecute();
            }
        }

        public static void Refresh(Template template)
        {
            FormTemplate formTemplate = template.FormTpl;
            // The form is only re-rendered while the studio window's Refresh flag is set.
            if (StudioWindow.Refresh)
            {
                VisEngine.FormRefresh(formTemplate);
            }
        }
    }
}
