/*
 * Serves as the one shared entry point through which the studio's designer, property grid and
 * explorer apply edits. Most editing methods wrap the request in a command object and call
 * TryExecute. They hand the command to UndoManager only when it succeeds, then return that
 * outcome. Saving goes the other way: SaveAll visits the open forms, SaveFile decides by the dirty
 * flag and an optional prompt, and Save writes the form's templates in sorted order to a text file
 * named after the form. Creating, copying, renaming and deleting files also refresh the explorer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VisTool;
using System.IO;
using uVisStudio.VisPropertyBox;
using uVisStudio.VisDesigner;
using System.Drawing;
using System.Windows;

namespace uVisStudio
{
	public class Controller
	{
        public bool isSomeCopyProperties = false;
        public List<uVisStudio.VisPropertyBox.PropertyGridLine> listSelectedProperties = new List<uVisStudio.VisPropertyBox.PropertyGridLine>();
		/// <summary>
		/// Created eagerly on first use of the type; with the private constructor, Instance is the
		/// only way to reach a Controller.
		/// </summary>
		private static Controller instance = new Controller();

        public static Controller Instance
		{
			get
			{
				return instance;
			}
		}

		Controller()
		{

		}

		/// <summary>
		/// Follows the same path as TemplateDrawn but passes 0 for width and height, where
		/// TemplateDrawn passes the drawn size.
		/// </summary>
		public bool TemplateDropped(TypeTemplate componentInfo, ControlInstance container, System.Drawing.Point relativePoint)
		{
            TemplateDrawnCommand command = new TemplateDrawnCommand(componentInfo, container, relativePoint, 0, 0);
            bool isExecuted = command.TryExecute();
            // Only a command that reports success is recorded, so a failed drop leaves the undo
            // history untouched.
            if (isExecuted)
                UndoManager.AddCommand(command);

            return isExecuted;        
		}

        public bool TemplateDrawn(TypeTemplate componentInfo, ControlInstance container, System.Drawing.Point relativePoint, int width, int height)
        {
            TemplateDrawnCommand command = new TemplateDrawnCommand(componentInfo, container, relativePoint, width, height);
            bool isExecuted = command.TryExecute();
            if (isExecuted)
                UndoManager.AddCommand(command);

            return isExecuted;

        }
        
        public void Deselect()
		{
			SelectionBox.DeleteAll();
		}

		public bool CopyTemplates(List<MoveTransaction> transactions)
		{
            TemplatesCopiedCommand command = new TemplatesCopiedCommand(transactions);
            bool isExecuted = command.TryExecute();
            if (isExecuted)
                UndoManager.AddCommand(command);

            return isExecuted;
		}

		public bool DeleteTemplates(System.Collections.Generic.List<Template> templates)
		{
            // An empty list returns false without building a command.
            if (templates.Count != 0)
            {
                DeleteTemplateCommand command = new DeleteTemplateCommand(templates);
                bool isExecuted = command.TryExecute();
                if (isExecuted)
                    UndoManager.AddCommand(command);

                return isExecuted;
            }
            return false;
		}

		public bool MoveTemplates(List<MoveTransaction> transactions)
		{
            TemplatesMovedCommand command = new TemplatesMovedCommand(transactions);
            bool isExecuted = command.TryExecute();
            if (isExecuted)
                UndoManager.AddCommand(command);

            return isExecuted;
		}

		public bool ResizeTemplates(List<ResizeTransaction> transactions)
		{
            TemplatesResizedCommand command = new TemplatesResizedCommand(transactions);
            bool isExecuted = command.TryExecute();
            if (isExecuted)
                UndoManager.AddCommand(command);

            return isExecuted;
		}

        public void SaveAll(bool showMessage)
        {
            // Null entries are skipped, and the result of SaveFile is ignored, so Cancel for one
            // form only skips that form and the loop moves on to the next.
            foreach (var nameTemplatesPair in VisEngine.Forms)
            {
                var frm = nameTemplatesPair.Value;
                if (frm != null)
                    SaveFile(frm, showMessage);
            }
        }

        /// <summary>
        /// Returns true only when the user picks Cancel; a clean form and every other path return
        /// false.
        /// </summary>
        public bool SaveFile(VisTool.FormTemplate frm, bool showMessage)
        {
            if (!frm.IsDirty)
                return false;

            if (showMessage)
            {
                var result = System.Windows.Forms.MessageBox.Show("Want to save form: " + frm.Name + "?", "Save vis-file", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
                // Cancel returns with the form still dirty, Yes saves and clears the flag, and No
                // clears the flag without saving.
                if (result == System.Windows.Forms.DialogResult.Cancel)
                    return true;
                
                if (result == System.Windows.Forms.DialogResult.Yes)
                    Save(frm); 

                frm.IsDirty = false;
            }
            else
            {
                Save(frm);
                frm.IsDirty = false;
            }
            return false;
        }

        void Save(VisTool.FormTemplate formTemplate)
        {
            var lines = new List<string>();
            var tpls = formTemplate.Templates.ToList();
            // A FormTemplate sorts as "0" instead of by its key, which puts the form's block ahead
            // of keys sorting after "0"; e.g. Form1 (the form), b1 and a1 are written as Form1,
            // a1, b1.
            tpls.Sort((a, b) => (a.Value is VisTool.FormTemplate ? "0" : a.Key).CompareTo(b.Value is VisTool.FormTemplate ? "0" : b.Key));
            foreach (var nameTemplatePair in tpls)
            {
                this.WriteTemplate(nameTemplatePair.Value, lines);
            }

            // Changes the process working directory so the relative file name below lands in the
            // application directory.
            Directory.SetCurrentDirectory(VisEngine.ApplicationDirectory);
            File.WriteAllLines(formTemplate.Name + ".vis", lines);
        }
        /// <summary>
        /// Appends one block per template: the trimmed comment if any, a header such as "Button:
        /// OK" (type name, then the Name formula) for non-forms, the property lines, and a dashed
        /// separator.
        /// </summary>
        void WriteTemplate(VisTool.Template tpl, List<string> lines)
        {
            string name = tpl.Name;
            string compName = tpl.Info.Name;
            VisTool.TemplateProperty info;
            var nameProp = VisTool.TemplateProperty.GetTemplateProperty(tpl, "Name", out info);

            // A form's block starts with its leading comment (a form has no header line), a
            // template's with its comment and its header.
            if (!string.IsNullOrWhiteSpace(tpl.Comment))
                lines.Add(tpl.Comment.Trim());
            // A form writes no Name line at all, since WriteTemplateProperties skips Name too; its
            // name lives only in the file name chosen by Save.
            if (!(tpl is VisTool.FormTemplate))
                lines.Add(compName + ": " + nameProp.Formula);

            this.WriteTemplateProperties(tpl, lines);
        
            lines.Add("-----------------------------------");
        }

        /// <summary>
        /// Writes three groups in fixed order, each line as "Name: Formula": value properties in
        /// array order, then design properties by key, then events.
        /// </summary>
        void WriteTemplateProperties(VisTool.Template template, List<string> lines)
        {
            var categories = PropertyBoxMenu.CreateCategories(template.Info);

            foreach (VisTool.TemplateProperty valProp in template.valPropArray)
            {
                // Name already appears in the header written by WriteTemplate.
                if (valProp.Name == "Name")
                    continue;

                // Blank or whitespace formulas produce no line, and neither do read-only
                // properties below.
                if (string.IsNullOrWhiteSpace(valProp.Formula))
                {
                    continue;
                }

                if (valProp.PropInfo.VisAttribute.ReadOnly)
                {
                    continue;
                }

                string text = valProp.Name + ": " + valProp.Formula;
                lines.Add(text);
            }

            // Sorting by key makes the output independent of the collection's own order.
            var orderedDesignProperties = from v in template.DesignProperties
                                          orderby v.Key
                                          select v;

            foreach (var designPair in orderedDesignProperties)
            {
                var val = designPair.Value;
                string text = designPair.Key + ": " + val.Formula;
                lines.Add(text);
            }

            // Events only skip blank formulas; they have no Name or read-only check.
            foreach (VisTool.TemplateProperty propEvent in template.evtPropArray)
            {
                if (string.IsNullOrWhiteSpace(propEvent.Formula))
                {
                    continue;
                }
                
                string text = propEvent.Name + ": " + propEvent.Formula;
                lines.Add(text);
            }
        }

		/// <summary>
		/// The command is run but not recorded for undo, and its result is not reported.
		/// </summary>
		public void OpenFile(string file)
		{

            OpenFileCommand command = new OpenFileCommand(file);
            command.TryExecute();
		}

		/// <summary>
		/// If path itself ends in .vism (case-insensitive), only it is opened. Otherwise the first
		/// .vism file that GetFiles returns from path's folder is opened before path, e.g.
		/// Main.vism then Form1.vis. If there is no .vism file, nothing is opened.
		/// </summary>
		public void AddFolder(string path)
		{
			string folder = System.IO.Path.GetDirectoryName(path);
			string[] files = System.IO.Directory.GetFiles(folder);

            if (System.IO.Path.GetExtension(path).ToUpper().Equals(".VISM"))
            {
                OpenFile(path);
            }
            else
            {
                foreach (string one in files)
                {
                    if (System.IO.Path.GetExtension(one).ToUpper().Equals(".VISM"))
                    {
                        OpenFile(one);
                        OpenFile(path);
                        return;
                    }
                }
            }
		}
        
		/// <summary>
		/// Only a successful create is recorded for undo and refreshes the explorer; CopyFile and
		/// RenameFile follow the same pattern.
		/// </summary>
		public void CreateFile(string file)
		{
            CreateFileCommand command = new CreateFileCommand(file);
            if (command.TryExecute())
            {
                UndoManager.AddCommand(command);
                StudioBase.Explorer.UpdateExplorer();
            }
		}

		public void CopyFile(string file)
		{
            CopyFileCommand command = new CopyFileCommand(file);
            if (command.TryExecute())
            {
                UndoManager.AddCommand(command);
                StudioBase.Explorer.UpdateExplorer();
            }
		}
        
        public bool RenameFile(string file, string newNameWithExtension)
		{
            // The dialog gives bare file names, which resolve against the application folder.
            Directory.SetCurrentDirectory(VisEngine.ApplicationDirectory);
            RenameFileCommand command = new RenameFileCommand(file, newNameWithExtension);
            bool result = command.TryExecute();
            if (result)
            {
                UndoManager.AddCommand(command);
                StudioBase.Explorer.UpdateExplorer();
            }
            return result;
		}

		/// <summary>
		/// Deletes directly rather than through a command, so nothing is recorded for undo; a
		/// missing file is skipped, but the explorer is still refreshed.
		/// </summary>
		public void DeleteFile(string file)
		{
            Directory.SetCurrentDirectory(VisEngine.ApplicationDirectory);
            if (File.Exists(file))
                File.Delete(file);

            StudioBase.Explorer.UpdateExplorer();
		}

		public void EditFile(string file)
		{

		}

		public bool ChangeTemplatePropertyName(VisTool.TemplateProperty property, string newName)
		{
            // An identical name (case-sensitive) returns false before any command is built.
            if (property.Name.Equals(newName))
                return false;

            ChangePropertyNameCommand command = new ChangePropertyNameCommand(property, newName);
            bool isExecuted = command.TryExecute();
            if (isExecuted)
                UndoManager.AddCommand(command);

            return isExecuted;

        }

		/// <summary>
		/// This method does not compare oldFormula with newFormula; both go to the command, and
		/// TryExecute decides.
		/// </summary>
		public bool ChangePropertyFormula(VisTool.TemplateProperty property, string oldFormula, string newFormula)
		{
            ChangePropertyCommand command = new ChangePropertyCommand(property, oldFormula, newFormula);
            bool isExecuted = command.TryExecute();
            if (isExecuted)
                UndoManager.AddCommand(command);

            return isExecuted;

		}

        public bool ChangeTemplateType(VisTool.Template tpl, string oldFormula, string newFormula)
        {
            ChangeTemplateTypeCommand command = new ChangeTemplateTypeCommand(tpl, oldFormula, newFormula);
            bool isExecuted = command.TryExecute();
            if (isExecuted)
                UndoManager.AddCommand(command);

            return isExecuted;
        }

        /// <summary>
        /// A null propInfo adds a design property named "des" with an empty formula; otherwise the
        /// named property is added only while the template's current entry has a null Formula.
        /// </summary>
        public bool AddTemplateProperty(VisTool.Template tpl, VisTool.TemplateProperty propInfo)
        {
            ICommand command = null;
            
            if (propInfo == null)
            {
                // design prop
                command = new AddPropertyCommand(tpl, "des", "");

                bool isExecuted = command.TryExecute();
                if (isExecuted)
                    UndoManager.AddCommand(command);

                return isExecuted;

            }
            
            TemplateProperty info;
            TemplateProperty prop = TemplateProperty.GetTemplateProperty(tpl, propInfo.Name, out info);

            
            // A non-null Formula, even an empty one, counts as already set and returns false
            // without a command.
            if (prop.Formula == null)
            {
                // A missing DefaultFormula is passed as an empty string rather than null.
                string defaultFormula = propInfo.VisAttribute.DefaultFormula == null ? "" : propInfo.VisAttribute.DefaultFormula;
                command = new AddPropertyCommand(tpl, propInfo.Name, defaultFormula);

                bool isExecuted = command.TryExecute();
                if (isExecuted)
                    UndoManager.AddCommand(command);

                return isExecuted;
            }
            else
            {
                return false;
            }
        }


        public bool RemoveTemplateProperty(VisTool.Template template, string name)
		{
            RemovePropertyCommand command = new RemovePropertyCommand(template, name);
            bool isExecuted = command.TryExecute();
            if (isExecuted)
                UndoManager.AddCommand(command);

            return isExecuted;
        }


    }
}
