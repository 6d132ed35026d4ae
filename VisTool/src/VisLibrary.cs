#pragma warning disable 1591

#region Using directives
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using VisLibrary;
using System.Data;
using System.Linq;
using System.Diagnostics;
using System.Xml.Linq;

#endregion
namespace VisTool
{
 public class VisEngine
  {
	private static  int count1;
	private static  int count2;
	private static  int count3;
	public static bool isDesignMode = false;

	public static Token curExprToken;
	public static Template curTemplate;
	public static TemplateProperty curTplProp;
	public static ControlInstance leftPath;

	#region Form initialization
	public static readonly string CurrentDirectory = Directory.GetCurrentDirectory();
	/// <summary>The folder of the open map, where its forms are; "" before a map is open.</summary>
	public static string ApplicationDirectory { get { return Maps.Hotmap == null ? "" : Maps.Hotmap.GetMapFileDirectory(); } }
	/// <summary>The open map's file name without its extension.</summary>
	public static string MapFile { get { return Path.GetFileNameWithoutExtension(Maps.Hotmap.GetMapFilePath()); } }
	/// <summary>When set, FormRefresh compiles but does not rebuild or show the instances.</summary>
	public static bool CompileOnly;
	/// <summary>When set, each query reads at most MaxRows rows.</summary>
	public static bool LimitedRows;
	public static int MaxRows = 100;
	/// <summary>Days the simulated time moves on at each MasterRefresh when simulatedUpdate is set.</summary>
	public static double simulatedTimeIncrement;
	public static bool simulatedUpdate;
	/// <summary>Whether the open map runs on a simulated time (its TimeMode); without a map, no. Switched on, it runs from the simulated time set last, or from the time it was switched at.</summary>
	public static bool simulatedTime
	{
		get { return Maps.Hotmap != null && Maps.Hotmap.TimeMode.Trim().StartsWith("simulated"); }
		set { if (Maps.Hotmap == null) return; if (Maps.Hotmap.SimulatedTime == null) Maps.Hotmap.SimulatedTime = SystemMethods.Now().ToString(); Maps.Hotmap.TimeMode = value ? "simulated" : "real"; }
	}
	/// <summary>The time the time functions give; set, it becomes the open map's simulated time.</summary>
	public static DateTime simulatedDateTime
	{
		get { return SystemMethods.Now(); }
		set { if (Maps.Hotmap == null) return; Maps.Hotmap.SimulatedTime = value.ToString(); if (simulatedTime) Maps.Hotmap.TimeMode = "simulated"; }
	}
	/// <summary>How a click on a form is taken: as use (viewmode) or as design, always (designmode), with Ctrl (editmode) or with Alt (contextmode).</summary>
	public enum interactionMode { viewmode, designmode, editmode, contextmode }
	/// <summary>Kept in the open map's InteractionMode; viewmode while no map is open or it names no mode.</summary>
	public static interactionMode InteractionMode
	{
		get { interactionMode mode; return Maps.Hotmap != null && Enum.TryParse(Maps.Hotmap.InteractionMode, true, out mode) ? mode : interactionMode.viewmode; }
		set { if (Maps.Hotmap != null) Maps.Hotmap.InteractionMode = value.ToString(); }
	}
	public static Dictionary<string, FormTemplate> Forms = new Dictionary<string, FormTemplate>(StringComparer.OrdinalIgnoreCase);
	public static Dictionary<string, Template> curTemplatesDict = new Dictionary<string, Template>(StringComparer.OrdinalIgnoreCase);
	public static event EventHandler<DesignModeEventArgs> ShowForm;
	public static bool isShowTemplateOnly = false;
	#endregion Form initialization

	#region Code and runtime generation

	////////////////////////////////////////////////////////
	//  Code and runtime generation
	////////////////////////////////////////////////////////

	/// <summary>
	/// Compile the .cs file next to the .vis file into a .dll,
	/// using the references listed in the .csproj file next to it.
	/// </summary>
	public static bool CompileUserCode(string visFilePath)
	{
		// Only the extension is changed, so "C:\a\Form1.vis" gives "C:\a\Form1.cs" and
		// "C:\a\Form1.csproj".
		string csFilePath = Path.ChangeExtension(visFilePath, ".cs");
		string csprojPath = Path.ChangeExtension(visFilePath, ".csproj");
		// The text between the last backslash and the last dot, so "C:\a\Form1.vis" gives "Form1".
		// It also names the output dll.
		string nameSpace = visFilePath.Substring(visFilePath.LastIndexOf("\\") + 1, (visFilePath.LastIndexOf(".") - visFilePath.LastIndexOf("\\") - 1));

		// A form with no .cs or no .csproj file has no user code to build, so this counts as
		// success.
		if (!File.Exists(csFilePath) || !File.Exists(csprojPath)) return true;
		CodeDomProvider provider = new Microsoft.CSharp.CSharpCodeProvider();
		CompilerParameters compPars = new CompilerParameters();
		XElement root = XElement.Load(csprojPath);

		// Element names are matched on their local name and upper-cased, so the project's XML
		// namespace and casing do not matter.
		IEnumerable<XElement> references = from p in root.Descendants() where p.Name.LocalName.ToUpperInvariant() == "ITEMGROUP" select p;
		foreach (XElement element in references)
		{
			IEnumerable<XElement> items = from p in element.Descendants() where p.Name.LocalName.ToUpperInvariant() == "REFERENCE" select p;
			XElement HintPath = null;
			string refName = "";

			foreach (XElement item in items)
			{
				// A HintPath is preferred, because it points at a concrete file. Otherwise the
				// Include attribute names the assembly.
				HintPath = item.Descendants().FirstOrDefault(p => p.Name.LocalName.ToUpperInvariant() == "HINTPATH");
				if (HintPath != null)
					refName = HintPath.Value;
				else
					refName = item.Attribute("Include").Value;
				// This appends the extension when it is absent, so "System.Data" becomes
				// "System.Data.dll".
				refName = refName.Contains(".dll") ? refName : refName + ".dll";
				// Any VisLibrary reference is redirected to the copy beside the running
				// application, whatever path the project gives.
				if (refName.ToUpperInvariant().Contains("VISLIBRARY.DLL"))
					compPars.ReferencedAssemblies.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VisLibrary.dll"));
				else
					compPars.ReferencedAssemblies.Add(refName);
			}
		}

		compPars.GenerateExecutable = false;
		FileInfo fileInfo = new FileInfo(visFilePath);

		// The dll is written next to the .vis file, as "<nameSpace>.dll".
		compPars.OutputAssembly = fileInfo.Directory + "\\" + nameSpace + ".dll";

		compPars.GenerateInMemory = false;
		compPars.TreatWarningsAsErrors = false;
		CompilerResults res = provider.CompileAssemblyFromFile(compPars, csFilePath);
		// CodeDom puts warnings in Errors too; only errors make this method return false.
		if (res.Errors.Count > 0)
		{
			Debug.Print("Errors building {0} into {1}", csFilePath, res.PathToAssembly);
			foreach (CompilerError ce in res.Errors)
				Debug.Print("  {0}", ce.ToString());
		}
		// Return value of True signals success
		return res.Errors.HasErrors ? false : true;
	}

