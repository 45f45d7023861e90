// Plain stand-in for Windows Workflow Foundation 3's System.Workflow engine (not available on .NET), holding only the members this project calls.
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Workflow.ComponentModel;
using System.Xml.Linq;

namespace System.Workflow.Activities.Rules
{
    public class RuleConditionReference : ActivityCondition
    {
        private static readonly XNamespace WorkflowNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/workflow";
        private static readonly Dictionary<Type, Dictionary<string, CodeExpression>> Cache = new Dictionary<Type, Dictionary<string, CodeExpression>>();

        public string ConditionName { get; set; }

        /// <summary>
        /// This stub handles only this-references, property reads, primitives, BooleanOr and
        /// ValueEquality, and it throws for any other rule element or operator. The WF3 rule engine
        /// supports the whole CodeDom expression set.
        /// </summary>
        public override bool Evaluate(Activity activity, IServiceProvider provider)
        {
            Activity root = activity.RootActivity;
            if (!Load(root.GetType()).TryGetValue(ConditionName, out CodeExpression expression))
            {
                throw new InvalidOperationException("Rule condition '" + ConditionName + "' not found.");
            }
            return (bool)Eval(expression, root);
        }

        private static Dictionary<string, CodeExpression> Load(Type type)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue(type, out Dictionary<string, CodeExpression> conditions))
                {
                    return conditions;
                }
                string resourceName = type.FullName + ".rules";
                using (Stream stream = type.Assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                    {
                        throw new InvalidOperationException("Embedded resource '" + resourceName + "' not found.");
                    }
                    conditions = new Dictionary<string, CodeExpression>();
                    XElement definitions = XDocument.Load(stream).Root;
                    foreach (XElement condition in definitions.Elements(WorkflowNamespace + "RuleDefinitions.Conditions").Elements(WorkflowNamespace + "RuleExpressionCondition"))
                    {
                        XElement expression = condition.Element(WorkflowNamespace + "RuleExpressionCondition.Expression").Elements().First();
                        conditions[(string)condition.Attribute("Name")] = Read(expression);
                    }
                }
                Cache[type] = conditions;
                return conditions;
            }
        }

        private static CodeExpression Read(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "CodeBinaryOperatorExpression":
                    return new CodeBinaryOperatorExpression(
                        Read(Part(element, "Left")),
                        Enum.Parse<CodeBinaryOperatorType>((string)element.Attribute("Operator")),
                        Read(Part(element, "Right")));
                case "CodePropertyReferenceExpression":
                    return new CodePropertyReferenceExpression(Read(Part(element, "TargetObject")), (string)element.Attribute("PropertyName"));
                case "CodeThisReferenceExpression":
                    return new CodeThisReferenceExpression();
                case "CodePrimitiveExpression":
                    XElement value = Part(element, "Value");
                    return new CodePrimitiveExpression(value == null ? null : ReadPrimitive(value));
                default:
                    throw new InvalidOperationException("Unsupported rule element '" + element.Name.LocalName + "'.");
            }
        }

        private static XElement Part(XElement element, string name)
        {
            XElement part = element.Element(element.Name + "." + name);
            return part == null ? null : part.Elements().First();
        }

        private static object ReadPrimitive(XElement element)
        {
            Type type = Type.GetType("System." + element.Name.LocalName);
            if (type == null)
            {
                throw new InvalidOperationException("Unsupported rule primitive '" + element.Name.LocalName + "'.");
            }
            return Convert.ChangeType(element.Value, type, CultureInfo.InvariantCulture);
        }

        private static object Eval(CodeExpression expression, object root)
        {
            switch (expression)
            {
                case CodeThisReferenceExpression:
                    return root;
                case CodePrimitiveExpression primitive:
                    return primitive.Value;
                case CodePropertyReferenceExpression reference:
                    object target = Eval(reference.TargetObject, root);
                    PropertyInfo property = target.GetType().GetProperty(reference.PropertyName, BindingFlags.Public | BindingFlags.Instance);
                    if (property == null)
                    {
                        throw new InvalidOperationException("Property '" + reference.PropertyName + "' not found on " + target.GetType().FullName + ".");
                    }
                    return property.GetValue(target);
                case CodeBinaryOperatorExpression binary:
                    return EvalBinary(binary, root);
                default:
                    throw new InvalidOperationException("Unsupported rule expression '" + expression.GetType().Name + "'.");
            }
        }

        private static object EvalBinary(CodeBinaryOperatorExpression binary, object root)
        {
            switch (binary.Operator)
            {
                case CodeBinaryOperatorType.BooleanOr:
                    return (bool)Eval(binary.Left, root) || (bool)Eval(binary.Right, root);
                case CodeBinaryOperatorType.ValueEquality:
                    // ValueEquality here uses object.Equals on the boxed values, so an Int32 1 and
                    // an Int64 1 compare unequal; the WF3 rule engine promotes numeric types
                    // before it compares them.
                    return Equals(Eval(binary.Left, root), Eval(binary.Right, root));
                default:
                    throw new InvalidOperationException("Unsupported rule operator '" + binary.Operator + "'.");
            }
        }
    }
}
