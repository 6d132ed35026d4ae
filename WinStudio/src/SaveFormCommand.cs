/*
 * Writes a dirty form and all its nested templates to ApplicationDirectory\\<form name>.vis,
 * asking first when showMessage is set. Save flattens the template tree with each parent before
 * its children. For each template it writes a "Type: Name" header (none for the form itself), one
 * "key: formula" line per property except name, and a dashed separator. After a save, the form
 * registered under the same name in VisEngine.Forms is marked clean. Undo does nothing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using VisTool;

namespace WinStudio {
    public class SaveFormCommand : ICommand {
        private FormTemplate form;
        private bool showMessage;
        public SaveFormCommand(FormTemplate form, bool showMessage) {
            this.form = form;
            this.showMessage = showMessage;
        }
        public void Execute() {
            // Clean forms return at once, with no prompt and no write.
            if (!form.IsDirty) {
                return;
            }
            if (showMessage) {
                // Answering No leaves the form dirty and unsaved.
                if (MessageBox.Show("Want to save form: " + form.Name + "?", "Save file", MessageBoxButtons.YesNo) == DialogResult.Yes) {
                    Save(form);
                    if (VisEngine.Forms.ContainsKey(form.Name)) {
                        // The flag is cleared on the entry found by name in VisEngine.Forms, not
                        // on this.form directly.
                        VisEngine.Forms[form.Name].IsDirty = false;                        
                    }
                }
            } else {
                Save(form);
                if (VisEngine.Forms.ContainsKey(form.Name)) {
                    VisEngine.Forms[form.Name].IsDirty = false;
                }
            }
        }
        public void Undo() {
            ;
        }
        private void Save(FormTemplate formTemplate) {
            List<string> lines = new List<string>();

            List<Template> templates = new List<Template>();
            this.ReadTemplate(formTemplate, templates);
            foreach (Template template in templates) {
                this.WriteTemplate(template, lines);
            }
            File.WriteAllLines(VisEngine.ApplicationDirectory + "\\" + formTemplate.Name + ".vis", lines);
        }
        private void ReadTemplate(Template template, List<Template> templates) {
            // Pre-order walk: a form with children A and B, where A has child A1, gives form, A,
            // A1, B.
            templates.Add(template);
            foreach (Template child in template.ChildTemplates) {
                ReadTemplate(child, templates);
            }
        }
        private void WriteTemplate(Template template, List<string> lines) {
            string name = template.Name;
            string type = template.typeVisComponent.Name;
            // The form has no header; the file name carries its name.
            if (!(template is FormTemplate)) {
                lines.Add(type + ": " + name);
            }
            this.WriteTemplateProperties(template, lines);
            lines.Add("-----------------------------------");
        }
        private void WriteTemplateProperties(Template template, List<string> lines) {
            foreach (var pair in template.Properties) {
                string key = pair.Key;
                TemplateProperty templateProperty = pair.Value;
                // A key "Left" with formula "10" becomes the line "Left: 10".
                string templateString = key + ": " + templateProperty.Formula;
                // The name property is skipped in any letter case, because the header line already
                // carries it.
                if (!key.ToLower().Equals("name")) {
                    lines.Add(templateString);
                }
            }
        }
    }
}
