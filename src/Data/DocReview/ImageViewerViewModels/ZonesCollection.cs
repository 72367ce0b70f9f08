/*
 * Groups the zones drawn on a page with viewer flags for zone moving, selection mode, high
 * contrast and header type.
 */
using System.Collections.Generic;

namespace CyteNix.Data.DocReview.ImageViewerViewModels;

public class ZonesCollection
{
    public List<SelectionZoneD> Zones { get; set; }

    public bool IsZoneMoveLocked { get; set; }

    public bool IsModeSelection { get; set; }
    
    public bool IsHighContrast { get; set; }
    
    public ZoneHeaderTypes ZoneHeaderType { get; set; } = ZoneHeaderTypes.FieldName;
}
