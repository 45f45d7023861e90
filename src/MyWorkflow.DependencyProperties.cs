/*
 * Registers Workflow Foundation dependency properties on MyWorkflow, so that each workflow
 * instance can hold an instance Guid, an initiator string, an IDocument object and a set of string
 * values in the workflow property store. Each static field is created once, when the class is
 * first initialized. The registered name, value type and owner type together identify the property
 * for lookups, bindings and rules.
 */
namespace MIBERA
{
    using System;
    using System.CodeDom;
    using MIBERA.Workflow.Activities;
    using System.Workflow.ComponentModel;
    using System.Workflow.ComponentModel.Compiler;
    using System.Workflow.Runtime;
    using System.Workflow.Activities;
    using System.Workflow.Activities.Rules;
    using MIBERA.Workflow.DocumentBase;
    
    
    public partial class MyWorkflow : SquentialWF
    {
        
        public static DependencyProperty WFInstanceIDProperty = System.Workflow.ComponentModel.DependencyProperty.Register("WFInstanceID", typeof(System.Guid), typeof(MIBERA.MyWorkflow));
        
        public static DependencyProperty InitiatorProperty = System.Workflow.ComponentModel.DependencyProperty.Register("Initiator", typeof(System.String), typeof(MIBERA.MyWorkflow));
        
        /// <summary>
        /// Typed as the IDocument interface rather than a concrete class, so any object
        /// implementing that interface can be stored here.
        /// </summary>
        public static DependencyProperty DocumentProperty = System.Workflow.ComponentModel.DependencyProperty.Register("Document", typeof(MIBERA.Workflow.DocumentBase.IDocument), typeof(MIBERA.MyWorkflow));
        
        /// <summary>
        /// Form control data is registered in Value and Text pairs, each stored as a separate
        /// string. The registered name strings are spelled exactly as given, so any lookup by name
        /// must use the same spelling.
        /// </summary>
        public static DependencyProperty ctrlRequisitonNumberTBValueProperty = System.Workflow.ComponentModel.DependencyProperty.Register("ctrlRequisitonNumberTBValue", typeof(string), typeof(MIBERA.MyWorkflow));
        
        public static DependencyProperty ctrlRequisitonNumberTBTextProperty = System.Workflow.ComponentModel.DependencyProperty.Register("ctrlRequisitonNumberTBText", typeof(string), typeof(MIBERA.MyWorkflow));
        
        public static DependencyProperty ctrlRequisitionTypeRBValueProperty = System.Workflow.ComponentModel.DependencyProperty.Register("ctrlRequisitionTypeRBValue", typeof(string), typeof(MIBERA.MyWorkflow));
        
        public static DependencyProperty ctrlRequisitionTypeRBTextProperty = System.Workflow.ComponentModel.DependencyProperty.Register("ctrlRequisitionTypeRBText", typeof(string), typeof(MIBERA.MyWorkflow));
        
        public static DependencyProperty ctrltypelistValueProperty = System.Workflow.ComponentModel.DependencyProperty.Register("ctrltypelistValue", typeof(string), typeof(MIBERA.MyWorkflow));
        
        public static DependencyProperty ctrltypelistTextProperty = System.Workflow.ComponentModel.DependencyProperty.Register("ctrltypelistText", typeof(string), typeof(MIBERA.MyWorkflow));
        
        public static DependencyProperty ctrlemployeeValueProperty = System.Workflow.ComponentModel.DependencyProperty.Register("ctrlemployeeValue", typeof(string), typeof(MIBERA.MyWorkflow));
        
        public static DependencyProperty ctrlemployeeTextProperty = System.Workflow.ComponentModel.DependencyProperty.Register("ctrlemployeeText", typeof(string), typeof(MIBERA.MyWorkflow));
        
        /// <summary>
        /// Another Value and Text string pair, registered the same way as the control pairs above.
        /// </summary>
        public static DependencyProperty wfDropDownList13137ValueProperty = System.Workflow.ComponentModel.DependencyProperty.Register("wfDropDownList13137Value", typeof(string), typeof(MIBERA.MyWorkflow));
        
        public static DependencyProperty wfDropDownList13137TextProperty = System.Workflow.ComponentModel.DependencyProperty.Register("wfDropDownList13137Text", typeof(string), typeof(MIBERA.MyWorkflow));
        
        /// <summary>
        /// Registered as string rather than bool, so the check state is held as text, and readers
        /// must parse it themselves.
        /// </summary>
        public static DependencyProperty ctrlresetckeckboxProperty = System.Workflow.ComponentModel.DependencyProperty.Register("ctrlresetckeckbox", typeof(string), typeof(MIBERA.MyWorkflow));
        
        public static DependencyProperty chkDeleteProperty = System.Workflow.ComponentModel.DependencyProperty.Register("chkDelete", typeof(string), typeof(MIBERA.MyWorkflow));
        
        /// <summary>
        /// A single string, with no matching Text or Value counterpart, unlike the control pairs
        /// above.
        /// </summary>
        public static DependencyProperty ctrlempUsernameTXTProperty = System.Workflow.ComponentModel.DependencyProperty.Register("ctrlempUsernameTXT", typeof(string), typeof(MIBERA.MyWorkflow));
    }
}
