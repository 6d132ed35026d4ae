/*
 * Central entry point through which the designer, explorer and dialogs change forms and files.
 * Most edits build a command, register it with UndoManager and only then run it through
 * TryExecute, so a failing command clears the whole undo and redo history, including the command
 * just added. Opening and deleting a file bypass the history. Saving writes each form template as
 * a text .vis file in the application directory: one header line per template, then its property
 * lines, then a dashed separator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using VisTool;
using WinStudio.VisDesigner;
using WinStudio.VisPropertyBox;

namespace WinStudio {
  public class Controller {
    /// <summary>
    /// Created eagerly; the private constructor stops other code from making a second instance.
    /// </summary>
    private static Controller instance = new Controller();

    public static Controller Instance
    {
      get
      {
        return instance;
      }
    }

    public List<PropertyGridLine> listSelectedProperties = new List<PropertyGridLine>();

    public bool isSomeCopyProperties = false;

    private Controller() { }

    /// <summary>
    /// Adds an undoable resize only when width or height actually changed and the studio is in
    /// design mode. The parameter named instance is the resized form, not the static field.
    /// </summary>
    public void FormTemplateResized(VisForm instance, System.Drawing.Rectangle beforeSize, System.Drawing.Rectangle newSize) {
      if(
      beforeSize.Height == newSize.Height && beforeSize.Width == newSize.Width)
        return;
      if(!Utility.IsDesignMode())
        return;
      var cmd = new FormResizedCommand(instance, beforeSize, newSize);
      UndoManager.AddCommand(cmd);
      cmd.TryExecute();
    }

    public void TemplateDropped(ComponentInfo componentInfo, ContainerComponent container, System.Drawing.Point point) {
      var cmd = new TemplateDrawnCommand(componentInfo, container, point, 0, 0);
      UndoManager.AddCommand(cmd);
      cmd.TryExecute();
    }

    public void ControlTemplateDrawn(ComponentInfo componentInfo, ContainerComponent container, System.Drawing.Point relativePoint,
                                                  int width, int height) {
      var cmd = new TemplateDrawnCommand(componentInfo, container, relativePoint, width, height);
      UndoManager.AddCommand(cmd);
      cmd.TryExecute();
    }

    public void Deselect() {
      var selectionBox = SelectionBox.Instance();
      selectionBox.Reset();
    }

    public void CopyTemplate(Template template) {
      var cmd = new CopyTemplate(template);
      UndoManager.AddCommand(cmd);
      cmd.TryExecute();
    }

    public void DeleteTemplates(List<Template> templates) {
      // An empty list returns before any command exists, so no empty step lands in the undo
      // history.
      if(templates.Count == 0) return;
      var cmd = new DeleteTemplateCommand(templates);
      UndoManager.AddCommand(cmd);
      cmd.TryExecute();

    }

    /*// <summary>Der bliver flyttet rundt på alle templates</summary>*/
    public void MoveTemplates(List<MoveTransaction> transactions) {
      var cmd = new TemplatesMovedCommand(transactions);
      UndoManager.AddCommand(cmd);
      cmd.TryExecute();
    }

    public void ResizeTemplates(List<ResizeTransaction> transactions) {
      var cmd = new TemplatesResizedCommand(transactions);
      UndoManager.AddCommand(cmd);
      cmd.TryExecute();
    }
    public void SaveAll(bool showMessage) {
      // SaveFile's cancel result is not checked, so cancelling one prompt just moves on to the
      // next form.
      foreach(var p in VisEngine.Forms)    {
        var file = VisEngine.GetFormTemplate(p.Key, -1);
        if(file != null)
          SaveFile(file, showMessage);
      }
    }

    /*/// <returns>Returns true if the dialog is canceled, false otherwise</returns>*/
    public bool SaveFile(FormTemplate frm, bool showMessage) {
      if(!frm.IsDirty) return false;

      if(showMessage) {
        var result = MessageBox.Show("Want to save form: " + frm.Name + "?", "Save vis-file", MessageBoxButtons.YesNoCancel);
        if(result == System.Windows.Forms.DialogResult.Cancel)
          return true;
        if(result == System.Windows.Forms.DialogResult.Yes)
          this.Save(frm);
        frm.IsDirty = false;
      } else {
        this.Save(frm);
        frm.IsDirty = false;
      }
      return false;
    }

    private void Save(FormTemplate formTemplate) {
      var lines = new List<String>();

      foreach(var template in formTemplate.Templates)
        this.WriteTemplate(template.Value, lines);

      // WriteAllLines gets a relative name, so the process-wide current directory is set to the
      // application directory first.
      Directory.SetCurrentDirectory(VisEngine.ApplicationDirectory);
      File.WriteAllLines(formTemplate.Name + ".vis", lines);
    }

    /// <summary>
    /// A form template's header is the trimmed space field of the first token in its name
    /// property's chain, written only when that chain has a second token. Other templates get
    /// 'Type: Name', e.g. a Button named ok yields 'Button: ok'.
    /// </summary>
    private void WriteTemplate(Template tpl, List<String> lines) {
      var name = tpl.Name;
      var type = tpl.Info.Type.Name;

      if(tpl is FormTemplate) {
        var prop = tpl.Properties["name"];
        var token = prop.startChain;

        if(token != null && token.next != null) {
          var cmp = token.space;
          lines.Add(cmp.Trim());
        }

      } else {
        lines.Add(type + ": " + name);
      }

      WriteTemplateProperties(tpl, lines);
      lines.Add("-----------------------------------");
    }

    /// <summary>
    /// Writes 'key: formula' lines. The name property is skipped case-insensitively, since the
    /// header already stands for it. A blank formula is skipped unless the property is a design
    /// property, which is still written as 'key: '.
    /// </summary>
    private void WriteTemplateProperties(Template template, List<String> lines) {
      foreach(var p in template.Properties) {
        var name = p.Key;
        if(name.ToLower() == "name")
          continue;
        var prop = p.Value;

        if(String.IsNullOrWhiteSpace(prop.Formula) && prop.PropKind != PropertyKind.Design)
          continue;
        
        var s = name + ": " + prop.Formula;
        lines.Add(s);
      }
    }
    public void OpenFile(string file) {
      var cmd = new OpenFileCommand(file);
      cmd.TryExecute(); // no undo - ignored
    }

    /// <summary>
    /// A .vism path is opened directly. Any other path is opened only after the first .vism file in
    /// the same directory, e.g. Main.vis next to App.vism opens App.vism, then Main.vis. Without a
    /// .vism file nothing opens. Extensions compare case-insensitively.
    /// </summary>
    public void AddFolder(string path) {
      var directory = Path.GetDirectoryName(path);
      var files = Directory.GetFiles(directory);

      //Hvis man har klikket på en .vism filen
      if(Path.GetExtension(path).ToUpper().Equals(".VISM"))
        OpenFile(path);
      else    {
        foreach(var f in files)        {
          if(Path.GetExtension(f).ToUpper().Equals(".VISM")) {
            OpenFile(f);
            OpenFile(path);
            break;
          }
        }
      }
    }

    public void CreateFile(string file) {
      var cmd = new CreateFileCommand(file);
      UndoManager.AddCommand(cmd);
      cmd.TryExecute();
    }

    public void CopyFile(string file) {
      var cmd = new CopyFileCommand(file);
      UndoManager.AddCommand(cmd);
      cmd.TryExecute();
    }

    public void RenameFile(string file, string newNameWithExtension) {
      var cmd = new RenameFileCommand(file, newNameWithExtension);
      UndoManager.AddCommand(cmd);
      cmd.TryExecute();
    }

    public void DeleteFile(string file) {
      // No undo step. The relative name resolves against the application directory, a missing file
      // is ignored, and SystemItems is refreshed either way.
      Directory.SetCurrentDirectory(VisEngine.ApplicationDirectory);
      if(File.Exists(file)) {
        File.Delete(file);
      }
      SystemItems.Refresh();
    }

    public void EditFile(string file) { }

    public void ChangeTemplatePropertyName(TemplateProperty property, string newName) {
      if(property.Name.Equals(newName))
        return;
      var cmd = new ChangePropertyNameCommand(property, newName);
      UndoManager.AddCommand(cmd);
      cmd.TryExecute();
    }

    public void ChangePropertyFormula(TemplateProperty property, string oldFormula, string newFormula) {
      var cmd = new ChangePropertyCommand(property, oldFormula, newFormula);
      UndoManager.AddCommand(cmd);
      cmd.TryExecute();
    }

    public void ChangeTemplateType(Template tpl, string oldFormula, string newFormula) {
      var cmd = new ChangeTemplateTypeCommand(tpl, oldFormula, newFormula);
      UndoManager.AddCommand(cmd);
      cmd.TryExecute();
    }

    public void AddTemplateProperty(Template template, PropInfo propInfo) {
      ICommand cmd;
      // Without PropInfo a DesignProp with an empty formula is added. Otherwise the attribute's
      // default is used, or an empty formula when there is no default or the property is
      // read-only.
      if(propInfo == null) {
        cmd = new AddPropertyCommand(template, "DesignProp", "");
      }
      else {
        var defaultFormula = propInfo.VisAttribute.DefaultFormula == null || propInfo.VisAttribute.ReadOnly ? 
          "" : propInfo.VisAttribute.DefaultFormula.ToString();
        cmd = new AddPropertyCommand(template, propInfo.Name, defaultFormula);
      }
 

      UndoManager.AddCommand(cmd);
      cmd.TryExecute();
    }

    public void CopyPasteTemplateProperty(Template template, TemplateProperty property) {
      var cmd = new CopyPasteTemplateProperty(template, property);
      UndoManager.AddCommand(cmd);
      cmd.TryExecute();
    }

    public void RemoveTemplateProperty(Template template, string name) {
      var cmd = new RemovePropertyCommand(template, name);
      UndoManager.AddCommand(cmd);
      cmd.TryExecute();
    }
  }
}