	/// <summary>
	/// Open all templates in a frame and compile the code in all event handlers.
	/// </summary>
	public static void CompileTemplates(FormTemplate frm)
	{
		CompileProperties(frm);
	}

	public static void CompileProperties(Template tpl)
	{
		// The DataSource is compiled here too, as a template whose other formulas name no field
		// would otherwise never compile it.
		if (!tpl.DataSourceCompiled) tpl.CompileDataSource();
		foreach (KeyValuePair<string, TemplateProperty> item in tpl.Properties)
		{
			TemplateProperty TplProp;
			TplProp = item.Value;
			// Standard properties have no formula to compile here.
			if (TplProp.PropertyType == ProprtyKind.Standard) continue;
			// A recompiled formula drops its earlier errors; errors found while reading the file stay.
			foreach (Error e in TplProp.tokenErrors) ErrorLogging.Errors.Remove(e);

			Parser parser = new Parser(tpl, new StringReader(TplProp.Formula), TplProp);
			parser.Formula(TplProp);
		}
		List<Template> childTmpls = tpl.ChildTemplates;
		// This recurses depth-first through ChildTemplates, so CreateParentTree must have filled
		// them first.
		foreach (Template childTmpl in childTmpls) CompileProperties(childTmpl);
	}


	private static void CalculateProperties(Template tpl, ControlInstance inst, Parser.RuntimeState runtime)
	{
		// The setter methods are looked up by name on the control-instance type on every call. A
		// missing one is null, and invoking it lands in the catch below.
		Dictionary<string, TemplateProperty>.Enumerator numer = tpl.Properties.GetEnumerator();
		MethodInfo methGUI = tpl.typeControlInstance.GetMethod("EvalAndSetGuiProperty", BindingFlags.Public | BindingFlags.Instance);
		MethodInfo methDesigner = tpl.typeControlInstance.GetMethod("EvalAndSetDesignerProperty", BindingFlags.Public | BindingFlags.Instance);
		MethodInfo methExtended = tpl.typeControlInstance.GetMethod("EvalAndSetExtendedProperty", BindingFlags.Public | BindingFlags.Instance);
		MethodInfo methStandard = tpl.typeControlInstance.GetMethod("EvalAndSetStandardProperty", BindingFlags.Public | BindingFlags.Instance);
		MethodInfo methEventHandler = tpl.typeControlInstance.GetMethod("EvalAndSetEventHandlerProperty", BindingFlags.Public | BindingFlags.Instance);

		TemplateProperty curTemplProp = null;
		while (numer.MoveNext())
		{
			try
			{
				if (numer.Current.Value.expr != null)
				{
					// The static curTplProp lets code running inside the invoked setter see which
					// property is being evaluated.
					curTemplProp = VisEngine.curTplProp = numer.Current.Value;
					switch (numer.Current.Value.PropertyType)
					{
						case ProprtyKind.GUI:
							// GUI and Extended properties pass their reflected setter. The other
							// kinds pass the property's key.
							methGUI.Invoke(inst, new object[] { inst, tpl, curTemplProp.PropertyGUISetter, numer.Current.Value.IntancePropIndex });
							break;
						case ProprtyKind.Designer:
							methDesigner.Invoke(inst, new object[] { inst, tpl, numer.Current.Key, numer.Current.Value.IntancePropIndex });
							break;
						case ProprtyKind.Extended:
							methExtended.Invoke(inst, new object[] { inst, tpl, curTemplProp.PropertyExtendedSetter, numer.Current.Value.IntancePropIndex });
							break;
						case ProprtyKind.Standard:
							methStandard.Invoke(inst, new object[] { inst, tpl, numer.Current.Key, numer.Current.Value.IntancePropIndex });
							break;
						case ProprtyKind.EventHandler:
							methEventHandler.Invoke(inst, new object[] { inst, tpl, numer.Current.Key, numer.Current.Value.IntancePropIndex });
							break;
					}
				}
			}
			catch(Exception ex)
			{
				ErrorLogging.Log(ErrorMode.RunTime, Priority.Error, tpl.FormTpl.Name, tpl.Name, curTemplProp.Name, "Cannot set the property: " +ex.Message);
			}
		}
	}

