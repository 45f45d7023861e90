// Plain stand-in for Windows Workflow Foundation 3's System.Workflow engine (not available on .NET), holding only the members this project calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Workflow.Activities;
using System.Workflow.Runtime;

namespace System.Workflow.ComponentModel
{
    public sealed class DependencyProperty
    {
        private DependencyProperty(string name, Type propertyType, Type ownerType)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
        }

        public string Name { get; }
        public Type PropertyType { get; }
        public Type OwnerType { get; }

        /// <summary>
        /// This stub accepts any name, including one already registered for the same owner; the WF3
        /// Register throws on such a duplicate.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType)
        {
            return new DependencyProperty(name, propertyType, ownerType);
        }
    }

    public abstract class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        private readonly Dictionary<DependencyProperty, ActivityBind> bindings = new Dictionary<DependencyProperty, ActivityBind>();

        protected virtual Activity BindingContext => null;

        public object GetValue(DependencyProperty p)
        {
            if (bindings.TryGetValue(p, out ActivityBind bind))
            {
                return bind.GetRuntimeValue(BindingContext);
            }
            if (values.TryGetValue(p, out object value))
            {
                return value;
            }
            return p.PropertyType.IsValueType ? Activator.CreateInstance(p.PropertyType) : null;
        }

        public void SetValue(DependencyProperty p, object value)
        {
            bindings.Remove(p);
            values[p] = value;
        }

        public void SetBinding(DependencyProperty p, ActivityBind bind)
        {
            values.Remove(p);
            bindings[p] = bind;
        }
    }

    public class Activity : DependencyObject
    {
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
        public CompositeActivity Parent { get; internal set; }
        public Activity RootActivity => Parent == null ? this : Parent.RootActivity;
        protected override Activity BindingContext => this;

        public Activity GetActivityByName(string name) => Find(RootActivity, name);

        protected internal virtual ActivityExecutionStatus Execute(ActivityExecutionContext executionContext) => ActivityExecutionStatus.Closed;

        private static Activity Find(Activity activity, string name)
        {
            if (activity.Name == name)
            {
                return activity;
            }
            if (activity is CompositeActivity composite)
            {
                foreach (Activity child in composite.Activities)
                {
                    Activity found = Find(child, name);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }
    }

    public class CompositeActivity : Activity
    {
        public CompositeActivity() => Activities = new ActivityCollection(this);

        public ActivityCollection Activities { get; }
        protected internal bool CanModifyActivities { get; set; }

        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            foreach (Activity child in Activities)
            {
                executionContext.ExecuteActivity(child);
            }
            return ActivityExecutionStatus.Closed;
        }
    }

    public sealed class ActivityCollection : Collection<Activity>
    {
        private readonly CompositeActivity owner;

        internal ActivityCollection(CompositeActivity owner) => this.owner = owner;

        protected override void InsertItem(int index, Activity item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }
    }

    public enum ActivityExecutionStatus
    {
        Initialized, Executing, Canceling, Closed, Compensating, Faulting
    }

    public sealed class ActivityExecutionContext : IServiceProvider
    {
        private readonly WorkflowInstance instance;

        internal ActivityExecutionContext(WorkflowInstance instance) => this.instance = instance;

        public T GetService<T>() => (T)GetService(typeof(T));

        public object GetService(Type serviceType) => instance.WorkflowRuntime.GetService(serviceType);

        /// <summary>
        /// This stub runs the child at once on the calling thread and returns only when it has
        /// finished; the WF3 method only schedules the child for the runtime to run later.
        /// </summary>
        public void ExecuteActivity(Activity activity)
        {
            if (activity.Enabled)
            {
                activity.Execute(this);
            }
        }

        /// <summary>
        /// WorkflowIdled is raised here before the queue is checked, so an instance that already
        /// has a matching event queued still reports idle; the WF3 runtime goes idle only when it
        /// has no scheduled work left.
        /// </summary>
        internal int WaitForEvent(IList<HandleExternalEventActivity> handlers, out EventArgs args)
        {
            instance.WorkflowRuntime.RaiseIdled(instance);
            return instance.TakeEvent(handlers, out args);
        }
    }

    public sealed class ActivityBind
    {
        public ActivityBind()
        {
        }

        public ActivityBind(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; set; }
        public string Path { get; set; }

        public object GetRuntimeValue(Activity activity)
        {
            Activity target = activity.GetActivityByName(Name);
            if (target == null)
            {
                throw new InvalidOperationException("ActivityBind target activity '" + Name + "' not found.");
            }
            // Path is read as one public property name, so a dotted path such as "A.B" is not
            // found here; WF3 bindings can follow nested paths.
            PropertyInfo property = target.GetType().GetProperty(Path, BindingFlags.Public | BindingFlags.Instance);
            if (property == null)
            {
                throw new InvalidOperationException("Property '" + Path + "' not found on activity '" + Name + "'.");
            }
            return property.GetValue(target);
        }
    }

    public sealed class WorkflowParameterBinding : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(WorkflowParameterBinding));

        public string ParameterName { get; set; }
        internal Activity Owner { get; set; }
        protected override Activity BindingContext => Owner;

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }

    public sealed class WorkflowParameterBindingCollection : Collection<WorkflowParameterBinding>
    {
        private readonly Activity owner;

        public WorkflowParameterBindingCollection(Activity owner) => this.owner = owner;

        protected override void InsertItem(int index, WorkflowParameterBinding item)
        {
            item.Owner = owner;
            base.InsertItem(index, item);
        }
    }

    public sealed class TerminateActivity : Activity
    {
        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext) => throw new TerminateSignal();
    }

    internal sealed class TerminateSignal : Exception
    {
    }

    public class WorkflowTerminatedException : Exception
    {
        internal WorkflowTerminatedException()
            : base("Workflow instance terminated by TerminateActivity")
        {
        }
    }

    public abstract class ActivityCondition
    {
        public abstract bool Evaluate(Activity activity, IServiceProvider provider);
    }
}

namespace System.Workflow.ComponentModel.Compiler
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class WorkflowMarkupSourceAttribute : Attribute
    {
        public WorkflowMarkupSourceAttribute(string fileName, string md5Digest)
        {
            FileName = fileName;
            MD5Digest = md5Digest;
        }

        public string FileName { get; }
        public string MD5Digest { get; }
    }
}
