/*
 * Drives a batch upload form. Choosing a project fills the accounts list, choosing an account
 * fills the workflows list, and choosing a workflow regenerates the field view models in
 * FieldsViewModel. A single choice at any level is picked automatically. CreateBatch logs the
 * batch start and stores ActiveBatch. UploadDocument then writes each file with a numbered JSON
 * description, and CommitProcess reads those descriptions back in the expected order, writes
 * batch.json and commits. CreateBatch must run before uploads, commit or InitializeCancelBatch,
 * because it creates both ActiveBatch and Cts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CECommon;
using CECommon.Structures;
using CEImport;
using CEImport.Settings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using CyteNix.Data.ImportBatch.FieldsViewModels;
using CyteNix.Pages;
using CyteNix.Services;

namespace CyteNix.Data.ImportBatch
{
  public class ImportBatchViewModel : IDisposable, IAsyncDisposable
  {
    internal ModalService ModalService { get; set; }
    internal SpinnerService SpinnerService { get; set; }
    /// <summary>
    /// UploadDocument and SendSpinnerMessage call this without a null check, so it must be assigned
    /// before they run.
    /// </summary>
    internal Action StateHasChanged { get; set; }
    internal Action<string, string, string[]> SendMessageAction { get; set; }
    internal Action<string, string, string[]> SendErrorAction { get; set; }
    internal IStringLocalizer<Pages.Index> Localize { get; set; }
    private ClaimsGroup ClaimsGroup { get; set; }
    /// <summary>
    /// A new source is created by each CreateBatch. Its token lets InitializeCancelBatch stop file
    /// copies that are in progress.
    /// </summary>
    internal CancellationTokenSource Cts { get; set; }
    /// <summary>
    /// Decides whether async disposal cancels the server-side batch. Nothing in this class sets it.
    /// </summary>
    internal bool IsUploading { get; set; }

    private IEnumerable<Projects> Projects { get; set; }
    public ImportFieldsViewModel FieldsViewModel { get; set; }


    private List<ExternalProcessInfo> selectedItems;

    public List<ExternalProcessInfo> SelectedItems
    {
      get
      {
        if (selectedItems == null) selectedItems = new List<ExternalProcessInfo>();
        return selectedItems;
      }
    }


    private List<string> projectsList;

    public List<string> ProjectsList
    {
      get
      {
        // The names are built once, on the first read, from Projects, which is only assigned in
        // the constructor.
        if (projectsList == null)
        {
          projectsList = new List<string>();

          foreach (var item in Projects)
          {
            projectsList.Add(item.Name);
          }
        }

        return projectsList;
      }
    }

    public ObservableCollection<string> AccountsList { get; } = new();
    public ObservableCollection<string> WorkflowsList { get; } = new();
    private string selectedProject;

    public string SelectedProject
    {
      get => selectedProject;
      set
      {
        if (selectedProject != value)
        {
          selectedProject = value;

          // Dependent selections are reset through their backing fields, so the SelectedAccount
          // and SelectedWorkflow setters and their field regeneration do not run here.
          AccountsList.Clear();
          WorkflowsList.Clear();
          selectedAccount = null;
          selectedWorkflow = null;

          if (selectedProject != null)
          {
            // First throws if no project has this name. Only accounts that are both active and
            // API-visible are listed.
            foreach (var account in Projects.First(p => p.Name == value).Accounts.Where(p => p.IsActive && p.IsApiVisible))
            {
              AccountsList.Add(account.Name);
            }

            // A single account is picked automatically. That runs the SelectedAccount setter,
            // which can in turn pick a single workflow, so one project with one account and one
            // workflow fills the whole form.
            if (AccountsList.Count() == 1)
              SelectedAccount = AccountsList[0];
          }


          StateHasChanged?.Invoke();
        }
      }
    }

    private string selectedAccount;

    public string SelectedAccount
    {
      get => selectedAccount;
      set
      {
        if (selectedAccount != value)
        {
          selectedAccount = value;

          WorkflowsList.Clear();


          if (selectedProject != null && selectedAccount != null)
          {
            // The same active and API-visible filters as in AccountsList are used, so any name
            // taken from that list is found.
            var account = Projects
              .First(p => p.Name == selectedProject)
              .Accounts.First(p => p.IsActive && p.IsApiVisible && p.Name.Equals(selectedAccount));
            var accountGuid = account.AccountGuid.ToString();


            // Workflows are matched by whether their AccountGuids contain the account GUID in its
            // string form.
            foreach (var workflow in Projects
                       .First(p => p.Name == selectedProject)
                       .Workflows.Where(p => p.IsActive && p.IsApiVisible && p.AccountGuids.Contains(accountGuid)))
            {
              WorkflowsList.Add(workflow.Name);
            }

            // A single workflow is selected automatically and generates its fields. Otherwise the
            // fields are regenerated from an empty list, so the form stays blank until a workflow
            // is chosen.
            if (WorkflowsList.Count() == 1)
              SelectedWorkflow = WorkflowsList[0];
            else
            {
              var workflowFields = new List<ApiImportField>();
              FieldsViewModel.GenerateFields(workflowFields);
            }
          }

          StateHasChanged?.Invoke();
        }
      }
    }

    private string selectedWorkflow;

    public string SelectedWorkflow
    {
      get => selectedWorkflow;
      set
      {
        // There is no equality check here, so every assignment, even of the same name, regenerates
        // the fields.
        selectedWorkflow = value;


        var workflowFields = new List<ApiImportField>();

        if (!string.IsNullOrWhiteSpace(selectedProject) && !string.IsNullOrWhiteSpace(selectedAccount))
        {
          var account = Projects
            .First(p => p.Name == selectedProject)
            .Accounts.FirstOrDefault(p => p.IsActive && p.IsApiVisible && p.Name.Equals(selectedAccount));
          // The fields of the selected workflow are those of its account's loaded settings.
          if (!string.IsNullOrWhiteSpace(selectedWorkflow))
            workflowFields = LoadedProjectsCollection.LoadedProjects.FirstOrDefault(p => p.ProjectGuid == Projects.First(q => q.Name == selectedProject).ProjectGuid)?.AccountList?.FirstOrDefault(p => p.AccountId == account?.AccountGuid)?.ApiImportFields ?? workflowFields;
        }

        if (!string.IsNullOrWhiteSpace(selectedWorkflow))
        {
          var workflow = Projects
            .First(p => p.Name == selectedProject)
            .Workflows.FirstOrDefault(p => p.IsActive && p.IsApiVisible && p.Name.Equals(selectedWorkflow));
        }

        // This runs on every assignment. Clearing the workflow therefore clears the fields.
        FieldsViewModel.GenerateFields(workflowFields);
      }
    }

    public string BatchDescription { get; set; }

    public ImportBatchViewModel(IEnumerable<Projects> projects,
      ModalService modalService, IServiceScopeFactory scopeFactory, ClaimsGroup cg)
    {
      ClaimsGroup = cg;
      ModalService = modalService;
      Projects = projects;
      this.scopeFactory = scopeFactory;
      // FieldsViewModel must exist before the auto-selection below, because that selection
      // cascades into GenerateFields.
      FieldsViewModel = new ImportFieldsViewModel(this);
      if (projects.Count() == 1)
      {
        SelectedProject = projects.First().Name;
      }
    }

    private BaseDocumentProcess ActiveBatch { get; set; }

    internal async Task<bool> CreateBatch(int priority, List<string> expectedDocumentCollection)
    {
      try
      {
        Cts = new CancellationTokenSource();
        FileCount = expectedDocumentCollection.Count;
        LicenseSettings.Servers = new List<LicensedServer>();

        Guid mediaGuid = Guid.NewGuid();

        var docProcess = new BaseDocumentProcess { IndexInMessageCollection = 0 };

        var dtNow = DateTime.Now;

        // Subject, folder names and the tag description all use the sanitized description. For
        // example, "  Jan/Feb  " becomes "JanFeb".
        var info = new ImportInfo(ImportObjectTypes.Mail)
        {
          Subject = RemoveInvalidPathChars(BatchDescription),
          FolderName = RemoveInvalidPathChars(BatchDescription),
          FolderNameFull = RemoveInvalidPathChars(BatchDescription),
          DateCreated = dtNow,
          DateReceived = dtNow
        };


        docProcess.ExpectedDocumentCollection = expectedDocumentCollection;
        docProcess.StartDownloadTime = dtNow;
        docProcess.StartProcessTime = dtNow;
        docProcess.Priority = priority;


        docProcess.Info = info;

        docProcess.ProcessTagDescription = RemoveInvalidPathChars(BatchDescription);

        // The batch and its info share one list, so adding to info.ImportFields also fills
        // docProcess.ImportBatchFields.
        docProcess.ImportBatchFields = [];
        info.ImportFields = docProcess.ImportBatchFields;

        // export batch fields
        foreach (var field in FieldsViewModel.Fields)
        {
          // Each field's name and value are copied at creation time. Edits made after this point
          // are not included.
          info.ImportFields.Add(new ImportField(field.Name, field.Value));
        }

        // Lookups ignore case. First throws if the project or account is missing, and a missing
        // workflow gives a null workflow id.
        var project = Projects.First(p => p.Name.Equals(SelectedProject, StringComparison.OrdinalIgnoreCase));
        var account = project.Accounts.First(p => p.Name.Equals(SelectedAccount, StringComparison.OrdinalIgnoreCase));
        var workflow =
          project.Workflows.FirstOrDefault(p => p.Name.Equals(SelectedWorkflow, StringComparison.OrdinalIgnoreCase));
        using var scope = scopeFactory.CreateScope();
        var uploadBatchService = scope.ServiceProvider.GetService<UploadBatchService>();
        // ActiveBatch is replaced only when the start is logged successfully. Otherwise an
        // exception is thrown and the previous ActiveBatch stays.
        if (await uploadBatchService.LogStartImportBatch(docProcess, mediaGuid, account.Id, workflow?.Id, ClaimsGroup))
        {
          ActiveBatch = docProcess;
        }
        else
          throw new Exception("fail");
      }
      catch (Exception)
      {
        throw;
      }

      return true;
    }


    protected internal string RemoveInvalidPathChars(string s)
    {
      // Null or whitespace input gives "".
      if (string.IsNullOrWhiteSpace(s)) return "";

      string result = "";

      // Characters invalid in file names on the running platform are removed, and the result is
      // trimmed afterwards.
      var invalid = System.IO.Path.GetInvalidFileNameChars();
      foreach (var c in s)
      {
        if (!invalid.Contains(c))
        {
          result += c;
        }
      }

      return result.Trim();
    }

    internal async Task<bool> CancelBatch()
    {
      using (var scope = scopeFactory.CreateScope())
      {
        var uploadBatchService = scope.ServiceProvider.GetRequiredService<UploadBatchService>();

        var success = await uploadBatchService.CancelBatch(ActiveBatch, ClaimsGroup);

        try
        {
          // Without an active batch, ?. skips the folder deletion.
          ActiveBatch?.DeleteMsgFolder();
        }
        catch (Exception)
        {
          throw;
        }
      }

      return true;
    }

    internal void InitializeCancelBatch()
    {
      // Cts is null until CreateBatch has run, so calling this earlier throws.
      Cts.Cancel();
      SendSpinnerMessage("Message_Spinner_Cancelling", null);
    }

    internal async Task<bool> UploadDocument(FileUploadItem file, int index)
    {
      SendSpinnerMessage("Message_Spinner_Files", [ index.ToString(), FileCount.ToString() ]);
      var docProcess = ActiveBatch;

      // check if file contains invalid characters
      if (HasInvalidPathChars(file.Name))
        throw new Exception("File '" + file.Name + "' contains invalid characters");

      var newMedia = new List<Medium>();

      var ext = Path.GetExtension(file.Name);
      if (string.IsNullOrEmpty(ext)) ext = ".none";
      // Files are numbered by counting the entries already in the working folder and adding one,
      // so with 2 present the next file is "3" plus its extension. CommitProcess expects i.json to
      // describe the i-th expected name. Uploads must therefore run one after another, in
      // ExpectedDocumentCollection order, into a folder that starts empty.
      var cntDoc = new DirectoryInfo(docProcess.AttachmentWorkingFolder).GetFileSystemInfos().Count();
      cntDoc++;
      var sAttName = Path.Combine(docProcess.AttachmentWorkingFolder, cntDoc.ToString() + ext);

      // Progress jumps from 50 to 100 around the copy, with no steps in between.
      file.Progress = 50;

      await using var fs = new FileStream(sAttName, FileMode.Create);
      // The read limit is 2147483648 bytes (2 GiB). The copy observes Cts.Token, so
      // InitializeCancelBatch can stop it.
      await file.Entry.OpenReadStream(2147483648L).CopyToAsync(fs, Cts.Token);

      file.Progress = 100;
      StateHasChanged.Invoke();

      newMedia.Add(new Medium(sAttName));

      var wfDocument = new WorkflowDocument(file.Name, newMedia[0]);
      wfDocument.Media = newMedia;
      // These settings match the ones in CommitProcess, so the preserved references and type names
      // round-trip when the file is read back.
      var serializer = new JsonSerializer
      {
        ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
        PreserveReferencesHandling = PreserveReferencesHandling.Objects,
        DefaultValueHandling = DefaultValueHandling.Ignore,
        ContractResolver = new WritablePropertiesOnlyResolver(),
        TypeNameHandling = TypeNameHandling.Auto,
        ObjectCreationHandling = ObjectCreationHandling.Replace
      };
      // The JSON file uses the same counter as the attachment, for example 3.json for 3.pdf.
      using (StreamWriter sw = new StreamWriter(Path.Combine(docProcess.ApiImportFolder, cntDoc.ToString() + ".json")))
      using (JsonWriter writer = new JsonTextWriter(sw))
      {
        serializer.Serialize(writer, wfDocument);
      }

      return true;
    }

    public async Task<int> CommitProcess()
    {
      try
      {
        SendSpinnerMessage("Message_Spinner_Commit", null);
        var serializer = new JsonSerializer
        {
          ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
          PreserveReferencesHandling = PreserveReferencesHandling.Objects,
          DefaultValueHandling = DefaultValueHandling.Ignore,
          ContractResolver = new WritablePropertiesOnlyResolver(),
          TypeNameHandling = TypeNameHandling.Auto,
          ObjectCreationHandling = ObjectCreationHandling.Replace
        };
        var docProcess = ActiveBatch;

        int i = 1;
        // The i-th expected name must equal the OriginalFileName in i.json, ignoring case. For
        // example, if "a.pdf" is expected first but 1.json holds "b.pdf", the method throws and
        // names document 1.
        foreach (var file in docProcess.ExpectedDocumentCollection)
        {
          using (StreamReader file2 = File.OpenText(Path.Combine(docProcess.ApiImportFolder, i.ToString() + ".json")))
          {
            var wfDoc = (WorkflowDocument)serializer.Deserialize(file2, typeof(WorkflowDocument));
            if (wfDoc.OriginalFileName.Equals(file, StringComparison.OrdinalIgnoreCase))
            {
              // OriginalImportedFiles receives ObjectCopier.Clone's result, while Info.Children
              // receives the deserialized instance itself.
              docProcess.OriginalImportedFiles.Add(ObjectCopier.Clone(wfDoc));
              docProcess.Info.Children.Add(wfDoc);
            }
            else
              throw new Exception($"Document {i} - {file} of batch {docProcess.Id} is missing.");
          }

          i++;
        }

        // serialize batch
        var path = Path.Combine(docProcess.ApiImportFolder, "batch.json");

        using (StreamWriter sw = new StreamWriter(path))
        using (JsonWriter writer = new JsonTextWriter(sw))
        {
          serializer.Serialize(writer, docProcess);
        }

        using var scope = scopeFactory.CreateScope();
        var uploadBatchService = scope.ServiceProvider.GetService<UploadBatchService>();
        return await uploadBatchService.CommitProcess(docProcess, ClaimsGroup);
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Returns true at the first invalid file-name character found.
    /// </summary>
    private bool HasInvalidPathChars(string s)
    {
      var invalid = System.IO.Path.GetInvalidFileNameChars();
      foreach (var c in s)
      {
        if (invalid.Contains(c))
        {
          return true;
        }
      }

      return false;
    }

    public string GetTranslation(string text)
    {
      // Localize must be assigned before any spinner message is sent.
      return Localize[text];
    }

    internal void SendMessage(string message, string[] parameters = null, string title = "")
    {
      SendMessageAction?.Invoke(title, message, parameters);
    }

    internal void SendError(string message, string[] parameters = null, string title = "")
    {
      SendErrorAction?.Invoke(title, message, parameters);
    }

    private int FileCount { get; set; }

    public string SpinnerMessage { get; set; }
    private IServiceScopeFactory scopeFactory;

    private void SendSpinnerMessage(string s, string[] values)
    {
      // Translated templates take positional values. For example, "Message_Spinner_Files" with
      // ["3", "10"] fills the translation's placeholders with 3 and 10.
      if (values != null)
        SpinnerMessage = string.Format(GetTranslation(s), values);
      else
        SpinnerMessage = GetTranslation(s);

      StateHasChanged.Invoke();
    }

    protected virtual void Dispose(bool disposing)
    {
      if (isDisposed)
      {
        return;
      }

      if (disposing)
      {
        SelectedItems?.Clear();
        selectedItems = null;
        StateHasChanged = null;
        SendMessageAction = null;
        SendErrorAction = null;
        ModalService = null;
        SpinnerService = null;
        Localize = null;
        Cts?.Dispose();
        Cts = null;
      }

      isDisposed = true;
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual async ValueTask DisposeAsyncCore()
    {
      // An upload in progress is cancelled on the server before the local references are released.
      if (IsUploading)
      {
        await CancelBatch();
      }

      Dispose(true);
    }

    public async ValueTask DisposeAsync()
    {
      await DisposeAsyncCore();
      // This call is a no-op, because Dispose(true) above has already set isDisposed.
      Dispose(false);
      GC.SuppressFinalize(this);
    }

    private bool isDisposed;
  }
}
