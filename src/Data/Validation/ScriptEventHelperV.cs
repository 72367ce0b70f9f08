using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using CEScriptObjects;
using Serilog;

namespace CyteNix.Data.Validation
{
    /// <summary>
    /// Runs the project's validation script class whose name matches the profile name (case ignored), a fresh
    /// instance per event; without such a class the events do nothing.
    /// </summary>
    public class ScriptEventHelperV : ScriptEventHelperBase
    {
        private bool isDisposed;

        public ScriptEventHelperV(ValidationBatchViewModel parent) : base(parent)
        {
            SourceApplication = SourceApplications.Validation;
        }

        /// <summary>
        /// Raised when a script asked for its changed fields to be shown again.
        /// </summary>
        public event Action RefreshFields;

        /// <summary>
        /// A new script object for the event, or null when the assembly has no class of that name.
        /// </summary>
        private ValidationScriptBase CreateScript(string scriptName)
        {
            if (scriptAssembly == null)
            {
                throw new Exception("Scripting assembly was not loaded");
            }
            var type = scriptAssembly.ExportedTypes.FirstOrDefault(p => p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase));
            if (type == null)
            {
                return null;
            }
            var script = (ValidationScriptBase)Activator.CreateInstance(type);
            InitializeScriptBase(script);
            script.Batch = new SCProcess();
            script.Batch.Initialize(DocProcess);
            return script;
        }

        /// <summary>
        /// Runs the event on the script; afterwards fields the script flagged are refreshed. Errors are logged and
        /// passed on.
        /// </summary>
        private void Run(WorkflowDocument doc, string scriptName, string eventName, Action<ValidationScriptBase> handler)
        {
            var script = CreateScript(scriptName);
            if (script == null)
            {
                return;
            }
            try
            {
                handler(script);
                if (doc != null && doc.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
                {
                    RefreshFields?.Invoke();
                    doc.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error executing script in '{EventName}' event", eventName);
                throw;
            }
        }

        protected internal override void ProcessDocumentLoaded(WorkflowDocument doc, string scriptName)
        {
            Run(doc, scriptName, "Document_Loaded", p => p.Document_Loaded(new SCDocument(doc)));
        }

        protected internal override void ProcessDocumentValidated(WorkflowDocument doc, string scriptName)
        {
            Run(doc, scriptName, "Document_Validated", p => p.Document_Validated(new SCDocument(doc)));
        }

        protected internal override void ProcessBatchLoaded(IDocumentProcess batch, string scriptName)
        {
            DocProcess = batch;
            Run(null, scriptName, "Batch_Loaded", p => p.Batch_Loaded(p.Batch));
        }

        /// <summary>
        /// False when the script failed; the user is told.
        /// </summary>
        protected internal override bool ProcessBatchClosed(IDocumentProcess batch, string scriptName, ActivityStates state)
        {
            try
            {
                Run(null, scriptName, "Batch_Closed", p => p.Batch_Closed(p.Batch, state));
                return true;
            }
            catch (Exception)
            {
                Parent.SendError("Message_Error_Script", new[] { "Batch_Closed" });
                return false;
            }
        }

        /// <summary>
        /// A lookup dialog the script sets is opened on the batch screen.
        /// </summary>
        internal void ProcessButtonClicked(WorkflowDocument doc, string buttonName, string scriptName, ValidationBatchViewModel vm)
        {
            Run(doc, scriptName, "Button_Clicked", p =>
            {
                p.Button_Clicked(new SCDocument(doc), buttonName);
                if (p.LookupDialog != null)
                {
                    vm.LookupDialog = p.LookupDialog;
                    vm.LookupDialogOrigin = LookupDialogOrigins.Script;
                    vm.IsLookupVisible = true;
                }
            });
        }

        /// <summary>
        /// True when the script cancels the new type.
        /// </summary>
        internal bool ProcessBeforeDocumentReclassified(WorkflowDocument doc, string scriptName, string newType)
        {
            bool cancel = false;
            Run(doc, scriptName, "Document_BeforeReclassified", p => p.Document_BeforeReclassified(new SCDocument(doc), newType, ref cancel));
            return cancel;
        }

        internal void ProcessAfterDocumentReclassified(WorkflowDocument doc, string scriptName, string oldType)
        {
            Run(doc, scriptName, "Document_AfterReclassified", p => p.Document_AfterReclassified(new SCDocument(doc), oldType));
        }

        protected internal override void ProcessAfterDocumentSplit(WorkflowDocument newDoc, WorkflowDocument oldDoc, string scriptName, bool isClear)
        {
            Run(newDoc, scriptName, "Document_AfterSplit", p => p.Document_AfterSplit(new SCDocument(newDoc), new SCDocument(oldDoc), isClear));
        }

        public override void Dispose()
        {
            if (isDisposed)
            {
                return;
            }
            DocProcess = null;
            RefreshFields = null;
            Parent = null;
            // The script context may refuse to unload while its types are in use; disposal still completes.
            try
            {
                Alc?.Unload();
            }
            catch (Exception)
            {
            }
            scriptAssembly = null;
            isDisposed = true;
        }
    }
}
