/*
 * Loads every external system for an admin grid on first render, after checking that the user has
 * both the admin module view right and global admin. Each record becomes a view model whose tenant
 * ids are turned into sorted tenant names using the full tenant list. The grid's create, update
 * and delete commands each resolve SecurityService from a fresh DI scope, show a spinner, call the
 * service, and on success mirror the change in the local ExternalSystems list. Deletion is wrapped
 * in a lambda and passed to a confirmation popup as its OK action.
 */
using CECommon;
using CECommon.Structures;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using CyteNix.Data.Admin;
using CyteNix.Extensions;
using CyteNix.Services;
using Serilog;
using System.Data;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace CyteNix.Pages;

public class AdminExternalSystemsModel : CompBase<AdminRoles>
{
	/// <summary>
	/// Grid whose state AddNewExternalSystem reads and rewrites. Dispose releases it.
	/// </summary>
	protected TelerikGrid<ExternalSystemViewModel> GridRef = default!;

	[Inject]
	private ModalService ModalService { get; set; } = default!;

	[Inject]
	private SpinnerService SpinnerService { get; set; } = default!;

	[Inject]
	private IServiceScopeFactory ScopeFactory { get; set; } = default!;

	[CascadingParameter]
	private Task<AuthenticationState> AuthenticationStateTask { get; set; } = default!;

	public List<ExternalSystemViewModel>? ExternalSystems { get; set; }

	/// <summary>
	/// Null until the first-render load assigns it, so AllTenantStrings can only be read after that
	/// load.
	/// </summary>
	protected List<Tenants> AllTenants { get; set; }

	protected List<string> AllTenantStrings =>[.. AllTenants.Select(p => p.Name)];

	public AdminExternalSystemsModel()
    {
		ColumnFilters = ["Name", "Notes", "TenantsString"];
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		await base.OnAfterRenderAsync(firstRender);
		// Loading happens once. Later renders only run the base logic.
		if (!firstRender)
		{
			return;
		}

		LogDebug("Start External Systems OnAfterRenderAsync");

		try
		{
			// The finally block hides the spinner again whether the load succeeds or throws.
			SpinnerService.Show("Loading External Systems...", 500);
			// SecurityService comes from a scope created for this operation and disposed at the
			// end of the block, so it does not live as long as the component.
			using (var scope = ScopeFactory.CreateScope())
			{
				var svcSecurity = scope.ServiceProvider.GetService<SecurityService>();

				var user = await svcSecurity.LoadClaims((await AuthenticationStateTask).User);
				// Both rights are required. Otherwise the exception is caught below, logged and
				// reported, and ExternalSystems stays null.
				if (!user.HasModuleView(Modules.ADMIN) || !user.HasGlobalAdmin())
				{
					throw new UnauthorizedAccessException();
				}

				var results = await svcSecurity.GetAllExternalSystemsAsync();

				// Tenants are loaded before the mapping loop because each system stores only
				// tenant ids, which are resolved to names here.
				AllTenants = await svcSecurity.GetAllTenantsAsync();

				ExternalSystems = [];

				foreach (var externalSystem in results)
				{
					// Null notes become an empty string.
					var viewModel = new ExternalSystemViewModel
					{
						Id = externalSystem.Id,
						Name = externalSystem.Name,
						AllowUserCreation = externalSystem.AllowUserCreation,
						IsActive = externalSystem.IsActive,
						Notes = externalSystem.Notes ?? string.Empty
					};

					ExternalSystems.Add(viewModel);

					viewModel.Tenants = [];
					foreach (var tenant in externalSystem.ExternalSystemTenants)
					{
						// Ids with no matching tenant are dropped. For example, tenant ids 3 and 7
						// with only 3 known give a single name.
						var t = AllTenants.FirstOrDefault(p => p.Id == tenant.TenantId);
						if (t != null)
						{
							viewModel.Tenants.Add(t.Name);
						}
					}
					// Names are sorted so each row lists tenants alphabetically with the default
					// string comparer.
					viewModel.Tenants.Sort();
				}
			}
			LogDebug("End External Systems OnAfterRenderAsync");
		}
		catch (Exception e)
		{
			LogError(e, "External Systems initialization failed");

			SendError("Error initializing External Systems");
		}
		finally
		{
			SpinnerService?.Hide();
		}
		// Forces a re-render because the data arrives after the first render, and also shows the
		// failure state.
		StateHasChanged();
	}