	/// <summary>
	/// Open one form (given by name). Make the tree.
	/// </summary>
	public static FormTemplate LoadForm(string frmName)
	{
		if (Maps.Hotmap == null) return null;
		FormTemplate frm;

		// Forms are cached by name, ignoring case, so a second load returns the same object
		// without reparsing.
		if (!VisEngine.Forms.TryGetValue(frmName, out frm))
		{
			string visFile = Maps.Hotmap.GetMapFileDirectory() + @"\" + frmName + ".vis";
			// The form's own .cs is built into its .dll first, so CS.x() formulas can bind to it.
			VisEngine.CompileUserCode(visFile);
			frm = Parser.OpenVisFile(visFile);
			if (frm == null) return null;
			frm.IsDirty = false;
			VisEngine.Forms.Add(frmName, frm);
			// The parent tree must exist before compiling, because CompileProperties walks
			// ChildTemplates.
			VisEngine.CreateParentTree(frm);
			VisEngine.CompileTemplates(frm);
		}
		return frm;
	}

	/// <summary>
	/// Load one form (given by name) and open it in a new bundle.
	/// Create its instances and show it.
	/// </summary>
	public static FormTemplate OpenForm(string frmName, object[] frmParams, out int bundleID)
	{
		bundleID = -1;
		count1 = 0;
		FormTemplate frm = LoadForm(frmName);
		if (frm == null) return null;

		Bundle bundle = new Bundle(0, frm, null);
		bundle.parameters = frmParams;

		// Only the first slot is examined. An empty slot is reused, and an occupied one makes the
		// open fail.
		for(int i=0; i<frm.bundles.Count; i++)
		{
			if(frm.bundles[i] == null)
			{
				frm.bundles[i] = bundle;
				bundleID = i;
				break;
			}
			else
			{
				MessageBox.Show("Trying to open the form twice. \nNot supported yet.");
				return null;
			}
		} 
		// No slot was taken, meaning the list was empty, so the bundle is appended.
		if (bundleID < 0)
		{
			bundleID = frm.bundles.Count;
			frm.bundles.Add(bundle);
		}
		frm.openBundles++;

		// Updated and Visited flags must be cleared first, or CreateInstances returns early for
		// templates built in an earlier pass.
		VisEngine.ResetUpdated(frm);
		VisEngine.CreateInstanceTree(frm, Parser.RuntimeState.ValueChange);
		VisEngine.Show(frm);

		return frm;
	}

	/// <summary>
	/// Delete the entire template structure (and datastructure) except for forms.
	/// Open one form. Make the tree.
	/// Open the Template datasources
	/// </summary>
	public static void FormRefresh(FormTemplate frmTpl, Parser.RuntimeState runtime)
	{
		{
			count1 = 0;

			// RuntimeState is ordered, so a higher state also does the work of the lower ones.
			// TreeChange rebuilds the tree, and TreeChange or FormulaChange recompiles the
			// formulas.
			if (runtime >= Parser.RuntimeState.TreeChange) VisEngine.ResetTemplates(frmTpl);
			if (runtime >= Parser.RuntimeState.TreeChange) VisEngine.CreateParentTree(frmTpl);
			if (runtime >= Parser.RuntimeState.FormulaChange) VisEngine.CompileTemplates(frmTpl);
			// Instances are rebuilt and shown only for forms with an open bundle.
			if (frmTpl.openBundles > 0 && !CompileOnly)
			{
				VisEngine.ResetUpdated(frmTpl);
				VisEngine.CreateInstanceTree(frmTpl, runtime);
				VisEngine.Show(frmTpl);
			}
		}
	}

	public static void MasterRefresh(Parser.RuntimeState runtime)
	{
		count1 = 0;
		if (simulatedUpdate && simulatedTime) simulatedDateTime = simulatedDateTime.AddDays(simulatedTimeIncrement);
		foreach (KeyValuePair<string, FormTemplate> pair in VisEngine.Forms)
		{
			FormTemplate frmTpl = pair.Value;
			FormRefresh(frmTpl, runtime);
		}
	}

	public static void ResetTemplates(FormTemplate frm)
	{
		foreach (KeyValuePair<string, Template> item in frm.Templates)
		{
			Template tpl;
			tpl = item.Value;
			// The form template keeps its own instances, drops only their child bundles and fits
			// their value slots to its properties now. All other templates lose their instances.
			if (tpl == frm)
			{
				foreach (Bundle iBundle in frm.bundles)
				if (iBundle != null)
				{
					foreach (ControlInstance iInstance in iBundle.Instances)
					{
						iInstance.childBundles = null;
						iInstance.UpdatePropertySlots();
					}
				}
			}
			else
				tpl.deleteInstances();
			tpl.ParentTemplate = null;
			tpl.Updated = tpl.Visited = false;
			tpl.DataSourceCompiled = false;
			tpl.dataSource = null;
			tpl.SQLstring = null;
			tpl.ChildTemplates.Clear();
			tpl.IndexInParent = -1;
		}
		// Relations are cleared before tables so that no table is still held by a relation when it
		// is removed.
		Maps.Hotmap.DataSet.Relations.Clear();
		Maps.Hotmap.DataSet.Tables.Clear();
	}

	public static void CreateParentTree(FormTemplate frm)
	{
		foreach (KeyValuePair<string, Template> item in frm.Templates)
		{
			Template tpl;
			tpl = item.Value;
			// This walks up the ancestor chain, setting each parent as it goes. A template with no
			// ParentName, or an unknown one, keeps the form as its parent. Templates already given
			// a parent stop the walk.
			while(tpl.ParentTemplate == null)
			{
				if (tpl == frm) break;

				tpl.ParentTemplate = frm;
				Template parentTemplate;
				if (tpl.ParentName == null) break;
				if (!frm.Templates.TryGetValue(tpl.ParentName, out parentTemplate)) break;
				if (parentTemplate == frm) break;
				// A chain that leads back to the starting template stops here, and that template
				// keeps the form as its parent.
				if (parentTemplate == item.Value) break; //cyclic loop in Vis file r then Parent of item.Value == item.Value, without this an infinite while loop occurs
				tpl.ParentTemplate = tpl = parentTemplate;
			}
		}
		// This second pass fixes IndexInParent as the position in the parent's ChildTemplates.
		// UpdateBundle uses it to index childBundles.
		foreach (KeyValuePair<string, Template> item in frm.Templates)
		{
			Template tpl, parentTpl;
			tpl = item.Value;
			parentTpl = tpl.ParentTemplate;
			if (parentTpl != null)
			{
				tpl.IndexInParent = parentTpl.ChildTemplates.Count;
				parentTpl.ChildTemplates.Add(tpl);
			}
		}
	}

