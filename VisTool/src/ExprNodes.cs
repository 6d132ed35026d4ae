/*
 * Expression-tree nodes that the engine runs by calling Eval with the current control instance,
 * its template and the runtime state. Navigation nodes (form, Me, parent, template and parameter
 * references) return ControlInstance objects, and property nodes and Assignment work on those
 * results. ExpressionList builds argument arrays. StatementList runs a sequence of nodes and logs
 * any exception it catches. Most nodes store their token in VisEngine.curExprToken before doing
 * their own work, and StatementList reads that shared field to give the error position. The
 * template-reference nodes call VisEngine.CreateInstances on a template that is not yet Updated
 * before they search its instances.
 */
using System;
using System.Collections.Generic;

namespace VisTool
{
    public class Assignment: Expression
    {
        public readonly Expression lhs, rhs;
        public Assignment(Expression lhs, Expression rhs, Token t)
        { this.lhs = lhs; this.rhs = rhs; token = t; }
        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            // The value is stored where the property path on the left reads it from.
            object value = rhs.Eval(context, tpl, runtime);
            // Only three kinds of left side can be written: a GUI property set through propGUI on
            // the instance's rendered object, an extended property set on whatever its path
            // evaluates to, or a designer property stored in the instance's propertyValues slot at
            // dp.index. The right side is evaluated first, so it runs before the target path is
            // resolved. With any other left side, the value is computed and then dropped.
            ControlProperty cp = lhs as ControlProperty;
            ExtendedProperty ep = lhs as ExtendedProperty;
            DesignerProperty dp = lhs as DesignerProperty;
            if (cp != null)
            {
                ControlInstance ci = (ControlInstance)cp.exp.Eval(context, tpl, runtime);
                cp.propGUI.SetValue(ci.getRenderedInstance(ci), value, null);
            }
            else if (ep != null)
                ep.propExtended.SetValue(ep.exp.Eval(context, tpl, runtime), value, null);
            else if (dp != null)
                ((ControlInstance)dp.exp.Eval(context, tpl, runtime)).propertyValues[dp.index].Value = value;
            // Assignment produces no value of its own.
            return null;
        }
    }
    public class ExpressionList: Expression
    {
        public List<Expression> expressions = new List<Expression>();
        public ExpressionList() { }
        public void Add(Expression e) { expressions.Add(e); }
        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            // One slot per expression, so the array always has the list's length. A null entry in
            // the list leaves null in its slot.
            object[] args = new object[expressions.Count];
            // At Init, and at a property's first evaluation (Default), every expression is
            // evaluated. At other times, expressions flagged Init are skipped and leave null in
            // their slot, so argument positions stay fixed.
            if (runtime == Parser.RuntimeState.Init || runtime == Parser.RuntimeState.Default)
                for (int i = 0; i < args.Length; i++)
                    args[i] = expressions[i] == null ? null : expressions[i].Eval(context, tpl, runtime);
            else
                for (int i = 0; i < args.Length; i++)
                    args[i] = expressions[i] == null || expressions[i].Init? null : expressions[i].Eval(context, tpl, runtime);
            // Example outside Init and Default: for three expressions where only the second is
            // flagged Init, the result is [v0, null, v2].
            return args;
        }
    }
    public class StatementList : Expression
    {
        private string propName;
        public StatementList(string propName) { this.propName = propName; }
        public List<Expression> expressions = new List<Expression>();
        public void Add(Expression e) { expressions.Add(e); }
        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            // Statements run in order. The first exception stops the rest, is logged and is not
            // rethrown, so the caller always gets null.
            try
            {
                for (int i = 0; i < expressions.Count; i++)
                    expressions[i].Eval(context, tpl, runtime);
            }
            catch (Exception ex)
            {
                // This is the token most recently stored by any node. A node that does not set
                // curExprToken, such as ParentPropertyExpr or Constant, is reported at an earlier
                // node's position. With no token, the position is logged as null, 0, 0.
                Token token = VisEngine.curExprToken;
                if(token == null)
                    VisLibrary.ErrorLogging.Log(VisLibrary.ErrorMode.RunTime, VisLibrary.Priority.Error, tpl.FormTpl.Name, tpl.Name, propName, ex.Message, null, 0, 0);
                else
                    VisLibrary.ErrorLogging.Log(VisLibrary.ErrorMode.RunTime, VisLibrary.Priority.Error, tpl.FormTpl.Name, tpl.Name, propName, ex.Message, token.val, token.line, token.col);
            }
            return null;
        }
    }
    public class Constant<T>: Expression
    {
        public T Value;
        public Constant(T value) 
        { 
            Value = value; 
        }
        /// <summary>
        /// Context and runtime state are ignored, and the stored value comes back unchanged.
        /// </summary>
        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            return Value;
        }
    }
    public class FormExpr: Expression
    {
        public string FormName;
        private Expression indexExpr;
        public FormExpr(string identifier, Expression index, Token t) { FormName = identifier; indexExpr = index; token = t; }
        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            VisEngine.curExprToken = token;
            FormTemplate frm;
            int index = 0;
            // A form that is missing from VisEngine.Forms, or that has an empty bundle list,
            // throws before any index is used.
            if (!VisEngine.Forms.TryGetValue(FormName, out frm) || frm.bundles.Count == 0)
                throw new Exception("Form not open");
            if (indexExpr == null)
            {
                // With no index, the first non-null bundle is used. For bundles [null, b1, b2],
                // index stops at 1.
                while (frm.bundles[index] == null) 
                    index++;
            }
            else
            {
                // The result is cast to int, so the index expression must yield an int, and it
                // must point at an existing, non-null bundle.
                index = (int)indexExpr.Eval(context, tpl, runtime);
                if (index < 0 || index >= frm.bundles.Count || frm.bundles[index] == null)
                    throw new Exception("Form bundle doesn\'t exist");
            }
            // The form reference resolves to the first instance of the chosen bundle.
            return frm.bundles[index].Instances[0];
        }
    }
    public class ParamExpr: Expression
    {
        private Expression indexExpr;
        private Expression leftNodeInst;
        public ParamExpr(Expression left, Expression index, Token t) { leftNodeInst = left; indexExpr = index; token = t; }
        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            ControlInstance control = leftNodeInst.Eval(context, tpl, runtime) as ControlInstance;
            int index = indexExpr != null ? (int)indexExpr.Eval(context, tpl, runtime) : 0;
            // The token is set after the left side and the index have been evaluated, so an error
            // inside them reports their own token.
            VisEngine.curExprToken = token;
            // Climbs through the parent bundles to the root instance. Parameters are always read
            // from the root bundle, and the index defaults to 0.
            while (control.Bundle.Parent != null)
                control = control.Bundle.Parent;
            return control.Bundle.parameters[index];
        }
    }
    public class TemplateRefExpr: Expression
    {
        private Expression leftNode;
        private Template targetTpl;
        public TemplateRefExpr(Expression e, Template tpl, Token t) { this.leftNode = e; targetTpl = tpl; token = t; }
        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            VisEngine.curExprToken = token;
            ControlInstance found, searchFrom = (ControlInstance)leftNode.Eval(context, tpl, runtime);
            FormTemplate frmTpl = searchFrom.Bundle.template.FormTpl;
            // The target template's instances are created first if they are out of date, so that
            // the search below finds current children.
            if (!targetTpl.Updated)
                VisEngine.CreateInstances(targetTpl, runtime);
            // The search starts at the evaluated instance and moves up one parent at a time,
            // trying a downward search from each ancestor. It returns the first match, or throws
            // once the root has no match.
            while (searchFrom != null)
            {
                Template tmpl = searchFrom.Bundle.template;
                found = FindTargetControl(searchFrom, targetTpl);
                if (found != null)
                    return found;
                searchFrom = searchFrom.Bundle.Parent;
            }
            throw new Exception(targetTpl + " has no controls");
        }
        /// <summary>
        /// Recursive downward search. It first finds the instance of T's parent template under the
        /// ancestor, then takes the first instance of that instance's child bundle at
        /// T.IndexInParent. Example: for T = C, with C's parent B and B's parent A, and the
        /// ancestor's template A, the recursion bottoms out at A and returns the ancestor. Next it
        /// takes the first instance b of childBundles[B.IndexInParent], and then the first instance
        /// of b.childBundles[C.IndexInParent]. The result is null if T's chain of parent templates
        /// never reaches the ancestor's template, or if a child bundle along the way is empty.
        /// </summary>
        public static ControlInstance FindTargetControl(ControlInstance ancestor, Template T)
        {
            if (ancestor.Bundle.template == T)
                return ancestor;

            Template ancestorTpl = T.ParentTemplate;
            if (ancestorTpl == null)
                return null;//cant find back propagation

            ControlInstance ancestorInst= FindTargetControl(ancestor, ancestorTpl);
            if (ancestorInst == null)
                return null;

            Bundle childBundle = ancestorInst.childBundles[T.IndexInParent];
            if (childBundle.Instances.Count == 0)
                return null;
            return childBundle.Instances[0];
        }
    }
    public class ForeignTemplateRef : Expression
    {
        private Expression leftNode;
        private string targetTplName;
        public ForeignTemplateRef(Expression e, string tplName, Token t) { this.leftNode = e; targetTplName = tplName; token = t; }
        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            VisEngine.curExprToken = token;
            Template targetTpl;
            ControlInstance found, searchFrom = (ControlInstance)leftNode.Eval(context, tpl, runtime);
            FormTemplate frmTpl = searchFrom.Bundle.template.FormTpl;
            // Unlike TemplateRefExpr, the target template is looked up by name in the form of the
            // starting instance, and an unknown name throws.
            if (!frmTpl.Templates.TryGetValue(targetTplName, out targetTpl))
                throw new Exception("Cannot locate " + targetTplName + " in the form");
            if (!targetTpl.Updated)
                VisEngine.CreateInstances(targetTpl, runtime);
            while (searchFrom != null)
            {
                Template tmpl = searchFrom.Bundle.template;
                found = TemplateRefExpr.FindTargetControl(searchFrom, targetTpl);
                if (found != null)
                    return found;
                searchFrom = searchFrom.Bundle.Parent;
            }
            throw new Exception(targetTplName + " has no controls");
        }
    }
    public class MeExpr : Expression 
    {
        public MeExpr(Token t) { token = t; } 
        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime) 
        { 
            VisEngine.curExprToken = token;
            // Me exists only when the expression is evaluated for a specific control instance.
            if (context == null)
                throw new Exception("Me not available");
            return context;
        }
    }
    public class FrmCtrlExpr : Expression 
    {
        public FrmCtrlExpr(Token t) { token = t; }
        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime) 
        {
            VisEngine.curExprToken = token;
            ControlInstance inst = context;
            while (inst.Bundle.Parent != null) inst = inst.Bundle.Parent;
            return inst; 
        }
    }
    public class ParentExpr : Expression 
    {
        public List<ControlInstance> ParentInstances;
        public ParentExpr(Token t) { token = t; }
        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime) 
        {
            VisEngine.curExprToken = token;
            // Returns the immediate parent instance, which is null when context is already the
            // root.
            return context.Bundle.Parent; 
        }
    }
    public class ParentPropertyExpr : Expression
    {
        private Expression leftNodeInst;
        public ParentPropertyExpr(Expression left, Token t) { leftNodeInst = left; token = t; }
        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            ControlInstance control = leftNodeInst.Eval(context, tpl, runtime) as ControlInstance;
            // The left instance's own template is refreshed, not the parent's, before the parent
            // is returned.
            if (!control.Bundle.template.Updated)
            {
                VisEngine.CreateInstances(control.Bundle.template, runtime);
            }
            return control.Bundle.Parent;
        }
    }
    public class IndexExpr : Expression
    {
        public Expression leftNode;
        public IndexExpr(Expression e, Token t) { leftNode = e; token = t; }
        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            VisEngine.curExprToken = token;
            // The instance is chosen in this order: an explicit left node, then VisEngine.leftPath
            // when it is set, then the current context.
            if (leftNode != null)
                return (leftNode.Eval(context, tpl, runtime) as ControlInstance).Index;
            else if(VisEngine.leftPath == null)
                return context.Index;
            else
                return VisEngine.leftPath.Index;
        }
    }
    public class LastExpr : Expression
    {
        public Expression leftNode;
        public LastExpr(Expression e, Token t) { leftNode = e; token = t; }
        public override object Eval(ControlInstance context, Template tpl, Parser.RuntimeState runtime)
        {
            VisEngine.curExprToken = token;
            // The same source order as IndexExpr applies. The result is Bundle.Last minus one, so
            // a Last of 5 gives 4.
            if (leftNode != null)
                return (leftNode.Eval(context, tpl, runtime) as ControlInstance).Bundle.Last - 1;
            else if (VisEngine.leftPath == null)
                return context.Bundle.Last - 1;
            else
                return VisEngine.leftPath.Bundle.Last - 1;
        }
    }
}
