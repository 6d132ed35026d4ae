/*
 * Routes selection requests to listeners through two static events and reads template property
 * values back as text. SelectTemplate with a template may first show that template's first
 * instance in the designer's selection box, then raises TemplateSelected. The overload that takes
 * an instance raises InstanceSelected instead, passing the instance's bundle template as sender.
 * The two event-argument classes carry the chosen template or instance. Property binds a template
 * property to a component through a ControlAddress and looks the component up again each time its
 * value is read.
 */
using System;
using System.Collections.Generic;
using VisTool;

namespace WinStudio
{
    public class TemplateHandler
    {
        static public event EventHandler<TemplateEventArgs> TemplateSelected;
        static public event EventHandler<InstanceEventArgs> InstanceSelected;

        /// <summary>
        /// The selection box is updated only when the template has a first bundle holding at least
        /// one instance; otherwise only the event is raised. The template itself is passed as the
        /// sender.
        /// </summary>
        static public void SelectTemplate(VisTool.Template template)
        {
            VisComponent instance = null;

            if (template.bundles.Count > 0)
            {
                Bundle bundle = template.bundles[0];
                if (bundle != null && bundle.Instances.Count > 0)
                {
                    instance = bundle.Instances[0];
                    VisDesigner.SelectionBox box = VisDesigner.SelectionBox.Instance();
                    box.ShowInstances(new List<VisComponent>() { instance });
                }
            }

            TemplateSelected(template, new TemplateEventArgs(template));
        }
        /// <summary>
        /// Despite the shared name, this overload raises InstanceSelected rather than
        /// TemplateSelected.
        /// </summary>
        static public void SelectTemplate(VisTool.VisComponent instance)
        {
            VisTool.Template template = instance.Bundle.template;
            InstanceSelected(template, new InstanceEventArgs(instance));
        }
    }

    public sealed class TemplateEventArgs : EventArgs
    {
        public readonly Template template;
        

        public TemplateEventArgs(VisTool.Template template)
        {
            this.template = template;
        }
    }

    public sealed class InstanceEventArgs : EventArgs
    {
        public readonly VisComponent Instance;

        public InstanceEventArgs(VisTool.VisComponent instance)
        {
            Instance = instance;
        }
    }

    /// <summary>
    /// Represends a StudioGrid Proeprty
    /// </summary>
    public class Property
    {
        public VisTool.Template Template;
        public TemplateProperty TemplateProperty;
        public VisComponent VisComponent;
        /// <summary>
        /// Set only when the constructor receives a non-null component, so address-based lookups
        /// depend on that.
        /// </summary>
        protected VisEngine.ControlAddress controlAddress;


        public Property(VisTool.Template template, TemplateProperty property, VisTool.VisComponent visComponent)
        {
            Template = template;
            TemplateProperty = property;
            VisComponent = visComponent;
            if (visComponent != null) controlAddress = new VisEngine.ControlAddress(visComponent);
        }

        /// <summary>
        /// Resolves the component through the stored address each call instead of returning the
        /// VisComponent field.
        /// </summary>
        public virtual VisTool.VisComponent GetVisComponent()
        {
            return controlAddress.GetControl();
        }

        public virtual string GetKernelName()
        {
            return TemplateProperty.Name;
        }

        /// <summary>
        /// The kernel and GUI names are both the template property's Name.
        /// </summary>
        public virtual string GetGUIName()
        {
            return TemplateProperty.Name;
        }

        //returns the formula as text
        public virtual string GetFormula()
        {
            // A missing formula is reported as an empty string rather than null.
            if (TemplateProperty.Formula == null) return "";
            return TemplateProperty.Formula;
        }

        public virtual string GetVisComponentValue()
        {
            // Each guard below returns an empty string: no bound component, an address that no
            // longer resolves, an index past the end of propertyValues, an empty slot, a null
            // value or a missing expression. For example, IntancePropIndex 3 with a propertyValues
            // length of 3 gives an empty string.
            if (VisComponent == null) return string.Empty;

            // Overwrites the field with the freshly resolved control, so later reads see the
            // current component or null.
            VisComponent = controlAddress.GetControl();

            if (VisComponent == null) return string.Empty;

            if (VisComponent.propertyValues.Length <= TemplateProperty.IntancePropIndex) return string.Empty;
            int index = TemplateProperty.IntancePropIndex;
            InstanceProp instProp = VisComponent.propertyValues[index];
            if (instProp == null) return string.Empty;
            object value = instProp.Value;
            if (value == null) return string.Empty;

            if (TemplateProperty.expr == null) return string.Empty;

            // List-typed values are joined with ", ", for example a list of 1, 2 and 3 becomes "1,
            // 2, 3"; an empty list yields an empty string.
            if (TemplateProperty.expr.GetType() == typeof(ExpressionList))
            {
                dynamic list = value;
                if (list.Count == 0) return string.Empty;
                string ret = list[0].ToString();
                for (int j = 1; j < list.Count; j++)
                {
                    ret += ", " + list[j].ToString();
                }
                return ret;
            }
            else return value.ToString();
        }
    }
}
