using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;
using VisLibrary;
using VisTool.MapCompiler;

namespace VisTool
{
  /// <summary>
  /// Carries one pending property event for a control instance.
  /// </summary>
  public class PropEventArgs : EventArgs
  {
    public TemplateProperty tplProperty;
    public ControlInstance dynaInst;
    public Template tpl;
    public string propEventName;
    public int index;
  }

  /// <summary>
  /// Runtime counterpart of a template, pairing the GUI control or shape with the per-instance
  /// formula state.
  /// </summary>
  public class ControlInstance
    {
      public System.Windows.Forms.Control guiInstance;   // Gui Control instance for this dynamic instance
      public Shape Shape;                                 // Shape if it is a Shape control instance
    public bool IsShape;                                // Boolean to tell if control instance is of Shape control
      public Bundle Bundle;                              // Back pointer to bundle containing this instance
      public Bundle[] childBundles;                      // Bundles contained by this control instance (Form,Panel and Multiple)
      public Dictionary<string, PropEventArgs> events;   // Events to be processed by the control instance
      public int Index;                                  // Index within it's mother bundle
      public InstanceProp[] propertyValues;              // Holds the value of the formulas of TemplateProperties
      public DataRow Row;                                // DataRow instance
      public ControlInstance canvas;    // This member only applies to shapes 
      private int zOrderValue;
      public int zOrder { get { return zOrderValue; } set { zOrderValue = value; } }
      /// <summary>
      /// A shape without an explicit canvas falls back to the topmost instance, found by walking
      /// Bundle.Parent up to the root bundle.
      /// </summary>
      public virtual ControlInstance Canvas
      {
          get
          {
              if (canvas != null)
                  return canvas;
              else
              {
                  // Assumes a parent exists; a root instance with no canvas set would throw here.
                  ControlInstance inst = Bundle.Parent;
                  while (inst.Bundle.Parent != null)
                      inst = inst.Bundle.Parent;
                  return inst;
              }
          }
          set { canvas = value; }
      }
      public bool addedToCanvas;
      public ControlInstance(int numOfFormulas, int numOfChildBundle, DataRow row, Bundle bundle)
      {
          // Slots are indexed by each TemplateProperty's IntancePropIndex, so that index must stay
          // below numOfFormulas.
          propertyValues = new InstanceProp[numOfFormulas];

          if (numOfFormulas > 0)
          {
              foreach (KeyValuePair<string, TemplateProperty> kvp in bundle.template.Properties)
              {
                  propertyValues[kvp.Value.IntancePropIndex] = new InstanceProp(kvp.Value);
              }
          }

          guiInstance = new Control();            // Created all control as container. Reduces the clase complexity and difference.

          guiInstance.Tag = this;                 // Set back pointer 
          childBundles = new Bundle[numOfChildBundle];
          Row = row;
          Bundle = bundle;
          if (bundle != null)
              Index = bundle.Last;
      }

      /// <summary>
      /// Gives an instance that a refresh keeps (a form's) a slot for each property its template has
      /// now, at the property's index; a property it had keeps its slot.
      /// </summary>
      public void UpdatePropertySlots()
      {
          InstanceProp[] old = propertyValues;
          propertyValues = new InstanceProp[Bundle.template.Properties.Count];
          foreach (TemplateProperty p in Bundle.template.Properties.Values)
              propertyValues[p.IntancePropIndex] = Array.Find(old, ip => ip != null && ip.TplProp == p) ?? new InstanceProp(p);
      }

