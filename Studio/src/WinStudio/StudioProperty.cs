/*
 * Wraps one template property together with the component it belongs to and renders that
 * property's formula and current value as display text. The constructor stores a ControlAddress
 * for the component, and each value read resolves the component again through that address before
 * fetching the property by its template name.
 */
using System;
using System.Data;
using VisTool;

namespace WinStudio
{
    public class StudioProperty
    {
        public Template Template;
        public TemplateProperty TemplateProperty;
        public VisPropAtt attr;
        public VisComponent visComponent;
        public VisEngine.ControlAddress controlAddress;
        public StudioProperty(Template template, TemplateProperty tplProp, VisComponent visComponent)
        {
            Template = template;
            TemplateProperty = tplProp;
            this.visComponent = visComponent;
            if (visComponent != null)
            {
                // The address is left null when no component is passed.
                controlAddress = new VisEngine.ControlAddress(visComponent);
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
        }

        public virtual VisComponent GetVisComponent()
        {
            return controlAddress.GetControl();
        }

        public virtual string GetKernelName()
        {
            return TemplateProperty.Name;

        }
        public virtual string GetGUIType()
        {
            return Template.Info.Type.Name;
        }

        public virtual string GetFormula()
        {
            // A missing template property or formula yields an empty string rather than null.
            if (TemplateProperty == null || TemplateProperty.Formula == null)
            {
                return "";
            }
            else
            {
                return TemplateProperty.Formula;
            }
        }

        public virtual string GetVisComponentValue()
        {
            if (visComponent == null || TemplateProperty == null)
            {
                return "No component selected";
            }

            // Replaces the stored component with the one the address resolves to now; a null
            // result reports no selection.
            visComponent = controlAddress.GetControl();

            if (visComponent == null)
            {
                return "No component selected";
            }
            else
            {
                dynamic obj;
                try
                {
                    obj = VisEngine.GetValue(visComponent, TemplateProperty.Name);
                    // A generic value with at least one item is treated as a list and joined with
                    // ", " using codeCulture, e.g. items 1, 2, 3 give "1, 2, 3"; an empty generic
                    // value falls through to the plain conversion below.
                    if (obj != null && obj.GetType().IsGenericType && obj.Count > 0)
                    {
                        string val = Convert.ToString(obj[0], VisEngine.codeCulture);

                        for (int i = 1; i < obj.Count; i++)
                        {
                            val += ", " + Convert.ToString(obj[i], VisEngine.codeCulture);
                        }
                        return val;
                    }
                }
                catch 
                {
                    // Any exception while reading or formatting the value gives an empty string.
                    obj = null;
                }
                return obj == null ? "" : Convert.ToString(obj, VisEngine.codeCulture);
            }
        }
    }
}
