/*
 * Manages the security data in the SQL store through Entity Framework Core: users, groups, roles
 * and their claims, tenants and external systems. It also turns an authenticated principal into
 * the claims the application grants. Every method opens its own context from the factory and
 * disposes it before returning, so entities handed back are no longer tracked. The only state kept
 * between calls is the Roles list that GetAllRolesAsync refreshes. Write methods report through an
 * UpdateResult: exceptions are caught and their messages go into Errors. At sign-in, LoadClaims
 * calls InitializeUserLogin, which finds or creates the user, gathers the claims of its roles and
 * of its matched groups' roles, and hands them back for LoadClaims to parse into integer lists per
 * claim group.
 */
using CECommon;
using CECommon.Structures;
using CEStructures;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;
using System.Text;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;

namespace CyteNix.Services
{
    public class SecurityService
    {

        private readonly IDbContextFactory<SqlDbContext> factory;
        private readonly ILogger logger;
        /// <summary>
        /// Passed by LoadClaims to InitializeUserLogin, which reads the Saml2 and AzureAD sign-in
        /// settings from it.
        /// </summary>
        private readonly IConfiguration configuration;

        public IEnumerable<SecurityUser> Users { get; internal set; }
        /// <summary>
        /// Replaced by each GetAllRolesAsync call with the list that call returns, with or without
        /// claims loaded, so it reflects the most recent call.
        /// </summary>
        public IEnumerable<SecurityRole> Roles { get; internal set; }


        public SecurityService(IDbContextFactory<SqlDbContext> factory, ILogger<SecurityService> logger, IConfiguration configuration)
        {
            this.factory = factory;
            this.logger = logger;
            this.configuration = configuration;
        }



        /// <summary>
        /// With includeRoles, each user comes with its SecurityUserRole links and the Role each one
        /// points to; without it, this query does not fill UserRoles. The list is fully read before
        /// the context is disposed.
        /// </summary>
        public async Task<IEnumerable<SecurityUser>> GetAllUsersAsync(bool includeRoles)
        {
            using (var context = factory.CreateDbContext())
            {
                if (includeRoles)
                {
                    return await context.SecurityUsers
                                .Include(p => p.UserRoles)
                                .ThenInclude(p => p.Role)
                                .ToListAsync();
                }
                else
                {
                    return await context.SecurityUsers
                                .ToListAsync();
                }
            }
        }

        /// <summary>
        /// Same pattern as GetAllUsersAsync, but for groups, loading GroupRoles and their roles
        /// when includeRoles is set.
        /// </summary>
        public async Task<IEnumerable<SecurityGroup>> GetAllGroupsAsync(bool includeRoles)
        {
            using (var context = factory.CreateDbContext())
            {
                if (includeRoles)
                {
                    return await context.SecurityGroups
                                .Include(p => p.GroupRoles)
                                .ThenInclude(p => p.Role)
                                .ToListAsync();
                }
                else
                {
                    return await context.SecurityGroups
                                .ToListAsync();
                }
            }
        }

        public async Task<IEnumerable<SecurityRole>> GetAllRolesAsync(bool includeClaims)
        {
            using (var context = factory.CreateDbContext())
            {
                if (includeClaims)
                {
                    // The assignment caches the result in Roles before returning it; claims are
                    // loaded only in this branch.
                    return Roles = await context.SecurityRoles
                                .Include(p => p.Claims)
                                .ToListAsync();
                }
                else
                {
                    return Roles = await context.SecurityRoles
                                .ToListAsync();
                }
            }
        }

        /// <summary>
        /// Adds the role as given, with no check for an existing name; a failing save comes back as
        /// the exception message in Errors, without Succeeded being set.
        /// </summary>
        internal async Task<UpdateResult> CreateRoleAsync(SecurityRole role)
        {
            var res = new UpdateResult();
            try
            {
                using (var context = factory.CreateDbContext())
                {
                    context.SecurityRoles.Add(role);
                    await context.SaveChangesAsync();
                    res.Succeeded = true;
                }
            }
            catch (Exception ex)
            {
                res.Errors.Add(new UpdateError() { Description = ex.Message });
            }

            return res;
        }