      /// <summary>
      /// A property may be assigned when it has no formula, its formula is an Init formula or has not
      /// produced a value yet; an unknown property is always assignable.
      /// </summary>
      public bool IsAssignable(string propertyName)
      {
          Template tpl = Bundle.template;
          if (tpl.Properties != null)
              if (tpl.Properties.ContainsKey(propertyName))
              {
                  bool initialized;
                  TemplateProperty prop = tpl.Properties[propertyName];
                  InstanceProp instProp = propertyValues[prop.IntancePropIndex];
                  initialized = instProp.Initialized;
                  Expression formula = prop.expr;
                  if (formula == null || formula.Init || !initialized)
                      return true;
                  else
                      return false;
              }
          return true;
      }
      /// <summary>
      /// Only entries whose own expression is Init are assignable, and an out-of-range index is
      /// not; whether the property is initialized plays no part.
      /// </summary>
      public bool IsArrayAssignable(string propertyName, int index)
      {
          Template  tpl = Bundle.template;
          if (tpl.Properties != null)
              if (tpl.Properties.ContainsKey(propertyName))
              {
                  bool initialized;
                  TemplateProperty prop = tpl.Properties[propertyName];
                  InstanceProp instProp = propertyValues[prop.IntancePropIndex];
                  initialized = instProp.Initialized;
                  ExpressionList formula = (ExpressionList)prop.expr;
                  if (index >= 0 && index < formula.expressions.Count)
                      if (formula.expressions[index].Init)
                          return true;
                  return false;
              }
         return true;
      }
       /// <summary>
       /// Returns one flag per list entry, or an empty list when the property is unknown.
       /// </summary>
       public List<bool> IsArrayAssignable(string propertyName)
       {
           Template tpl = Bundle.template;
           bool initialized;
           List<bool> lb = new List<bool>();
           if (tpl.Properties != null)
               if (tpl.Properties.ContainsKey(propertyName))
               {
                   TemplateProperty prop = tpl.Properties[propertyName];
                   InstanceProp instProp = propertyValues[prop.IntancePropIndex];
                   initialized = instProp.Initialized;
                   ExpressionList formula = (ExpressionList)prop.expr;
                   for (int index = 0; index < formula.expressions.Count; index++)
                   {
                       if (formula.expressions[index].Init)
                           lb.Add(true);
                       else
                           lb.Add(false);
                   }
               }
           return lb;
       }
      internal object getRenderedInstance(ControlInstance instance)
      {
          object renderedInstance= null;
          if (instance.IsShape)
              renderedInstance = instance.Shape;
          else 
              renderedInstance = instance.guiInstance;
          return renderedInstance;  
      }
      /// <summary>
      /// Evaluates one GUI property depth first, with Visited marking an evaluation in progress and
      /// Updated marking it finished, so that a re-entry before it finishes is a cycle.
      /// </summary>
      public virtual void EvalAndSetGuiProperty(ControlInstance ctrl, Template tpl, PropertyInfo propGUI, int propIndex)
      {
          object renderedInstance;
         TemplateProperty tplProp=null;
         TemplateProperty leftProp = null, widthProp = null, rightProp = null, topProp = null, heightProp = null, bottomProp = null;
        try
        {
         
          // With no formula of its own, a geometry property still triggers its partner: Bottom
          // pulls Top and Height, Right pulls Left and Width, and the reverse.
          if (propIndex < 0 || tpl.Properties[propGUI.Name].expr == null)
          {
              switch (propGUI.Name)
              {
                  case "Bottom":
                      if (tpl.Properties.TryGetValue("Top", out topProp) && topProp.expr!=null)
                      {
                          ctrl.EvalAndSetGuiProperty(ctrl, tpl, topProp.PropertyGUISetter, topProp.IntancePropIndex);
                      }
                      if (tpl.Properties.TryGetValue("Height", out heightProp) && heightProp.expr != null)
                          ctrl.EvalAndSetGuiProperty(ctrl, tpl, heightProp.PropertyGUISetter, heightProp.IntancePropIndex);
                      break;
                  case "Top":
                  case "Height": 
                      if (tpl.Properties.TryGetValue("Bottom", out bottomProp) && bottomProp.expr!=null)
                          ctrl.EvalAndSetGuiProperty(ctrl, tpl, bottomProp.PropertyGUISetter, bottomProp.IntancePropIndex);
                      break;
                  case "Right": 
                     if (tpl.Properties.TryGetValue("Left", out leftProp) && leftProp.expr!=null)
                      {
                          ctrl.EvalAndSetGuiProperty(ctrl, tpl, leftProp.PropertyGUISetter,leftProp.IntancePropIndex);
                      }
                     if (tpl.Properties.TryGetValue("Width", out widthProp) && widthProp.expr != null)
                         ctrl.EvalAndSetGuiProperty(ctrl, tpl, widthProp.PropertyGUISetter, widthProp.IntancePropIndex);
                      break;
                  case "Left":
                  case "Width":
                      if (tpl.Properties.TryGetValue("Right", out rightProp) && rightProp.expr!=null)
                          ctrl.EvalAndSetGuiProperty(ctrl, tpl, rightProp.PropertyGUISetter, rightProp.IntancePropIndex);
                      break;
                  default:
                      return;          // Control does not have a formula for it,so do not know what to do!
              }
              return;
          }
          // Already computed during this pass, possibly as a dependency of another property.
          if (ctrl.propertyValues[propIndex].Updated) // Do not process a property if it has been updated already
              return;   // Return

          // Visited but not Updated means this property is still on the evaluation stack.
          if (ctrl.propertyValues[propIndex].Visited) // Do not process a property if it has been visited
          {
              throw new Exception("Circular reference :" + ctrl.Bundle.template.Name + "," + propGUI.Name); // In this case there is a circulary reference
          }

          TemplateProperty prop = tpl.Properties[propGUI.Name];  // Get the template property for this instance property
          ctrl.propertyValues[propIndex].Visited = true;          // Marked visited so that it will not go into infinite recursion

          // Eavaluate the property value or formula expression
          //Check for Bottom or Right properties
          if (propGUI.Name == "Bottom")
          {
              // Bottom is virtual: it sets Top from Height when Top has no formula, or Height from
              // Top when Height has none. For example, Bottom 200 and Height 50 give Top 150.
              if (propIndex >= 0 && propGUI.Name == "Bottom" && tpl.Properties["Bottom"].expr != null)
              {
                  int bottomValue = (Int32)ctrl.EvalProperty(ctrl, "Bottom"); //Evaluate bottom value
                  if (!tpl.Properties.TryGetValue("Top", out topProp) || topProp.expr == null)
                  {
                      if (tpl.Properties.TryGetValue("Height", out heightProp) && heightProp.expr!=null)
                          ctrl.EvalAndSetGuiProperty(ctrl, tpl, heightProp.PropertyGUISetter, heightProp.IntancePropIndex);

                      if (ctrl.IsShape) ctrl.Shape.Top = bottomValue - ctrl.Shape.Height; else ctrl.guiInstance.Top = bottomValue - ctrl.guiInstance.Height;       //If both height and Top were undefined, Height is used.   
                  }
                  else if (!tpl.Properties.TryGetValue("Height",out heightProp) || heightProp.expr == null)
                  {
                      if (tpl.Properties.TryGetValue("Top", out topProp) && topProp.expr != null)
                          ctrl.EvalAndSetGuiProperty(ctrl, tpl, topProp.PropertyGUISetter, topProp.IntancePropIndex);

                      if (ctrl.IsShape) ctrl.Shape.Height = bottomValue - ctrl.Shape.Top; else ctrl.guiInstance.Height = bottomValue - ctrl.guiInstance.Top;
                  }
                  else
                      throw new Exception("Ignoring Bottom since Top and Height are defined");
              }
          }
          else if (propGUI.Name == "Right")
          {
              if (propIndex >= 0 && propGUI.Name == "Right" && tpl.Properties["Right"].expr != null)
              {
                  int rightValue = (Int32)ctrl.EvalProperty(ctrl, "Right"); //Evaluate right value
                  if (!tpl.Properties.TryGetValue("Left", out leftProp) || leftProp.expr == null)
                  {
                      if (tpl.Properties.TryGetValue("Width", out widthProp) && widthProp.expr!= null)
                          ctrl.EvalAndSetGuiProperty(ctrl, tpl, widthProp.PropertyGUISetter, widthProp.IntancePropIndex);

                      if (ctrl.IsShape) ctrl.Shape.Left = rightValue - ctrl.Shape.Width; else ctrl.guiInstance.Left = rightValue - ctrl.guiInstance.Width;       //If both width and left are not used to compute the left position
                  }
                  else if (!tpl.Properties.TryGetValue("Width", out widthProp) || widthProp.expr == null)
                  {
                      if (tpl.Properties.TryGetValue("Left", out leftProp) && leftProp.expr != null)
                          ctrl.EvalAndSetGuiProperty(ctrl, tpl, leftProp.PropertyGUISetter, leftProp.IntancePropIndex);

                      // For example, Right 300 and Left 100 give Width 200.
                      if (ctrl.IsShape) ctrl.Shape.Width = rightValue - ctrl.Shape.Left; else ctrl.guiInstance.Width = rightValue - ctrl.guiInstance.Left;
                  }
                  else
                      throw new Exception("Ignoring Right since Left and Width are defined");
              }
          }
          // Bottom and Right are evaluated a second time here, but they are not written again
          // below.
          object value = EvalProperty(this, propGUI.Name);

          if (value != null)  // If value is null, it may be possible that a formula as an expression list of 1 and All indices in that list are NULL expression. It is considered defined from the coding perpective, but case in which we don't want to do anything since Eval has happened.
          {

              bool isArray = value.GetType().IsArray;

              bool controlIsNotShape = !ctrl.IsShape;
              bool propIsLeftOrTop =  String.Compare(propGUI.Name, "Left", true) == 0
                                    || String.Compare(propGUI.Name, "Top", true) == 0;
              // Formula positions are in content coordinates, so a control inside a scrolled panel
              // is shifted by the current scroll offset.
              if (controlIsNotShape && propIsLeftOrTop) // If the control is WindowControl(not IShapeBase) and property is LEFT or TOP
                  value = adjustScrollingProp(propGUI.Name, ctrl, value);  // Adjust it with canvas SCROLL offset
             
              // If it is Winforms based control set multiline else use the original value
                      // We are checking for Shape Canvas instance because it is guiInstance type.
              TextBox tb = null;
              renderedInstance = getRenderedInstance(ctrl);
              if (renderedInstance is TextBox)
              {
                  tb = (TextBox)renderedInstance;
                  tb.Multiline = true;
              }
              if (ctrl.IsShape && value.ToString() == "VisTool.Canvas")
                  ctrl.Shape.Canvas = (value as ControlInstance).guiInstance as ShapeCanvas;
              else if (propGUI.Name != "Bottom" && propGUI.Name != "Right") // Already processed this property

                  propGUI.SetValue(renderedInstance, value, null);
          }
        }
        catch (Exception e)
        {
            // The token being evaluated when the failure happened, if any, lets the log point at
            // the line and column of the formula.
            Token exprToken = VisEngine.curExprToken;
            if (exprToken == null)
                ErrorLogging.Log(ErrorMode.RunTime, Priority.Error, tpl.FormTpl.Name, tpl.Name,
                                 propGUI.Name, e.Message);
            else
                ErrorLogging.Log(ErrorMode.RunTime, Priority.Error, tpl.FormTpl.Name, tpl.Name,
                                 propGUI.Name, e.Message, exprToken.val, exprToken.line, exprToken.col);
            // The error list shows the row of the instance that failed.
            ErrorLogging.GetError(tpl.FormTpl.Name, tpl.Name, propGUI.Name).Index = ctrl.Index;
        }
          // Runs even after an error, so a failing property is not retried or reported as circular
          // during the same pass.
          ctrl.propertyValues[propIndex].Initialized = ctrl.propertyValues[propIndex].Updated = ctrl.propertyValues[propIndex].Visited = true;      // Set the property to have value!
      }
      /// <summary>
      /// Turns an evaluated object array into the List&lt;T&gt; the property expects, converting
      /// each element to T. For example, [1, 2] for a List&lt;string&gt; gives {"1", "2"}.
      /// </summary>
      protected object getListValue(object[] oldValue, PropertyInfo propGUI)
      {
          Type[] types = propGUI.PropertyType.GetGenericArguments();
          Type gList = typeof(List<>);
          Type gSpecial = gList.MakeGenericType(types);
          object newValue = Activator.CreateInstance(gSpecial);
          MethodInfo mi = gSpecial.GetMethod("Add");
          for (int index = 0; index < oldValue.Length; index++)
          {
              object[] parameters = new object[] {Convert.ChangeType(oldValue[index],types[0])};
              mi.Invoke(newValue, parameters);
          }
          return newValue;
      }

