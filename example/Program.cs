/*
 * Runs one requisition through MyWorkflow from the console. It loads the document from the file
 * named in the argument and starts a local RequisitionService when MIBERA_WEBSERVICE_URL is unset.
 * It hosts the workflow with DocumentService registered through an ExternalDataExchangeService,
 * and each time the workflow idles it prompts the current holder and raises approve or reject.
 * After completion or termination it prints the rows stored for the requisition number. Exit codes
 * are 2 for bad usage, 1 when input ends while the workflow waits, and 0 otherwise.
 */
namespace MIBERA.Example
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Threading;
    using System.Workflow.Activities;
    using System.Workflow.Runtime;
    using MIBERA.Stubs;

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <requisition file>");
                return 2;
            }
            RequisitionDocument document = RequisitionDocument.Load(args[0]);
            RequisitionService webService = null;
            if (Environment.GetEnvironmentVariable("MIBERA_WEBSERVICE_URL") == null)
            {
                // HttpListener prefixes must end in '/'. The variable may omit it, since
                // WebServiceActivity trims any trailing '/' and adds one before the method name.
                webService = new RequisitionService("http://127.0.0.1:5088/RequisitionService/");
                Environment.SetEnvironmentVariable("MIBERA_WEBSERVICE_URL", "http://127.0.0.1:5088/RequisitionService");
            }
            using (WorkflowRuntime runtime = new WorkflowRuntime())
            {
                ExternalDataExchangeService exchange = new ExternalDataExchangeService();
                runtime.AddService(exchange);
                DocumentService documents = new DocumentService();
                // Registering subscribes the exchange to the service's approve and reject events,
                // and Approve and Reject below depend on that handler.
                exchange.AddService(documents);
                documents.DocumentSent += (instance, user) => Console.WriteLine("sent to " + user);
                // idled resets itself after each wait, so one idle yields one prompt; ended stays
                // set once the workflow finishes.
                AutoResetEvent idled = new AutoResetEvent(false);
                ManualResetEvent ended = new ManualResetEvent(false);
                string outcome = null;
                runtime.WorkflowIdled += (sender, e) => idled.Set();
                runtime.WorkflowCompleted += (sender, e) => { outcome = "completed"; ended.Set(); };
                runtime.WorkflowTerminated += (sender, e) => { outcome = "terminated: " + e.Exception.Message; ended.Set(); };
                runtime.StartRuntime();

                Guid id = Guid.NewGuid();
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("Document", document);
                parameters.Add("Initiator", document["Initiator"]);
                parameters.Add("WFInstanceID", id);
                // The same id is both the runtime instance id and the WFInstanceID parameter. The
                // id passed below to Holder, Approve and Reject therefore matches the one
                // SendDocument records.
                runtime.CreateWorkflow(typeof(MyWorkflow), parameters, id).Start();

                // WaitAny returns the lowest signalled index, so when both handles are set, ended
                // (0) wins and the loop stops.
                while (WaitHandle.WaitAny(new WaitHandle[] { ended, idled }) == 1)
                {
                    Console.Write(documents.Holder(id) + "> ");
                    string line = Console.ReadLine();
                    if (line == null)
                    {
                        Console.WriteLine();
                        Console.WriteLine("left waiting at " + documents.Holder(id));
                        // Returning here skips disposing the web service and printing rows.
                        return 1;
                    }
                    if (line.Trim() == "reject")
                    {
                        documents.Reject(id);
                    }
                    else if (line.Trim() == "approve")
                    {
                        documents.Approve(id);
                    }
                    else
                    {
                        Console.WriteLine("type approve or reject");
                        // No event was raised, so the workflow will not idle again; setting idled
                        // by hand brings the prompt back.
                        idled.Set();
                    }
                }
                Console.WriteLine("workflow " + outcome);
            }
            if (webService != null)
            {
                webService.Dispose();
            }
            // The key is the document field name as written; a missing field gives an empty id.
            PrintRows(document["ctrlRequisitonNumberTBValue"]);
            return 0;
        }

        private static void PrintRows(string requisition)
        {
            using (SqlConnection connection = new SqlConnection(""))
            {
                connection.Open();
                // Each entry joins a table name with its key column, giving for example "SELECT *
                // FROM WFL_REQUISITIONS WHERE ID = @id". The first word becomes the heading, and
                // the requisition number goes in as a parameter.
                foreach (string table in new[] { "WFL_REQUISITIONS WHERE ID", "WFL_REQUISITION_STEPS WHERE REQ_ID" })
                {
                    using (SqlCommand command = new SqlCommand("SELECT * FROM " + table + " = @id", connection))
                    {
                        command.Parameters.AddWithValue("@id", requisition);
                        DataSet rows = new DataSet();
                        using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                        {
                            adapter.Fill(rows);
                        }
                        Console.WriteLine(table.Split(' ')[0] + ":");
                        foreach (DataRow row in rows.Tables[0].Rows)
                        {
                            Console.WriteLine("  " + string.Join(" | ", row.ItemArray));
                        }
                    }
                }
            }
        }
    }
}