        internal async Task<UpdateResult> AddUserAsync(SecurityUser newUser)
        {
            var res = new UpdateResult();
            try
            {
                using (var context = factory.CreateDbContext())
                {

                    // Duplicates are judged by UserExtId alone, across every tenant; a match
                    // returns the 'User already exists' error and nothing is added.
                    var user = await context.SecurityUsers.Where(p => p.UserExtId == newUser.UserExtId).FirstOrDefaultAsync();
                    if (user == null)
                    {
                        context.SecurityUsers.Add(newUser);
                        await context.SaveChangesAsync();
                        res.Succeeded = true;
                    }
                    else
                    {
                        res.Errors.Add(new UpdateError() { Description = "User already exists" });
                    }
                }
            }
            catch (Exception ex)
            {
                res.Errors.Add(new UpdateError() { Description = ex.Message });
            }

            return res;
        }

        internal async Task<UpdateResult> AddGroupAsync(SecurityGroup newGroup)
        {
            var res = new UpdateResult();
            try
            {
                using (var context = factory.CreateDbContext())
                {

                    // Duplicates are judged by GroupExtId alone; a match returns 'Group already
                    // exists' and nothing is added.
                    var group = await context.SecurityGroups.Where(p => p.GroupExtId == newGroup.GroupExtId).FirstOrDefaultAsync();
                    if (group == null)
                    {
                        context.SecurityGroups.Add(newGroup);
                        await context.SaveChangesAsync();
                        res.Succeeded = true;
                    }
                    else
                    {
                        res.Errors.Add(new UpdateError() { Description = "Group already exists" });
                    }
                }
            }
            catch (Exception ex)
            {
                res.Errors.Add(new UpdateError() { Description = ex.Message });
            }

            return res;
        }

        /// <summary>
        /// Replaces the user's role links with the roles whose Name appears in newRoles or
        /// newDepartments, so departments are stored as roles too, and sets the lock flag. A
        /// missing user throws inside the try, so the caller gets 'User no longer exists' in
        /// Errors.
        /// </summary>
        internal async Task<UpdateResult> UpdateUserAsync(int userId, bool isLocked, List<string>? newRoles, List<string>? newDepartments)
        {
            var res = new UpdateResult();
            try
            {
                using (var context = factory.CreateDbContext())
                {

                    // UserRoles is included so the existing links are tracked and Clear below
                    // drops them when the context saves.
                    var user = await context.SecurityUsers.Include(p => p.UserRoles).FirstOrDefaultAsync(p => p.Id == userId);
                    if (user != null)
                    {
                        user.IsLocked = isLocked;
                        user.UserRoles.Clear();
                        if (newRoles != null)
                        {
                            // Both lists are matched against role names in one query, and names
                            // with no role are skipped. For example, newRoles ['Admin'] and
                            // newDepartments ['Sales'] link the user to exactly the two roles of
                            // those names, whatever it held before.
                            foreach (var role in context.SecurityRoles.Where(p => newRoles.Contains(p.Name) || newDepartments.Contains(p.Name)))
                            {
                                user.UserRoles.Add(new SecurityUserRole() { User = user, Role = role });
                            }
                            await context.SaveChangesAsync();
                            res.Succeeded = true;
                        }
                    }
                    else
                    {
                        throw new Exception("User no longer exists");
                    }
                }
            }
            catch (Exception ex)
            {
                res.Errors.Add(new UpdateError(ex.Message));
            }

            return res;
        }


        /// <summary>
        /// Works like UpdateUserAsync on a group's GroupRoles, giving 'Group no longer exists' when
        /// the id is unknown.
        /// </summary>
        internal async Task<UpdateResult> UpdateGroupAsync(int groupId, bool isLocked, List<string>? newRoles, List<string>? newDepartments)
        {
            var res = new UpdateResult();
            try
            {
                using (var context = factory.CreateDbContext())
                {

                    var group = await context.SecurityGroups.Include(p => p.GroupRoles).FirstOrDefaultAsync(p => p.Id == groupId);
                    if (group != null)
                    {
                        group.GroupRoles.Clear();
                        group.IsLocked = isLocked;
                        if (newRoles != null)
                        {
                            foreach (var role in context.SecurityRoles.Where(p => newRoles.Contains(p.Name) || newDepartments.Contains(p.Name)))
                            {
                                group.GroupRoles.Add(new SecurityGroupRole() { Group = group, Role = role });
                            }
                            await context.SaveChangesAsync();
                            res.Succeeded = true;
                        }
                    }
                    else
                    {
                        throw new Exception("Group no longer exists");
                    }
                }
            }
            catch (Exception ex)
            {
                res.Errors.Add(new UpdateError(ex.Message));
            }

            return res;
        }


