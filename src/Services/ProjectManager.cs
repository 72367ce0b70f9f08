/*
 * Builds and caches the in-memory state for the active projects, and serves the project, account,
 * workflow, profile and service data that depends on the signed-in user's rights.
 * LoadProjectCollections reads each active project's configuration file into shared static
 * collections, tracked through LoadedProjectsCollection. GetAllProjectsByUserAsync relies on that
 * cache when it drops projects. LoadClaims turns the principal's authentication claims and the
 * database roles into a ClaimsGroup of allowed ids, which GetAllProjectsByUserAsync then uses to
 * filter. The Projects, Accounts, Workflows and Profiles lists belong to the instance and are
 * rebuilt by each GetAll call, so a caller sees whatever the last call left there.
 */
using CECommon;
using CECommon.Structures;
using CEImport;
using CEStructures;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using CyteNix.Data;
using CyteNix.Data.Admin;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace CyteNix.Services
{
    public class ProjectManager
    {
        /// <summary>
        /// Each method creates its own short-lived context from this factory and disposes it before
        /// returning, so no tracked entities outlive a call.
        /// </summary>
        private readonly IDbContextFactory<SqlDbContext> factory;

        private readonly Microsoft.Extensions.Logging.ILogger logger;

        private readonly Microsoft.Extensions.Configuration.IConfiguration configuration;

        public SortedDictionary<string, string> Reports { get; set; }

        public ProjectManager(IDbContextFactory<SqlDbContext> factory, Microsoft.Extensions.Logging.ILogger<ProjectManager> logger, 
            Microsoft.Extensions.Configuration.IConfiguration iConfig)
        {
            this.factory = factory;
            this.logger = logger;
            configuration = iConfig;
        }

        /// <summary>
        /// Backing fields for the component lists; they stay null until the matching property
        /// getter creates an empty list, and the GetAll methods refill or replace them.
        /// </summary>
        private List<ProjectComponent> projects = null;
        private List<ProjectComponent> workflows = null;
        private List<ProjectComponent> accounts = null;
        private List<ProjectComponent> profiles = null;

        /// <summary>
        /// Held while LoadProjectCollections updates the shared project caches, so only one load
        /// pass per instance touches them at a time.
        /// </summary>
        private object myLock = new object();

        /// <summary>
        /// Loads or refreshes every active project into the shared caches and reports problems per
        /// project through LoadedNote and the log, never by throwing. It always returns true, so
        /// callers must inspect each LoadedProject's IsLoaded to know what succeeded.
        /// </summary>
        public async Task<bool> LoadProjectCollections()
        {
            List<Projects> projs;
            using (var context = factory.CreateDbContext())
            {
                // The database read happens before the lock is taken, so the awaited query does
                // not run inside a lock statement, where C# does not allow await.
                projs = await context.Projects.Where(p => p.IsActive).ToListAsync();
            }
            lock (myLock)
            {
                // True only while no workflow profiles exist yet; the first project that loads
                // successfully in this pass gets it, and later projects get false (see where it is
                // cleared after a successful load).
                bool loadExtProfiles = CEImport.Settings.ProfilesCollection.WorkflowProfiles == null;
                foreach (var project in projs)
                {
                    try
                    {
                        // Cached entries are matched by ProjectGuid, so a renamed project still
                        // finds its earlier entry.
                        LoadedProject? lp = LoadedProjectsCollection.LoadedProjects.FirstOrDefault(q => q.ProjectGuid == project.ProjectGuid);

                        // A cached entry is dropped and rebuilt when the file's UTC write time
                        // differs from the time recorded at load, or when the last attempt failed,
                        // so failed projects are retried on every call.
                        if (lp != null)
                            if (System.IO.File.GetLastWriteTimeUtc(lp.ProjectPath) != lp.LastModified || !lp.IsLoaded)
                            {
                                LoadedProjectsCollection.LoadedProjects.Remove(lp);
                                lp = null;
                            }

                        try
                        {
                            if (lp == null)
                            {
                                XmlDocument xd = new();
                                // For Path "dir" and Name "Alpha" this yields Path.Combine("dir",
                                // "Alpha.ocf_active").
                                string ocf = System.IO.Path.Combine(project.Path, project.Name + ".ocf_active");
                                // The entry is added to the cache before the file is read, so a
                                // project that fails to load stays listed with IsLoaded false and
                                // a LoadedNote explaining why.
                                lp = new LoadedProject()
                                {
                                    ProjectPath = ocf,
                                    LastModified = System.IO.File.GetLastWriteTimeUtc(ocf),
                                    ProjectGuid = project.ProjectGuid
                                };
                                LoadedProjectsCollection.LoadedProjects.Add(lp);
                                // A missing file is not an exception: GetLastWriteTimeUtc returns
                                // a fixed placeholder time for it, and the else branch below marks
                                // the project as not loaded.
                                if (!String.IsNullOrEmpty(ocf) && System.IO.File.Exists(ocf))
                                {
                                    xd.Load(ocf);

                                    var xmlDoc = xd.SelectSingleNode("Configuration");
                                    string ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                                    if (!xmlDoc.Attributes["Version"].Value.Equals(ver))
                                        throw new Exception($"Project '{project.Name}'is of an older version: {xmlDoc.Attributes["Version"].Value} and must be updated first");

                                    // Each settings collection reads its section from the same
                                    // Configuration node and is tagged with the project's Guid;
                                    // the second argument is the inverse of the first-project
                                    // flag.
                                    CEActExtraction.Settings.DatabasesCollection.LoadFromXml(xmlDoc, !loadExtProfiles, project.ProjectGuid, false);
                                    CEActValidation.Settings.ValidationRulesCollection.LoadFromXml(xmlDoc, !loadExtProfiles, project.ProjectGuid, false);
                                    CEActValidation.Settings.FieldFormattersCollection.LoadFromXml(xmlDoc, !loadExtProfiles, project.ProjectGuid, false);
                                    CEActExtraction.Settings.LocatorsCollection.LoadFromXml(xmlDoc, !loadExtProfiles, project.ProjectGuid, false);

                                    //while we are at it (if this is the first project we are loading) load the content settings used in the odb etc...
                                    CEImport.Settings.ProfilesCollection.LoadContentSettingsFromXml(xmlDoc, loadExtProfiles, !loadExtProfiles, project.ProjectGuid, false, false);

                                    // Rebuilt from the AccountSetting nodes on every load;
                                    // GetAllProjectsByUserAsync later looks accounts up in this
                                    // list by AccountGuid.
                                    lp.AccountList = [];
                                    System.Xml.XmlNodeList accountSettings = xmlDoc.SelectNodes("AccountSettings/AccountSetting");
                                    // The licensed server list is replaced with an empty list each
                                    // time a project file is read.
                                    CEImport.Settings.LicenseSettings.Servers = new List<CEImport.Settings.LicensedServer>();
                                    foreach (XmlNode node in accountSettings)
                                    {
                                        CEImport.Settings.BaseAccountSettings setting = new CEImport.Settings.BaseAccountSettings();
                                        setting.LoadFromXml(node, true);
                                        lp.AccountList.Add(new(setting.Id, setting.ApiImportFields));                                    }

                                    // The routing project list is keyed by ProjectGuid: an
                                    // existing entry is updated in place with the current name and
                                    // path, otherwise a new entry is added.
                                    var p = CEActRouting.Settings.ProjectsCollection.Projects.FirstOrDefault(q => q.Id == project.ProjectGuid);

                                    if (p != null)
                                    {
                                        p.Name = project.Name;
                                        p.Id = project.ProjectGuid;
                                        p.ProjectPath = ocf;
                                        p.ProjectId = project.ProjectGuid;
                                    }
                                    else
                                    {
                                        CEActRouting.Settings.ProjectsCollection.Projects.Add(new CEActRouting.Settings.Project()
                                        {
                                            Id = project.ProjectGuid,
                                            Name = project.Name,
                                            ProjectPath = ocf,
                                            ProjectId = project.ProjectGuid
                                        });
                                    }

                                    // Cleared only after a successful load, so if the first
                                    // project fails, the next one still loads the content settings
                                    // with the flag set.
                                    loadExtProfiles = false;
                                    lp.IsLoaded = true;
                                    lp.LoadedNote = "";
                                }
                                else
                                {
                                    // Path here is the project folder from the database, not the
                                    // full file name.
                                    Log.Error($"Error loading project '{project.Name}' path '{project.Path}'. It does not exist or is not accessible.");
                                    lp.IsLoaded = false;
                                    lp.LoadedNote = "Project does not exist or is not accessible";
                                }
                            }
                        }
                        catch (Exception ex1)
                        {
                            // Any failure while reading one project is recorded on its cache
                            // entry, and the loop moves on to the next project.
                            Log.Error($"Error loading project '{project.Name}' path '{project.Path}'. {ex1.Message}.");
                            lp.IsLoaded = false;
                            lp.LoadedNote = ex1.Message;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches whatever escapes the inner handler, including an exception
                        // raised before the cache entry exists, so one project cannot stop the
                        // whole pass.
                        Log.Error($"Error loading project (2) '{project.Name}' path '{project.Path}'. {ex.Message}.");
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Never returns null: the first read creates an empty list. The other three component
        /// properties follow the same pattern.
        /// </summary>
        public List<ProjectComponent> Projects
        {
            get
            {
                if (projects == null)
                    projects = new List<ProjectComponent>();
                return projects;
            }
            private set
            {
                projects = value;
            }
        }

        public List<ProjectComponent> Workflows
        {
            get
            {
                if (workflows == null)
                    workflows = new List<ProjectComponent>();
                return workflows;
            }
            private set
            {
                workflows = value;
            }
        }

        public List<ProjectComponent> Accounts
        {
            get
            {
                if (accounts == null)
                    accounts = new List<ProjectComponent>();
                return accounts;
            }
            private set
            {
                accounts = value;
            }
        }
        public List<ProjectComponent> Profiles
        {
            get
            {
                if (profiles == null)
                    profiles = new List<ProjectComponent>();
                return profiles;
            }
            private set
            {
                profiles = value;
            }
        }


        /// <summary>
        /// With includeComponents true, returns the active projects with their accounts, profiles
        /// and workflows and rebuilds all four component lists. With false, returns every project,
        /// active or not, without navigations, and leaves the lists untouched.
        /// </summary>
        internal async Task<IEnumerable<Projects>> GetAllProjectsAsync(bool includeComponents)
        {
            using var context = factory.CreateDbContext();
            if (includeComponents)
            {
                // Clearing through the properties also ensures the backing fields are non-null,
                // which the direct field calls to AddRange below depend on.
                Projects.Clear();
                Accounts.Clear();
                Workflows.Clear();
                Profiles.Clear();

                var result = await context.Projects.Include(p => p.Accounts)
                                                   .Include(p => p.Profiles)
                                                   .Include(p => p.Workflows)
                                                   .Where(p => p.IsActive).ToListAsync();

                // The projects field is replaced with a new list sorted by name, while accounts,
                // profiles and workflows keep their cleared list objects and are appended to.
                // ProjectName on each child is filled from p.Project, which EF Core sets because
                // the parent was loaded by the same query.
                projects = result.Select(p => new ProjectComponent { Id = p.Id, Name = p.Name }).OrderBy(p => p.Name).ToList();
                foreach (var project in result)
                {
                    // Sorting happens per project, so each project's accounts are in name order,
                    // and the projects follow in the order the query returned them.
                    accounts.AddRange(project.Accounts.Select(p => new ProjectComponent { Id = p.Id, Name = p.Name, ProjectName = p.Project.Name })
                                                      .OrderBy(p => p.ProjectName).ThenBy(p => p.Name).ToList());
                    profiles.AddRange(project.Profiles.Select(p => new ProjectComponent { Id = p.Id, Name = p.Name, ProjectName = p.Project.Name })
                                                      .OrderBy(p => p.ProjectName).ThenBy(p => p.Name).ToList());
                    workflows.AddRange(project.Workflows.Select(p => new ProjectComponent { Id = p.Id, Name = p.Name, ProjectName = p.Project.Name })
                                                        .OrderBy(p => p.ProjectName).ThenBy(p => p.Name).ToList());
                }

                // Each list gets a first entry with Id -1, the same value that the claim lists use
                // to mean "all".
                projects.Insert(0, new ProjectComponent { Id = -1, Name = "[ALL PROJECTS]" });
                accounts.Insert(0, new ProjectComponent { Id = -1, Name = "[ALL ACCOUNTS]" });
                workflows.Insert(0, new ProjectComponent { Id = -1, Name = "[ALL WORKFLOWS]" });
                profiles.Insert(0, new ProjectComponent { Id = -1, Name = "[ALL PROFILES]" });

                return result;
            }
            else
            {
                // This branch does not filter on IsActive.
                var result = await context.Projects.ToListAsync();
                return result;
            }
        }

        /// <summary>
        /// Returns the services with their activated project, skipping any whose ServerGuid is the
        /// default Guid value.
        /// </summary>
        internal async Task<IEnumerable<CECommon.Structures.Services>> GetAllServicesAsync()
        {
            using var context = factory.CreateDbContext();
            var result = await context.Services.Include(p => p.ActivatedProject).Where(p => p.ServerGuid != new Guid()).ToListAsync();
            return result;
        }

        /// <summary>
        /// Returns the active projects the ClaimsGroup allows, keeping only allowed, active
        /// accounts and workflows, and dropping any project whose remaining accounts or workflows
        /// are missing from the loaded caches. LoadProjectCollections must have filled those caches
        /// first.
        /// </summary>
        internal async Task<IEnumerable<Projects>> GetAllProjectsByUserAsync(ClaimsGroup cg)
        {
            var resToRemove = new List<Projects>();

            using var context = factory.CreateDbContext();
            // All four shared lists are emptied first; only Projects, Accounts and Workflows are
            // rebuilt below.
            Projects.Clear();
            Accounts.Clear();
            Workflows.Clear();
            Profiles.Clear();

            // A project passes if its Id is in AllowedProjects or AllowedProjects contains -1; for
            // example, AllowedProjects [-1] returns every active project.
            var result = await context.Projects.Where(p => p.IsActive && (cg.AllowedProjects.Contains(p.Id) || cg.AllowedProjects.Contains(-1)))
                                               .Include(p => p.Accounts).Include(p => p.Workflows).ToListAsync();

            // res and result are the same list object.
            List<Projects> res = result;
            resToRemove = [];

            foreach (Projects p in res)
            {
                // Walks backwards so that removing element i does not shift the indexes still to
                // be visited. No SaveChanges is called, so removals change only the returned
                // objects, not the database.
                for (int i = p.Accounts.Count - 1; i >= 0; i--)
                {
                    //remove disabled accounts and accounts that we do not have access to
                    if ((!cg.AllowedAccounts.Contains(-1) && !cg.AllowedAccounts.Contains(p.Accounts.ElementAt(i).Id)) || !p.Accounts.ElementAt(i).IsActive)
                        p.Accounts.Remove(p.Accounts.ElementAt(i));
                }

                foreach (var acc in p.Accounts)
                {
                    try
                    {
                        // First throws when the project has no cache entry or the account's
                        // AccountGuid is not in its AccountList, and that exception is what marks
                        // the project for removal.
                        LoadedAccount? la = LoadedProjectsCollection.LoadedProjects.First(lp => lp.ProjectGuid == p.ProjectGuid).AccountList.First(a => a.AccountId == acc.AccountGuid);
                    }
                    catch (Exception)
                    {
                        Log.Error($"Error loading account settings for account '{acc.Name}' in project '{p.Name}'");
                        resToRemove.Add(p);
                    }
                }

                // Same backward removal as for accounts, driven by AllowedWorkflows.
                for (int i = p.Workflows.Count - 1; i >= 0; i--)
                {
                    //remove disabled workflows and workflows that we do not have access to
                    if ((!cg.AllowedWorkflows.Contains(-1) && !cg.AllowedWorkflows.Contains(p.Workflows.ElementAt(i).Id)) || !p.Workflows.ElementAt(i).IsActive)
                        p.Workflows.Remove(p.Workflows.ElementAt(i));
                }
                foreach (var wf in p.Workflows)
                {
                    try
                    {
                        // The workflow must exist in the shared WorkflowProfiles with this
                        // project's Guid and the workflow's ObjectGuid; otherwise First throws and
                        // the project is marked for removal.
                        CEImport.Settings.Workflow? loadedWorkflow = CEImport.Settings.ProfilesCollection.WorkflowProfiles.First(wp => wp.ProjectId == p.ProjectGuid && wp.Id == wf.ObjectGuid) as CEImport.Settings.Workflow;
                    }
                    catch (Exception)
                    {

                        Log.Error($"Error loading workflow settings for workflow '{wf.Name}' in project '{p.Name}'");
                        resToRemove.Add(p);
                    }

                }
            }

            // A project can be listed once per missing account or workflow; after the first
            // Remove, later calls for the same project return false and change nothing.
            resToRemove.ForEach(p => { res.Remove(p); return; });

            // Rebuilt from the filtered list only, without the [ALL ...] entries that
            // GetAllProjectsAsync inserts.
            projects = res.Select(p => new ProjectComponent { Id = p.Id, Name = p.Name }).OrderBy(p => p.Name).ToList();
            foreach (var project in res)
            {
                accounts.AddRange(project.Accounts.Select(p => new ProjectComponent { Id = p.Id, Name = p.Name, ProjectName = p.Project.Name })
                                                  .OrderBy(p => p.ProjectName).ThenBy(p => p.Name).ToList());
                workflows.AddRange(project.Workflows.Select(p => new ProjectComponent { Id = p.Id, Name = p.Name, ProjectName = p.Project.Name })
                                                    .OrderBy(p => p.ProjectName).ThenBy(p => p.Name).ToList());
            }

            return res;
        }

        /// <summary>
        /// Sets IsActive on one project. A missing project and any database error both end up as an
        /// error in the returned UpdateResult instead of an exception.
        /// </summary>
        internal async Task<UpdateResult> UpdateProjectAsync(int projectId, bool isActive)
        {
            var res = new UpdateResult();
            try
            {
                using var context = factory.CreateDbContext();
                var project = await context.Projects.FirstOrDefaultAsync(p => p.Id == projectId);
                // The throw in the else branch is caught below, so "Project no longer exists"
                // reaches the caller as an UpdateError with Succeeded left false.
                if (project is not null)
                {
                    project.IsActive = isActive;
                    await context.SaveChangesAsync();
                    res.Succeeded = true;
                }
                else
                    throw new Exception("Project no longer exists");
            }
            catch (Exception ex)
            {
                res.Errors.Add(new UpdateError(ex.Message));
            }
            return res;
        }

        /// <summary>
        /// Copies the editable fields of the view model onto the stored service and resolves its
        /// activated project by name. Every failure, including an unknown service or project, is
        /// returned as an UpdateError.
        /// </summary>
        internal async Task<UpdateResult> UpdateServiceAsync(int serviceId, ServiceViewModel service)
        {
            var res = new UpdateResult();
            try
            {
                using var context = factory.CreateDbContext();
                var serv = await context.Services.FirstOrDefaultAsync(p => p.Id == serviceId);
                if (serv is not null)
                {
                    serv.DisplayName = service.DisplayName;
                    serv.IsProcessNewObjects = service.IsProcessNewObjects;
                    serv.IsProcessPendingBatches = service.IsProcessPendingBatches;
                    serv.IsProcessPendingRuleMatching = service.IsProcessPendingRuleMatching;
                    // Each day's ToString() is joined with semicolons, so three elements a, b and
                    // c are stored as "a;b;c", and an empty list is stored as an empty string.
                    serv.PollingDays = string.Join(";", service.PollingDays.Select(p => p.ToString()));
                    serv.PollingStartTime = service.PollingStartTime;
                    serv.PollingEndTime = service.PollingEndTime;
                    serv.PollingInterval = service.PollingInterval;
                    serv.ServiceType = service.ServiceType;

                    // A local forwarding agent never keeps an activated project, whatever name was
                    // supplied.
                    if (service.ServiceType == ServiceTypes.LocalForwardingAgent)
                    {
                        serv.ActivatedProject = null;
                    }
                    else if (!String.IsNullOrWhiteSpace(service.ActivatedProject))
                    {
                        // Matched by Name, not Id; a name that no longer matches throws before
                        // SaveChanges, so none of the field changes above are saved.
                        var proj = await context.Projects.FirstOrDefaultAsync(p => p.Name == service.ActivatedProject);

                        if (proj is not null)
                        {
                            serv.ActivatedProject = proj;
                        }
                        else
                            throw new Exception("Project '" + service.ActivatedProject + "' no longer exists");
                    }
                    else
                        serv.ActivatedProject = null;

                    await context.SaveChangesAsync();
                    res.Succeeded = true;
                }
                else
                    throw new Exception("Service no longer exists");
            }
            catch (Exception ex)
            {
                res.Errors.Add(new UpdateError(ex.Message));
            }
            return res;
        }
        /// <summary>
        /// Each action only raises its pending flag on the stored service; nameof keeps the
        /// property name in step with the Services type.
        /// </summary>
        public Task<UpdateResult> StartServiceAsync(int serviceId) => SetServiceActionAsync(serviceId, nameof(CECommon.Structures.Services.IsStartPending));

        public Task<UpdateResult> StopServiceAsync(int serviceId) => SetServiceActionAsync(serviceId, nameof(CECommon.Structures.Services.IsStopPending));

        public Task<UpdateResult> RestartServiceAsync(int serviceId) => SetServiceActionAsync(serviceId, nameof(CECommon.Structures.Services.IsRestartPending));

        public Task<UpdateResult> AbortServiceAsync(int serviceId) => SetServiceActionAsync(serviceId, nameof(CECommon.Structures.Services.IsAbortPending));

        /// <summary>
        /// Sets the named bool property of one service to true and saves it. The flag is never set
        /// to false here, so repeating an action leaves it true.
        /// </summary>
        private async Task<UpdateResult> SetServiceActionAsync(int serviceId, string propertyName)
        {
            var result = new UpdateResult();
            try
            {
                using var context = factory.CreateDbContext();
                var service = await context.Services.FirstOrDefaultAsync(item => item.Id == serviceId);

                if (service is null)
                {
                    throw new InvalidOperationException("Service no longer exists");
                }

                // The property is looked up by name at run time so that all four actions share one
                // code path.
                var property = typeof(CECommon.Structures.Services).GetProperty(propertyName);

                // An unknown name gives a null property, and null?.PropertyType is null, which is
                // not typeof(bool), so both unknown and non-bool names throw here.
                if (property?.PropertyType != typeof(bool))
                {
                    throw new InvalidOperationException($"Unknown service action '{propertyName}'.");
                }

                property.SetValue(service, true);

                await context.SaveChangesAsync();
                result.Succeeded = true;
            }
            catch (Exception ex)
            {
                result.Errors.Add(new UpdateError(ex.Message));
            }
            return result;
        }

        /// <summary>
        /// Reads the user id, name, email, tenant and group claims according to the configured
        /// authentication type, finds the matching unlocked user in the database, and collects
        /// claims from the user's roles and from known group roles. It then parses those claims
        /// into the ClaimsGroup's allowed-id lists. Any missing setting, claim or user throws.
        /// </summary>
        internal async Task<ClaimsGroup> LoadClaims(ClaimsPrincipal cp)
        {
            #region Get user claims
            ClaimsGroup claimsGroup = new();

            List<Claim> claims = [];
            List<Claim> groups = [];

            string? id = null;
            string? userName = null;
            string? userEmail = null;
            // The default tenant is the string form of the default Guid; only the SAML2 and Azure
            // branches change it.
            string? tenantId = new Guid().ToString();

            switch (CECommon.Global.AuthenticationType)
            {
                case AuthenticationTypes.Local:
                    // Local logins take the id from the primarysid claim and use the identity's
                    // Name as both user name and email.
                    id = cp.FindFirst("http://schemas.microsoft.com/ws/2008/06/identity/claims/primarysid")?.Value;
                    userName = cp.Identities.First().Name;
                    userEmail = cp.Identities.First().Name;

                    break;

                case AuthenticationTypes.SAML2:
                    // For SAML2 the identifier, name and email claim types must be configured;
                    // each missing setting or missing claim throws, in that order.
                    if (String.IsNullOrWhiteSpace(configuration.GetValue<string>("Saml2:UserIdentifierClaim")))
                        throw new Exception("Failed to get user claims: Saml2:UserIdentifierClaim not set");
                    id = cp.FindFirst(configuration.GetValue<string>("Saml2:UserIdentifierClaim"))?.Value;
                    if (id == null)
                    {
                        // The exception lists every available claim as type, value type and value,
                        // to show which claim type should have been configured.
                        StringBuilder sb = new StringBuilder();
                        foreach (var x in cp.Claims)
                            sb.AppendLine($"{x.Type} --- {x.ValueType} --- {x.Value}");
                        throw new Exception($"Expected claim '{configuration.GetValue<string>("Saml2:UserIdentifierClaim")}' not found. Available claims: {sb}");
                    }

                    if (String.IsNullOrWhiteSpace(configuration.GetValue<string>("Saml2:UserNameClaim")))
                        throw new Exception("Failed to get user claims: Saml2:UserNameClaim not set");
                    userName = cp.FindFirst(configuration.GetValue<string>("Saml2:UserNameClaim"))?.Value;
                    if (userName == null)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (var x in cp.Claims)
                            sb.AppendLine($"{x.Type} --- {x.ValueType} --- {x.Value}");
                        throw new Exception($"Expected claim '{configuration.GetValue<string>("Saml2:UserNameClaim")}' not found. Available claims: {sb}");
                    }

                    if (String.IsNullOrWhiteSpace(configuration.GetValue<string>("Saml2:UserEmailClaim")))
                        throw new Exception("Failed to get user claims: Saml2:UserEmailClaim not set");
                    userEmail = cp.FindFirst(configuration.GetValue<string>("Saml2:UserEmailClaim"))?.Value;
                    if (userEmail == null)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (var x in cp.Claims)
                            sb.AppendLine($"{x.Type} --- {x.ValueType} --- {x.Value}");
                        throw new Exception($"Expected claim '{configuration.GetValue<string>("Saml2:UserEmailClaim")}' not found. Available claims: {sb}");
                    }

                    // The tenant claim is optional; when it is configured, though, the claim must
                    // be present.
                    if (!String.IsNullOrWhiteSpace(configuration.GetValue<string>("Saml2:TenantIdClaim")))
                    {
                        tenantId = cp.FindFirst(configuration.GetValue<string>("Saml2:TenantIdClaim"))?.Value;
                        if (tenantId == null)
                        {
                            StringBuilder sb = new StringBuilder();
                            foreach (var x in cp.Claims)
                                sb.AppendLine($"{x.Type} --- {x.ValueType} --- {x.Value}");
                            throw new Exception($"Expected claim '{configuration.GetValue<string>("Saml2:TenantIdClaim")}' not found. Available claims: {sb}");
                        }
                    }

                    // TenantIdDefault applies when no tenant was found or the tenant is still the
                    // default Guid string.
                    if (!String.IsNullOrWhiteSpace(configuration.GetValue<string>("Saml2:TenantIdDefault")) &&
                        (String.IsNullOrWhiteSpace(tenantId) || tenantId.Equals(new Guid().ToString())))
                    {
                        tenantId = configuration.GetValue<string>("Saml2:TenantIdDefault");
                    }

                    // Without UserGroupsClaim, groups stays empty and only the user's own roles
                    // give claims.
                    if (!String.IsNullOrWhiteSpace(configuration.GetValue<string>("Saml2:UserGroupsClaim")))
                        groups = cp.FindAll(configuration.GetValue<string>("Saml2:UserGroupsClaim")).ToList();
                    break;

                case AuthenticationTypes.OAUTH2:
                case AuthenticationTypes.AzureAD:
                    // Either the short tid claim or the long tenantid claim is accepted, whichever
                    // comes first in the claim list.
                    var miid = cp.Claims.FirstOrDefault(x => x.Type == "tid" || x.Type == "http://schemas.microsoft.com/identity/claims/tenantid")?.Value;
                    if (String.IsNullOrWhiteSpace(miid))
                        throw new Exception("Failed to get user claims: tid not set");
                    // Parsing through Guid puts the tenant into the lowercase hyphenated form, so
                    // a tid with different casing still matches. A value that is not a Guid throws
                    // a FormatException.
                    tenantId = new Guid(miid).ToString();

                    //remark: inter tenant login claims return the dislayed id in any case (in case of external accounts)
                    id = cp.FindFirst("oid")?.Value;
                    // Falls back to the long objectidentifier claim when the short oid claim is
                    // absent.
                    if (id == null)
                        id = cp.FindFirst("http://schemas.microsoft.com/identity/claims/objectidentifier").Value;

                    // Falls back to the identity's Name when preferred_username is empty; the
                    // email uses the same fallback.
                    userName = cp.FindFirstValue("preferred_username");
                    if (String.IsNullOrWhiteSpace(userName))
                        userName = cp.Identities.First().Name;
                    userEmail = cp.FindFirstValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress");
                    if (String.IsNullOrWhiteSpace(userEmail))
                        userEmail = cp.Identities.First().Name;

                    // The tenant must appear in the semicolon-separated AzureAD:AllowedTenants
                    // setting, compared as exact strings, so entries must use the lowercase
                    // hyphenated Guid form.
                    var allowedTenants = configuration.GetValue<string>("AzureAD:AllowedTenants").Split(";", StringSplitOptions.RemoveEmptyEntries).ToList();

                    if (!allowedTenants.Contains(tenantId.ToString()))
                    {
                        string ip = cp.FindFirstValue("ipaddr") ?? "";
                        throw new Exception($"Failed to get user claims {userName} ({ip}). Tenant {tenantId} is not part of the allowed tenants collection");
                    }

                    // Every claim of type "groups" is kept as a candidate group.
                    groups = cp.FindAll(p => p.Type.Equals("groups")).ToList();

                    break;
                default:
                    // Any authentication type not handled above fails the sign-in.
                    throw new Exception("Unhandled Authenticationtype: " + CECommon.Global.AuthenticationType.ToString());
            }

            // The user is matched on both external id and tenant, so the same external id in two
            // tenants gives two separate users.
            using (var context = factory.CreateDbContext())
            {
                //first get the user and roles claims
                var user = await context.SecurityUsers.Include(p => p.UserRoles)
                                                      .FirstOrDefaultAsync(p => p.UserExtId.Equals(id) && p.TenantId.ToString().Equals(tenantId));

                // An unknown user throws; a known but locked user gets through with an empty claim
                // list.
                if (user == null)
                    throw new Exception($"Failed to get claims for user {userName} with Id {id} and TenantId {tenantId}. User cannot be found");

                // Role claims are gathered for each of the user's roles; a claim that appears
                // through several roles is added more than once.
                if (user != null && user.IsLocked == false)
                {
                    if (user.UserRoles != null)
                        foreach (var ur in user.UserRoles)
                        {
                            // Each role's claims are read with a separate query inside the same
                            // context.
                            var urc = context.SecurityRoleClaims.Where(p => p.Role.Id == ur.RoleId);
                            foreach (var rp in urc)
                                claims.Add(new Claim(rp.ClaimType, rp.ClaimValue));
                        }
                }

                if (user != null && user.IsLocked == false)
                {
                    //now get the group claims
                    foreach (var group in groups)
                    {
                        // A group contributes claims only if it exists for this tenant and is not
                        // locked.
                        var g = context.SecurityGroups.Where(p => p.GroupExtId == group.Value && p.TenantId.ToString().Equals(tenantId) && p.IsLocked == false).Include(p => p.GroupRoles)
                                                                   .FirstOrDefault();

                        if (g != null)
                        {
                            foreach (var gr in g.GroupRoles)
                            {
                                var grc = context.SecurityRoleClaims.Where(p => p.Role.Id == gr.RoleId);
                                foreach (var rp in grc)
                                    claims.Add(new Claim(rp.ClaimType, rp.ClaimValue));
                            }
                        }
                        else
                        {
                            // Unknown or locked groups are removed from the caller's own principal
                            // identity, so cp no longer carries them after this call.
                            var userInfo = (ClaimsIdentity)cp.Identity;
                            userInfo.RemoveClaim(group);
                        }
                    }
                }

                // User is set even when the user is locked, in which case the allowed lists below
                // stay empty.
                claimsGroup.User = user;
            }

            // Claim types are compared in lower case, so "Projects" and "projects" fill the same
            // list, and any type not listed below is ignored.
            foreach (Claim claim in claims)
            {
                switch (claim.Type.ToLower())
                {
                    case "projects":
                    case "project_id":
                    case "limitaccountstatic":
                        // Values are semicolon-separated ids with empty parts skipped; for
                        // example, "3;7;;-1" adds 3, 7 and -1, where -1 means all projects. A part
                        // that is not a number makes int.Parse throw, and the whole call fails.
                        claimsGroup.AllowedProjects.AddRange(claim.Value.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => int.Parse(p)).ToList());
                        break;
                    case "accounts":
                    case "account_id":
                    case "limitworkflows":
                        claimsGroup.AllowedAccounts.AddRange(claim.Value.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => int.Parse(p)).ToList());
                        break;
                    case "workflows":
                    case "screen":
                        claimsGroup.AllowedWorkflows.AddRange(claim.Value.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => int.Parse(p)).ToList());
                        break;
                    case "profiles":
                    case "profile":
                        claimsGroup.AllowedProfiles.AddRange(claim.Value.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => int.Parse(p)).ToList());
                        break;
                    case "modules":
                    case "module":
                        claimsGroup.AllowedModules.AddRange(claim.Value.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => int.Parse(p)).ToList());
                        break;
                    case "other":
                    case "otheractions":
                    case "general":
                        claimsGroup.AllowedGeneral.AddRange(claim.Value.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => int.Parse(p)).ToList());
                        break;
                }
            }

            #endregion

            return claimsGroup;
        }
    }
}
