/*
 * Runs MyWorkflow end to end on the stub workflow runtime and checks what it leaves behind. Each
 * test builds a Run, which writes form fields to a temp file, loads them as a RequisitionDocument
 * and starts one workflow instance whose DocumentService sits inside an
 * ExternalDataExchangeService. WaitIdle and WaitEnd block on the runtime's Idled, Completed and
 * Terminated events. Approve and Reject on that service move the instance on. Results are read
 * from the WFL_REQUISITIONS and WFL_REQUISITION_STEPS tables, from the list of users the service
 * sent the document to, and from the shared RequisitionService's Submitted list.
 */
namespace MIBERA.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Workflow.Activities;
    using System.Workflow.ComponentModel;
    using System.Workflow.Runtime;
    using MIBERA.Example;
    using MIBERA.Stubs;
    using MIBERA.Workflow.Activities;
    using MySqlConnector;
    using Xunit;

    public class WorkflowTests
    {
        private static readonly RequisitionService WebService;

        /// <summary>
        /// Runs once, before any test of this class. It creates the shared RequisitionService at a
        /// local address and puts the same base URL, without its trailing slash, in
        /// MIBERA_WEBSERVICE_URL.
        /// </summary>
        static WorkflowTests()
        {
            WebService = new RequisitionService("http://127.0.0.1:5089/RequisitionService/");
            Environment.SetEnvironmentVariable("MIBERA_WEBSERVICE_URL", "http://127.0.0.1:5089/RequisitionService");
        }

        [Fact]
        public void EveryActivitySitsInTheTreeOnce()
        {
            MyWorkflow workflow = new MyWorkflow();
            List<string> names = new List<string>();
            // The stack is seeded with the top-level children, so the MyWorkflow root itself is
            // neither counted nor checked.
            Stack<Activity> pending = new Stack<Activity>(workflow.Activities);
            while (pending.Count > 0)
            {
                Activity activity = pending.Pop();
                names.Add(activity.Name);
                if (activity is ListenActivity)
                {
                    Assert.Equal(2, ((ListenActivity)activity).Activities.OfType<EventDrivenActivity>().Count());
                }
                if (activity is DatabaseActivity)
                {
                    Assert.DoesNotContain("password", ((DatabaseActivity)activity).ConnectionString.ConnectionStringText, StringComparison.OrdinalIgnoreCase);
                }
                if (activity is CompositeActivity)
                {
                    ((CompositeActivity)activity).Activities.ToList().ForEach(pending.Push);
                }
            }
            // Both counts are 685 only if the tree holds exactly 685 activities and no name
            // repeats. One duplicated name would leave the distinct count at 684 while names.Count
            // stays at 685.
            Assert.Equal(685, names.Distinct().Count());
            Assert.Equal(685, names.Count);
        }

        [Fact]
        public void SubmitImportsTheFormAndSendsToTheFirstPerson()
        {
            Run run = new Run("stationery");
            // The first WaitIdle returns whoever holds the document once the workflow first waits
            // for a decision. After submit, the requisition row must read IS_APPROVED 0 for rania,
            // and there must be one step row, also for rania.
            Assert.Equal("salem", run.WaitIdle());
            MyWorkflow workflow = (MyWorkflow)run.Instance.GetWorkflowDefinition();
            Assert.Equal(run.Number, workflow.ctrlRequisitonNumberTBValue);
            Assert.Equal("stationery", workflow.ctrlRequisitionTypeRBValue);
            Assert.Equal("0|rania", Requisition(run.Number));
            Assert.Equal(new[] { "rania" }, Steps(run.Number));
        }

        [Fact]
        public void RouteIsPickedByTheFormValues()
        {
            Assert.Equal("fatima", new Run("it", "ctrltypelistValue=local").WaitIdle());
            Assert.Equal("hassan", new Run("it", "ctrltypelistValue=other").WaitIdle());
            Run none = new Run("none");
            Assert.Equal("khaled", none.WaitIdle());
            // The "none" type reaches a holder without writing any step row.
            Assert.Empty(Steps(none.Number));
        }

        [Fact]
        public void ApproveRecordsTheStepAndMovesOn()
        {
            Run run = new Run("stationery");
            run.WaitIdle();
            // Approve raises the decision for this instance's Id. The second WaitIdle consumes the
            // next idle signal, so it returns only after the workflow has waited again.
            run.Documents.Approve(run.Id);
            Assert.Equal("ahmed", run.WaitIdle());
            Assert.Equal(new[] { "rania", "salem" }, Steps(run.Number));
        }

        [Fact]
        public void RejectSendsBackToTheInitiatorAndTerminates()
        {
            Run run = new Run("stationery");
            run.WaitIdle();
            run.Documents.Reject(run.Id);
            // TerminateActivity reaches the test as WorkflowTerminatedException, because the stub
            // runtime replaces its internal signal with that type.
            Assert.IsType<WorkflowTerminatedException>(run.WaitEnd());
            Assert.Equal("rania", run.Documents.Holder(run.Id));
            Assert.Equal("4|hassan", Requisition(run.Number));
            Assert.Equal(new[] { "rania" }, Steps(run.Number));

            // With the reset checkbox set, the same rejection must leave the row at "0|salem" and
            // write no step rows.
            Run reset = new Run("stationery", "ctrlresetckeckbox=True");
            reset.WaitIdle();
            reset.Documents.Reject(reset.Id);
            Assert.IsType<WorkflowTerminatedException>(reset.WaitEnd());
            Assert.Equal("0|salem", Requisition(reset.Number));
            Assert.Empty(Steps(reset.Number));
        }

        [Fact]
        public void DisabledStepsAreSkippedAndAFailingProcedureFaults()
        {
            Run run = new Run("stationery");
            run.WaitIdle();
            run.Documents.Approve(run.Id);
            run.WaitIdle();
            run.Documents.Reject(run.Id);
            Assert.IsType<WorkflowTerminatedException>(run.WaitEnd());
            Assert.Equal("0|rania", Requisition(run.Number));

            // A 120-character requisition number makes the run end with a MySqlException. It
            // arrives unwrapped because the stub runtime strips TargetInvocationException layers.
            // No WaitIdle is done first, since the run faults before any decision.
            Run failing = new Run("stationery", "ctrlRequisitonNumberTBValue=" + new string('9', 120));
            Assert.IsType<MySqlException>(failing.WaitEnd());
        }

        [Fact]
        public void WebServiceStepSubmitsThePlantRequisition()
        {
            Run run = new Run("plant");
            Assert.Equal("ahmed", run.WaitIdle());
            Assert.Contains(run.Number, WebService.Submitted);
        }

        [Fact]
        public void FinalStepAssignsTheDocumentToThePosition()
        {
            Run run = new Run("none");
            run.WaitIdle();
            run.Documents.Approve(run.Id);
            // Null means the workflow ended through WorkflowCompleted, which leaves outcome unset.
            Assert.Null(run.WaitEnd());
            // Sent holds every user the document was sent to, in order, so the same recipient can
            // appear more than once.
            Assert.Equal(new[] { "khaled", "purchasing officer", "purchasing officer", "rania" }, run.Sent);
            Assert.Equal("1|purchasing officer", Requisition(run.Number));
        }

        private static string Requisition(string number)
        {
            // Each row is "IS_APPROVED|USERNAME", for example "0|rania". A missing requisition
            // gives null rather than an empty string.
            List<string> rows = Query("SELECT CONCAT(IS_APPROVED, '|', USERNAME) FROM WFL_REQUISITIONS WHERE ID = @id", number);
            return rows.Count == 0 ? null : rows[0];
        }

        private static List<string> Steps(string number)
        {
            return Query("SELECT USERNAME FROM WFL_REQUISITION_STEPS WHERE REQ_ID = @id ORDER BY ID", number);
        }

        private static List<string> Query(string sql, string number)
        {
            // MIBERA_MARIADB, when set, replaces the local default connection string.
            string connection = Environment.GetEnvironmentVariable("MIBERA_MARIADB") ?? "Server=127.0.0.1;Port=3306;Database=mibera;User ID=mibera;Password=mibera";
            List<string> rows = new List<string>();
            using (MySqlConnection db = new MySqlConnection(connection))
            using (MySqlCommand command = new MySqlCommand(sql, db))
            {
                db.Open();
                command.Parameters.AddWithValue("@id", number);
                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // GetString reads only the first column of each row.
                        rows.Add(reader.GetString(0));
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// Wraps one workflow instance with its own runtime and DocumentService, so the tests share
        /// no instance state. The semaphore counts idle events: an idle raised before WaitIdle is
        /// called is kept, and each WaitIdle consumes exactly one. The reset event stays set once
        /// the instance has ended.
        /// </summary>
        private sealed class Run
        {
            private readonly SemaphoreSlim idled = new SemaphoreSlim(0);
            private readonly ManualResetEventSlim ended = new ManualResetEventSlim();
            private Exception outcome;

            public Run(string type, params string[] fields)
            {
                this.Number = "T-" + Guid.NewGuid().ToString("N").Substring(0, 12);
                List<string> lines = new List<string> { "Initiator=rania", "ctrlRequisitonNumberTBValue=" + this.Number, "ctrlRequisitionTypeRBValue=" + type, "ctrltypelistValue=stock", "wfDropDownList13137Value=direct", "ctrlresetckeckbox=False" };
                // Extra fields are appended after the defaults, so a key passed here appears twice
                // in the file, after its default line.
                lines.AddRange(fields);
                string file = Path.GetTempFileName();
                File.WriteAllLines(file, lines);
                RequisitionDocument document = RequisitionDocument.Load(file);
                // Number is read back from the loaded document, so the database lookups use the
                // value the document produced rather than the generated one.
                this.Number = document["ctrlRequisitonNumberTBValue"];

                WorkflowRuntime runtime = new WorkflowRuntime();
                ExternalDataExchangeService exchange = new ExternalDataExchangeService();
                runtime.AddService(exchange);
                exchange.AddService(this.Documents);
                // Sent is locked because the handler runs on whatever thread raises DocumentSent,
                // not necessarily the test thread.
                this.Documents.DocumentSent += (instance, user) => { lock (this.Sent) { this.Sent.Add(user); } };
                runtime.WorkflowIdled += (sender, e) => this.idled.Release();
                runtime.WorkflowCompleted += (sender, e) => this.ended.Set();
                // outcome is written before the event is set, so WaitEnd sees the exception once
                // its wait returns.
                runtime.WorkflowTerminated += (sender, e) => { this.outcome = e.Exception; this.ended.Set(); };
                runtime.StartRuntime();
                // The stub runtime assigns each named value to a public property of MyWorkflow by
                // reflection and throws ArgumentException if one is missing. The instance id is
                // the same Id that the test later passes to Approve, Reject and Holder.
                this.Instance = runtime.CreateWorkflow(typeof(MyWorkflow), new Dictionary<string, object> { { "Document", document }, { "Initiator", "rania" }, { "WFInstanceID", this.Id } }, this.Id);
                this.Instance.Start();
            }

            public Guid Id { get; } = Guid.NewGuid();

            public string Number { get; }

            public DocumentService Documents { get; } = new DocumentService();

            public List<string> Sent { get; } = new List<string>();

            public WorkflowInstance Instance { get; }

            public string WaitIdle()
            {
                // The wait fails the test after 30 seconds. Otherwise it returns the current
                // holder that DocumentService reports for this Id.
                Assert.True(this.idled.Wait(TimeSpan.FromSeconds(30)), "the workflow did not wait for a decision");
                return this.Documents.Holder(this.Id);
            }

            public Exception WaitEnd()
            {
                // Returns null after normal completion, or the exception given to
                // WorkflowTerminated.
                Assert.True(this.ended.Wait(TimeSpan.FromSeconds(30)), "the workflow did not end");
                return this.outcome;
            }
        }
    }
}