        /// <summary>
        /// Replaces a department role's two limit claims and renames the role: newProjects is
        /// stored under LimitAccountStatic and newAccounts under LimitWorkflows. The role's other
        /// claims stay in place. Errors carry both the message and the stack trace.
        /// </summary>
        internal async Task<UpdateResult> UpdateDepartmentAsync(int roleId, string newName, string newProjects, string newAccounts)
        {
            var res = new UpdateResult();
            try
            {
                using (var context = factory.CreateDbContext())
                {
                    var role = await context.SecurityRoles.Include(p => p.Claims).FirstOrDefaultAsync(p => p.Id == roleId);
                    if (role != null)
                    {
                        // Only claims of these two types are taken off; the role's other claim
                        // types stay.
                        var claimTypes = new string[] { ClaimGroups.LimitAccountStatic.ToString(), ClaimGroups.LimitWorkflows.ToString() };

                        // RemoveRange marks the matching claim rows as deleted in the context.
                        context.SecurityRoleClaims.RemoveRange(role.Claims.Where(p => claimTypes.Contains(p.ClaimType)));
                        // Takes the same claims out of the in-memory role.Claims; walking from the
                        // last index down keeps the not yet visited indexes valid as items are
                        // removed.
                        for (int ix = role.Claims.Count - 1; ix >= 0; ix--)
                        {
                            if (claimTypes.Contains(role.Claims.ElementAt(ix).ClaimType))
                            {
                                role.Claims.Remove(role.Claims.ElementAt(ix));
                            }
                        }

                        role.Name = newName;
                        // The normalized name is upper-cased and trimmed, so ' Sales ' becomes
                        // 'SALES' while Name keeps the spaces.
                        role.NormalizedName = newName.ToUpper().Trim();
                        // This first save writes the deletions and the rename; the two new claims
                        // are added afterwards and written by the second save.
                        await context.SaveChangesAsync();
                        role.Claims.Add(new SecurityRoleClaim() { ClaimType = ClaimGroups.LimitAccountStatic.ToString(), ClaimValue = newProjects });
                        role.Claims.Add(new SecurityRoleClaim() { ClaimType = ClaimGroups.LimitWorkflows.ToString(), ClaimValue = newAccounts });
                        await context.SaveChangesAsync();
                        res.Succeeded = true;
                    }
                    else
                    {
                        throw new Exception("Department no longer exists");
                    }
                }
            }
            catch (Exception ex)
            {
                res.Errors.Add(new UpdateError() { Description = ex.Message + " - " + ex.StackTrace });
            }

            return res;
        }

