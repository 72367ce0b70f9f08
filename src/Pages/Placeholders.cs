using Telerik.Blazor.Components.Common;

namespace CyteNix.Pages
{
    // Temporary: the overview (Index) and zone-selection pages are the localizer types of the
    // layout's components; these empty types stand until the issues that bring those pages in.
    public class Index : BaseComponent
    {
    }

    public class ZoneSelectionBatch : BaseComponent
    {
    }
}