	public static void ResetUpdated(FormTemplate frm)
	{
		ErrorLogging.ClearRuntimeErrors(frm.Name);
		foreach (KeyValuePair<string, Template> frmItem in frm.Templates)
		{
			frmItem.Value.SQLchanged = frmItem.Value.Visited = frmItem.Value.Updated = false;
			foreach (Bundle item in frmItem.Value.bundles)
			{
				if (item == null)
					continue;
				foreach (ControlInstance inst in item.Instances)
				{
					foreach (InstanceProp prop in inst.propertyValues)
					{
						if (prop == null)
							continue;
						// Event-handler properties keep their Visited and Updated state across
						// refreshes.
						if (prop.TplProp.PropertyType != ProprtyKind.EventHandler) 
							prop.Visited = prop.Updated = false;
					}
				}
			}
		}
	}

	/// <summary>
	/// Create the InstanceTree as one depth first tree.
	/// </summary>
	public static void CreateInstanceTree(Template tpl, Parser.RuntimeState runtime)
	{
		// Instances are created before properties are set, and parents before children, so a
		// child's canvas already exists when it is added.
		CreateInstances(tpl, runtime);
		foreach (Bundle bundle in tpl.bundles)
		if (bundle != null)
		foreach (ControlInstance inst in bundle.Instances)
		{
			// Evaluate the property bindings - and use the results to set properties of the controls
			VisEngine.CalculateProperties(tpl, inst, runtime);

			// Form-level instances have no parent and are never placed on a canvas.
			if(tpl.ParentTemplate != null) VisEngine.AddToCanvas(inst);
		}
		List<Template> childTmpls = tpl.ChildTemplates;
		foreach (Template childTmpl in childTmpls)
		{
			CreateInstanceTree(childTmpl, runtime);
		}
	}

	public static void AddToCanvas(ControlInstance ctl)
	{
		if (ctl.addedToCanvas)
			return;
		ControlInstance canvas = ctl.canvas;
		if (canvas == null)
		{
			// With no explicit canvas, this climbs to the root instance of the bundle chain.
			canvas = ctl.Bundle.Parent;
			while (canvas.Bundle.Parent != null)
				canvas = canvas.Bundle.Parent;
		}
		if (canvas.guiInstance != null)
		{
			canvas.guiInstance.Controls.Add(ctl.guiInstance);
			count1++;
		}
		// The flag is set even when the canvas has no GUI control, so the add is not tried again.
		ctl.addedToCanvas = true;
	}

	/// <summary>
	/// Show all instances created
	/// </summary>
	public static void Show(FormTemplate frmtpl){
		foreach (Bundle bundle in frmtpl.bundles)
		if(bundle != null)
		foreach (FormInstance inst in bundle.Instances)
		{
			if(isDesignMode)
				ShowForm?.Invoke(inst, new DesignModeEventArgs((Form)inst.guiInstance, frmtpl));
			else
				inst.guiInstance.Show();
		}
	}

