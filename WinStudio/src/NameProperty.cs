/*
 * Labels a name property in the GUI with its template's component type name.
 */
using VisTool;

namespace WinStudio
{
  public class NameProperty : Property
  {
    public NameProperty(Template template, TemplateProperty property, VisComponent instance)
      : base(template, property, instance)
    {

    }
    public override string GetGUIName()
    {
      return Template.typeVisComponent.Name;
    }
  }
}
