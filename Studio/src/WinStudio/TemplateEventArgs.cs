/*
 * Static relay that turns a studio selection into events for listeners such as PropertyBoxManager.
 * SelectTemplate(template) may also move the designer's selection box, then raises
 * TemplateSelected. The other overloads raise InstanceSelected with the template as sender, plus
 * the instance and the grid the request came from when these are given.
 */
using System;
using System.Collections.Generic;
using VisTool;
using VisComponent = VisTool.ControlInstance;
using uVisStudio.VisPropertyBox;
using uVisStudio.VisDesigner;

namespace uVisStudio
{
    public class TemplateHandler
    {
        public static event EventHandler<TemplateEventArgs> TemplateSelected;
        public static event EventHandler<InstanceEventArgs> InstanceSelected;
        /// <summary>
        /// The old selection is cleared, and a box drawn around an instance, only when the first
        /// bundle holds one; otherwise only the event fires.
        /// </summary>
        public static void SelectTemplate(Template template)
        {
            VisComponent selectedInstance = null;
            if (template.bundles.Count > 0 && template.bundles[0] != null && template.bundles[0].Instances.Count > 0)
            {
                selectedInstance = template.bundles[0].Instances[0];
                SelectionBox.DeleteAll();
                SelectionBox.selected = new SelectionBox(selectedInstance);
            }
            TemplateSelected(template, new TemplateEventArgs(template));
        }
        /// <summary>
        /// Passes no instance, so listeners must take the template from the sender argument.
        /// </summary>
        public static void SelectTemplate(Template template, StudioGrid grid)
        {
            InstanceSelected(template, new InstanceEventArgs(null, grid));
        }
        /// <summary>
        /// Does nothing when the instance is null or has no bundle, because the template is reached
        /// through the bundle.
        /// </summary>
        public static void SelectTemplate(VisComponent instance, StudioGrid grid)
        {
            if (instance != null && instance.Bundle != null)
            {
                Template template = instance.Bundle.template;
                InstanceSelected(template, new InstanceEventArgs(instance, grid));
            }
        }
        public static void SelectTemplate(VisComponent instance)
        {
            if (instance != null && instance.Bundle != null)
            {
                Template template = instance.Bundle.template;
                InstanceSelected(template, new InstanceEventArgs(instance));
            }
        }
    }

    public sealed class TemplateEventArgs : EventArgs
    {
        public readonly Template template;

        public TemplateEventArgs(Template template) { this.template = template; }
    }
}
