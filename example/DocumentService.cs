/*
 * Holds requisition documents and tracks who currently holds each workflow instance's document.
 * RequisitionDocument parses a key=value text file into a field map that is read by control name.
 * DocumentService records the holder and the document for an instance when a workflow activity
 * calls SendDocument. Approve or Reject later raise the matching event with that stored pair, so
 * Holder, Approve and Reject all need an earlier SendDocument for the same instance id.
 */
namespace MIBERA.Example
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using MIBERA.Workflow.DocumentBase;

    public class RequisitionDocument : IDocument
    {
        private readonly Dictionary<string, string> fields = new Dictionary<string, string>();

        public string this[string controlName]
        {
            get
            {
                string value;
                // An unknown control name yields an empty string rather than null.
                return this.fields.TryGetValue(controlName, out value) ? value : "";
            }
        }

        public static RequisitionDocument Load(string path)
        {
            RequisitionDocument document = new RequisitionDocument();
            foreach (string line in File.ReadAllLines(path))
            {
                int equals = line.IndexOf('=');
                // For "Initiator = jdoe", equals is 10, giving key "Initiator" and value "jdoe".
                // Lines without '=' (-1), lines with an empty key (0) and lines starting with '#'
                // are skipped, and a repeated key keeps its last value.
                if (equals > 0 && !line.StartsWith("#"))
                {
                    document.fields[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
            return document;
        }
    }

    public class DocumentService : IDocumentService
    {
        /// <summary>
        /// The lock on holders guards both dictionaries.
        /// </summary>
        private readonly Dictionary<Guid, string> holders = new Dictionary<Guid, string>();
        private readonly Dictionary<Guid, IDocument> documents = new Dictionary<Guid, IDocument>();

        public event EventHandler<DocumentEventArgs> RaiseApproveDocumentWorkflowEvent;

        public event EventHandler<DocumentEventArgs> RaiseRejectDocumentWorkflowEvent;

        public event Action<Guid, string> DocumentSent;

        public void SendDocument(Guid instanceId, string userName, IDocument document)
        {
            lock (this.holders)
            {
                // A repeat send for the same instance replaces both the holder and the document.
                this.holders[instanceId] = userName;
                this.documents[instanceId] = document;
            }
            if (this.DocumentSent != null)
            {
                this.DocumentSent(instanceId, userName);
            }
        }

        public string Holder(Guid instanceId)
        {
            lock (this.holders)
            {
                return this.holders[instanceId];
            }
        }

        public void Approve(Guid instanceId)
        {
            // Needs a subscriber, which ExternalDataExchangeService.AddService attaches; with
            // none, invoking the null event throws.
            this.RaiseApproveDocumentWorkflowEvent(this, this.EventArgs(instanceId));
        }

        public void Reject(Guid instanceId)
        {
            this.RaiseRejectDocumentWorkflowEvent(this, this.EventArgs(instanceId));
        }

        private DocumentEventArgs EventArgs(Guid instanceId)
        {
            lock (this.holders)
            {
                return new DocumentEventArgs(instanceId, this.holders[instanceId], this.documents[instanceId]);
            }
        }
    }
}
