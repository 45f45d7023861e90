// Plain stand-in for Windows Workflow Foundation 3's System.Workflow engine (not available on .NET), holding only the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;

namespace System.Workflow.Runtime
{
    public sealed class WorkflowEnvironment
    {
        [ThreadStatic]
        private static Guid instanceId;

        private WorkflowEnvironment()
        {
        }

        public static Guid WorkflowInstanceId
        {
            get { return instanceId; }
            internal set { instanceId = value; }
        }
    }

    public class WorkflowRuntime : IDisposable
    {
        private readonly List<object> services = new List<object>();
        private readonly Dictionary<Guid, WorkflowInstance> running = new Dictionary<Guid, WorkflowInstance>();

        public event EventHandler<WorkflowCompletedEventArgs> WorkflowCompleted;
        public event EventHandler<WorkflowTerminatedEventArgs> WorkflowTerminated;
        public event EventHandler<WorkflowEventArgs> WorkflowIdled;

        public void AddService(object service)
        {
            if (service is ExternalDataExchangeService exchange)
            {
                exchange.Runtime = this;
            }
            services.Add(service);
        }

        /// <summary>
        /// Empty in this stub; the WF3 StartRuntime starts the added services and raises the
        /// runtime's Started event.
        /// </summary>
        public void StartRuntime()
        {
        }

        /// <summary>
        /// Empty in this stub; disposing the WF3 runtime stops it and its services.
        /// </summary>
        public void Dispose()
        {
        }

        public WorkflowInstance CreateWorkflow(Type workflowType, Dictionary<string, object> namedArgumentValues, Guid instanceId)
        {
            Activity root = (Activity)Activator.CreateInstance(workflowType);
            foreach (KeyValuePair<string, object> pair in namedArgumentValues ?? new Dictionary<string, object>())
            {
                PropertyInfo property = workflowType.GetProperty(pair.Key, BindingFlags.Public | BindingFlags.Instance);
                if (property == null)
                {
                    throw new ArgumentException("Workflow " + workflowType.FullName + " has no public property '" + pair.Key + "'.", nameof(namedArgumentValues));
                }
                property.SetValue(root, pair.Value);
            }
            return new WorkflowInstance(instanceId, this, root);
        }

        internal object GetService(Type serviceType)
        {
            if (serviceType.IsInstanceOfType(this))
            {
                return this;
            }
            return services.Find(serviceType.IsInstanceOfType)
                ?? services.OfType<ExternalDataExchangeService>().SelectMany(exchange => exchange.Services).FirstOrDefault(serviceType.IsInstanceOfType);
        }

        internal void SetRunning(WorkflowInstance instance, bool isRunning)
        {
            lock (running)
            {
                if (isRunning)
                {
                    running[instance.InstanceId] = instance;
                }
                else
                {
                    running.Remove(instance.InstanceId);
                }
            }
        }

        internal WorkflowInstance FindRunning(Guid instanceId)
        {
            lock (running)
            {
                return running.TryGetValue(instanceId, out WorkflowInstance instance) ? instance : null;
            }
        }

        internal void RaiseIdled(WorkflowInstance instance) => WorkflowIdled?.Invoke(this, new WorkflowEventArgs(instance));

        internal void RaiseCompleted(WorkflowInstance instance) => WorkflowCompleted?.Invoke(this, new WorkflowCompletedEventArgs(instance));

        internal void RaiseTerminated(WorkflowInstance instance, Exception exception)
        {
            WorkflowTerminated?.Invoke(this, new WorkflowTerminatedEventArgs(instance, exception));
        }
    }

    public sealed class WorkflowInstance
    {
        private readonly Activity root;
        private readonly List<(Type InterfaceType, string EventName, EventArgs Args)> queue = new List<(Type, string, EventArgs)>();

        internal WorkflowInstance(Guid instanceId, WorkflowRuntime runtime, Activity root)
        {
            InstanceId = instanceId;
            WorkflowRuntime = runtime;
            this.root = root;
        }

        public Guid InstanceId { get; }
        public WorkflowRuntime WorkflowRuntime { get; }

        public Activity GetWorkflowDefinition() => root;

        /// <summary>
        /// Every instance runs on a new background thread of its own that lives until the workflow
        /// ends. The WF3 runtime instead hands work items to its scheduler service.
        /// </summary>
        public void Start()
        {
            WorkflowRuntime.SetRunning(this, true);
            new Thread(Run) { IsBackground = true }.Start();
        }

        internal void Enqueue(Type interfaceType, string eventName, EventArgs args)
        {
            lock (queue)
            {
                queue.Add((interfaceType, eventName, args));
                Monitor.PulseAll(queue);
            }
        }

        internal int TakeEvent(IList<HandleExternalEventActivity> handlers, out EventArgs args)
        {
            lock (queue)
            {
                while (true)
                {
                    for (int i = 0; i < queue.Count; i++)
                    {
                        for (int h = 0; h < handlers.Count; h++)
                        {
                            if (handlers[h].InterfaceType == queue[i].InterfaceType && handlers[h].EventName == queue[i].EventName)
                            {
                                args = queue[i].Args;
                                queue.RemoveAt(i);
                                return h;
                            }
                        }
                    }
                    Monitor.Wait(queue);
                }
            }
        }

        private void Run()
        {
            WorkflowEnvironment.WorkflowInstanceId = InstanceId;
            Exception fault = null;
            try
            {
                root.Execute(new ActivityExecutionContext(this));
            }
            catch (Exception exception)
            {
                fault = exception;
                while (fault is TargetInvocationException && fault.InnerException != null)
                {
                    fault = fault.InnerException;
                }
            }
            WorkflowRuntime.SetRunning(this, false);
            if (fault == null)
            {
                WorkflowRuntime.RaiseCompleted(this);
            }
            else
            {
                WorkflowRuntime.RaiseTerminated(this, fault is TerminateSignal ? new WorkflowTerminatedException() : fault);
            }
        }
    }

    public class WorkflowEventArgs : EventArgs
    {
        internal WorkflowEventArgs(WorkflowInstance instance) => WorkflowInstance = instance;

        public WorkflowInstance WorkflowInstance { get; }
    }

    public class WorkflowCompletedEventArgs : WorkflowEventArgs
    {
        internal WorkflowCompletedEventArgs(WorkflowInstance instance)
            : base(instance)
        {
        }
    }

    public class WorkflowTerminatedEventArgs : WorkflowEventArgs
    {
        internal WorkflowTerminatedEventArgs(WorkflowInstance instance, Exception exception)
            : base(instance)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
