// Plain stand-in for Windows Workflow Foundation 3's System.Workflow engine (not available on .NET), holding only the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;

namespace System.Workflow.Activities
{
    public class SequentialWorkflowActivity : CompositeActivity
    {
    }

    public sealed class IfElseActivity : CompositeActivity
    {
        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            foreach (Activity child in Activities)
            {
                if (child is IfElseBranchActivity branch && branch.Enabled
                    && (branch.Condition == null || branch.Condition.Evaluate(branch, executionContext)))
                {
                    executionContext.ExecuteActivity(branch);
                    break;
                }
            }
            return ActivityExecutionStatus.Closed;
        }
    }

    public sealed class IfElseBranchActivity : CompositeActivity
    {
        public ActivityCondition Condition { get; set; }
    }

    public sealed class EventDrivenActivity : CompositeActivity
    {
    }

    public sealed class ListenActivity : CompositeActivity
    {
        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            List<EventDrivenActivity> branches = new List<EventDrivenActivity>();
            List<HandleExternalEventActivity> handlers = new List<HandleExternalEventActivity>();
            foreach (Activity child in Activities)
            {
                // This stub waits only on branches led by a HandleExternalEventActivity, unlike
                // WF3, where a branch led by any event activity, such as a DelayActivity, also
                // competes.
                if (child.Enabled && child is EventDrivenActivity branch && branch.Activities.Count > 0
                    && branch.Activities[0] is HandleExternalEventActivity handler)
                {
                    branches.Add(branch);
                    handlers.Add(handler);
                }
            }
            int index = executionContext.WaitForEvent(handlers, out EventArgs args);
            handlers[index].Deliver(args);
            for (int i = 1; i < branches[index].Activities.Count; i++)
            {
                executionContext.ExecuteActivity(branches[index].Activities[i]);
            }
            return ActivityExecutionStatus.Closed;
        }
    }

    public class HandleExternalEventActivity : Activity
    {
        public Type InterfaceType { get; set; }
        public string EventName { get; set; }

        public event EventHandler<ExternalDataEventArgs> Invoked;

        protected virtual void OnInvoked(EventArgs e)
        {
        }

        internal void Deliver(EventArgs e)
        {
            OnInvoked(e);
            Invoked?.Invoke(this, (ExternalDataEventArgs)e);
        }

        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            executionContext.WaitForEvent(new[] { this }, out EventArgs args);
            Deliver(args);
            return ActivityExecutionStatus.Closed;
        }
    }

    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class ExternalDataExchangeAttribute : Attribute
    {
    }

    public class ExternalDataEventArgs : EventArgs
    {
        public ExternalDataEventArgs(Guid instanceId) => InstanceId = instanceId;

        public Guid InstanceId { get; }
    }

    public class ExternalDataExchangeService
    {
        internal WorkflowRuntime Runtime { get; set; }

        internal List<object> Services { get; } = new List<object>();

        public void AddService(object service)
        {
            Services.Add(service);
            MethodInfo route = typeof(ExternalDataExchangeService).GetMethod(nameof(Route), BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (Type interfaceType in service.GetType().GetInterfaces())
            {
                if (!interfaceType.IsDefined(typeof(ExternalDataExchangeAttribute), false))
                {
                    continue;
                }
                foreach (EventInfo eventInfo in interfaceType.GetEvents())
                {
                    ParameterExpression[] parameters = eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters()
                        .Select(p => Expression.Parameter(p.ParameterType, p.Name))
                        .ToArray();
                    Expression body = Expression.Call(
                        Expression.Constant(this),
                        route,
                        Expression.Constant(interfaceType),
                        Expression.Constant(eventInfo.Name),
                        Expression.Convert(parameters[1], typeof(ExternalDataEventArgs)));
                    eventInfo.AddEventHandler(service, Expression.Lambda(eventInfo.EventHandlerType, body, parameters).Compile());
                }
            }
        }

        private void Route(Type interfaceType, string eventName, ExternalDataEventArgs args)
        {
            WorkflowInstance instance = Runtime.FindRunning(args.InstanceId);
            if (instance == null)
            {
                // An instance that is not running gives InvalidOperationException in this stub,
                // whereas WF3 reports a failed delivery with EventDeliveryFailedException.
                throw new InvalidOperationException("No running workflow instance " + args.InstanceId + ".");
            }
            instance.Enqueue(interfaceType, eventName, args);
        }
    }
}
