using Telerik.Blazor.Components.Common;

namespace CyteNix.Pages
{
    // Temporary: the zone-selection page is a localizer type of the layout's components; this
    // empty type stands until the issue that brings that page in.
    public class ZoneSelectionBatch : BaseComponent
    {
    }
}
