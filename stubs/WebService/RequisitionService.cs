// Stand-in for the ERP's requisition web service that the workflow's WebService step calls (not available here):
// a small local HTTP service that takes each submitted requisition and answers with its receipt number.
namespace MIBERA.Stubs
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Web;

    public sealed class RequisitionService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<string> submitted = new List<string>();

        public RequisitionService(string prefix)
        {
            this.listener.Prefixes.Add(prefix);
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        public IList<string> Submitted
        {
            get
            {
                lock (this.submitted)
                {
                    return this.submitted.ToArray();
                }
            }
        }

        public void Dispose()
        {
            this.listener.Close();
        }

        private void Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string requisition = HttpUtility.ParseQueryString(body)["P_ID"];
                bool submit = context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath.EndsWith("/SubmitRequisition") && !string.IsNullOrEmpty(requisition);
                int receipt = 0;
                if (submit)
                {
                    lock (this.submitted)
                    {
                        this.submitted.Add(requisition);
                        receipt = this.submitted.Count;
                    }
                }
                context.Response.StatusCode = submit ? 200 : 400;
                using (StreamWriter writer = new StreamWriter(context.Response.OutputStream))
                {
                    writer.Write(submit ? receipt.ToString() : "expected POST SubmitRequisition with P_ID");
                }
            }
        }
    }
}
