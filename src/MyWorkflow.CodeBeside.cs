/*
 * Declares the requisition workflow's instance state, kept in dependency-property storage through
 * GetValue and SetValue with the static Property keys. The host passes Document, Initiator and
 * WFInstanceID as creation parameters. ImportPageActivity fills the string properties by
 * reflection from document fields whose names equal the property names, and the routing activities
 * read Document and Initiator through ActivityBind. The reject handler swaps Document for the one
 * returned with the rejection, so activities that run afterwards see that version.
 */
namespace MIBERA
{
    using MIBERA.Workflow.Activities;
    
    
    public partial class MyWorkflow : SquentialWF
    {
        
        public MyWorkflow()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// The cast holds for events raised by DocumentService, which always passes
        /// DocumentEventArgs. Storing its Document makes later bindings to the workflow's Document
        /// resolve to the returned copy.
        /// </summary>
        private void RejectDocument_Invoked(object sender, System.Workflow.Activities.ExternalDataEventArgs e)
        {
            this.Document = ((MIBERA.Workflow.DocumentBase.DocumentEventArgs)(e)).Document;
        }
        
        /// <summary>
        /// Set from the host's creation parameter to the same value as the runtime instance id.
        /// </summary>
        public System.Guid WFInstanceID
        {
            get
            {
                return ((System.Guid)(base.GetValue(MIBERA.MyWorkflow.WFInstanceIDProperty)));
            }
            set
            {
                base.SetValue(MIBERA.MyWorkflow.WFInstanceIDProperty, value);
            }
        }
        
        /// <summary>
        /// InitiatorActivity reads this through ActivityBind to route the document back to the
        /// initiator.
        /// </summary>
        public System.String Initiator
        {
            get
            {
                return ((System.String)(base.GetValue(MIBERA.MyWorkflow.InitiatorProperty)));
            }
            set
            {
                base.SetValue(MIBERA.MyWorkflow.InitiatorProperty, value);
            }
        }
        
        /// <summary>
        /// Routing and import activities resolve this by the name Document on the root activity, so
        /// renaming it breaks their ActivityBind lookups.
        /// </summary>
        public MIBERA.Workflow.DocumentBase.IDocument Document
        {
            get
            {
                return ((MIBERA.Workflow.DocumentBase.IDocument)(base.GetValue(MIBERA.MyWorkflow.DocumentProperty)));
            }
            set
            {
                base.SetValue(MIBERA.MyWorkflow.DocumentProperty, value);
            }
        }
        
        /// <summary>
        /// Each property name must equal a document field name, since ImportPageActivity uses one
        /// Parameter.Name for both the property lookup and the field lookup. If the property cannot
        /// be found, GetProperty returns null and the import throws. Program.PrintRows also reads
        /// this field by the same name.
        /// </summary>
        public string ctrlRequisitonNumberTBValue
        {
            get
            {
                return ((string)(base.GetValue(MIBERA.MyWorkflow.ctrlRequisitonNumberTBValueProperty)));
            }
            set
            {
                base.SetValue(MIBERA.MyWorkflow.ctrlRequisitonNumberTBValueProperty, value);
            }
        }
        
        public string ctrlRequisitonNumberTBText
        {
            get
            {
                return ((string)(base.GetValue(MIBERA.MyWorkflow.ctrlRequisitonNumberTBTextProperty)));
            }
            set
            {
                base.SetValue(MIBERA.MyWorkflow.ctrlRequisitonNumberTBTextProperty, value);
            }
        }
        
        /// <summary>
        /// The Value and Text properties are filled independently: each takes whatever string the
        /// document holds under its own name, or an empty string.
        /// </summary>
        public string ctrlRequisitionTypeRBValue
        {
            get
            {
                return ((string)(base.GetValue(MIBERA.MyWorkflow.ctrlRequisitionTypeRBValueProperty)));
            }
            set
            {
                base.SetValue(MIBERA.MyWorkflow.ctrlRequisitionTypeRBValueProperty, value);
            }
        }
        
        public string ctrlRequisitionTypeRBText
        {
            get
            {
                return ((string)(base.GetValue(MIBERA.MyWorkflow.ctrlRequisitionTypeRBTextProperty)));
            }
            set
            {
                base.SetValue(MIBERA.MyWorkflow.ctrlRequisitionTypeRBTextProperty, value);
            }
        }
        
        public string ctrltypelistValue
        {
            get
            {
                return ((string)(base.GetValue(MIBERA.MyWorkflow.ctrltypelistValueProperty)));
            }
            set
            {
                base.SetValue(MIBERA.MyWorkflow.ctrltypelistValueProperty, value);
            }
        }
        
        public string ctrltypelistText
        {
            get
            {
                return ((string)(base.GetValue(MIBERA.MyWorkflow.ctrltypelistTextProperty)));
            }
            set
            {
                base.SetValue(MIBERA.MyWorkflow.ctrltypelistTextProperty, value);
            }
        }
        
        public string ctrlemployeeValue
        {
            get
            {
                return ((string)(base.GetValue(MIBERA.MyWorkflow.ctrlemployeeValueProperty)));
            }
            set
            {
                base.SetValue(MIBERA.MyWorkflow.ctrlemployeeValueProperty, value);
            }
        }
        
        public string ctrlemployeeText
        {
            get
            {
                return ((string)(base.GetValue(MIBERA.MyWorkflow.ctrlemployeeTextProperty)));
            }
            set
            {
                base.SetValue(MIBERA.MyWorkflow.ctrlemployeeTextProperty, value);
            }
        }
        
        public string wfDropDownList13137Value
        {
            get
            {
                return ((string)(base.GetValue(MIBERA.MyWorkflow.wfDropDownList13137ValueProperty)));
            }
            set
            {
                base.SetValue(MIBERA.MyWorkflow.wfDropDownList13137ValueProperty, value);
            }
        }
        
        public string wfDropDownList13137Text
        {
            get
            {
                return ((string)(base.GetValue(MIBERA.MyWorkflow.wfDropDownList13137TextProperty)));
            }
            set
            {
                base.SetValue(MIBERA.MyWorkflow.wfDropDownList13137TextProperty, value);
            }
        }
        
        /// <summary>
        /// Kept as string because ImportPageActivity assigns the raw field text by reflection;
        /// changing the type to bool would make that SetValue throw.
        /// </summary>
        public string ctrlresetckeckbox
        {
            get
            {
                return ((string)(base.GetValue(MIBERA.MyWorkflow.ctrlresetckeckboxProperty)));
            }
            set
            {
                base.SetValue(MIBERA.MyWorkflow.ctrlresetckeckboxProperty, value);
            }
        }
        
        public string chkDelete
        {
            get
            {
                return ((string)(base.GetValue(MIBERA.MyWorkflow.chkDeleteProperty)));
            }
            set
            {
                base.SetValue(MIBERA.MyWorkflow.chkDeleteProperty, value);
            }
        }
        
        public string ctrlempUsernameTXT
        {
            get
            {
                return ((string)(base.GetValue(MIBERA.MyWorkflow.ctrlempUsernameTXTProperty)));
            }
            set
            {
                base.SetValue(MIBERA.MyWorkflow.ctrlempUsernameTXTProperty, value);
            }
        }
    }
}
