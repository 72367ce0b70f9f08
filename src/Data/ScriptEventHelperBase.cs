/*
 * Base for helpers that load a compiled script assembly and raise script events for a parent batch
 * view model. Initialize creates a HostAssemblyLoadContext for the given path and loads the
 * assembly from a copy of its bytes, so it must run before derived classes use scriptAssembly. The
 * document-loaded, validated, batch-loaded and batch-closed events are abstract. The combobox,
 * field-change, lookup and split hooks default to doing nothing.
 */
using CECommon.Interfaces;
using CECommon.Structures;
using CECommon;
using CEScriptObjects;
using System.IO;
using System.Reflection;
using System;
using CyteNix.Data.Validation.FieldsViewModels;

namespace CyteNix.Data;

public abstract class ScriptEventHelperBase : IDisposable
{
    protected Assembly scriptAssembly;

    public ScriptEventHelperBase(BaseBatchViewModel parent)
    {
        this.Parent = parent;
    }

    public Guid CurrentProjectId { get; set; }

    protected BaseBatchViewModel Parent { get; set; }

    public IDocumentProcess DocProcess { get; set; }

    protected HostAssemblyLoadContext Alc { get; set; }

    protected SourceApplications SourceApplication { get; set; }

    protected internal void Initialize(string assemblyPath)
    {
        Alc = new HostAssemblyLoadContext(assemblyPath);

        // The assembly is loaded from an in-memory copy of the file's bytes rather than by path.
        scriptAssembly = Alc.LoadFromStream(new MemoryStream(System.IO.File.ReadAllBytes(assemblyPath)));
    }

    protected internal abstract void ProcessDocumentLoaded(WorkflowDocument doc, string scriptName);

    protected internal abstract void ProcessDocumentValidated(WorkflowDocument doc, string scriptName);

    protected internal abstract void ProcessBatchLoaded(IDocumentProcess batch, string scriptName);

    protected internal abstract bool ProcessBatchClosed(IDocumentProcess batch, string scriptName, ActivityStates state);

    public abstract void Dispose();

    protected internal virtual void ProcessBeforeComboBoxDropDown(WorkflowDocument doc, FieldComboboxViewModel field, string scriptName)
    {
    }

    protected internal virtual void ProcessAfterFieldChanged(WorkflowDocument doc, IExtractionResult field, string scriptName)
    {
    }

    protected internal virtual void ProcessLookupDialogClosed(WorkflowDocument doc, string dialogName, string scriptName, SCLookupResult result)
    {
    }

    protected internal virtual void ProcessAfterDocumentSplit(WorkflowDocument newDoc, WorkflowDocument oldDoc, string scriptName, bool isClear)
    {
    }

    /// <summary>
    /// Wires a script object's logging, claim check, user name and source application back to this
    /// helper's parent. The delegates read Parent when invoked, while ClaimsGroup is read
    /// immediately, so Parent and its ClaimsGroup must be set before this runs.
    /// </summary>
    protected void InitializeScriptBase(ScriptBase script)
    {
        Action<string> lm = (s) => Parent.LogInformation(s);
        Action<string> li = (s) => Parent.LogInformation(s);
        Func<SCClaimTypesGeneral, bool> cg = (c) => Parent.HasGeneralClaim(c);

        script.LogMsg = lm;
        script.LogInfo = li;
        script.SourceApplication = this.SourceApplication;
        script.CurrentUser = Parent.ClaimsGroup.UserDisplayName;
        script.HasGeneralClaim = cg;
    }
}
