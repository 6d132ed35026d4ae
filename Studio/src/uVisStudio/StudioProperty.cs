/*
 * Pairs one template property with its template and the control instance it belongs to, and turns
 * the property's current value into display text. The constructor keeps the control's address, so
 * later reads look the control up again through that address. GetVisComponentValue evaluates the
 * property on that control and passes the result to CmpValue, which writes arrays as a
 * comma-separated list.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using VisTool;
using TplProperty = VisTool.TemplateProperty;
using VisComponent = VisTool.ControlInstance;
using VisPropAtt = VisTool.PropSpec;

namespace uVisStudio
{
	public class StudioProperty
	{
		public Template Template;
		public TplProperty TemplateProperty;
		public VisComponent visComponent; //component with which this property is associated
		public VisEngine.ControlAddress controlAddress; //address of the visComponent
		public VisPropAtt attr = null;

		public StudioProperty( Template template, TplProperty tplProp, VisComponent visComponent)
		{
			Template = template;
			TemplateProperty = tplProp;
			this.visComponent = visComponent;
			// With no component, the address stays null.
			if (visComponent != null) this.controlAddress = new VisEngine.ControlAddress(visComponent);
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
		}

		public virtual VisComponent GetVisComponent()
		{
			return controlAddress.GetControl();
		}
		public virtual string GetGUIType()
		{
			return Template.Info.Name; //type
		}

		public virtual string GetFormula()
		{
			if (TemplateProperty == null || TemplateProperty.Formula == null) return "";
			return TemplateProperty.Formula;
		}

		public virtual string GetVisComponentValue()
		{
			// attr starts null, so it must be assigned before this call.
			if (attr.PropType == VisPropAtt.PropertyType.Formula)
			{
				return null;
			}
			if (visComponent == null || TemplateProperty == null) return "No component selected";
			// The stored control is replaced with the one the address gives now.
			visComponent = controlAddress.GetControl();
			if (visComponent == null) return "No component selected";
			// An event formula is run only by its event; a property without formula has no value.
			dynamic value = TemplateProperty.PropertyType == ProprtyKind.EventHandler || !Template.Properties.ContainsKey(TemplateProperty.Name) ? null : visComponent.EvalProperty(visComponent, TemplateProperty.Name);
			// Each element goes through CmpValue, so an int array {1, 2, 3} becomes "1, 2, 3".
			if (value != null && value.GetType().IsArray)
			{
				//arrays
				String res;
				if (value.Length == 0)
				{
					return "Zero elements";
				}
				else
				{
					res = CmpValue(value[0]);
					for (int i = 1; i < value.Length; ++i )
					{
						res += ", " + CmpValue(value[i]);
					}
					return res;
				}
			}
			else
			{
				return CmpValue(value);
			}
		}

		string CmpValue(Object value)
		{
			try
			{
				if (value is VisComponent)
				{
					var instance = value as ControlInstance;
					// Shows the template name, the instance index and Bundle.Last minus one: index
					// 2 with Last 5 in template "Row" gives "Row[2, last=4]".
					return instance.Bundle.template.Name + "[" + instance.Index + ", last=" + (instance.Bundle.Last - 1) + "]";
				}
				else
				if (value is Bundle)
				{
					var bundle = value as Bundle;
					return "bundle[last=" + (bundle.Instances.Count - 1) + "] of " + bundle.template.Name;
				}
				else
				if (value == null) return "null";
				else
				if (value is System.DBNull) return "DBNull";
				else
				if (value is System.String && string.IsNullOrWhiteSpace(value as string)) return "\"" + value + "\"";
			}
			catch
			{
				// If any check above throws, the value falls back to null, and Convert.ToString
				// then returns an empty string.
				value = null; //erroneous objects
			}

			// Other values, including strings that are not blank, are formatted with the invariant
			// culture, so the text does not change with the machine's locale.
			return System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