	/// <summary>
	/// Opens the grid's insert row with IsActive true and AllowUserCreation false, after closing
	/// any row being edited.
	/// </summary>
	protected async Task AddNewExternalSystem()
	{
		// first, get the current grid state
		GridState<ExternalSystemViewModel> state = GridRef.GetState();

		// reset any in-place editing
		state.EditItem = null;
		state.OriginalEditItem = null;

		// add a new item to the InsertedItem property
		// all other items are reset
		state.InsertedItem = new ExternalSystemViewModel
		{
			IsActive = true,
			AllowUserCreation = false
		};

		// set the grid to the new state
		await GridRef.SetStateAsync(state);
	}

	/// <summary>
	/// Sends every edited field, including ClientSecret and tenant names, to the service. On
	/// success, the matching list entry found by Id gets every sent field except ClientSecret. If
	/// no entry has that Id, only the success message appears.
	/// </summary>
	protected async void UpdateHandler(GridCommandEventArgs args)
	{
		LogDebug("Start External Systems UpdateHandler");

		try
		{
			SpinnerService.Show("Updating External System...", 500);
			var externalSystem = args.Item as ExternalSystemViewModel;

			using (var scope = ScopeFactory.CreateScope())
			{
				var svcSecurity = scope.ServiceProvider.GetService<SecurityService>();

				var result = await svcSecurity.UpdateExternalSystemAsync(externalSystem.Id, externalSystem.Name, externalSystem.ClientSecret, externalSystem.AllowUserCreation, externalSystem.IsActive, externalSystem.Notes, externalSystem.Tenants);

				// Logged before the result is checked, so failed attempts are recorded too.
				LogInformation($"Update External System {externalSystem.Name}", "update", externalSystem.Name);

				if (result.Succeeded)
				{
					var existingSystem = ExternalSystems.FirstOrDefault(c => c.Id == externalSystem.Id);
					if (existingSystem != null)
					{
						existingSystem.Name = externalSystem.Name;
						existingSystem.AllowUserCreation = externalSystem.AllowUserCreation;
						existingSystem.IsActive = externalSystem.IsActive;
						existingSystem.Notes = externalSystem.Notes;
						existingSystem.Tenants = externalSystem.Tenants;
					}
					SendMessage("External System updated successfully", [externalSystem.Name]);
				}
				else
				{
					// Service errors are joined one per line for both the log and the user
					// message.
					LogError(null, "Error processing Update External System {0}", [string.Join(Environment.NewLine, result.Errors.Select(p => p.Description))]);

					SendError("Error updating External System", [string.Join(Environment.NewLine, result.Errors.Select(p => p.Description))]);
				}
			}
			StateHasChanged();
			LogDebug("End External Systems UpdateHandler");
		}
		catch (Exception e)
		{
			LogError(e, "Error processing Update External System");

			SendError("Error updating External System");
		}
		finally
		{
			SpinnerService?.Hide();
		}
	}

	/// <summary>
	/// Exact, case-sensitive membership test, for example whether a tenant name is in a system's
	/// Tenants list.
	/// </summary>
	protected bool GetChecked(List<string> items, string text)
	{
		return items.Contains(text);
	}