        /// <summary>
        /// Rewrites a role's Module, Profile, Screen and General claims and its name inside one
        /// transaction. newProfiles and newWorkflows are stored as given, while newModules and
        /// newOther are names turned into ';'-joined enum numbers. Claims of other types, such as
        /// the department limits, are kept.
        /// </summary>
        internal async Task<UpdateResult> UpdateRoleAsync(int roleId, string newName, string newProfiles, string newWorkflows, List<string> newModules, List<string> newOther)
        {
            var res = new UpdateResult();
            try
            {
                using (var context = factory.CreateDbContext())
                {
                    // The transaction spans both saves below and is committed only after the
                    // second one.
                    using var transaction = await context.Database.BeginTransactionAsync();
                    var role = await context.SecurityRoles.Include(p => p.Claims).FirstOrDefaultAsync(p => p.Id == roleId);
                    if (role != null)
                    {
                        // These four types are removed and then written anew, one claim each.
                        var claimTypes = new string[] { ClaimGroups.Module.ToString(), ClaimGroups.Profile.ToString(), ClaimGroups.Screen.ToString(), ClaimGroups.General.ToString() };

                        context.SecurityRoleClaims.RemoveRange(role.Claims.Where(p => claimTypes.Contains(p.ClaimType)));
                        // Mirrors the loop in UpdateDepartmentAsync, keeping role.Claims in step
                        // with the rows marked deleted.
                        for (int ix = role.Claims.Count - 1; ix >= 0; ix--)
                        {
                            if (claimTypes.Contains(role.Claims.ElementAt(ix).ClaimType))
                            {
                                role.Claims.Remove(role.Claims.ElementAt(ix));
                            }
                        }

                        role.Name = newName;
                        role.NormalizedName = newName.ToUpper().Trim();
                        // This first save, inside the transaction, applies the deletions and the
                        // rename before the new claims are built.
                        await context.SaveChangesAsync();

                        // Module names are turned into their Modules enum numbers and joined with
                        // ';'. For example, "[ALL MODULES]" plus a module whose value is 3 gives
                        // "-1;3". Enum.Parse throws on an unknown name, which aborts the update
                        // and rolls back the first save with the transaction.
                        var src = "";
                        foreach (var m in newModules)
                        {
                            if (m == "[ALL MODULES]")
                            {
                                src += (string.IsNullOrEmpty(src) ? "" : ";") + (-1).ToString();
                            }
                            else
                            {
                                src += (string.IsNullOrEmpty(src) ? "" : ";") + ((int)Enum.Parse(typeof(Modules), m)).ToString();
                            }
                        }
                        // An empty newModules leaves src empty, so the claim is stored with an
                        // empty value, which LoadClaims turns into no module numbers.
                        role.Claims.Add(new SecurityRoleClaim() { ClaimType = ClaimGroups.Module.ToString(), ClaimValue = String.Join(";", src) });

                        role.Claims.Add(new SecurityRoleClaim() { ClaimType = ClaimGroups.Profile.ToString(), ClaimValue = newProfiles });
                        role.Claims.Add(new SecurityRoleClaim() { ClaimType = ClaimGroups.Screen.ToString(), ClaimValue = newWorkflows });

                        src = "";
                        // Action names follow the same scheme as modules but use the
                        // ClaimTypesGeneral enum, with '[ALL ACTIONS]' as -1; for example, two
                        // actions valued 2 and 5 give '2;5'.
                        foreach (var o in newOther)
                        {
                            if (o == "[ALL ACTIONS]")
                            {
                                src += (string.IsNullOrEmpty(src) ? "" : ";") + (-1).ToString();
                            }
                            else
                            {
                                src += (string.IsNullOrEmpty(src) ? "" : ";") + ((int)Enum.Parse(typeof(ClaimTypesGeneral), o)).ToString();
                            }
                        }
                        role.Claims.Add(new SecurityRoleClaim() { ClaimType = ClaimGroups.General.ToString(), ClaimValue = String.Join(";", src) });

                        await context.SaveChangesAsync();
                        // Committing after the second save makes the rename, the removed claims
                        // and the new claims take effect together.
                        await transaction.CommitAsync();
                        res.Succeeded = true;
                    }
                    else
                    {
                        throw new Exception("Role no longer exists");
                    }
                }
            }
            catch (Exception ex)
            {
                res.Succeeded = false;
                // The error text carries the stack trace as well as the message.
                res.Errors.Add(new UpdateError() { Description = ex.Message + " - " + ex.StackTrace });
            }

            return res;
        }

