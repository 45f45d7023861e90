/*
 * Defines the contract between workflows and their host. Documents expose read-only fields by
 * control name. IDocumentService carries the ExternalDataExchange attribute, so the exchange
 * service routes its approve and reject events to workflow instances.
 */
namespace MIBERA.Workflow.DocumentBase
{
    using System;
    using System.Workflow.Activities;

    public enum Category
    {
        Web
    }

    public interface IDocument
    {
        string this[string controlName] { get; }
    }

    [ExternalDataExchange]
    public interface IDocumentService
    {
        event EventHandler<DocumentEventArgs> RaiseApproveDocumentWorkflowEvent;

        event EventHandler<DocumentEventArgs> RaiseRejectDocumentWorkflowEvent;

        void SendDocument(Guid instanceId, string userName, IDocument document);
    }

    public class DocumentEventArgs : ExternalDataEventArgs
    {
        /// <summary>
        /// The base id tells the exchange service which workflow instance receives the event.
        /// </summary>
        public DocumentEventArgs(Guid instanceId, string userName, IDocument document)
            : base(instanceId)
        {
            this.UserName = userName;
            this.Document = document;
        }

        public string UserName { get; private set; }

        public IDocument Document { get; private set; }
    }
}
