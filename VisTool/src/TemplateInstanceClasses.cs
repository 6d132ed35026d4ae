/*
 * Defines the runtime model that links templates to the controls built from them. A Template holds
 * named TemplateProperty formulas and a list of Bundles; each Bundle groups the ControlInstances
 * made from the template under one parent instance, and each instance keeps per-property
 * InstanceProp state at the template property's IntancePropIndex. Template derives its catalogue
 * entry from typeControlInstance, and its property views use GetTemplateProperty to fill in type
 * properties that have no formula yet. DataSource compiles lazily, parent template first, and
 * deleteInstances disposes the bundles' controls. FormTemplate is the root that owns its child
 * templates by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VisTool.MapCompiler;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using VisLibrary;
namespace VisTool
{
  /// <summary>
  /// The outermost bundles have a null Parent, which ControlInstance.Canvas relies on to stop its
  /// walk to the root instance.
  /// </summary>
  public class Bundle
  {
    public List<ControlInstance> Instances;
    public Template template;
    public ControlInstance Parent;
    public object[] parameters;
    /// <summary>
    /// ControlInstance's constructor takes this as the new instance's Index, so with 3 instances
    /// the next gets 3; the instance must be added to Instances after construction for the
    /// following one to get 4.
    /// </summary>
    public int Last { get { return Instances.Count; } }
    public string SQLstring = null;
    public Bundle(int numOfInstances, Template tpl, ControlInstance Parent)
    {
      template = tpl;
      this.Parent = Parent;
      // numOfInstances only presizes the list; it starts empty.
      Instances = new List<ControlInstance>(numOfInstances);
    }
  }

  public class TemplateProperty
  {
    public string Name, Formula;
    public Expression expr;
    public Token startChain = null;
    public EventInfo PropertyEventSetter;
    public PropertyInfo PropertyGUISetter,PropertyExtendedSetter;
    public Type PropertyValueType;
    public ProprtyKind PropertyType;
    public long ErrorCount;
    public Template tpl;                // the template the property belongs to
    public PropSpec VisAttribute;       // how the studio shows a property of a type (TypeTemplate.PropertyByName)
    /// <summary>The property of the same name in the template's type, or null (designer properties).</summary>
    public TemplateProperty PropInfo { get { TemplateProperty p = null; if (tpl != null) tpl.Info.PropertyByName.TryGetValue(Name, out p); return p; } }
    /// <summary>The logged errors of this property.</summary>
    public List<Error> tokenErrors { get { return ErrorLogging.Errors.Where(e => tpl != null && e.formName == tpl.FormTpl.Name && e.templateName == tpl.Name && e.propertyName == Name).ToList(); } }
    /// <summary>
    /// -1 means no slot in the InstanceProp arrays; the designer, extended and standard Eval
    /// methods of ControlInstance return at once on a negative index.
    /// </summary>
    public int IntancePropIndex = -1;
    public TemplateProperty(string name, Type propValueType, ProprtyKind propType)
    {
      Name = name;
      PropertyValueType = propValueType;
      PropertyType = propType;
    }

    /// <summary>
    /// The template's property of that name; a property of the template's type that has no formula
    /// yet comes back unset (Formula null). info is the type's property, null for other names.
    /// </summary>
    public static TemplateProperty GetTemplateProperty(Template tpl, string name, out TemplateProperty info)
    {
      TemplateProperty p;
      tpl.Info.PropertyByName.TryGetValue(name, out info);
      // A property already in the template wins; a name unknown to the type's catalogue returns p,
      // which is null after the failed lookup.
      if (tpl.Properties.TryGetValue(name, out p) || info == null) return p;
      // The fresh property copies the type's setters but is not added to Properties, so each call
      // yields a new object whose IntancePropIndex stays -1.
      p = new TemplateProperty(info.Name, info.PropertyValueType, info.PropertyType) { tpl = tpl, PropertyGUISetter = info.PropertyGUISetter, PropertyExtendedSetter = info.PropertyExtendedSetter, PropertyEventSetter = info.PropertyEventSetter };
      // Parent is kept as ParentName, not as a formula.
      if (info.Name == "Parent") p.Formula = tpl.ParentName;
      return p;
    }
  }
  /// <summary>
  /// Visited marks evaluation in progress for cycle detection, Updated marks it done so later
  /// requests skip it, and Initialized marks a value produced at least once, which makes
  /// EvalProperty skip an Init formula afterwards.
  /// </summary>
  public class InstanceProp
  {
    public object Value;
    public TemplateProperty TplProp;
    public bool Updated;
    public bool Visited;
    public bool Initialized;
    public InstanceProp(TemplateProperty tplProp)
    {
      TplProp = tplProp;
      Value = null;
      Updated = Visited = false;
    }
  }
  public class Template
  {
    public bool Updated, DataSourceCompiled, Visited;
    /// <summary>
    /// Case-insensitive, so Left and left name the same property.
    /// </summary>
    public Dictionary<string, TemplateProperty> Properties = new Dictionary<string, TemplateProperty>(StringComparer.OrdinalIgnoreCase);
    public List<Bundle> bundles = new List<Bundle>();
    public Type typeControlInstance; // Type of dynamic control
    public string Name, Comment;
    public int IndexInParent = -1;
    public string SQLstring = null;
    public string ParentName;
    public Template ParentTemplate;
    public bool SQLchanged;
    public RecordSetExpr dataSource = null;
    public List<Template> ChildTemplates= new List<Template>();
    FormTemplate ownerForm;
    protected Template() { Updated = Visited = false; }
    public Template(string name, Type typeControlInstance, FormTemplate frmTpl)
    {
      Name = name;
      FormTpl = frmTpl;
      this.typeControlInstance = typeControlInstance;
    }

    public virtual FormTemplate FormTpl { get { return ownerForm; } set { ownerForm = value; } }
    /// <summary>The catalogue entry of the template's type; a type the catalogue does not list gets one named as TemplateAssemblyManager.WriteFile names it.</summary>
    public TypeTemplate Info
    {
      get
      {
        // The cache is matched by full type name, so changing typeControlInstance refreshes it; a
        // type ButtonInstance missing from the catalogue would get the name Button.
        if (info == null || info.Type != typeControlInstance.FullName)
          info = TemplateAssemblyManager.TypeTemplates.Find(t => t.Type == typeControlInstance.FullName) ?? new TypeTemplate(typeControlInstance.Name.Replace("Instance", ""), typeControlInstance.FullName, typeControlInstance.Assembly.GetName().Name, "", "");
        return info;
      }
    }
    TypeTemplate info;
    /// <summary>
    /// The first bundle, or null before any bundle exists.
    /// </summary>
    public Bundle RowBundle { get { return bundles.Count > 0 ? bundles[0] : null; } }
    /// <summary>The value properties (evtPropArray: the events) of the template's type in the type's order, as GetTemplateProperty gives them.</summary>
    public TemplateProperty[] valPropArray { get { return TypeProperties(false); } }
    public TemplateProperty[] evtPropArray { get { return TypeProperties(true); } }
    TemplateProperty[] TypeProperties(bool events)
    {
      TemplateProperty info;
      // Each catalogue property is split by whether its kind is EventHandler and passed through
      // GetTemplateProperty, so formula-less ones come back as unattached copies.
      return Info.PropertyByName.Values.Where(p => (p.PropertyType == ProprtyKind.EventHandler) == events).Select(p => TemplateProperty.GetTemplateProperty(this, p.Name, out info)).ToArray();
    }
    /// <summary>
    /// Built anew on each read, so adding to the returned dictionary does not change Properties.
    /// </summary>
    public Dictionary<string, TemplateProperty> DesignProperties { get { return Properties.Values.Where(p => p.PropertyType == ProprtyKind.Designer).ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase); } }
    public TemplateProperty propLeft { get { return Prop("Left"); } }
    public TemplateProperty propTop { get { return Prop("Top"); } }
    public TemplateProperty propRight { get { return Prop("Right"); } }
    public TemplateProperty propBottom { get { return Prop("Bottom"); } }
    public TemplateProperty propWidth { get { return Prop("Width"); } }
    public TemplateProperty propHeight { get { return Prop("Height"); } }
    public TemplateProperty propCanvas { get { return Prop("Canvas"); } }
    /// <summary>
    /// The out value is discarded; like GetTemplateProperty, these getters can return an unattached
    /// new property or null.
    /// </summary>
    TemplateProperty Prop(string name) { TemplateProperty info; return TemplateProperty.GetTemplateProperty(this, name, out info); }
    public virtual RecordSetExpr DataSource
    {
      get
      {
        // Compiles on first read; DataSourceCompiled then makes later reads return the cached
        // expression.
        if (!DataSourceCompiled)
          CompileDataSource();
        return dataSource;
      }
    }
    public virtual void CompileDataSource()
    {
        TemplateProperty dataSource = null;
        // The parent's data source is compiled first; a parent already Visited is compiling higher
        // up the call chain, so it is not re-entered here.
        if (ParentTemplate != null)
            if (!ParentTemplate.DataSourceCompiled)
                if (!ParentTemplate.Visited)
                {
                    ParentTemplate.CompileDataSource();
                }

        if (!DataSourceCompiled)
        {
            // Still Visited here means this template's compile is already on the call stack, so
            // the data sources form a cycle; the error is logged and LoggedException unwinds.
            if (Visited)
            {
                Parser.error("Cyclical reference in data sources", null); ;
                throw new LoggedException();
            }
            Visited = true;
            if (Properties.TryGetValue("DataSource", out dataSource))
            {
                // The parser's static path and name state is saved and restored around this
                // compile, so a compile started inside another formula's compile leaves that state
                // as it found it.
                PathInfo path = Parser.pi;
                Parser.pi = new PathInfo();
                String ptmpl = Parser.tplName;
                String ppropName = Parser.propName;
                Parser p = new Parser(this, new StringReader(dataSource.Formula), dataSource);
                // A recompiled DataSource drops its earlier errors, as the other formulas do.
                foreach (Error e in dataSource.tokenErrors) ErrorLogging.Errors.Remove(e);
                p.Formula(dataSource);
                Parser.pi = path;
                Parser.tplName = ptmpl;
                Parser.propName = ppropName;
                this.dataSource = (RecordSetExpr)dataSource.expr;
            }
            // Cleared so a later cycle check does not mistake a finished compile for one in
            // progress.
            Visited = false;
            DataSourceCompiled = true;
        }
    }
    public virtual void deleteInstances()
    {
        foreach (Bundle bundle in bundles)
        {
            foreach (ControlInstance inst in bundle.Instances)
            {
                // Shapes hold no window control, so only the reference is dropped; controls are
                // disposed.
                if (!inst.IsShape)
                {
                    Form f = inst.guiInstance.FindForm();
                    inst.guiInstance.Dispose();
                    inst.guiInstance = null;

                }
                else
                    inst.Shape = null;
                inst.childBundles = null;
            }
            bundle.Instances.Clear();
            bundle.template = null;
            bundle.Parent = null;
        }
        bundles.Clear();
    }

      /// <summary>
      /// Disposes the controls of instances first through first+count-1 but leaves them in
      /// bundle.Instances; first 2 and count 3 release indices 2, 3 and 4, and an index past the
      /// list throws.
      /// </summary>
      public virtual void deleteInstances(Bundle bundle,int first, int count)
      {
          for (int i = first; i < first + count; i++)
          {
              ControlInstance inst = bundle.Instances[i];
              if (!inst.IsShape)
              {
                  Form f = inst.guiInstance.FindForm();
                  inst.guiInstance.Dispose();
                  inst.guiInstance = null;

              }
              else
                  inst.Shape = null;
          }
      }
  }

  // Form specific template data structure
  public class FormTemplate : Template
  {
      public bool IsDirty;
    /// <summary>
    /// A form template is its own owner form, so the form and its child templates reach the same
    /// FormTemplate through FormTpl.
    /// </summary>
    public override FormTemplate FormTpl
    {
        get
        {
            return this;
        }
    }

    protected string formPath;
    protected string formDir;
    public string FormPath
    {
        get
        {
            return formPath;
        }
    }
    public string FormDir
    {
        get
        {
            return formDir;
        }
    }


    /// <summary>
    /// Counted down by FormInstance's close handler; at zero the form's templates are released.
    /// </summary>
    public int openBundles = 0;
    public Dictionary<string, Template> Templates = new Dictionary<string, Template>(StringComparer.OrdinalIgnoreCase); // Map from name to child Template

    public FormTemplate(string name, string path)
    {
      Name = name; formPath = path;
      // Removing the file name leaves the directory, so forms\Main.vis with name Main gives
      // forms\.
      formDir = path.Replace(name + ".vis", "");
      typeControlInstance = typeof(FormInstance);
      // The form registers under its own name, so Templates covers the form as well as its
      // children; FormInstance's close handler skips it when clearing bundles.
      Templates[name] = this;
    }
  }
}