        /// <summary>
        /// Deletes a role only when no user or group links to it, and otherwise reports who still
        /// holds it. An unknown id returns Succeeded false with no errors.
        /// </summary>
        internal async Task<UpdateResult> DeleteRoleAsync(int roleId)
        {
            var res = new UpdateResult { Succeeded = false };
            try
            {
                using (var context = factory.CreateDbContext())
                {

                    // Users and groups are loaded through the link rows so that their emails and
                    // names can be listed in the errors.
                    var role = await context.SecurityRoles.Include(p => p.UserRoles).ThenInclude(p => p.User).Include(p => p.GroupRoles).ThenInclude(p => p.Group).FirstOrDefaultAsync(p => p.Id == roleId);
                    if (role != null)
                    {
                        if (role.UserRoles.Any())
                        {
                            // The format string has no placeholder, so only the key text is
                            // returned.
                            res.Errors.Add(new UpdateError() { Description = String.Format("Message_Error_RoleInUse", String.Join(", ", role.UserRoles.Select(p => p.User.Email))) });
                        }
                        else if (role.GroupRoles.Any())
                        {
                            // For example, a role linked to groups 'A' and 'B' yields: Role is
                            // attached to groups 'A, B' and cannot be removed.
                            res.Errors.Add(new UpdateError() { Description = $"Role is attached to groups '{String.Join(", ", role.GroupRoles.Select(p => p.Group.Name))}' and cannot be removed." });
                        }
                        else
                        {
                            context.Remove(role);
                            await context.SaveChangesAsync();
                            res.Succeeded = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                res.Errors.Add(new UpdateError() { Description = ex.Message });
            }

            return res;
        }

        /// <summary>
        /// Removes the group row by id; an unknown id returns Succeeded false with no errors.
        /// </summary>
        internal async Task<UpdateResult> DeleteGroupAsync(int groupId)
        {
            var res = new UpdateResult { Succeeded = false };
            try
            {
                using (var context = factory.CreateDbContext())
                {

                    var group = await context.SecurityGroups.FirstOrDefaultAsync(p => p.Id == groupId);
                    if (group != null)
                    {
                        context.Remove(group);
                        await context.SaveChangesAsync();
                        res.Succeeded = true;
                    }
                }
            }
            catch (Exception ex)
            {
                res.Errors.Add(new UpdateError() { Description = ex.Message });
            }

            return res;
        }

        /// <summary>
        /// Maps the principal to an id, user name, email, tenant and external group claims
        /// according to Global.AuthenticationType. It then finds or creates the matching
        /// SecurityUser and collects the claims of the roles held by the user and by its recognised
        /// groups. Missing required settings or claims throw, as does an unhandled authentication
        /// type. The optional claimsGroup receives the user.
        /// </summary>
        public async Task<IEnumerable<Claim>> InitializeUserLogin(IConfiguration config, ClaimsPrincipal cp, ClaimsGroup claimsGroup = null)
        {
            var claims = new List<Claim>();
            var groups = new List<Claim>();
            string? id = null;
            // Windows and SAML sign-ins without a tenant claim (or Saml2:TenantIdDefault) share the empty Guid as their
            // tenant.
            string tenantId = Guid.Empty.ToString();
            string? userName;
            string? email;

            switch (Global.AuthenticationType)
            {
                case AuthenticationTypes.Windows:
                    // Windows sign-ins use the primary SID as the id and the identity name as both
                    // user name and email; no group claims are read, so only the user's own roles
                    // count.
                    id = cp.FindFirst(ClaimTypes.PrimarySid)?.Value;
                    userName = cp.Identities.First().Name;
                    email = cp.Identities.First().Name;
                    break;

                case AuthenticationTypes.Saml2:
                    // Each Saml2 setting names the claim type to read; a blank setting throws
                    // before the lookup.
                    if (string.IsNullOrWhiteSpace(config.GetValue<string>("Saml2:UserIdentifierClaim"))) throw new Exception("Failed to login user: Saml2:UserIdentifierClaim not set");
                    id = cp.FindFirst(config.GetValue<string>("Saml2:UserIdentifierClaim"))?.Value;
                    if (id == null)
                    {
                        // The error lists every claim as 'type --- value type --- value', so the
                        // setting can be compared with what the identity provider actually sent.
                        var sb = new StringBuilder();
                        foreach (var t in cp.Claims)
                        {
                            sb.AppendLine($"{t.Type} --- {t.ValueType} --- {t.Value}");
                        }
                        throw new Exception($"Expected claim '{config.GetValue<string>("Saml2:UserIdentifierClaim")}' not found. Available claims: {sb}");
                    }

                    if (string.IsNullOrWhiteSpace(config.GetValue<string>("Saml2:UserNameClaim"))) throw new Exception("Failed to login user: Saml2:UserNameClaim not set");
                    userName = cp.FindFirst(config.GetValue<string>("Saml2:UserNameClaim"))?.Value;
                    if (userName == null)
                    {
                        var sb = new StringBuilder();
                        foreach (var t in cp.Claims)
                        {
                            sb.AppendLine($"{t.Type} --- {t.ValueType} --- {t.Value}");
                        }
                        throw new Exception($"Expected claim '{config.GetValue<string>("Saml2:UserNameClaim")}' not found. Available claims: {sb}");
                    }

                    if (string.IsNullOrWhiteSpace(config.GetValue<string>("Saml2:UserEmailClaim"))) throw new Exception("Failed to login user: Saml2:UserEmailClaim not set");
                    email = cp.FindFirst(config.GetValue<string>("Saml2:UserEmailClaim"))?.Value;
                    if (email == null)
                    {
                        var sb = new StringBuilder();
                        foreach (var t in cp.Claims)
                        {
                            sb.AppendLine($"{t.Type} --- {t.ValueType} --- {t.Value}");
                        }
                        throw new Exception($"Expected claim '{config.GetValue<string>("Saml2:UserEmailClaim")}' not found. Available claims: {sb}");
                    }

                    // The tenant claim is optional, but once its setting is configured the claim
                    // must be present.
                    if (!string.IsNullOrWhiteSpace(config.GetValue<string>("Saml2:TenantIdClaim")))
                    {
                        tenantId = cp.FindFirst(config.GetValue<string>("Saml2:TenantIdClaim"))?.Value;
                        if (tenantId == null)
                        {
                            var sb = new StringBuilder();
                            foreach (var t in cp.Claims)
                            {
                                sb.AppendLine($"{t.Type} --- {t.ValueType} --- {t.Value}");
                            }
                            throw new Exception($"Expected claim '{config.GetValue<string>("Saml2:TenantIdClaim")}' not found. Available claims: {sb}");
                        }
                    }
                    // As in ProjectManager.LoadClaims, so both find the user under the same tenant.
                    if (!string.IsNullOrWhiteSpace(config.GetValue<string>("Saml2:TenantIdDefault")) && tenantId == Guid.Empty.ToString()) tenantId = config.GetValue<string>("Saml2:TenantIdDefault");

                    // Group claims are read only when Saml2:UserGroupsClaim is set; each claim
                    // value is later matched against GroupExtId.
                    if (!string.IsNullOrWhiteSpace(config.GetValue<string>("Saml2:UserGroupsClaim")))
                    {
                        groups = cp.FindAll(config.GetValue<string>("Saml2:UserGroupsClaim")).ToList();
                    }
                    break;

                case AuthenticationTypes.AzureAD:
                case AuthenticationTypes.OAUTH2:
                    // The tenant comes from the short 'tid' claim or its long URI form, whichever
                    // appears first.
                    var tid = cp.Claims.FirstOrDefault(x => x.Type == "tid" || x.Type == "http://schemas.microsoft.com/identity/claims/tenantid")?.Value;
                    if (string.IsNullOrWhiteSpace(tid)) throw new Exception("Failed to login user: tid not set");
                    // Parsing and reprinting turns the tenant into the lowercase hyphenated Guid
                    // form, so upper-case input becomes lower-case; a value that is not a Guid
                    // throws FormatException.
                    tenantId = new Guid(tid).ToString();

                    // The object id comes from 'oid', or otherwise from the objectidentifier URI
                    // claim.
                    id = cp.FindFirst("oid")?.Value;
                    if (id == null) id = cp.FindFirst("http://schemas.microsoft.com/identity/claims/objectidentifier").Value;

                    // User name and email fall back to the identity's name when their claims are
                    // blank.
                    userName = cp.FindFirstValue("preferred_username");
                    if (string.IsNullOrWhiteSpace(userName))
                    {
                        userName = cp.Identities.First().Name;
                    }
                    email = cp.FindFirstValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress") ?? cp.FindFirstValue("email");
                    if (string.IsNullOrWhiteSpace(email))
                    {
                        email = cp.Identities.First().Name;
                    }

                    // AzureAD:AllowedTenants is a ';'-separated list compared by exact string with
                    // the normalized tenant, so its entries must be written in the lowercase
                    // hyphenated Guid form to match.
                    var allowedTenants = config.GetValue<string>("AzureAD:AllowedTenants")!.Split(";", StringSplitOptions.RemoveEmptyEntries).ToList();
                    if (!allowedTenants.Contains(tenantId.ToString()))
                    {
                        // The ipaddr claim, if present, goes into the refusal message along with
                        // the user name and tenant.
                        var ip = cp.FindFirstValue("ipaddr") ?? "";
                        throw new Exception($"Failed to login user {userName} ({ip}). Tenant {tenantId} is not part of the allowed tenants collection");
                    }
                    // Every 'groups' claim is kept; each value is later looked up as a GroupExtId.
                    groups = cp.FindAll(p => p.Type.Equals("groups")).ToList();
                    break;

                default:
                    throw new Exception("Unhandled Authenticationtype: " + Global.AuthenticationType.ToString());
            }

            using (var context = factory.CreateDbContext())
            {
                // The user is identified by external id plus tenant, so the same id under two
                // tenants gives two users.
                var user = await context.SecurityUsers.Include(p => p.UserRoles).FirstOrDefaultAsync(p => p.UserExtId.Equals(id) && p.TenantId.ToString().Equals(tenantId));
                // A first sign-in creates and saves the user with no role links, so it gets no
                // role claims of its own this time.
                if (user == null)
                {
                    user = new SecurityUser() { UserName = userName, Email = email, UserExtId = id, TenantId = new Guid(tenantId) };
                    context.SecurityUsers.Add(user);
                    await context.SaveChangesAsync();
                }
                else
                {
                    // A locked user gets no role claims; the same flag also skips the group step
                    // below.
                    if (!user.IsLocked)
                    {
                        foreach (var userrole in user.UserRoles)
                        {
                            // Each role's claims are read by a separate query. A role reached
                            // twice, directly and through a group, adds its claims twice, and
                            // nothing here removes duplicates.
                            var roleClaims = context.SecurityRoleClaims.Where(p => p.Role.Id == userrole.RoleId);
                            foreach (var role in roleClaims)
                            {
                                claims.Add(new Claim(role.ClaimType, role.ClaimValue));
                            }
                        }
                    }
                }

                if (claimsGroup != null)
                {
                    // LoadClaims passes its ClaimsGroup here so the caller gets the user row along
                    // with the parsed claims.
                    claimsGroup.User = user;
                }

                if (!user.IsLocked)
                {
                    foreach (var group in groups)
                    {
                        // A group counts only if its GroupExtId equals the claim value, it belongs
                        // to the same tenant and it is not locked.
                        var g = context.SecurityGroups.Include(p => p.GroupRoles).FirstOrDefault(p => p.GroupExtId == group.Value && p.TenantId.ToString().Equals(tenantId) && !p.IsLocked);
                        if (g != null)
                        {
                            foreach (var groupRole in g.GroupRoles)
                            {
                                var roleClaims = context.SecurityRoleClaims.Where(p => p.Role.Id == groupRole.RoleId);
                                foreach (var role in roleClaims)
                                {
                                    claims.Add(new Claim(role.ClaimType, role.ClaimValue));
                                }
                            }
                        }
                        else
                        {
                            // A group claim with no matching unlocked group is removed from the
                            // principal's primary identity. The loop runs over the copied groups
                            // list rather than cp.Claims, so changing the identity inside the loop
                            // does not disturb it.
                            var remove = cp.Identity as ClaimsIdentity;
                            remove.RemoveClaim(group);
                        }
                    }
                }
            }



            // The user's own role claims come first, followed by those from each matched group in
            // claim order.
            return claims;
        }

        /// <summary>
        /// The sign-in's rights as one group: InitializeUserLogin's claims sorted into the lists by
        /// claim group (every name of a group counts, e.g. Modules and Module), and its user.
        /// </summary>
        public async Task<ClaimsGroup> LoadClaims(ClaimsPrincipal cp)
        {
            var group = new ClaimsGroup();
            foreach (var claim in await InitializeUserLogin(configuration, cp, group))
            {
                // Claim types are matched to ClaimGroups ignoring case; a type that names no
                // member is skipped.
                if (Enum.TryParse(claim.Type, true, out ClaimGroups claimGroup))
                {
                    // Each value is split on ';' and every part is parsed as an int, so '-1;3'
                    // adds -1 and 3, and an empty value adds nothing. A non-numeric part throws
                    // FormatException, and a null from Allowed skips the claim.
                    group.Allowed(claimGroup)?.AddRange(claim.Value.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse));
                }
            }
            return group;
        }

        public async Task<List<Tenants>> GetAllTenantsAsync()
        {
            using (var context = factory.CreateDbContext())
            {
                return await context.Tenants.OrderBy(p => p.Name).ToListAsync();
            }
        }

        /// <summary>
        /// Add is synchronous, so its result is wrapped in a completed task for Change, which does
        /// the save.
        /// </summary>
        internal Task<UpdateResult> CreateTenantAsync(Tenants tenant) => Change(context => Task.FromResult(context.Tenants.Add(tenant)));

        /// <summary>
        /// Overwrites the name, tenant Guid and active flag of the tenant whose key is id; an
        /// unknown id throws inside Change and comes back as 'Tenant no longer exists'.
        /// </summary>
        internal Task<UpdateResult> UpdateTenantAsync(int id, string name, Guid tenantId, bool isActive) => Change(async context =>
        {
            var tenant = await context.Tenants.FindAsync(id) ?? throw new Exception("Tenant no longer exists");
            tenant.Name = name;
            tenant.TenantId = tenantId;
            tenant.IsActive = isActive;
        });

        /// <summary>
        /// Lookup and removal happen in one expression; Change saves the deletion.
        /// </summary>
        internal Task<UpdateResult> DeleteTenantAsync(int id) => Change(async context =>
            context.Tenants.Remove(await context.Tenants.FindAsync(id) ?? throw new Exception("Tenant no longer exists")));

        public async Task<List<ExternalSystems>> GetAllExternalSystemsAsync()
        {
            using (var context = factory.CreateDbContext())
            {
                // Each system comes with its tenant link rows, and the list is ordered by name.
                return await context.ExternalSystems.Include(p => p.ExternalSystemTenants).OrderBy(p => p.Name).ToListAsync();
            }
        }

        /// <summary>
        /// Stores a new external system serving the tenants named.
        /// </summary>
        internal Task<UpdateResult> CreateExternalSystemAsync(ExternalSystems externalSystem, List<string> tenants) => Change(async context =>
        {
            // The links are built before the system is added, so Change's single save inserts
            // both.
            await SetTenantsAsync(context, externalSystem, tenants);
            context.ExternalSystems.Add(externalSystem);
        });

        /// <summary>
        /// An empty clientSecret keeps the stored one (the grid never shows it).
        /// </summary>
        internal Task<UpdateResult> UpdateExternalSystemAsync(int id, string name, string clientSecret, bool allowUserCreation, bool isActive, string notes, List<string> tenants) => Change(async context =>
        {
            var externalSystem = await context.ExternalSystems.Include(p => p.ExternalSystemTenants).FirstOrDefaultAsync(p => p.Id == id) ?? throw new Exception("External system no longer exists");
            externalSystem.Name = name;
            if (!string.IsNullOrEmpty(clientSecret))
            {
                externalSystem.ClientSecret = clientSecret;
            }
            externalSystem.AllowUserCreation = allowUserCreation;
            externalSystem.IsActive = isActive;
            externalSystem.Notes = notes;
            // All old tenant links are removed and a new set is built from the names, so the
            // update replaces the whole set rather than merging with it.
            context.RemoveRange(externalSystem.ExternalSystemTenants);
            await SetTenantsAsync(context, externalSystem, tenants);
        });

        internal Task<UpdateResult> DeleteExternalSystemAsync(int id) => Change(async context =>
        {
            // The link rows are loaded so they can be removed in the same save as the system.
            var externalSystem = await context.ExternalSystems.Include(p => p.ExternalSystemTenants).FirstOrDefaultAsync(p => p.Id == id) ?? throw new Exception("External system no longer exists");
            context.RemoveRange(externalSystem.ExternalSystemTenants);
            context.ExternalSystems.Remove(externalSystem);
        });

        /// <summary>
        /// Builds one link per tenant whose Name is in the list, setting TenantId to that tenant's
        /// Id key rather than its Guid. Names with no tenant are dropped, and a name repeated in
        /// the list still yields one link.
        /// </summary>
        private static async Task SetTenantsAsync(SqlDbContext context, ExternalSystems externalSystem, List<string> tenants)
        {
            externalSystem.ExternalSystemTenants = await context.Tenants.Where(p => tenants.Contains(p.Name))
                .Select(p => new ExternalSystemTenants { TenantId = p.Id }).ToListAsync();
        }

        /// <summary>
        /// Runs a change on a new context and saves it; errors come back in the result, as in the
        /// methods above.
        /// </summary>
        private async Task<UpdateResult> Change(Func<SqlDbContext, Task> change)
        {
            var res = new UpdateResult();
            try
            {
                using (var context = factory.CreateDbContext())
                {
                    // If the change throws, SaveChangesAsync is never reached, so nothing from
                    // that change is written.
                    await change(context);
                    await context.SaveChangesAsync();
                    res.Succeeded = true;
                }
            }
            catch (Exception ex)
            {
                res.Errors.Add(new UpdateError() { Description = ex.Message });
            }
            return res;
        }
    }
}
