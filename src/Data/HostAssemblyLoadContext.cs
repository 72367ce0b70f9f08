using System.Reflection;
using System.Runtime.Loader;

namespace CyteNix.Data
{
    /// <summary>
    /// An unloadable context for a project's script assembly. Assemblies the program already has (the script base
    /// classes among them) come from the program's own context, so script types derive from them; other references
    /// are loaded from the script's folder.
    /// </summary>
    public class HostAssemblyLoadContext : AssemblyLoadContext
    {
        private readonly string folder;

        public HostAssemblyLoadContext(string assemblyPath) : base(isCollectible: true)
        {
            folder = Path.GetDirectoryName(assemblyPath);
        }

        protected override Assembly Load(AssemblyName assemblyName)
        {
            if (Default.Assemblies.Any(p => p.GetName().Name == assemblyName.Name))
            {
                return null;
            }
            string path = Path.Combine(folder, assemblyName.Name + ".dll");
            return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
        }
    }
}
