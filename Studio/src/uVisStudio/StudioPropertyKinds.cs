/*
 * Studio property kinds that supply the text shown as a template's current value. For rows this is
 * a row count followed by the SQL text; for name and type it is an empty string.
 */
using VisTool;
using TplProperty = VisTool.TemplateProperty;
using VisComponent = VisTool.ControlInstance;

namespace uVisStudio
    {
	public class RowsProperty : StudioProperty
	{
		public RowsProperty(Template template, TplProperty property, VisComponent instance) : base(template, property, instance) { }
		public override string GetVisComponentValue()
        {
			string text = Template.SQLstring;
			// Without a data source or record set, the SQL text is shown as not a query.
			if (Template.dataSource == null || Template.dataSource.RecordSet == null)
				return "Not a query: " + text;
			else
            {
				long count = Template.dataSource.RecordSet.Rows.Count;
				// For example, a count of 1 gives "1 row: " and a count of 3 gives "3 rows: ",
				// each followed by the SQL text.
				return count.ToString() + (count == 1 ? " row: " : " rows: ") + text;
			}
			
		}

		
	}

	public class NameProperty : StudioProperty
	{
		public NameProperty(Template template, TplProperty property, VisComponent instance) : base(template, property, instance) { }
		public override string GetVisComponentValue()
		{
			return "";
		}


	}

	public class TypeProperty : StudioProperty
	{
		public TypeProperty(Template template, TplProperty property, VisComponent instance) : base(template, property, instance) { }

		public override string GetVisComponentValue()
		{
			return "";
		}
	}
}
