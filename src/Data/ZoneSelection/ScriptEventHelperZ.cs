/*
 * Runs event handlers from a loaded script assembly for zone selection. Each handler looks up an
 * exported type whose name matches scriptName, creates it as a ZoneSelectionScriptBase, calls
 * InitializeScriptBase, and invokes one script event while the spinner is shown.
 * ProcessBatchLoaded stores the batch in DocProcess, and the document and action-button handlers
 * build the script's Batch from that stored value. After a document event, if any field was
 * flagged, RefreshFields is raised once and the flags are cleared. Dispose releases the shared
 * references and unloads Alc.
 */
using BlazorPro.BlazorSize;
using CECommon;
using CECommon.Structures;
using CEScriptObjects;
using CyteNix.Data.ZoneSelection;
using Serilog;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;


namespace CyteNix.Data.ZoneSelection
{
    /// <summary>
    /// Overrides the base helper's script hooks; scriptAssembly, DocProcess, Alc and Parent are
    /// used here but declared outside this class.
    /// </summary>
    internal class ScriptEventHelperZ : ScriptEventHelperBase
    {
        /// <summary>
        /// Once set, later Dispose(bool) calls return at once, so a second Dispose does nothing.
        /// </summary>
        bool isDisposed;

        public ScriptEventHelperZ(BaseBatchViewModel parent) : base(parent)
        {
            // Every script run through this helper is tagged with the DMDataEntry source
            // application.
            SourceApplication = CEScriptObjects.SourceApplications.DMDataEntry;
        }

        /// <summary>
        /// Raised when a script sets IsValidationFieldRefreshRequired on any extraction result;
        /// Dispose sets it to null, which drops all subscribers.
        /// </summary>
        public event Action RefreshFields;

        protected internal override void ProcessDocumentLoaded(WorkflowDocument doc, string scriptName)
        {
            Log.Debug("Start ProcessDocumentLoaded {@documentid} {@scriptname}", new {doc.DocumentId, scriptName});
            
            // A missing assembly throws, but a script name with no matching type only skips the
            // event.
            if (scriptAssembly == null)
            {
                throw new Exception("Scripting assembly was not loaded");
            }

            // The match uses the simple type name, ignoring case, and the first hit wins; for
            // example "docscript" matches an exported type DocScript whatever its namespace.
            var type = scriptAssembly.ExportedTypes.FirstOrDefault(p => p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase));
            if (type == null)
            {
                return;
            }

            // Activator needs a public parameterless constructor, and the cast throws if the type
            // does not derive from ZoneSelectionScriptBase; both happen before the try, so the
            // spinner is not shown and no error message is sent.
            var script = (ZoneSelectionScriptBase)Activator.CreateInstance(type);
            InitializeScriptBase(script);
            script.Batch = new SCProcess();
            // DocProcess comes from the last ProcessBatchLoaded call, so the batch must be loaded
            // before document events run.
            script.Batch.Initialize(DocProcess);
            try
            {
                Parent.SpinnerService.Show(Parent.GetTranslation("Message_Spinner_Process_DocumentLoaded"), 500);
                script.Document_Loaded(new SCDocument(doc));
                
                // Checked after the script returns, so flags the script set during Document_Loaded
                // cause one refresh.
                if (doc.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
                {
                    RefreshFields();
                    doc.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
                }

                Log.Debug("End ProcessDocumentLoaded");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error executing script in 'Document_Loaded' event");
                // The user sees a translated error naming the event, and the rethrow still lets
                // the caller see the failure.
                Parent.SendError("Message_Error_Script", new[] { "Document_Loaded" });
                throw;
            }
            finally
            {
                // Runs on success and on failure, so the spinner shown at the start of the try is
                // always hidden.
                Parent.SpinnerService?.Hide();
            }
        }

        /// <summary>
        /// Same flow as ProcessDocumentLoaded, but it calls Document_Validated, and a failure is
        /// logged and rethrown without sending a user-facing error.
        /// </summary>
        protected internal override void ProcessDocumentValidated(WorkflowDocument doc, string scriptName)
        {
            Log.Debug("Start ProcessDocumentValidated {@documentid} {@scriptname}", new { doc.DocumentId, scriptName });
            if (scriptAssembly == null)
            {
                throw new Exception("Scripting assembly was not loaded");
            }

            var type = scriptAssembly.ExportedTypes.FirstOrDefault(p => p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase));
            if (type == null)
            {
                return;
            }

            var script = (ZoneSelectionScriptBase)Activator.CreateInstance(type);
            InitializeScriptBase(script);
            script.Batch = new SCProcess();
            script.Batch.Initialize(DocProcess);
            try
            {
                Parent.SpinnerService.Show(Parent.GetTranslation("Message_Spinner_Process_DocumentValidated"), 500);
                script.Document_Validated(new SCDocument(doc));

                if (doc.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
                {
                    RefreshFields();
                    doc.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
                }

                Log.Debug("End ProcessDocumentValidated");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error executing script in 'Document_Validated' event");
                throw;
            }
            finally
            {
                Parent.SpinnerService?.Hide();
            }
        }

        protected internal override void ProcessBatchLoaded(CECommon.Interfaces.IDocumentProcess batch, string scriptName)
        {
            Log.Debug("Start ProcessBatchLoaded {@batchid} {@scriptname}", new { batch.Id, scriptName });
            
            // This is assigned before the assembly and type checks, so the batch is stored even
            // when no script runs, and later document events can still build their Batch.
            DocProcess = batch;
            
            if (scriptAssembly == null)
            {
                throw new Exception("Scripting assembly was not loaded");
            }

            var type = scriptAssembly.ExportedTypes.FirstOrDefault(p => p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase));
            if (type == null)
            {
                return;
            }

