namespace CyteNix
{
    /// <summary>
    /// Holds, per claim group, the ids a user may use; a -1 entry in a list acts as a wildcard that
    /// grants any id in that group.
    /// </summary>
    public class ClaimsGroup
    {
        public List<int> AllowedProjects { get; set; } = new List<int>();
        public List<int> AllowedWorkflows { get; set; } = new List<int>();
        public List<int> AllowedModules { get; set; } = new List<int>();
        public List<int> AllowedGeneral { get; set; } = new List<int>();
        public List<int> AllowedAccounts { get; set; } = new List<int>();
        public List<int> AllowedProfiles { get; set; } = new List<int>();

        /// <summary>
        /// Must be set before UserDisplayName is read, which dereferences it without a null check.
        /// </summary>
        public CECommon.Structures.SecurityUser User { get; set; }
        public string UserDisplayName
        {
            get
            {
                // Falls back to the user name when Email is null, empty or only whitespace, so an
                // Email of "  " yields UserName.
                if (string.IsNullOrWhiteSpace(User.Email))
                {
                    return User.UserName;
                }
                else
                {
                    return User.Email;
                }
            }
        }

        internal bool HasProject(int? projectId)
        {
            // A missing id never matches, even when the list holds the -1 wildcard, because this
            // check runs first.
            if (!projectId.HasValue)
            {
                return false;
            }
            // The -1 entry grants every project; otherwise only an exact id counts. For example,
            // with AllowedProjects [3, 7], HasProject(7) is true and HasProject(5) is false.
            if (AllowedProjects.Contains(-1))
            {
                return true;
            }
            return AllowedProjects.Contains(projectId.Value);
        }
        /// <summary>
        /// Same rules as HasProject: null never matches, -1 matches all, otherwise an exact id in
        /// AllowedAccounts.
        /// </summary>
        internal bool HasAccount(int? accountId)
        {
            if (!accountId.HasValue)
            {
                return false;
            }
            if (AllowedAccounts.Contains(-1))
            {
                return true;
            }
            return AllowedAccounts.Contains(accountId.Value);
        }

        /// <summary>
        /// Same rules as HasProject, applied to AllowedWorkflows.
        /// </summary>
        internal bool HasWorkflow(int? workflowId)
        {
            if (!workflowId.HasValue)
            {
                return false;
            }
            if (AllowedWorkflows.Contains(-1))
            {
                return true;
            }
            return AllowedWorkflows.Contains(workflowId.Value);
        }
        /// <summary>
        /// The module is compared by its numeric enum value, so AllowedModules must store modules
        /// as those ints; there is no null case.
        /// </summary>
        internal bool HasModule(CECommon.Modules module)
        {
            if (AllowedModules.Contains(-1))
            {
                return true;
            }
            return AllowedModules.Contains((int)module);
        }
        /// <summary>
        /// The wildcard is checked first; then, for three modules, one broader general right grants
        /// any claim checked in that module; otherwise the claim itself must be listed.
        /// </summary>
        internal bool HasGeneralClaim(CECommon.ClaimTypesGeneral claim, CECommon.Modules module)
        {
            if (AllowedGeneral.Contains(-1))
            {
                return true;
            }
            switch (module)
            {
                case CECommon.Modules.Activity:
                    // With AllowedGeneral holding only AllowManageLibraries, any claim checked for
                    // Activity is granted, while the same claim checked for Admin still needs its
                    // own entry.
                    if (AllowedGeneral.Contains((int)CECommon.ClaimTypesGeneral.AllowManageLibraries))
                    {
                        return true;
                    }
                    break;
                case CECommon.Modules.Admin:
                    if (AllowedGeneral.Contains((int)CECommon.ClaimTypesGeneral.AdminViewConfigurations))
                    {
                        return true;
                    }
                    break;
                case CECommon.Modules.Script:
                    if (AllowedGeneral.Contains((int)CECommon.ClaimTypesGeneral.ScriptManageTables))
                    {
                        return true;
                    }
                    break;
                default:
                    break;
            }
            // Reached for any other module, or when the module's broader right is absent.
            return AllowedGeneral.Contains((int)claim);
        }

        /// <summary>
        /// The list that holds the ids of one claim group; null for a group without a list.
        /// </summary>
        internal List<int> Allowed(CECommon.ClaimGroups group) => group switch
        {
            CECommon.ClaimGroups.Modules => AllowedModules,
            CECommon.ClaimGroups.Profiles => AllowedProfiles,
            CECommon.ClaimGroups.Workflows => AllowedWorkflows,
            CECommon.ClaimGroups.OtherActions => AllowedGeneral,
            CECommon.ClaimGroups.project_id => AllowedProjects,
            CECommon.ClaimGroups.account_id => AllowedAccounts,
            _ => null
        };

        /// <summary>
        /// The rights as the sign-in adds them to the user: one claim per non-empty list, named as
        /// the role claims are (ClaimGroups, read by the requirement handlers), ids joined by ';'.
        /// </summary>
        public IEnumerable<System.Security.Claims.Claim> Claims =>
            Enum.GetValues<CECommon.ClaimGroups>().Distinct().Where(g => Allowed(g)?.Count > 0)
                .Select(g => new System.Security.Claims.Claim(g.ToString(), string.Join(";", Allowed(g).Distinct())));

        /// <summary>
        /// A global admin holds every general right (-1, "[ALL ACTIONS]").
        /// </summary>
        public bool HasGlobalAdmin() => AllowedGeneral.Contains((int)CECommon.ClaimTypesGeneral.AllActions);

        /// <summary>
        /// Public entry point that gives the same result as HasModule, including the -1 wildcard.
        /// </summary>
        public bool HasModuleView(CECommon.Modules module) => HasModule(module);
    }
}