	/// <summary>
	/// Method for generating all instances of a template, if this has not been done earlier.
	/// If the template is based on a datasource, the code uses the information in the
	/// datasource table to create the number of instances needed.
	/// </summary>
	public static void CreateInstances(Template tpl, Parser.RuntimeState runtime)
	{
		int numOfChildBundles = tpl.ChildTemplates.Count;
		// Control-instance types need a constructor taking (int, int, DataRow, Bundle).
		// UpdateBundle invokes it with the property count, the child bundle count, the row and the
		// bundle.
		ConstructorInfo ciCreateCtlInst = tpl.typeControlInstance.GetConstructor(new Type[] { typeof(int), typeof(int), typeof(DataRow) , typeof(Bundle)});

		// The parent's instances must exist first, because child bundles hang off them.
		if (tpl.ParentTemplate != null && !tpl.ParentTemplate.Updated)
			CreateInstances(tpl.ParentTemplate, runtime);

		if (tpl.Updated) return;
		// Visited without Updated means this template was re-entered while being built, which is a
		// cycle.
		if (tpl.Visited)
		{
			// Error message
			Debug.Print("Cyclic references in CreateInstances");
			return;
		}
		tpl.Visited = true;
		try
		{
			// Child templates rebuild their bundle list. UpdateBundle adds one bundle per parent
			// instance.
			if (tpl.ParentTemplate != null)
				tpl.bundles.Clear();
			if (tpl.dataSource != null)
			{
				if (tpl.ParentTemplate == null)
				{
					for (int i = 0; i < tpl.bundles.Count; i++)
					{
						Bundle bundle = tpl.bundles[i];
						if (bundle != null)
						{
							// This placeholder instance evaluates the data source when the bundle
							// is still empty.
							ControlInstance inst = new ControlInstance(0, 0, null, bundle);
							if (bundle.Instances.Count > 0) inst = bundle.Instances[0];

							Object table = tpl.dataSource.Eval(inst, tpl, runtime);
							if (table == null) goto createUnboundInstances;
							// Here the SQL statement is generated
							string SQLstring = tpl.dataSource.GetSelect(tpl) + " FROM " + table.ToString();
							// The data is reloaded only when the SQL text changes or the state is
							// at least Requery.
							if (SQLstring != bundle.SQLstring || runtime >= Parser.RuntimeState.Requery)
							{
								bundle.SQLstring = SQLstring;
								tpl.SQLchanged = true;
								// Oracle datasource needs connection - but must wait until expressions in SQLstring is eval'ed
								tpl.dataSource.Load(SQLstring);
								if (tpl.dataSource.RecordSet == null) goto createUnboundInstances;
							}
							DataRow[] rows = tpl.dataSource.RecordSet.Rows.OfType<DataRow>().ToArray();
							UpdateBundle(ciCreateCtlInst, rows, tpl, null, i, numOfChildBundles);
						}
					}
				}
				else //tpl.ParentTemplate != null
				{
					Bundle bundle;
					if (tpl.bundles.Count > 0)
						bundle = tpl.bundles[0];
					else
						bundle = new Bundle(0, tpl, tpl.ParentTemplate.bundles[0].Instances[0]);
					ControlInstance inst = new ControlInstance(0, 0, null, bundle);
					if (bundle.Instances.Count > 0) inst = bundle.Instances[0];

					Object table = tpl.dataSource.Eval(inst, tpl, Parser.RuntimeState.Init);
					if (table == null) goto createUnboundInstances;
					// Here the SQL statement is generated

					string SQLstring = tpl.dataSource.GetSelect(tpl) + " FROM " + table.ToString();
					DataRow[] rows;
					if (SQLstring != tpl.SQLstring || runtime >= Parser.RuntimeState.Requery)
					{
						tpl.SQLstring = SQLstring;
						tpl.SQLchanged = true;
						// Oracle datasource needs connection - but must wait until expressions in SQLstring is eval'ed
						tpl.dataSource.Load(SQLstring);
						if (tpl.dataSource.RecordSet == null) goto createUnboundInstances;
						if (tpl.dataSource.ParentADOLink != null)
						{
							var parTemplate = tpl.ParentTemplate;
							// This climbs to the nearest ancestor with a data source, or to the
							// root.
							while ((parTemplate.ParentTemplate != null) && (parTemplate.dataSource == null))
								parTemplate = parTemplate.ParentTemplate;
							// The relation is named "form.template.link". The GetChildRows call
							// below must use the same name.
							parTemplate.dataSource.LinkRecordSetExpr(tpl.dataSource,
							    tpl.dataSource.ParentADOLink.FromKeysFields,
							    tpl.dataSource.ParentADOLink.ToKeysFields,
							    tpl.FormTpl.Name + "." + tpl.Name + "." + tpl.dataSource.ParentADOLink.FullName,
							    tpl.dataSource.ParentADOLink.Cardinality);
						}
					}
					foreach (Bundle iBundle in tpl.ParentTemplate.bundles)
					if (iBundle != null)
					foreach (ControlInstance parInst in iBundle.Instances)
					{
						rows = null;
						if (tpl.dataSource.ParentADOLink != null)
						{
							var parentTemplateInstance = parInst;
							// This climbs to the nearest ancestor instance that is bound to a row.
							while (parentTemplateInstance.Row == null)
								parentTemplateInstance = parentTemplateInstance.Bundle.Parent;
							rows = parentTemplateInstance.Row.GetChildRows(tpl.FormTpl.Name + "." + tpl.Name + "." + tpl.dataSource.ParentADOLink.FullName);
						}
						// Without a parent link, every parent instance gets all rows of the record
						// set.
						if (rows != null)
							UpdateBundle(ciCreateCtlInst, rows, tpl, parInst, 0, numOfChildBundles);
						else
						{
							rows = tpl.dataSource.RecordSet.Rows.OfType<DataRow>().ToArray();
							UpdateBundle(ciCreateCtlInst, rows, tpl, parInst, 0, numOfChildBundles);
						}
					}
				}
				// Join targets are built before linking. They are relinked only when either side's
				// SQL changed.
				foreach (ControlJoin join in tpl.dataSource.GetControlJoins())
				{
					Template tpl2 = tpl.FormTpl.Templates[join.TargetTemplateName];
					if (!tpl2.Updated) CreateInstances(tpl2, runtime);
					if (tpl.SQLchanged || tpl2.SQLchanged)
						tpl.dataSource.LinkRecordSetExpr(tpl2.dataSource, join.Relation.FromKeysFields, join.Relation.ToKeysFields, join.ADORelationID, join.Relation.Cardinality);
				}
				tpl.Updated = true;
				tpl.Visited = false;
				return;
			}
// A template with no data source, or whose load gave nothing, gets one unbound instance per
// bundle.
createUnboundInstances:
			if (tpl.ParentTemplate != null)
			{
				foreach (Bundle iBundle in tpl.ParentTemplate.bundles)
					if (iBundle != null)
						foreach (ControlInstance iInst in iBundle.Instances)
						{
							UpdateBundle(ciCreateCtlInst, null, tpl, iInst, 0, numOfChildBundles);
						}
			}
			else
			{
				for (int i = 0; i < tpl.bundles.Count; i++)
					if (tpl.bundles[i] != null)
						UpdateBundle(ciCreateCtlInst, null, tpl, null, i, numOfChildBundles);
			}
			tpl.Updated = true;
			tpl.Visited = false;
		}
		catch(Exception ex)
		{
			// On failure the template is still marked Updated, so it is not retried in this pass.
			tpl.Updated = true;
			tpl.Visited = false;
			ErrorLogging.Log(ErrorMode.RunTime, Priority.Error, tpl.FormTpl.Name, tpl.Name, "DataSource", ex.Message);
		}
	}

