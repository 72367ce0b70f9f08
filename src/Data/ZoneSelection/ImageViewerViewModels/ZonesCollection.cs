/*
 * Bundles one view's zones with the header mode, selection-mode and high-contrast flags that go
 * with them.
 */
using System.Collections.Generic;
namespace CyteNix.Data.ZoneSelection.ImageViewerViewModels
{
    public class ZonesCollection
    {
        public IEnumerable<SelectionZoneZ> Zones { get; set; }
        public ZoneHeaderTypes ZoneHeaderType { get; set; }
        public bool IsModeSelection { get; set; }
        public bool IsHighContrast { get; set; }
    }
}
