/*
 * Runs a project's validation-script event handlers during document review. Each Process method
 * finds an exported type in the script assembly whose name matches scriptName, creates it as a
 * ValidationScriptBase, gives it an SCProcess wrapper around the batch, and calls the matching
 * handler. If no type matches, there is no script and the method returns quietly.
 * ProcessBatchLoaded stores the batch in DocProcess, which the document events wrap later, so it
 * has to run first. After most document handlers, any extraction result flagged for a field
 * refresh raises RefreshFields and the flags are reset.
 */
using CEImport;
using System;
using Serilog;
using CECommon.Structures;
using CECommon.Interfaces;
using System.Linq;
using CECommon;

namespace CyteNix.Data.DocReview
{
    #region ScriptEventHelperD
    internal class ScriptEventHelperD : ScriptEventHelperBase
    {
        /// <summary>
        /// This event is invoked without a null check. A subscriber must therefore be attached
        /// before the validated, reclassified or split events run, or the invocation throws inside
        /// their try blocks.
        /// </summary>
        public event Action RefreshFields;

        private bool isDisposed;

        public ScriptEventHelperD(DocReviewBatchViewModel parent) : base(parent) 
         => this.SourceApplication = CEScriptObjects.SourceApplications.DocReview;

        /// <summary>
        /// Skipped entirely in DeveloperStudio. A script failure is logged, reported to the user
        /// under Message_Error_Script, and then rethrown.
        /// </summary>
        protected internal override void ProcessDocumentLoaded(CECommon.Structures.WorkflowDocument doc, string scriptName)
        {
            if (Global.ExecutingAssembly == ExecutingAssembly.DeveloperStudio)
                return;
            if (this.scriptAssembly == null)
                throw new Exception("Scripting assembly was not loaded");
            // The first exported type whose simple name equals scriptName in any letter case is
            // used, so "invoice" matches a class named Invoice.
            var docClass = this.scriptAssembly.ExportedTypes.FirstOrDefault(p => p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase));
            if (docClass == null)
                return;
            var scriptObj = (CEScriptObjects.ValidationScriptBase)Activator.CreateInstance(docClass);
            this.InitializeScriptBase(scriptObj);
            scriptObj.Batch = new CEScriptObjects.SCProcess();
            scriptObj.Batch.Initialize(DocProcess);
            try
            {
                scriptObj.Document_Loaded(new CEScriptObjects.SCDocument(doc));
                // Here the refresh flags are cleared without raising RefreshFields, unlike the
                // validated, reclassified and split events.
                if (doc.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
                    doc.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
            }
            catch (Exception exp)
            {
                Log.Error(exp, "Error executing script in 'Document_Loaded' event");
                Parent.SendError("Message_Error_Script", new[] { "Document_Loaded" }, "");
                throw;
            }
        }

        /// <summary>
        /// A failure is logged and rethrown without a user message.
        /// </summary>
        protected internal override void ProcessDocumentValidated(CECommon.Structures.WorkflowDocument doc, string scriptName)
        {
            if (Global.ExecutingAssembly == ExecutingAssembly.DeveloperStudio)
                return;
            if (this.scriptAssembly == null)
                throw new Exception("Scripting assembly was not loaded");
            var docClass = this.scriptAssembly.ExportedTypes.FirstOrDefault(p => p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase));
            if (docClass == null)
                return;
            var scriptObj = (CEScriptObjects.ValidationScriptBase)Activator.CreateInstance(docClass);
            this.InitializeScriptBase(scriptObj);
            scriptObj.Batch = new CEScriptObjects.SCProcess();
            scriptObj.Batch.Initialize(DocProcess);
            try
            {
                scriptObj.Document_Validated(new CEScriptObjects.SCDocument(doc));
                if (doc.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
                {
                    this.RefreshFields();
                    doc.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
                }
            }
            catch (Exception exp)
            {
                Log.Error(exp, "Error executing script in 'Document_Validated' event");
                throw;
            }
        }

        /// <summary>
        /// Returns the flag the script sets through its ref argument, which starts as false. When
        /// there is no script, or in DeveloperStudio, the result is false.
        /// </summary>
        internal bool ProcessBeforeDocumentReclassified(CECommon.Structures.WorkflowDocument doc, string scriptName, string newType)
        {
            if (Global.ExecutingAssembly == ExecutingAssembly.DeveloperStudio)
                return false;
            if (this.scriptAssembly == null)
                throw new Exception("Scripting assembly was not loaded");
            var docClass = this.scriptAssembly.ExportedTypes.FirstOrDefault(p => p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase));
            if (docClass == null)
                return false;
            var scriptObj = (CEScriptObjects.ValidationScriptBase)Activator.CreateInstance(docClass);
            this.InitializeScriptBase(scriptObj);
            scriptObj.Batch = new CEScriptObjects.SCProcess();
            scriptObj.Batch.Initialize(DocProcess);
            try
            {
                bool b = false;
                scriptObj.Document_BeforeReclassified(new CEScriptObjects.SCDocument(doc), newType, ref b);
                if (doc.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
                {
                    this.RefreshFields();
                    doc.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
                }
                return b;
            }
            catch (Exception exp)
            {
                Log.Error(exp, "Error executing script in 'Document_BeforeReclassified' event");
                throw;
            }
        }

