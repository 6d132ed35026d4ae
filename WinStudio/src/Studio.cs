/*
 * Holds the exception thrown by the template-creating commands and the global undo and redo
 * stacks. AddCommand records a command without running it and discards the redo history. Undo
 * moves the newest command to the redo list and calls TryUndo; Redo moves it back and calls
 * TryExecute. Refresh redraws a template's form only when StudioWindow.Refresh is set and the form
 * is registered in VisEngine.Forms.
 */
using System;
using System.Collections.Generic;
using VisTool;

namespace WinStudio {
    public class StudioException : Exception {
        public string Info = string.Empty;

        /// <summary>
        /// The text is kept in Info only; the base Exception message is not set from it.
        /// </summary>
        public StudioException(string info) {
            Info = info;
        }
    }
    public class UndoManager {
        public static List<ICommand> Commands = new List<ICommand>();
        public static List<ICommand> PoppedCommands = new List<ICommand>();

        public static void AddCommand(ICommand command) {
            // A new command makes the undone commands unreachable, so the redo list is cleared.
            PoppedCommands.Clear();
            Commands.Add(command);
        }

        public static void Undo() {
            if (Commands.Count > 0) {
                var command = Commands[Commands.Count - 1];
                // The command is moved before TryUndo runs, so it stays on the redo list whatever
                // TryUndo does.
                PoppedCommands.Add(command);
                Commands.Remove(command);
                command.TryUndo();
            }
        }

        public static void Redo() {
            if (PoppedCommands.Count > 0) {
                var command = PoppedCommands[PoppedCommands.Count - 1];
                Commands.Add(command);
                PoppedCommands.Remove(command);
                command.TryExecute();
            }
        }

        public static void Refresh(Template template) {
            FormTemplate formTemplate = template.FormTpl;
            if (StudioWindow.Refresh && VisEngine.Forms.ContainsKey(formTemplate.Name)) {
                SystemMethods.RefreshForm(formTemplate.Name);
            }
        }
    }
}
