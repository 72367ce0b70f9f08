using CECommon;
using Microsoft.AspNetCore.Authorization;

namespace CyteNix.Data.Requirements
{
    /// <summary>
    /// Requires a module claim holding the numeric value of Module, or -1 for all modules.
    /// </summary>
    public class ModuleRequirement : IAuthorizationRequirement
    {
        public Modules Module { get; private set; }

        public ModuleRequirement(Modules module)
        {
            this.Module = module;
        }
    }
}