        /// <summary>
        /// The script receives the previous type name. Fields are refreshed the same way as after
        /// validation.
        /// </summary>
        internal void ProcessAfterDocumentReclassified(CECommon.Structures.WorkflowDocument doc, string scriptName, string oldType)
        {
            if (Global.ExecutingAssembly == ExecutingAssembly.DeveloperStudio)
                return;
            if (this.scriptAssembly == null)
                throw new Exception("Scripting assembly was not loaded");
            var docClass = this.scriptAssembly.ExportedTypes.FirstOrDefault(p => p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase));
            if (docClass == null)
                return;
            var scriptObj = (CEScriptObjects.ValidationScriptBase)Activator.CreateInstance(docClass);
            this.InitializeScriptBase(scriptObj);
            scriptObj.Batch = new CEScriptObjects.SCProcess();
            scriptObj.Batch.Initialize(DocProcess);
            try
            {
                scriptObj.Document_AfterReclassified(new CEScriptObjects.SCDocument(doc), oldType);
                if (doc.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
                {
                    this.RefreshFields();
                    doc.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
                }
            }
            catch (Exception exp)
            {
                Log.Error(exp, "Error executing script in 'Document_AfterReclassified' event");
                throw;
            }
        }

        /// <summary>
        /// Unlike the other events, this one also runs in DeveloperStudio. It stores the batch
        /// before checking the assembly, so DocProcess is set even if the call then throws. The
        /// script's Batch wraps the batch argument itself rather than DocProcess.
        /// </summary>
        protected internal override void ProcessBatchLoaded(CECommon.Interfaces.IDocumentProcess batch, string scriptName)
        {
            DocProcess = batch;
            if (this.scriptAssembly == null)
                throw new Exception("Scripting assembly was not loaded");
            var docClass = this.scriptAssembly.ExportedTypes.FirstOrDefault(p => p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase));
            if (docClass == null)
                return;
            var scriptObj = (CEScriptObjects.ValidationScriptBase)Activator.CreateInstance(docClass);
            this.InitializeScriptBase(scriptObj);
            try
            {
                var proc = new CEScriptObjects.SCProcess();
                proc.Initialize(batch);
                scriptObj.Batch = proc;
                scriptObj.Batch_Loaded(proc);
            }
            catch (Exception exp)
            {
                Log.Error(exp, "Error executing script in 'Batch_Loaded' event");
                throw;
            }
        }

        /// <summary>
        /// Returns true when the script succeeded or nothing ran. Returns false after a script
        /// failure, which is logged and reported to the user rather than rethrown.
        /// </summary>
        protected internal override bool ProcessBatchClosed(IDocumentProcess batch, string scriptName, ActivityStates state)
        {
            if (Global.ExecutingAssembly == ExecutingAssembly.DeveloperStudio)
                return true;
            if (this.scriptAssembly == null)
                throw new Exception("Scripting assembly was not loaded");
            var docClass = this.scriptAssembly.ExportedTypes.FirstOrDefault(p => p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase));
            if (docClass == null)
                return true;
            var scriptObj = (CEScriptObjects.ValidationScriptBase)Activator.CreateInstance(docClass);
            this.InitializeScriptBase(scriptObj);
            try
            {
                var proc = new CEScriptObjects.SCProcess();
                proc.Initialize(batch);
                scriptObj.Batch = proc;
                scriptObj.Batch_Closed(proc, state);
                return true;
            }
            catch (Exception exp)
            {
                Log.Error(exp, "Error executing script in 'Batch_CLosed' event");
                this.Parent.SendError("Message_Error_Script", new[] { "Batch_Closed" }, "");
                return false;
            }
        }

        /// <summary>
        /// Finds the script assembly among all assemblies loaded in the app domain whose full name
        /// contains the current project id, instead of using scriptAssembly. It sets
        /// SourceApplication directly rather than calling InitializeScriptBase, has no
        /// DeveloperStudio check, and checks only the new document's refresh flags.
        /// </summary>
        protected internal override void ProcessAfterDocumentSplit(CECommon.Structures.WorkflowDocument newDoc, CECommon.Structures.WorkflowDocument oldDoc, string scriptName,
         bool isClear)
        {
            var asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(p => p.FullName.Contains(this.CurrentProjectId.ToString()));
            if (asm == null)
                throw new Exception("Scripting assembly was not loaded");
            var docClass = asm.ExportedTypes.FirstOrDefault(p => p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase));
            if (docClass == null)
                return;
            var scriptObj = (CEScriptObjects.ValidationScriptBase)Activator.CreateInstance(docClass);
            scriptObj.SourceApplication = CEScriptObjects.SourceApplications.DocReview;
            scriptObj.Batch = new CEScriptObjects.SCProcess();
            scriptObj.Batch.Initialize(DocProcess);

            try
            {
                scriptObj.Document_AfterSplit(new CEScriptObjects.SCDocument(newDoc), new CEScriptObjects.SCDocument(oldDoc), isClear);
                if (newDoc.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
                {
                    this.RefreshFields();
                    newDoc.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region Dispose

        public override void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded so that it runs once. It drops the batch, the parent and the event subscribers,
        /// then unloads the script load context, ignoring any unload error. Because scriptAssembly
        /// becomes null, later event calls throw the not-loaded exception unless they are skipped
        /// for DeveloperStudio. The split event is the exception, since it searches loaded
        /// assemblies instead.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.isDisposed)
                return;
            if (disposing)
            {
                DocProcess = null;
                RefreshFields = null;
                Parent = null;
                try
                {
                    this.Alc.Unload();
                }
                catch (Exception)
                {
                }
                this.scriptAssembly = null;
            }
            this.isDisposed = true;
        }
        #endregion
    }
    #endregion
}
