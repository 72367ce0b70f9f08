/*
 * Wraps a validation form tab for the design view and keeps only the tab's name, which both
 * constructors copy from the tab.
 */
using System.Collections.Generic;
using CEActValidation;
using CEActValidation.Settings;

namespace CyteNix.Data.Validation.FieldsViewModels
{
    public class DesignTabItem
    {
        public DesignTabItem(ValidationFormTab tab)
        {
            this.Name = tab.Name;
        }

        public DesignTabItem(ValidationFormTab tab, IEnumerable<ValidationField> fields)
        {
            this.Name = tab.Name;
        }

        public virtual string? Name { get; set; }
    }

}
