using System.Windows;
using System.Windows.Controls;
using VisTool;
using Parser = VisTool.Parser;
using VisComponent = VisTool.ControlInstance;

namespace uVisStudio
{
  /// <summary>
  /// Adds no behaviour of its own and relies entirely on the base StudioProperty.
  /// </summary>
  public class ParentProperty : StudioProperty
  {
    public ParentProperty(Template template, TemplateProperty property, VisComponent instance)
      : base(template, property, instance)
    {

    }
  }
}
