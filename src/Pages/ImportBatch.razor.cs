/*
 * Backs a Blazor page where a user picks files, fills in batch details and uploads the files as
 * one batch. On first render it loads the user's claims through a scoped ProjectManager, requires
 * the Basespace module, and builds an ImportBatchViewModel that creates, uploads to, commits and
 * cancels the batch. Every file input goes through HandleSelection, which wraps each browser file
 * in a FileUploadItem, replaces or extends FilesList, and blocks uploading when a file is empty.
 * UploadFiles validates the form, uploads the grid's selected items in order while a timer
 * refreshes the UI, then commits. FileUploadItem supplies the grid's size, progress text and
 * colors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using CyteNix.Data.ImportBatch;
using CyteNix.Services;
using Telerik.Blazor.Components;

namespace CyteNix.Pages;

public class ImportBatchModel : CompBase<Index>, IAsyncDisposable
{
  [Inject] private IServiceScopeFactory ScopeFactory { get; set; }
  [Inject] private ModalService ModalService { get; set; }
  [CascadingParameter] Task<AuthenticationState> AuthenticationStateTask { get; set; }
  internal List<FileUploadItem> FilesList { get; set; }

  protected ImportBatchViewModel ViewModel { get; set; }
  internal bool CannotUpload { get; set; } = true;
  internal TelerikGrid<FileUploadItem> GridReference { get; set; }

  /// <summary>
  /// Does its work only on the first render, after the cascaded authentication state is available.
  /// ViewModel stays null until this completes, and stays null if the project list is null or any
  /// step throws; a throw is logged and shown as a localized error.
  /// </summary>
  protected override async Task OnAfterRenderAsync(bool firstRender)
  {
    await base.OnAfterRenderAsync(firstRender);
    if (!firstRender)
    {
      return;
    }

    try
    {
      var authState = await AuthenticationStateTask; 
      var user = authState.User;

      using (var scope = ScopeFactory.CreateScope())
      {
        // The ProjectManager comes from a scope that is disposed when this block ends, so it is
        // used only here; the view model gets the ScopeFactory instead.
        var svc = scope.ServiceProvider.GetService<ProjectManager>();
        ClaimsGroup claims = await svc.LoadClaims(user);

        if (!claims.HasModule(CECommon.Modules.Basespace))
          throw new UnauthorizedAccessException();

        var projects = await svc.GetAllProjectsByUserAsync(claims);
        if (projects == null)
          return;

        // Routed through InvokeAsync so the view model can request a re-render from outside the
        // renderer's context.
        var updateUi = new Action(() => InvokeAsync(StateHasChanged));
        ViewModel = new ImportBatchViewModel(projects, ModalService, ScopeFactory, claims)
        {
          StateHasChanged = updateUi,
          SendMessageAction = (title, message, parameters) => SendMessage(message, parameters, title),
          SendErrorAction = (title, message, parameters) => SendError(message, parameters, title),
          Localize = Localize
        };
      }

      StateHasChanged();
    }
    catch (Exception ex)
    {
      LogError(ex, "ImportBatch initialization failed");
      SendError("Message_Error_Role_Initializing");
    }
  }

  /// <summary>
  /// The three handlers differ only in flags: New replaces the list, Append extends it, and
  /// Immediate replaces it and uploads at once. GetMultipleFiles throws if more than 2000 files are
  /// chosen.
  /// </summary>
  internal async Task HandleSelectionNew(InputFileChangeEventArgs args)
  {
    await HandleSelection(args.GetMultipleFiles(2000), false, true);
  }
  internal async Task HandleSelectionAppend(InputFileChangeEventArgs args)
  {
    await HandleSelection(args.GetMultipleFiles(2000), false, false);
  }

  internal async Task HandleSelectionImmediate(InputFileChangeEventArgs args)
  {
    await HandleSelection(args.GetMultipleFiles(2000), true, true);
  }


  /// <summary>
  /// Takes an array of <see cref="IBrowserFile"/> objects, checks if they are not empty, replaces or extends the list with them and returns a boolean that signifies if the selection is allowed.
  /// </summary>
  /// <param name="files">Array of <see cref="IBrowserFile"/></param>
  /// <returns>Boolean signifiying if uploading is possible (aka no empty files selected)</returns>
  internal async Task<bool> HandleSelection(IReadOnlyList<IBrowserFile> files, bool isUploadImmediate, bool isClearSelected)
  {
    List<FileUploadItem> files2Upload = new();

    if (isClearSelected)
    {
      FilesList?.Clear();
    }

    // Check if any uploaded files are empty
    List<string> emptyFiles = new();

    // Map from IBrowserFile to FileUploadItem[]
    List<FileUploadItem> itemCollection = new();
    foreach (var f in files)
    {
      FileUploadItem fileItem = new() { Entry = f };
      files2Upload.Add(fileItem);
      if (f.Size == 0)
        emptyFiles.Add(f.Name);

      itemCollection.Add(fileItem);
    }

    // Appending 2 new files to a list of 3 gives 5 items, and all 5 then become the grid
    // selection, so earlier items the user deselected are selected again.
    FilesList = isClearSelected || FilesList is null ? files2Upload : FilesList.Concat(files2Upload).ToList();
    GridReference.SelectedItems = FilesList;

    // Shows alert if files are empty
    CannotUpload = emptyFiles.Any();
    
    // Empty files stay in FilesList and in the selection; only the immediate upload is skipped and
    // the error names them.
    if (CannotUpload)
    {
      SendError("Message_Empty_Files", new[] { string.Join(", ", emptyFiles) });
      return false;
    }

    if (isUploadImmediate)
    {
      await UploadFiles();
    }

    return true;
  }

  internal async Task<bool> UploadFiles()
  {
    // One-based position of the file being uploaded; it is passed to UploadDocument and reported
    // in the generic error, so a failure on the third file reports 3.
    var currentFileId = 1;

    try
    {
      // Set before validation so that the outer finally resets it on every return path.
      ViewModel.IsUploading = true;

      if (string.IsNullOrWhiteSpace(ViewModel.SelectedProject) || string.IsNullOrWhiteSpace(ViewModel.SelectedAccount))
      {
        SendError("Error_NoProcess");
        return true;
      }

      var isValid = true;
      // Every field is validated without stopping at the first failure, so each field gets its own
      // validation state.
      foreach (var field in ViewModel.FieldsViewModel.Fields)
      {
        field.ValidateField();

        if (!field.IsValid)
          isValid = false;
      }

      if (!isValid)
      {
        SendError("Dossier bevat ongeldige velden");
        return false;
      }

      // Checked after invalid path characters are stripped, so a value made only of such
      // characters counts as missing.
      var desc = ViewModel.RemoveInvalidPathChars(ViewModel.BatchDescription);

      if (string.IsNullOrWhiteSpace(desc))
      {
        SendError("Error_NoDescription");
        return false;
      }

      var workflow = ViewModel.RemoveInvalidPathChars(ViewModel.SelectedWorkflow);
      if (string.IsNullOrWhiteSpace(workflow))
      {
        SendError("Error_NoWorkflow");
        return false;
      }

      
      // List with selected items to upload
      var uploadItems = GridReference.SelectedItems.ToList();

      if (FilesList is null || !uploadItems.Any())
      {
        SendError("Error_NoFiles");
        return false;
      }

      if (uploadItems.Any(f => f.Size == 0))
      {
        SendError("Error_EmptyFiles");
        return false;
      }

      var files = uploadItems.Select(p => p.Name).ToList();
      // The batch is created from the names of the selected files before any content is sent.
      await ViewModel.CreateBatch(5, files);

      // State is reset on the whole list, but only the items in this run are marked selected.
      foreach (FileUploadItem p in FilesList)
      {
        p.IsSelected = false;
        p.ErrDesc = "";
        p.IsFinished = false;
        p.UploadedBytes = 0;
      }

      uploadItems.ForEach(p => p.IsSelected = true);

      // Created without a due time, so it fires only after Change; it then re-renders every 500 ms
      // so upload progress appears while uploads are awaited.
      Timer timer = new(_ =>
      {
        InvokeAsync(() => StateHasChanged());
      });

      try
      {
        timer.Change(TimeSpan.FromMilliseconds(500), TimeSpan.FromMilliseconds(500));

        foreach (var file in uploadItems)
        {
          // If the view model no longer has a token source, the loop stops and returns false
          // without committing.
          if (ViewModel.Cts is null)
            return false;

          var token = ViewModel.Cts.Token;
          token.ThrowIfCancellationRequested();

          file.ErrDesc = null;
          await ViewModel.UploadDocument(file, currentFileId);

          file.IsFinished = true;
          currentFileId++;
        }

        // Checked again after the last file so a cancel requested during the final upload prevents
        // the commit.
        var token2 = ViewModel.Cts.Token;
        token2.ThrowIfCancellationRequested();

        var finished = await ViewModel.CommitProcess();

        ModalService.ShowPopupMessage(GetTranslation("Message_Uploaded_Title"), string.Format(GetTranslation("Message_Uploaded"), finished));

        // After a successful commit the list starts empty and the description is cleared for the
        // next batch.
        FilesList = new List<FileUploadItem>();
        ViewModel.BatchDescription = "";
      }
      finally
      {
        if (timer != null)
          await timer.DisposeAsync();
      }
    }
    catch (OperationCanceledException)
    {
      // A cancel at any checked point lands here, and the view model is asked to cancel the batch.
      await ViewModel.CancelBatch();
      SendError("Error_Cancelled");
    }
    catch (Exception ex)
    {
      LogError(ex, "UploadFiles failed");
      SendError("Error_Upload", new[] { currentFileId.ToString() });
    }
    finally
    {
      // Always runs, so the upload state is cleared and the page re-rendered after success,
      // validation failure or error.
      ViewModel.IsUploading = false;
      await InvokeAsync(StateHasChanged);
    }

    return true;
  }

  /// <summary>
  /// The isDisposed guard turns repeated calls into no-ops; it releases the view model, the file
  /// list and any open modal.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (isDisposed)
      return;

    base.Dispose(disposing);

    ViewModel?.Dispose();
    ViewModel = null;

    FilesList?.Clear();
    FilesList = null;

    ModalService?.Close();
    ModalService = null;

    isDisposed = true;
  }

  /// <summary>
  /// The view model is disposed asynchronously first, then the synchronous cleanup runs.
  /// </summary>
  public async ValueTask DisposeAsync()
  {
    await DisposeAsyncCore();
    Dispose(false);
    GC.SuppressFinalize(this);
  }

  protected virtual async ValueTask DisposeAsyncCore()
  {
    if(ViewModel != null)
    {
      await ViewModel.DisposeAsync().ConfigureAwait(false);
    }
  }
}

/// <summary>
/// Name and Size read through Entry, so Entry must be set before either is used.
/// </summary>
public class FileUploadItem
{
  public string Name => Entry.Name;
  public long Size => Entry.Size;

  /// <summary>
  /// Size in mebibytes with two decimals; 3,145,728 bytes gives 3.00, with the separator following
  /// the current culture.
  /// </summary>
  public string SizeString => $"{(Entry.Size / (1024.0 * 1024.0)):0.00}";
  /// <summary>
  /// Only exactly 0 and exactly 100 show a percentage; any other value shows a loading text.
  /// </summary>
  public string ProgressString
  {
    get
    {
      switch (Progress)
      {
        case 0:
          return "0%";
        case 100:
          return "100%";
        default:
          return "Laden...";
      }
    }
  }

  /// <summary>
  /// Uses the same three-way split on Progress as ProgressString: grey at 0, green at 100, blue
  /// otherwise.
  /// </summary>
  public string Color
  {
    get
    {
      switch (Progress)
      {
        case 0:
          return "var(--color-greydark)";
        case 100:
          return "var(--color-greendark)";
        default:
          return "var(--color-bluedark)";
      }
    }
  }

  /// <summary>
  /// Light background variant of Color, with the same split on Progress.
  /// </summary>
  public string ColorBg
  {
    get
    {
      switch (Progress)
      {
        case 0:
          return "var(--color-greylight)";
        case 100:
          return "var(--color-greenlight)";
        default:
          return "var(--color-bluelight)";
      }
    }
  }

  /// <summary>
  /// Voortgang; het procent wat al geüpload is [0-100]
  /// </summary>
  public int Progress { get; set; }
  public bool IsFinished { get; set; }
  public bool IsSelected { get; set; }
  /// <summary>
  /// Description of error which occured during uploading
  /// </summary>
  public string ErrDesc { get; set; }
  public IBrowserFile Entry { get; set; }
  public long UploadedBytes { get; set; }
}
