using System.Windows;
using System.Windows.Controls;
using VisTool;
using Parser = VisTool.Parser;

namespace WinStudio
{
  /// <summary>
  /// Adds no behaviour of its own and relies entirely on the base Property.
  /// </summary>
  public class ParentProperty : Property
  {
    public ParentProperty(Template template, TemplateProperty property, VisComponent instance)
      : base(template, property, instance)
    {

    }
  }
}
