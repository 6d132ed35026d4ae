/*
 * Shows a data-source property as its template's record-set row count plus the SQL string, or "Not
 * a query: " plus the SQL when there is no record set.
 */
using System;

using VisTool;

namespace WinStudio
{
  public class DatasourceProperty : Property
  {
    public DatasourceProperty(Template template, TemplateProperty property, VisComponent instance) : base(template, property, instance)
    {
    }

    public override string GetVisComponentValue()
    {
      if (VisComponent == null)
        return String.Empty;

      VisComponent = controlAddress.GetControl();

      if (Template.ParentTemplate == null && VisComponent == null)
      {
        return null;
      }

      // A top-level template takes its SQL from the component's bundle; a nested template uses its
      // own.
      string sqlstring = Template.ParentTemplate == null ? VisComponent.Bundle.SQLstring : Template.SQLstring;

      if (Template.DataSource == null || Template.DataSource.RecordSet == null)
        return "Not a query: " + sqlstring;

      long cnt = Template.DataSource.RecordSet.Rows.Count;
      // For example, 1 gives "1 row: " and 3 gives "3 rows: ".
      string rtn = cnt.ToString() + (cnt == 1 ? " row: " : " rows: ")
               + sqlstring;
      return rtn;
    }
  }
}