      public static string GuiType = "System.Windows.Forms.Control";          //Type of Gui library control to instanciate
      public static string GuiLibrary = "System.Windows.Forms, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"; //Gui library path to instanciate
      public static bool loadRecords = true;       // Does the Interpreter loads record for the control (Forms,Panels)?
      /// <summary>
      /// Right and Bottom are read-only derived geometry properties, not user visible.
      /// </summary>
      public static PropSpec[] propSpecification = new PropSpec[] 
                                                    {
                                                        new PropSpec {PropName = "Bottom", Mode = AccessMode.ReadOnly},
                                                        new PropSpec {PropName = "Right", Mode = AccessMode.ReadOnly}
                                                    };  // Right and Bottom are virtual properties. Not user visible!
      /// <summary>
      /// Here a cycle is only printed to the debug output rather than thrown, and the property is
      /// left as it is.
      /// </summary>
      public virtual void EvalAndSetDesignerProperty(ControlInstance dynaInst, Template tpl, string propName, int propIndex)
      {
          if (propIndex < 0)
              return;
          if (dynaInst.propertyValues[propIndex].Visited && !dynaInst.propertyValues[propIndex].Updated)
          {
              Debug.Print("Circular reference :" + dynaInst.Bundle.template.Name + "," + propName); // In this case there is a circulary reference
          }
          else
          {
              dynaInst.propertyValues[propIndex].Updated = false;
              dynaInst.propertyValues[propIndex].Visited = true;
              object value = EvalProperty(this, propName); // Evaluate the property value or formula of temp
              if (value != null)
              {
                  dynaInst.propertyValues[propIndex].Value = value;
              }
              dynaInst.propertyValues[propIndex].Visited = dynaInst.propertyValues[propIndex].Updated = true;
          } 
      }
      public virtual void EvalAndSetExtendedProperty(ControlInstance dynaInst, Template tpl, PropertyInfo extendedProp, int propIndex)
      {

          if (propIndex < 0)
              return;
          if (dynaInst.propertyValues[propIndex].Visited && !dynaInst.propertyValues[propIndex].Updated)
          {
              Debug.Print("Circular reference :" + dynaInst.Bundle.template.Name + "," + extendedProp.Name); // In this case there is a circulary reference
          }
          else
          {
              dynaInst.propertyValues[propIndex].Updated = false;
              dynaInst.propertyValues[propIndex].Visited = true;
              object value = EvalProperty(this, extendedProp.Name); // Evaluate the property value or formula of temp
              if (value != null)
              {
                  extendedProp.SetValue(dynaInst, value, null);
              }
              dynaInst.propertyValues[propIndex].Visited = dynaInst.propertyValues[propIndex].Updated = true;
          } 
      }
      public virtual void EvalAndSetStandardProperty(ControlInstance dynaInst, Template tpl, string propName, int propIndex)
      {
          if (propIndex < 0)
              return;
          if (dynaInst.propertyValues[propIndex].Visited && !dynaInst.propertyValues[propIndex].Updated)
          {
              Debug.Print("Circular reference :" + dynaInst.Bundle.template.Name + "," + propName); // In this case there is a circulary reference
          }
          else
          {
              dynaInst.propertyValues[propIndex].Updated = false;
              dynaInst.propertyValues[propIndex].Visited = true;
              // No formula is evaluated for standard properties; only the pass flags are set.
              dynaInst.propertyValues[propIndex].Visited = dynaInst.propertyValues[propIndex].Updated = true;
          }
      }
      /// <summary>
      /// Wires an event formula at most once per instance, using Initialized as the guard, so
      /// repeated passes do not attach duplicate handlers.
      /// </summary>
      public virtual void EvalAndSetEventHandlerProperty(ControlInstance context, Template tpl, string propName, int propIndex)
      {
          
          object renderedInstance = getRenderedInstance(context);
          TemplateProperty prop = tpl.Properties[propName];
          if (prop.expr == null)
              return;
          if (context.propertyValues[propIndex].Initialized) // Do not process a property if it has been visited
              return;
          context.propertyValues[propIndex].Initialized = true;
          StatementList statements = prop.expr as StatementList;       
          // Handle functions differently
          Expression firstStatement = statements.expressions[0];
          if (firstStatement is FunctionProperty)
          {
              MethodInfo listener = (firstStatement.Eval(context, tpl, Parser.RuntimeState.Default) as MethodObject).Method;
              Type hType = prop.PropertyEventSetter.EventHandlerType;
              // A function reference is bound as a static delegate of the event's own handler
              // type.
              Delegate d = Delegate.CreateDelegate(hType, listener);
                // Set the event property
              if (IsShape)
                  prop.PropertyEventSetter.AddEventHandler(Shape, d);
              else
                  prop.PropertyEventSetter.AddEventHandler(this.guiInstance, d);
          }
          else
          {
              // Other event formulas are re-evaluated on each firing; events of the scroll and mouse
              // handler types need their own delegate signatures to be accepted by AddEventHandler.
              if (prop.PropertyEventSetter.EventHandlerType == typeof(ScrollEventHandler))
                  prop.PropertyEventSetter.AddEventHandler(renderedInstance,
                      new ScrollEventHandler((o, e) => prop.expr.Eval(context, tpl, Parser.RuntimeState.Default)));
              else if (prop.PropertyEventSetter.EventHandlerType == typeof(MouseEventHandler))
                  prop.PropertyEventSetter.AddEventHandler(renderedInstance,
                      new MouseEventHandler((o, e) => prop.expr.Eval(context, tpl, Parser.RuntimeState.Default)));
              else
                  prop.PropertyEventSetter.AddEventHandler(renderedInstance,
                         new EventHandler((o, e) => prop.expr.Eval(context, tpl, Parser.RuntimeState.Default)));                     
          }
      }
      
