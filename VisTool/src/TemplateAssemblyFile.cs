/*
 * Keeps the catalogue of control templates read from TemplateAssembly.xml in the engine's current
 * directory, along with the per-library property presentation files. The static constructor runs
 * ReadFile, ReadTemplatePresentations and MakeGroups in that order: presentation files are found
 * from the libraries ReadFile collects, and groups are built from its group names and templates.
 * WriteFile regenerates the catalogue file by scanning the directory's assemblies for
 * ControlInstance subclasses, but it leaves the loaded lists unchanged. TemplatePresentation maps
 * property names to categories and help text, and TypeTemplate builds a template type's property
 * table by reflection, taking categories and help from that presentation.
 */
namespace VisTool
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Xml;

    public static class TemplateAssemblyManager
    {
        public static List<TypeTemplate> TypeTemplates = new List<TypeTemplate>();
        /// <summary>
        /// Distinct library names in first-seen order; each may have a matching library-named
        /// Presentation.xml file.
        /// </summary>
        public static List<string> Libraries = new List<string>();
        /// <summary>
        /// Distinct group names in first-seen order, including the empty name given to templates
        /// without a Group attribute.
        /// </summary>
        public static List<string> GroupList = new List<string>();
        /// <summary>
        /// Keyed by library name, except the default presentation, which is keyed by its file name.
        /// </summary>
        public static Dictionary<string, TemplatePresentation> TemplatePresentations = new Dictionary<string, TemplatePresentation>();
        public static List<LibraryGroup> Groups = new List<LibraryGroup>();
        /// <summary>
        /// The parsed catalogue is kept so that GetConfigType and GetConfigLibrary can query it
        /// after loading.
        /// </summary>
        private static XmlDocument doc;

        static TemplateAssemblyManager()
        {
            doc = new XmlDocument();
            // With no resolver, external DTDs or entities referenced by the file are not fetched.
            doc.XmlResolver = null;
            ReadFile();
            ReadTemplatePresentations();
            MakeGroups();
        }

        public static void ReadFile()
        {
            string file = VisEngine.CurrentDirectory + @"\TemplateAssembly.xml";
            // Load throws if the file is missing, and because this runs from the static
            // constructor the whole class then fails to initialize.
            doc.Load(file);
            XmlElement root = doc.DocumentElement;
            // Only direct children of the root named Template are read; Name, Type and Library are
            // required, while Group and IconPath default to empty.
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.Name.Equals("Template"))
                {
                    string name = node.Attributes["Name"].Value;
                    string type = node.Attributes["Type"].Value;
                    string library = node.Attributes["Library"].Value;
                    string group = string.Empty;
                    if (node.Attributes["Group"] != null)
                        group = node.Attributes["Group"].Value;
                    string iconPath = string.Empty;
                    if (node.Attributes["IconPath"] != null)
                        iconPath = node.Attributes["IconPath"].Value;

                    // The lists are appended to and never cleared, so calling ReadFile again adds
                    // every template a second time.
                    if (!Libraries.Contains(library))
                        Libraries.Add(library);

                    if (!GroupList.Contains(group))
                        GroupList.Add(group);

                    TypeTemplate tt = new TypeTemplate(name, type, library, group, iconPath);
                    TypeTemplates.Add(tt);
                }
            }
        }

        public static void WriteFile()
        {
            XmlDocument xdoc = new XmlDocument();
            XmlElement root = xdoc.CreateElement("Templates");
            xdoc.AppendChild(root);
            string[] files = Directory.GetFiles(VisEngine.CurrentDirectory);
            foreach (string file in files)
            {
                // The extension test is case-sensitive, so a file ending in .DLL is skipped.
                if (Path.GetExtension(file).EndsWith("dll"))
                {
                    // LoadFrom loads each assembly into the process, and GetTypes throws if any
                    // type in it cannot be loaded.
                    Assembly asm = Assembly.LoadFrom(file);
                    foreach (Type t in asm.GetTypes())
                    {
                        // IsSubclassOf matches derived types at any depth, but not ControlInstance
                        // itself.
                        if (t.IsSubclassOf(typeof(ControlInstance)))
                        {
                            XmlElement element = xdoc.CreateElement("Template");
                            XmlAttribute name = xdoc.CreateAttribute("Name");
                            XmlAttribute type = xdoc.CreateAttribute("Type");
                            XmlAttribute library = xdoc.CreateAttribute("Library");
                            XmlAttribute group = xdoc.CreateAttribute("Group");
                            XmlAttribute iconPath = xdoc.CreateAttribute("IconPath");
                            // The template name drops every 'Instance' from the type name, e.g.
                            // GridInstance becomes Grid; library and group are both set to the
                            // assembly's simple name.
                            name.Value = t.Name.Replace("Instance", "");
                            type.Value = t.Namespace + "." + t.Name;
                            library.Value = t.Assembly.GetName().Name;
                            group.Value = t.Assembly.GetName().Name;
                            iconPath.Value = string.Empty;

                            element.Attributes.Append(name);
                            element.Attributes.Append(type);
                            element.Attributes.Append(library);
                            element.Attributes.Append(group);
                            element.Attributes.Append(iconPath);
                            root.AppendChild(element);
                        }
                    }
                }
            }
            // Truncate needs the file to exist already and empties it before saving; the in-memory
            // catalogue is not reloaded.
            FileStream fs = new FileStream(VisEngine.CurrentDirectory + @"\TemplateAssembly.xml", FileMode.Truncate, FileAccess.Write, FileShare.ReadWrite);
            xdoc.Save(fs);
            fs.Flush();
            fs.Close();
        }

        public static void ReadTemplatePresentations()
        {
            string fileName = "DefaultPresentation.xml";
            // The default presentation file must exist, since its constructor loads it and throws
            // otherwise.
            TemplatePresentation tp = new TemplatePresentation(VisEngine.CurrentDirectory + @"\" + fileName);
            TemplatePresentations.Add(fileName, tp);
            foreach (string library in Libraries)
            {
                // Library presentations are optional and loaded only when the file exists; e.g.
                // library Charts looks for ChartsPresentation.xml.
                string strFile = library +  "Presentation.xml";
                if (File.Exists(VisEngine.CurrentDirectory + @"\" + strFile))
                {
                    TemplatePresentation tpp = new TemplatePresentation(VisEngine.CurrentDirectory + @"\" + strFile);
                    TemplatePresentations.Add(library, tpp);
                }
            }
        }

        public static void MakeGroups()
        {
            // One group per name, in GroupList order, each holding the templates whose Group value
            // equals that name exactly, in file order.
            foreach (string group in GroupList)
            {
                LibraryGroup lg = new LibraryGroup(group);
                foreach (TypeTemplate tt in TypeTemplates)
                {
                    if(lg.name.Equals(tt.Group))
                        lg.TypeTemplates.Add(tt);
                }
                Groups.Add(lg);
            }
        }

        /// <summary>
        /// 通过类型获取模板名称
        /// </summary>
        public static string GetTypeName(string type)
        {
            // Linear search with an exact, case-sensitive match on the full type name; the first
            // hit wins, and an empty string means none matched.
            foreach (TypeTemplate tt in TypeTemplates)
            {
                if (tt.Type.Equals(type))
                {
                    return tt.Name;
                }
            }
            return string.Empty;
        }

        public static TemplatePresentation GetTemplatePresentation(string library)
        {
            TemplatePresentation tp;
            // Libraries without their own presentation file fall back to the default one.
            if (TemplatePresentations.TryGetValue(library, out tp))
            {
                return tp;
            }
            else
                return TemplatePresentations["DefaultPresentation.xml"];
        }

        public static string GetConfigType(string name)
        {
            // Matches the Name attribute exactly on Template elements at any depth of the
            // catalogue as last loaded by ReadFile.
            XmlNode node = doc.SelectSingleNode("//Template[@Name='" + name + "']");
            return node.Attributes["Type"].Value;
        }

        public static string GetConfigLibrary(string name)
        {
            XmlNode node = doc.SelectSingleNode("//Template[@Name='" + name + "']");
            // An unknown name raises a plain Exception instead of returning null.
            if (node == null) throw new Exception("Control type doesn't exist");
            return node.Attributes["Library"].Value;
        }
    }

    public class TemplatePresentation
    {
        /// <summary>
        /// Category names in the order they are first met while reading the file, not
        /// alphabetically.
        /// </summary>
        public List<string> SortedCategoryList
        {
            get { return sortedCategoryList; }
        }

        List<string> sortedCategoryList = new List<string>();
        /// <summary>
        /// Property name to category and property name to help text; both keep the first value seen
        /// and compare names case-sensitively.
        /// </summary>
        Dictionary<string, string> categoryDictionary = new Dictionary<string, string>();
        Dictionary<string, string> descriptionDictionary = new Dictionary<string, string>();

        /// <summary>
        /// 获取分类、属性介绍的构造函数
        /// </summary>
        /// <param name="file">模板资源描述文件</param>
        public TemplatePresentation(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(file);
            CreatePropertiesFromXml(doc.DocumentElement);
        }

        /// <summary>
        /// 获取属性分类
        /// </summary>
        /// <param name="templatePropertyName">属性名称</param>
        /// <returns>属性所属分类</returns>
        public string GetCategory(string templatePropertyName)
        {
            // The lookup is case-sensitive, and properties the file never lists fall into General.
            if (categoryDictionary.ContainsKey(templatePropertyName))
            {
                return categoryDictionary[templatePropertyName];
            }
            else
            {
                return "General";
            }
        }

        /// <summary>
        /// 获取属性描述
        /// </summary>
        /// <param name="templatePropertyName">属性名称</param>
        /// <returns>属性描述</returns>
        public string GetDescription(string templatePropertyName)
        {
            // Properties the file never lists get an empty description.
            if (descriptionDictionary.ContainsKey(templatePropertyName))
            {
                return descriptionDictionary[templatePropertyName];
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 从XmlNode中获取分类和每个属性的说明，并放入列表中
        /// </summary>
        /// <param name="node">资源描述的xml文件节点</param>
        private void CreatePropertiesFromXml(XmlNode node)
        {
            // Walks every descendant depth-first; each Property node takes its category from the
            // Name attribute of its parent, e.g. a Property Width inside an element named Layout
            // lands in category Layout.
            foreach (XmlNode subNode in node.ChildNodes)
            {
                if (subNode.Name.Equals("Property"))
                {
                    string propertyName = subNode.Attributes["Name"].Value;
                    XmlNode parentNode = subNode.ParentNode;
                    string parentName = GetParentName(parentNode);
                    bool hasDescription = HasAttribute(subNode, "Description");
                    // A later occurrence of the same property can still supply a description if
                    // the first had none, while its category stays the first one.
                    if (hasDescription)
                    {
                        string propertyDescription = subNode.Attributes["Description"].Value;
                        AddCategory(propertyName, parentName);
                        AddDescription(propertyName, propertyDescription);
                    }
                    else
                    {
                        AddCategory(propertyName, parentName);
                    }
                }
                // Recursion also enters Property nodes, so a Property nested in another Property
                // is filed under the outer one's name.
                CreatePropertiesFromXml(subNode);
            }
        }

        /// <summary>
        /// 在属性说明字典中添加键值对
        /// </summary>
        /// <param name="propertyName">属性名称</param>
        /// <param name="description">属性说明</param>
        private void AddDescription(string propertyName, string description)
        {
            if (!descriptionDictionary.ContainsKey(propertyName))
            {
                descriptionDictionary.Add(propertyName, description);
            }
        }

        /// <summary>
        /// 在排序后的分类列表和分类字典中添加分类
        /// </summary>
        /// <param name="propertyName">属性名称</param>
        /// <param name="parentName">分类名</param>
        private void AddCategory(string propertyName, string parentName)
        {
            // A category is listed only when it first gains a property, so repeated properties
            // never add categories.
            if (!categoryDictionary.ContainsKey(propertyName))
            {
                categoryDictionary.Add(propertyName, parentName);
                if (!sortedCategoryList.Contains(parentName))
                {
                    sortedCategoryList.Add(parentName);
                }
            }
        }

        /// <summary>
        /// 获取XmlNode对应的分类名称
        /// </summary>
        /// <param name="parent">xml节点</param>
        /// <returns>节点所属的分类名</returns>
        private string GetParentName(XmlNode parent)
        {
            string parentName;
            // A missing parent falls back to General; a parent without a Name attribute throws.
            if (parent != null)
            {
                parentName = parent.Attributes["Name"].Value;
            }
            else
            {
                parentName = "General";
            }
            return parentName;
        }

        /// <summary>
        /// 判断Xml节点是否存在某属性
        /// </summary>
        private bool HasAttribute(XmlNode node, string attributeName)
        {
            XmlAttribute xa = node.Attributes[attributeName];
            if (xa != null)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// 组织系统工具库分类树
    /// </summary>
    public class LibraryGroup
    {
        public string name;
        /// <summary>
        /// Filled by MakeGroups with the templates whose Group equals name.
        /// </summary>
        public List<TypeTemplate> TypeTemplates = new List<TypeTemplate>();

        public LibraryGroup(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Returns the group name, so the group shows as that name wherever it is turned into text.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>
    /// 工具库内的类型
    /// </summary>
    public class TypeTemplate
    {
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public string Library
        {
            get { return library; }
            set { library = value; }
        }

        public string Group
        {
            get { return group; }
            set { group = value; }
        }

        public string IconPath
        {
            get { return iconPath; }
            set { iconPath = value; }
        }

        /// <summary>
        /// Built on first access to PropertyByName and reused afterwards.
        /// </summary>
        Dictionary<string, TemplateProperty> propertyByName;
        /// <summary>
        /// The properties a template of this type can have, in the order SetTemplateFormula looks
        /// for them: the standard ones, the GUI control's, the control instance's own (Extended)
        /// and the GUI control's events; each without formula, with its category and help from
        /// the library's presentation in VisAttribute.
        /// </summary>
        public Dictionary<string, TemplateProperty> PropertyByName
        {
            get
            {
                // The table is cached after the first build, so later changes to Library or Type
                // do not refresh it.
                if (propertyByName != null) return propertyByName;
                // Lookups ignore case, so 'width' and 'Width' find the same entry.
                propertyByName = new Dictionary<string, TemplateProperty>(StringComparer.OrdinalIgnoreCase);
                Type inst = Reflector.GetType(library, type);
                // The GUI type comes from the public fields GuiLibrary and GuiType of the instance
                // type; reading them with a null target needs them to be static.
                Type gui = Reflector.GetType(inst.GetField("GuiLibrary").GetValue(null).ToString(), inst.GetField("GuiType").GetValue(null).ToString());
                TemplatePresentation presentation = TemplateAssemblyManager.GetTemplatePresentation(library);
                // Standard entries go first and win any name clash, e.g. a GUI control's own Name
                // property is dropped in favour of the Standard Name; of these, only Parent and
                // DataSource are exposed.
                foreach (string name in new[] { "Name", "Parent", "DataSource", "Index", "Last", "Param" })
                    Add(new TemplateProperty(name, typeof(object), ProprtyKind.Standard), name == "Parent" || name == "DataSource", presentation);
                // GUI and Extended properties are exposed only when writable, while events are
                // always exposed.
                foreach (PropertyInfo p in gui.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    Add(new TemplateProperty(p.Name, p.PropertyType, ProprtyKind.GUI) { PropertyGUISetter = p }, p.CanWrite, presentation);
                foreach (PropertyInfo p in inst.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    Add(new TemplateProperty(p.Name, p.PropertyType, ProprtyKind.Extended) { PropertyExtendedSetter = p }, p.CanWrite, presentation);
                foreach (EventInfo e in gui.GetEvents(BindingFlags.Instance | BindingFlags.Public))
                    Add(new TemplateProperty(e.Name, null, ProprtyKind.EventHandler) { PropertyEventSetter = e }, true, presentation);
                return propertyByName;
            }
        }

        void Add(TemplateProperty p, bool exposed, TemplatePresentation presentation)
        {
            // The first entry added wins, giving the precedence standard, GUI, Extended, events;
            // events get the category EventHandler instead of one from the presentation, and help
            // for every kind comes from the presentation by name.
            if (propertyByName.ContainsKey(p.Name)) return;
            // Index and Last are computed, so the parser refuses formulas for them.
            p.VisAttribute = new PropSpec { PropName = p.Name, Exposed = exposed, ReadOnly = p.Name == "Index" || p.Name == "Last", ShortHelp = presentation.GetDescription(p.Name),
                PropertyCategory = p.PropertyType == ProprtyKind.EventHandler ? "EventHandler" : presentation.GetCategory(p.Name) };
            propertyByName.Add(p.Name, p);
        }

        #region 字段
        string name = string.Empty;//模板名称
        string type = string.Empty;//模板类型
        string library = string.Empty;//对应的工具库
        string group = string.Empty;//工具分类库分类
        string iconPath = string.Empty;//工具对应显示图标的路径，设计器中使用

        #endregion
        /// <summary>
        /// 构造方法
        /// </summary>
        public TypeTemplate()
        {
        }

        /// <summary>
        /// 类型数据表的构造方法
        /// </summary>
        public TypeTemplate(string name, string type, string library, string group, string iconPath)
        {
            this.name = name;
            this.type = type;
            this.library = library;
            this.group = group;
            this.iconPath = iconPath;
        }
    }
}