	static void UpdateBundle(ConstructorInfo ciCreateCtlInst, DataRow[] rows, Template tpl, ControlInstance parentInst, int bundleIndex, int numOfChildBundles)
	{
		// Number of instances the bundle holds now
		int existingCount = 0;
		// No rows means exactly one instance. Otherwise there is one instance per row.
		int neededCount = rows == null ? 1 : rows.Length;
		Bundle bundle;
		if (parentInst != null)
		{
			// childBundles is indexed by IndexInParent. The bundle is created on first use and
			// kept afterwards.
			bundle = parentInst.childBundles[tpl.IndexInParent];
			if (bundle == null)
			{
				bundle = parentInst.childBundles[tpl.IndexInParent] = new Bundle(0, tpl, parentInst);
			}
			tpl.bundles.Add(bundle);
		}
		else
		{
			bundle = tpl.bundles[bundleIndex];
			// Form instances get their childBundles array, sized to the child template count, only
			// when missing.
			foreach (FormInstance frmInst in bundle.Instances)
				if (frmInst.childBundles == null)
					frmInst.childBundles = new Bundle[numOfChildBundles];
		}
		existingCount = bundle.Instances.Count;

		// The bundle is resized to neededCount. For example, 5 instances and 3 rows means instances 3 and
		// 4 are deleted and removed.
		if (existingCount < neededCount)
			bundle.Instances.Capacity = neededCount;
		else if (existingCount > neededCount)
		{
			tpl.deleteInstances(bundle, neededCount, existingCount-neededCount);
			bundle.Instances.RemoveRange(neededCount, existingCount-neededCount);
		}

		if (rows != null)
		{
			// Existing instances are rebound to the new rows. New instances receive their row
			// through the constructor.
			int reboundCount = existingCount < neededCount ? existingCount : neededCount;
			for (int i = 0; i < reboundCount; i++)
				bundle.Instances[i].Row = rows[i];
		}

		for (int i = existingCount; i < neededCount; i++)
		{
			ControlInstance inst = ciCreateCtlInst.Invoke(new object[] { tpl.Properties.Count, numOfChildBundles, rows == null ? null : rows[i], bundle })as ControlInstance;
			// Tag points back to the ControlInstance from whichever visual the instance uses.
			if (inst.IsShape)
				inst.Shape.Tag = inst;
			else
				inst.guiInstance.Tag = inst;
			bundle.Instances.Add(inst);
		}
	}