      /// <summary>
      /// Returns null both when there is nothing to do (no formula, or an Init formula already
      /// evaluated) and when evaluation failed, after logging.
      /// </summary>
      public object EvalProperty(ControlInstance context, string propertyName)
      {
          Template tpl = context.Bundle.template;
          TemplateProperty prop = tpl.Properties[propertyName]; // Get the template property for the property
          InstanceProp instProp = context.propertyValues[prop.IntancePropIndex];
          try
          {
            if (prop.expr == null)
                return null;
            if (instProp.Initialized &&  prop.expr.Init)
                return null;
            // The first evaluation runs in Default state and later ones in ValueChange state.
            object value = instProp.Value = prop.expr.Eval(context, tpl, (instProp.Initialized) ? Parser.RuntimeState.ValueChange : Parser.RuntimeState.Default);
              instProp.Initialized = true;

              // A null result from Eval throws here and goes to the logging path.
              bool isArray = value.GetType().IsArray;
            if (isArray)
              if (prop.PropertyValueType.IsGenericType && prop.PropertyValueType.GetGenericTypeDefinition() == typeof(List<>))
                  value = getListValue((object[])value, prop.PropertyGUISetter);

            return value;
          }
          catch( Exception e)
          {
            Token exprToken = VisEngine.curExprToken;
            if (exprToken == null)
              ErrorLogging.Log(ErrorMode.RunTime, Priority.Error, tpl.FormTpl.Name, tpl.Name, 
                               propertyName, e.Message);
            else
              ErrorLogging.Log(ErrorMode.RunTime, Priority.Error, tpl.FormTpl.Name, tpl.Name, 
                  propertyName, e.Message, exprToken.val, exprToken.line, exprToken.col);
            ErrorLogging.GetError(tpl.FormTpl.Name, tpl.Name, propertyName).Index = context.Index;

            return null;
          }
      }

      /// <summary>
      /// AutoScrollPosition is negative when scrolled, so adding it moves the control up or left.
      /// For example, Left 100 with scroll X -30 gives 70.
      /// </summary>
      public static object adjustScrollingProp(string propName, ControlInstance instance,object oldValue)
      {
          int oValue = 0;
          Control ctrl = instance.guiInstance;
          if (ctrl.Parent != null)
          if (ctrl.Parent is Panel)
          {
              Panel p = (Panel)ctrl.Parent;
              oValue = (int)oldValue;
              // scroll location is negative.
              // Coordinate system of windows screen starts from top left corner.
              //so smaller the value of Left and Top positions greated the chance of hiding the control behind
              //Panel's left or top screen boundary.
              if (String.Compare(propName, "Left", true) == 0)
                  oValue += p.AutoScrollPosition.X;
              if (String.Compare(propName, "Top", true) == 0)
                  oValue += p.AutoScrollPosition.Y;
              oldValue = oValue;  // Move the shift it ahead more or behind more depending on the sign (+,-)
          }
          return oldValue;
      }
        }
}
