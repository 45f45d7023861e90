/*
 * Defines the activities the requisition workflow is built from. ImportPageActivity copies
 * document fields into workflow properties, and the routing activities hand the document to a user
 * or position through IDocumentService.SendDocument. The approve and reject handlers keep the
 * document delivered with the event. DatabaseActivity and WebServiceActivity send bound parameter
 * values to a stored procedure or an HTTP endpoint. Activities that need the document or initiator
 * reach them through an ActivityBind on the root workflow's property, resolved at execution time.
 */
namespace MIBERA.Workflow.Activities
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Net.Http;
    using System.Workflow.Activities;
    using System.Workflow.ComponentModel;
    using MIBERA.Workflow.Data;
    using MIBERA.Workflow.DocumentBase;

    public class SquentialWF : SequentialWorkflowActivity
    {
        public Category Category { get; set; }
    }

    public enum ParameterType
    {
        DynamicValue
    }

    public class Parameter
    {
        public string Name { get; set; }

        public ParameterType Type { get; set; }

        public string Value { get; set; }
    }

    public class ImportPageActivity : Activity
    {
        public string ActionButton { get; set; }

        public List<Parameter> DynamicProperties { get; set; }

        public string FilePath { get; set; }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            Activity workflow = this.RootActivity;
            // Resolved on each run, so it yields whatever the workflow's Document holds now,
            // including a copy stored by a reject handler.
            IDocument document = (IDocument)new ActivityBind(workflow.Name, "Document").GetRuntimeValue(this);
            foreach (Parameter parameter in this.DynamicProperties)
            {
                // Only Name is used: it selects both the workflow property and the document field.
                // A parameter named ctrlemployeeValue with the file line "ctrlemployeeValue = 42"
                // sets that property to "42". A null DynamicProperties or an unknown property name
                // throws.
                workflow.GetType().GetProperty(parameter.Name).SetValue(workflow, document[parameter.Name]);
            }
            return ActivityExecutionStatus.Closed;
        }
    }

    /// <summary>
    /// Shared by every routing activity: it records the recipient as holder and closes at once,
    /// leaving the wait to a later event-handling activity.
    /// </summary>
    internal static class DocumentRouting
    {
        internal static ActivityExecutionStatus Send(Activity activity, ActivityExecutionContext executionContext, string userName)
        {
            Activity workflow = activity.RootActivity;
            IDocument document = (IDocument)new ActivityBind(workflow.Name, "Document").GetRuntimeValue(activity);
            // The current instance's id keys the service's records, matching the id the host uses
            // for Holder, Approve and Reject.
            executionContext.GetService<IDocumentService>().SendDocument(System.Workflow.Runtime.WorkflowEnvironment.WorkflowInstanceId, userName, document);
            return ActivityExecutionStatus.Closed;
        }
    }

    public class EmployeeActivity : Activity
    {
        public string UserName { get; set; }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            return DocumentRouting.Send(this, executionContext, this.UserName);
        }
    }

    public class ManagerActivity : Activity
    {
        public string ManagerUserName { get; set; }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            return DocumentRouting.Send(this, executionContext, this.ManagerUserName);
        }
    }

    public class PositionActivity : Activity
    {
        public string PositionName { get; set; }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            return DocumentRouting.Send(this, executionContext, this.PositionName);
        }
    }

    /// <summary>
    /// Behaves exactly as PositionActivity: PositionName becomes the holder.
    /// </summary>
    public class AssignDocumentActivity : Activity
    {
        public string PositionName { get; set; }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            return DocumentRouting.Send(this, executionContext, this.PositionName);
        }
    }

    public class InitiatorActivity : Activity
    {
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // The initiator comes from the workflow's Initiator property, which the host sets at
            // creation.
            string initiator = (string)new ActivityBind(this.RootActivity.Name, "Initiator").GetRuntimeValue(this);
            return DocumentRouting.Send(this, executionContext, initiator);
        }
    }

    public class ApproveDocumentActivity : HandleExternalEventActivity
    {
        public string ActionTitle { get; set; }

        public IDocument Document { get; set; }

        protected override void OnInvoked(EventArgs e)
        {
            // Stores the document on this activity only; the workflow's own Document changes only
            // through an Invoked handler such as RejectDocument_Invoked.
            this.Document = ((DocumentEventArgs)e).Document;
        }
    }

    public class RejectDocumentActivity : HandleExternalEventActivity
    {
        public string ActionTitle { get; set; }

        public IDocument Document { get; set; }

        protected override void OnInvoked(EventArgs e)
        {
            this.Document = ((DocumentEventArgs)e).Document;
        }
    }

    public class DatabaseActivity : Activity
    {
        public DatabaseActivity()
        {
            // The collection is created here with this activity as owner, and its setter is
            // private, so bindings are added to it rather than replaced.
            this.ParameterBindings = new WorkflowParameterBindingCollection(this);
        }

        public string CommandText { get; set; }

        public ConnectionString ConnectionString { get; set; }

        public DataSet DataSet { get; set; }

        public bool ExecuteDataset { get; set; }

        public WorkflowParameterBindingCollection ParameterBindings { get; private set; }

        public int RowsAffected { get; set; }

        public string SourceTable { get; set; }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            using (SqlConnection connection = new SqlConnection(this.ConnectionString.ConnectionStringText))
            using (SqlCommand command = new SqlCommand(this.CommandText, connection))
            {
                // CommandText is always treated as a stored procedure name.
                command.CommandType = CommandType.StoredProcedure;
                foreach (WorkflowParameterBinding binding in this.ParameterBindings)
                {
                    command.Parameters.AddWithValue(binding.ParameterName, binding.Value);
                }
                connection.Open();
                if (this.ExecuteDataset)
                {
                    DataSet dataSet = new DataSet();
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        // Fill returns the number of rows added. RowsAffected therefore counts
                        // rows read in this mode, and rows changed by ExecuteNonQuery in the
                        // other.
                        this.RowsAffected = adapter.Fill(dataSet);
                    }
                    this.DataSet = dataSet;
                }
                else
                {
                    this.RowsAffected = command.ExecuteNonQuery();
                }
            }
            return ActivityExecutionStatus.Closed;
        }
    }

    public class WebServiceActivity : Activity
    {
        public WebServiceActivity()
        {
            this.ParameterBindings = new WorkflowParameterBindingCollection(this);
        }

        public string MethodName { get; set; }

        public WorkflowParameterBindingCollection ParameterBindings { get; private set; }

        public string Url { get; set; }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // The environment variable wins over Url; Program sets it when it starts its local
            // service.
            string url = Environment.GetEnvironmentVariable("MIBERA_WEBSERVICE_URL") ?? this.Url;
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (WorkflowParameterBinding binding in this.ParameterBindings)
            {
                // Convert.ToString turns a null value into an empty form field.
                form[binding.ParameterName] = Convert.ToString(binding.Value);
            }
            using (HttpClient client = new HttpClient())
            {
                client.PostAsync(url.TrimEnd('/') + "/" + this.MethodName, new FormUrlEncodedContent(form)).GetAwaiter().GetResult().EnsureSuccessStatusCode();
            }
            return ActivityExecutionStatus.Closed;
        }
    }
}