            var script = (ZoneSelectionScriptBase)Activator.CreateInstance(type);
            InitializeScriptBase(script);
            try
            {
                Parent.SpinnerService.Show(Parent.GetTranslation("Message_Spinner_Process_BatchLoaded"), 500);
                // The process wraps the batch passed in, which after the assignment above is the
                // same object as DocProcess.
                SCProcess process = new();
                process.Initialize(batch);
                script.Batch = process;
                script.Batch_Loaded(process);
                
                Log.Debug("End ProcessBatchLoaded");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error executing script in 'Batch_Loaded' event");
                throw;
            }
            finally
            {
                Parent.SpinnerService?.Hide();
            }
        }

        /// <summary>
        /// Returns true when the script ran, was not needed, or was not found; returns false only
        /// when Batch_Closed threw. A missing assembly still throws.
        /// </summary>
        protected internal override bool ProcessBatchClosed(CECommon.Interfaces.IDocumentProcess batch, string scriptName, CECommon.ActivityStates state)
        {
            Log.Debug("Start ProcessBatchClosed {@batchid} {@scriptname} {@activitystate}", new { batch.Id, scriptName, state });

            if (Global.ExecutingAssembly == ExecutingAssembly.Validation) // We don't need to call Batch_Closed for Validation
            {
                return true;
            }

            if (scriptAssembly == null)
            {
                throw new Exception("Scripting assembly was not loaded");
            }

            var type = scriptAssembly.ExportedTypes.FirstOrDefault(p => p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase));
            if (type == null)
            {
                // A missing script type counts as a successful close.
                return true;
            }

            var script = (ZoneSelectionScriptBase)Activator.CreateInstance(type);
            InitializeScriptBase(script);
            try
            {
                Parent.SpinnerService.Show(Parent.GetTranslation("Message_Spinner_Process_BatchClosed"), 500);
                SCProcess process = new();
                process.Initialize(batch);
                script.Batch = process;
                script.Batch_Closed(process, state);
                Log.Debug("End ProcessBatchClosed");
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error executing script in 'Batch_CLosed' event");
                Parent.SendError("Message_Error_Script", new[] { "Batch_Closed" });
                // The exception is not rethrown; the caller learns of the failure only from the
                // false result.
                return false;
            }
            finally
            {
                Parent.SpinnerService?.Hide();
            }
        }

        /// <summary>
        /// Unlike the other handlers, the script runs on a thread-pool thread, and failures are
        /// logged and reported to the user but not rethrown.
        /// </summary>
        internal async void ProcessActionButtonClicked(WorkflowDocument doc, int mediumIndex, int pageIndex, string buttonName, string scriptName, ZoneSelectionBatchViewModel parent)
        {
            Log.Debug("Start ProcessActionButtonClicked {@documentid} {@scriptname} {@buttonname} {@mediumindex} {@pageindex}", new { doc.DocumentId,mediumIndex,pageIndex, buttonName, scriptName });
            if (scriptAssembly == null)
            {
                throw new Exception("Scripting assembly was not loaded");
            }

            var type = scriptAssembly.ExportedTypes.FirstOrDefault(p => p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase));
            if (type == null)
            {
                return;
            }

            var script = (ZoneSelectionScriptBase)Activator.CreateInstance(type);
            InitializeScriptBase(script);

            script.Batch = new SCProcess();
            script.Batch.Initialize(DocProcess);
            // The script gets a wrapper around doc, and the refresh check afterwards reads doc's
            // own extraction results.
            SCDocument ddoc = new(doc);

            try
            {
                Parent.SpinnerService.Show(Parent.GetTranslation("Message_Spinner_ProcessingAction"), 500);
                // Awaiting keeps the spinner visible until the script finishes; the check that
                // follows runs only after ActionButton_Clicked completes.
                await Task.Run(() => { script.ActionButton_Clicked(script.Batch, ddoc, mediumIndex, pageIndex, buttonName); });


                // The view is refreshed once for fields the script flagged, and the flags are
                // then cleared so the next event does not refresh again for the same changes.
                if (doc.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
                {
                    // The null-conditional call means that having no subscriber is allowed here.
                    RefreshFields?.Invoke();
                    doc.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
                }

                Log.Debug("End ProcessActionButtonClicked");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error executing script in 'ActionButton_Clicked' event");
                Parent.SendError("Message_Error_Script", new[] { "ActionButton_Clicked" });
            }
            finally
            {
                Parent.SpinnerService?.Hide();
            }
        }

        /// <inheritdoc />
        public override void Dispose()
        {
            Log.Debug("Disposing ScriptEvent");
            Dispose(true);
            // The finalizer is suppressed because the managed cleanup has already run.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Log.Debug("Disposing ScriptEvent {disposing}", disposing);
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // Dropping these references lets the batch, the subscribers and the parent view
                // model be collected even if this helper is still referenced.
                DocProcess = null;
                RefreshFields = null;
                Parent = null;
                try
                {
                    // Any exception from Alc's Unload is ignored, so scriptAssembly is still
                    // cleared and isDisposed is still set.
                    Alc?.Unload();
                }
                catch (Exception)
                {
                }
                scriptAssembly = null;
            }

            // This is set even when disposing is false, so a later call with true will not release
            // the references.
            isDisposed = true;
        }
    }
}
