using Telerik.Blazor.Services;

namespace CyteNix.Services
{
    /// <summary>
    /// Texts of the grid and input components. The project ships no resource file for them, so
    /// each text is its key, as a missing resource gives.
    /// </summary>
    public class SampleResxLocalizer : ITelerikStringLocalizer
    {
        public string this[string name] => name;
    }
}