	/// <summary>
	/// Does not delete directly. It builds the delete action and hands it to the confirmation
	/// popup.
	/// </summary>
	protected void DeleteHandler(GridCommandEventArgs args)
	{
		LogDebug("Start External Systems DeleteHandler");
		var externalSystem = args.Item as ExternalSystemViewModel;

		Action? okAction = async () =>
		{
			try
			{
				SpinnerService.Show("Deleting External System...", 500);
				using (var scope = ScopeFactory.CreateScope())
				{
					var svcSecurity = scope.ServiceProvider.GetService<SecurityService>();

					var result = await svcSecurity.DeleteExternalSystemAsync(externalSystem.Id);

					LogInformation($"Delete External System {externalSystem.Name}", "delete", externalSystem.Name);

					if (result.Succeeded)
					{
						// Removes the exact view-model instance the grid passed in.
						ExternalSystems.Remove(externalSystem);
						SendMessage("External System deleted successfully", [externalSystem.Name]);
					}
					else
					{
						LogError(null, "Error processing Delete External System {0}", [string.Join(Environment.NewLine, result.Errors.Select(p => p.Description))]);
						SendError("Error deleting External System", [string.Join(Environment.NewLine, result.Errors.Select(p => p.Description))]);
					}
					// On both paths the list is replaced by a copy, so the grid receives a new
					// list instance.
					ExternalSystems = new List<ExternalSystemViewModel>(ExternalSystems);
				}
				LogDebug("End External Systems DeleteHandler");
			}
			catch (Exception e)
			{
				LogError(e, "Error processing Delete External System");

				SendError("Error deleting External System");
			}
			finally
			{
				SpinnerService?.Hide();
			}
			StateHasChanged();

		};

		ModalService.ShowPopupConfirm("Delete External System", $"Are you sure you want to delete External System '{externalSystem.Name}'?", okAction, true, false, false, false);
	}

	/// <summary>
	/// Builds a new ExternalSystems entity from the inserted row and sends it with the tenant
	/// names. The new Id is read back from that entity after the call.
	/// </summary>
	protected async void CreateHandler(GridCommandEventArgs args)
	{
		LogDebug("Start External Systems CreateHandler");
		try
		{
			var externalSystem = args.Item as ExternalSystemViewModel;

			SpinnerService.Show("Creating External System...", 500);
			LogInformation($"Create External System {externalSystem.Name}", "create", externalSystem.Name);
			var es = new CECommon.Structures.ExternalSystems
			{
				Name = externalSystem.Name,
				ClientSecret = externalSystem.ClientSecret,
				AllowUserCreation = externalSystem.AllowUserCreation,
				IsActive = externalSystem.IsActive,
				Notes = externalSystem.Notes
			};

			using (var scope = ScopeFactory.CreateScope())
			{
				var svcSecurity = scope.ServiceProvider.GetService<SecurityService>();

				var result = await svcSecurity.CreateExternalSystemAsync(es, externalSystem.Tenants);

				var ok = true;

				if (result.Succeeded)
				{
					externalSystem.Id = es.Id;
				}
				else
				{
					LogError(null, "Error processing Create External System {0}", [string.Join(Environment.NewLine, result.Errors.Select(p => p.Description))]);
					SendError("Error creating External System");
					ok = false;
				}

				if (ok)
				{
					// New systems go to the top of the grid rather than into sorted order.
					ExternalSystems.Insert(0, externalSystem);
					SendMessage("External System created successfully", [externalSystem.Name]);
				}

				ExternalSystems = new List<ExternalSystemViewModel>(ExternalSystems);
			}
			LogDebug("End External Systems CreateHandler");
		}
		catch (Exception e)
		{
			LogError(e, "Error processing Create External System");

			SendError("Error creating External System");
		}
		finally
		{
			SpinnerService?.Hide();
		}
		StateHasChanged();
	}

	#region LogInformation

	/// <summary>
	/// Prefixes the template with structured AdminType, Action and Name properties. For example,
	/// ("Delete External System X", "delete", "X") logs "[ExternalSystems delete X] Delete External
	/// System X".
	/// </summary>
	internal void LogInformation(string messageTemplate, string Action, string Name)
	{
		var AdminType = "ExternalSystems";
		Log.Information("[{AdminType} {Action} {Name}] " + messageTemplate, AdminType, Action, Name);
	}

	#endregion LogInformation

	#region Dispose

	/// <summary>
	/// Guarded by isDisposed. The base is disposed first, then the grid, modal, spinner and list
	/// are released. The flag is set only when disposing is true.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (isDisposed)
		{
			return;
		}

		LogInfo("Dispose External Systems");
		base.Dispose(disposing);
		if (disposing)
		{
			GridRef?.Dispose();
			GridRef = null;

			ScopeFactory = null;

			ModalService?.Close();
			ModalService = null;

			SpinnerService?.Hide();
			SpinnerService = null;

			ExternalSystems?.Clear();
			ExternalSystems = null;

			isDisposed = true;
		}
	}

	#endregion Dispose
}
