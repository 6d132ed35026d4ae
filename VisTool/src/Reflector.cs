using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;
using System.Windows.Forms;
namespace VisTool
{
    /// <summary>
    /// Reflector uses .Net reflection mechanism to build instance with AssemblyName
    /// and fully qualified class name.
    /// </summary>
    public class Reflector
    {
        /// <summary>
        /// Caches are static and shared by every caller, and Dictionary is not safe for concurrent
        /// writers.
        /// </summary>
        static Dictionary<string, Assembly> dicAssembly = new Dictionary<string, Assembly>();
        /// <summary>
        /// Keyed by type name only, so the same type name asked for from a second assembly returns
        /// the type cached from the first.
        /// </summary>
        static Dictionary<string, Type> dicType = new Dictionary<string, Type>();

        /// <summary>
        /// Gets the assembly object based on the full name of Assembly
        /// </summary>
        /// <param name="AssemblyName">Full Name of Assembly</param>
        /// <returns>Assembly Instance</returns>
        public static Assembly GetAssembly(string AssemblyName)
        {
            Assembly assembly = null;
            // A null or empty name means the executing assembly, which is never cached.
            if (string.IsNullOrEmpty(AssemblyName))
            {
                return Assembly.GetExecutingAssembly();
            }
            else
            {
                if (!dicAssembly.ContainsKey(AssemblyName))
                {
                    // Assembly.Load throws when the assembly cannot be found rather than returning
                    // null.
                    assembly = Assembly.Load(AssemblyName);
                    if (assembly != null)
                        dicAssembly.Add(AssemblyName, assembly);
                    else
                        throw (new Exception("Assembly not found:" + AssemblyName));
                }
                assembly = dicAssembly[AssemblyName];
                return assembly;
            }
        }
        /// <summary>
        /// Gets the Type object based on the full name of Assembly and fully qualified name of class
        /// </summary>
        /// <param name="AssemblyName">Full Name of Assembly</param>
        /// <param name="TypeName">Fully qualified name of class</param>
        /// <returns></returns>
        public static Type GetType(string AssemblyName, string TypeName)
        {
            Type type = null;
            // Failed lookups are not cached, so a missing type is searched for again on every
            // call.
            if (!dicType.ContainsKey(TypeName))
            {
                type = GetAssembly(AssemblyName).GetType(TypeName);
                if (type != null)
                    dicType.Add(TypeName, type);
            }
            else
            {
                type = dicType[TypeName];
            }
            return type;
        }
        /// <summary>
        /// Create an instance of a class based on the fully qualified name of that class.
        /// </summary>
        /// <param name="TypeName">Fully qualified name of a class</param>
        /// <param name="AssemblyName">Assembly name</param>
        /// <returns>The instance of that class</returns>
        public static object CreateObject(string TypeName, string AssemblyName)
        {
            object obj = null;
            Type type = GetType(AssemblyName, TypeName);
            if (type != null)
            {
                // Only a public parameterless constructor is accepted; without one,
                // constructorInfo is null and Invoke throws.
                ConstructorInfo constructorInfo = dicType[TypeName].GetConstructor(
                            BindingFlags.Instance | BindingFlags.Public,
                            null,
                            CallingConventions.Any,
                            new Type[0],
                            null);
                obj = constructorInfo.Invoke(new string[] { });
            }
            return obj;
        }
        /// <summary>
        /// Create an instance of control
        /// </summary>
        /// <param name="ControlFullName">Control Name( fully qualified name of control)</param>
        /// <param name="AssemblyFullName">Assembly name where the control class is</param>
        /// <returns></returns>
        public static Control CreateControl(string ControlFullName, string AssemblyFullName)
        {
            // The cast throws if the created object is not a Control, and a type that is not found
            // yields null.
            return (Control)Reflector.CreateObject(ControlFullName, AssemblyFullName);
        }
        /// <summary>
        /// Copy any property defined in an object to another object if the two object
        /// has same name properties
        /// </summary>
        /// <param name="model">A model object containing properties with value</param>
        /// <param name="target">A target object containing empty properties</param>
        public static void SetProperties(object model, object target)
        {
            PropertyInfo[] pis = model.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            // Only string properties of the model are considered.
            var query = pis.AsQueryable().Where(pi => pi.PropertyType == typeof(string));

            PropertyInfo PI;
            PI = null;
            foreach (PropertyInfo pi in query)
            {
                PI = target.GetType().GetProperty(pi.Name);
                if (PI != null)
                {
                    // A string target takes the text, an integer target its parsed value.
                    switch (Type.GetTypeCode(PI.PropertyType))
                    {
                        case TypeCode.String:
                            PI.SetValue(target, pi.GetValue(model, null), null);
                            break;
                        case TypeCode.Int32:
                            PI.SetValue(target, int.Parse((string)pi.GetValue(model, null)), null);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Set value of posperty
        /// </summary>
        /// <param name="propertyName">property name</param>
        /// <param name="instance">object instance</param>
        /// <param name="value">value to set</param>
        public static void SetProperty(string propertyName, object instance, object value)
        {
            // A null value is ignored, so this cannot clear a property.
            if (value != null)
            {
                PropertyInfo PI = instance.GetType().GetProperty(propertyName);
                if (PI != null)
                {
                    PI.SetValue(instance, value, null);
                }
            }
        }
        /// <summary>
        /// Invoke method
        /// </summary>
        /// <param name="methodName">method name</param>
        /// <param name="instance">object instance</param>
        /// <param name="parameters">parameters</param>
        public static void InvokeMethod(string methodName, object instance, object[] parameters)
        {
            // GetMethod throws when the name is overloaded, and an unknown name is silently
            // ignored.
            MethodInfo method = instance.GetType().GetMethod(methodName);
            if (method != null)
            {
                method.Invoke(instance, parameters);
            }
        }
    }
}
