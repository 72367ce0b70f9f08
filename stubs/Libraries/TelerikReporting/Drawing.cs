// Stand-in for Telerik Reporting (not served here): the Telerik.Reporting.Drawing namespace, which src/ imports without using anything from it.
namespace Telerik.Reporting.Drawing
{
    internal static class NamespaceHolder
    {
    }
}