	/// <summary>
	/// Method to see if a template name has been used for GUI controls before
	/// </summary>
	public static bool ContainsTemplate(string templateName)
	{
		// This also returns true when any file in the map directory starts with the name, ignoring
		// case. For example, "Order" matches "Orders.vis".
		if (TemplateInDirectory(templateName))
			return true;

		foreach (KeyValuePair<string, FormTemplate> pair in Forms)
		{
			if (pair.Value.Templates.ContainsKey(templateName))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Method to grep the template name in the form template
	/// </summary>
	public static Template GetTemplate(string formName, string templateName)
	{
		// An unknown form name throws KeyNotFoundException.
		FormTemplate formTpl = Forms[formName];
		if (formTpl.Templates.ContainsKey(templateName))
		{
			return formTpl.Templates[templateName];
		}
		return null;
	}

	/// <summary>
	/// Method to find formtemplate designated for given form
	/// </summary>
	public static FormTemplate GetFormTemplate(Form form)
	{
		foreach (KeyValuePair<string, FormTemplate> pair in Forms)
		{
			FormTemplate formTpl = pair.Value;
			foreach (Bundle bundle in formTpl.bundles)
			{
				if (bundle == null)
					continue;
				foreach (ControlInstance inst in bundle.Instances)
				{
					if (form.Equals(inst.guiInstance))
						return formTpl;
				}
			}
		}
		return null;
	}

	private static bool TemplateInDirectory(string templateName)
	{
		string dirStr = Maps.Hotmap.GetMapFileDirectory();
		string[] files = Directory.GetFiles(dirStr);
		foreach (string f in files)
			if (Path.GetFileName(f).ToLower().StartsWith(templateName.ToLower()))
				return true;
		return false;
	}

	public static FormTemplate CreateFormTemplate(string name, Type type, string path)
	{
		if (TemplateInDirectory(name))
			return null;

		// Only FormInstance types, or types derived from it, produce a form template.
		if (type.Equals(typeof(FormInstance)) || type.IsSubclassOf(typeof(FormInstance)))
		{
			FormTemplate frm;
			bool FormExists = Forms.TryGetValue(name, out frm);
			if (FormExists)
			{
				return null;
			}
			else
			{
				FormTemplate frmNew = new FormTemplate(name, path);
				Forms.Add(name, frmNew);
				return frmNew;
			}
		}
		return null;
	}


	/// <summary>
	/// Method to create a new template in the editor
	/// </summary>
	/// <param name="name"></param>
	/// <param name="type"></param>
	/// <param name="formTemplate"></param>
	/// <returns></returns>
	public static Template CreateTemplate(string name, System.Type type, FormTemplate formTemplate)
	{
		Template foundTemplate = GetTemplate(formTemplate.Name, name);
		if (foundTemplate != null)
			return null;

		Template template = new Template(name, type, formTemplate);
		template.FormTpl = formTemplate;
		// This index is provisional. CreateParentTree reassigns it from the position in the
		// parent.
		template.IndexInParent = formTemplate.Templates.Count;
		template.FormTpl.Templates.Add(name, template);
		// Every template has a Name formula, as the parser gives each one it reads.
		SetTemplateFormula(template, "Name", name);
		formTemplate.IsDirty = true;
		return template;
	}

	/// <summary>
	/// Puts a template back into a form, as it was when it was deleted; null when the form already
	/// has a template of that name.
	/// </summary>
	public static Template CreateTemplate(Template template, FormTemplate formTemplate)
	{
		if (formTemplate.Templates.ContainsKey(template.Name))
			return null;
		template.FormTpl = formTemplate;
		formTemplate.Templates.Add(template.Name, template);
		formTemplate.IsDirty = true;
		return template;
	}

	/// <summary>
	/// A copy of the template with its formulas and parent in the form, under the first free name of
	/// the template's name followed by a number.
	/// </summary>
	public static Template CopyTemplate(Template template, FormTemplate formTemplate)
	{
		string name = template.Name;
		for (int i = 1; formTemplate.Templates.ContainsKey(name); i++)
			name = template.Name + i;
		Template copy = CreateTemplate(name, template.typeControlInstance, formTemplate);
		foreach (TemplateProperty p in template.Properties.Values)
			if (p.Name != "Name") SetTemplateFormula(copy, p.Name, p.Formula);
		copy.ParentName = template.ParentName;
		return copy;
	}

	/// <summary>
	/// Gives the template the control type the catalogue lists under typeName. Its formulas stay and
	/// take the kind they have in the new type. A form keeps its type.
	/// </summary>
	public static bool ChangeTemplateType(Template tpl, string typeName)
	{
		TypeTemplate tt = TemplateAssemblyManager.TypeTemplates.Find(t => t.Name == typeName);
		if (tt == null || tpl is FormTemplate)
			return false;
		tpl.typeControlInstance = Reflector.GetType(tt.Library, tt.Type);
		List<TemplateProperty> props = tpl.Properties.Values.ToList();
		tpl.Properties.Clear();
		foreach (TemplateProperty p in props)
			SetTemplateFormula(tpl, p.Name, p.Formula);
		return true;
	}

	/// <summary>
	/// Closes the windows of every open form; afterwards no form is open.
	/// </summary>
	public static void CloseAllForms()
	{
		foreach (FormTemplate frm in Forms.Values.ToList())
			foreach (Bundle bundle in frm.bundles.ToList())
				if (bundle != null)
					foreach (ControlInstance inst in bundle.Instances.ToList())
						(inst.guiInstance as Form).Close();
		Forms.Clear();
	}

	/// <summary>
	/// Method for delete template in editor.
	/// Precondition: Template is empty
	/// </summary>
	/// <param name="template"></param>
	public static bool DeleteTemplate(Template template)
	{
		FormTemplate formTpl = template.FormTpl;
		if (!formTpl.Templates.ContainsKey(template.Name))
			return false;
		foreach (Template childTempl in template.ChildTemplates)
		{
			// Only direct children are removed here.
			formTpl.Templates.Remove(childTempl.Name);
			childTempl.deleteInstances();
		}
		formTpl.Templates.Remove(template.Name);
		formTpl.IsDirty = true;
		//delete instances
		template.deleteInstances();
		return true;
	}

	/// <summary>
	/// Method to rename template in editor
	/// </summary>
	/// <param name="template"></param>
	/// <param name="newName"></param>
	public static void RenameTemplate(Template template, string newName)
	{
		Template foundTemplate = GetTemplate(template.FormTpl.Name, newName);
		if (foundTemplate != null)
			throw new Exception("Not possible to rename template because there already exists a template with that name");
		template.FormTpl.Templates.Remove(template.Name);
		template.Name = newName;
		template.FormTpl.Templates.Add(newName, template);
		template.FormTpl.IsDirty = true;
	}

	/// <summary>
	/// Method to create new templateproperty in editor
	/// </summary>
	public static TemplateProperty CreateTemplateProperty(Template template, string name, string formula, ProprtyKind proprtyKind)
	{
		if (template.Properties.ContainsKey(name))
			return null;

		SetTemplateFormula(template, name, formula);
		template.FormTpl.IsDirty = true;
		return template.Properties[name];
	}

	/// <summary>
	/// Method to delete templateproperty in editor
	/// </summary>
	public static bool DeleteTemplateProperty(Template template, TemplateProperty templateProperty)
	{
		if (!template.Properties.Remove(templateProperty.Name))
			return false;
		// The slots are numbered again so that they stay below the property count, which sizes the
		// instances' value arrays.
		int i = 0;
		foreach (TemplateProperty p in template.Properties.Values)
			p.IntancePropIndex = i++;
		template.FormTpl.IsDirty = true;
		return true;
	}

	/// <summary>
	/// Metod to rename templateproperty in editor
	/// </summary>
	public static bool RenameTemplateProperty(Template template, TemplateProperty templateProperty, string newName)
	{
		// The property is keyed by its name, and the new name can give it another kind, so it is
		// set again under the new name.
		string formula = templateProperty.Formula;
		if (template.Properties.ContainsKey(newName) || !DeleteTemplateProperty(template, templateProperty))
			return false;
		return SetTemplateFormula(template, newName, formula) != null;
	}

	/// <summary>
	/// Metod to change value of templateproperty in editor
	/// </summary>
	public static void ChangeTemplatePropertyValue(Template template, TemplateProperty templateProperty, string formula)
	{
		templateProperty.Formula = formula;
		templateProperty.startChain = null;
		template.FormTpl.IsDirty = true;
	}


	/// <summary>
	/// Parse a templatename.propertyname = formula command.
	/// </summary>
	public static TemplateProperty SetTemplateFormula(Template tpl, string name, string formula)
	{
		TemplateProperty info;
		// Parent is kept as the name of the parent template; no formula (null) removes a property.
		if (name.Equals("Parent", StringComparison.OrdinalIgnoreCase) && !(tpl is FormTemplate))
		{
			tpl.ParentName = string.IsNullOrWhiteSpace(formula) ? null : formula.Trim();
			tpl.FormTpl.IsDirty = true;
			return TemplateProperty.GetTemplateProperty(tpl, "Parent", out info);
		}
		if (formula == null)
		{
			if (tpl.Properties.TryGetValue(name, out info)) DeleteTemplateProperty(tpl, info);
			return null;
		}
		string propName = name;
		ProprtyKind propKind;
		Type type = null;
		string propNameLongOrShort = name.ToUpperInvariant();
		PropertyInfo guiProp = null;
		PropertyInfo extendedProp = null;
		EventInfo guiEvent = null;

		// The checks run in a fixed order: standard, GUI property, extended property, GUI event,
		// and otherwise designer. A name matching several kinds takes the first.
		if (Parser.IsStandardPropName(name))
		{
			propKind = ProprtyKind.Standard;
			type = typeof(object);
		}
		else if (Parser.IsGUIPropName(tpl, name, out guiProp))
		{
			propKind = ProprtyKind.GUI;
			type = guiProp.PropertyType;
			propName = guiProp.Name;
		}
		else if (Parser.IsExtendedPropName(tpl, name, out extendedProp))
		{
			propKind = ProprtyKind.Extended;
			type = extendedProp.PropertyType;
			propName = extendedProp.Name;
		}
		else if (VisEngine.IsGUIeventName(tpl, name, out guiEvent))
		{
			propKind = ProprtyKind.EventHandler;
			type = null;
			propName = guiEvent.Name;
		}
		else
		{
			propKind = ProprtyKind.Designer;
			type = typeof(object);
		}

		TemplateProperty tplProp;
		// An existing property keeps its kind and index. Only its formula is replaced.
		if (tpl.Properties.TryGetValue(name, out tplProp))
			tplProp.startChain = null;
		else
		{
			tplProp = new TemplateProperty(name, type, propKind);
			// The index is the count at insertion. It selects the instance's value slot;
			// DeleteTemplateProperty renumbers the rest so they stay below the property count.
			tplProp.IntancePropIndex = tpl.Properties.Count;
			if (guiProp != null) tplProp.PropertyGUISetter = guiProp;
			if (extendedProp != null) tplProp.PropertyExtendedSetter = extendedProp;
			if (guiEvent != null) tplProp.PropertyEventSetter = guiEvent;
			tplProp.tpl = tpl;
			tpl.Properties[name] = tplProp;
		}

		tplProp.Formula = formula;
		tpl.FormTpl.IsDirty = true;

		return tplProp;
	}

	/// <summary>
	/// Moves a position or size formula from oldValue to value: no formula or a number becomes the new
	/// number, any other formula gets the difference added, e.g. "Parent.Left + 5" moved from 20 to
	/// 30 gives "Parent.Left + 5 + 10".
	/// </summary>
	public static TemplateProperty SetTemplateFormula(Template tpl, string name, int value, int oldValue)
	{
		TemplateProperty p;
		int number;
		if (!tpl.Properties.TryGetValue(name, out p) || string.IsNullOrWhiteSpace(p.Formula))
			return SetTemplateFormula(tpl, name, value.ToString());
		if (int.TryParse(p.Formula.Trim(), out number))
			return SetTemplateFormula(tpl, name, (number + value - oldValue).ToString());
		if (value == oldValue)
			return p;
		return SetTemplateFormula(tpl, name, p.Formula.TrimEnd() + (value > oldValue ? " + " : " - ") + Math.Abs(value - oldValue));
	}

	/// <summary>
	/// Method is used when guipropertyname is given without the stdType part
	/// </summary>
	public static bool IsGUIeventName(Template tpl, string eventName, out System.Reflection.EventInfo guiEventInfo)
	{
		guiEventInfo = null;
		string upperEventName = eventName.ToUpperInvariant();
		// The control-instance type must declare static GuiType and GuiLibrary fields.
		System.Reflection.FieldInfo fi = tpl.typeControlInstance.GetField("GuiType");
		string guiTypeName = fi.GetValue(null).ToString();

		System.Reflection.FieldInfo fi1 = tpl.typeControlInstance.GetField("GuiLibrary");
		string guiLibraryName = fi1.GetValue(null).ToString();

		Type t = Reflector.GetType(guiLibraryName, guiTypeName);

		// An exact name match is tried first, then a match that ignores case.
		guiEventInfo = t.GetEvent(eventName, BindingFlags.Public | BindingFlags.Instance);
		if (guiEventInfo != null) return true;

		EventInfo[] events = t.GetEvents(BindingFlags.Public | BindingFlags.Instance);
		foreach (EventInfo ei in events)
		{
			if (ei.Name.ToUpperInvariant() == upperEventName)
			{
				guiEventInfo = ei;
				return true;
			}
		}

		return false;
	}

	#endregion Code and runtime generation

	/// <summary>
	/// Where an instance is (form, template, bundle and index), to find the instance again after the
	/// engine has made the instances anew.
	/// </summary>
	public class ControlAddress
	{
		string form, template;
		int bundle, index;
		public ControlAddress(ControlInstance inst)
		{
			Template tpl = inst == null || inst.Bundle == null ? null : inst.Bundle.template;
			if (tpl == null) return;
			form = tpl.FormTpl.Name;
			template = tpl.Name;
			bundle = tpl.bundles.IndexOf(inst.Bundle);
			index = inst.Index;
		}
		/// <summary>The instance at the address now, or null when there is none.</summary>
		public ControlInstance GetControl()
		{
			FormTemplate frm;
			Template tpl;
			if (form == null || !Forms.TryGetValue(form, out frm) || !frm.Templates.TryGetValue(template, out tpl))
				return null;
			if (bundle < 0 || bundle >= tpl.bundles.Count || tpl.bundles[bundle] == null || index >= tpl.bundles[bundle].Instances.Count)
				return null;
			return tpl.bundles[bundle].Instances[index];
		}
	}
  }

 public class DesignModeEventArgs: EventArgs
 {
	public Form form;
	public FormTemplate formTempl;
	public DesignModeEventArgs(Form form, FormTemplate frmTemp) {this.form = form; this.formTempl = frmTemp;}
 }
}
