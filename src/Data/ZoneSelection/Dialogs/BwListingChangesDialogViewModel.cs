/*
 * Holds a dialog's BwListingChangesOptions choice, starting at IgnoreChanges, along with its
 * visibility and title. Setting Option only stores the value and has no side effects.
 */
namespace CyteNix.Data.ZoneSelection.Dialogs
{
    public class BwListingChangesDialogViewModel
    {
        private BwListingChangesOptions option;

        public BwListingChangesDialogViewModel()
        {
            Option = BwListingChangesOptions.IgnoreChanges;
        }

        public BwListingChangesOptions Option
        {
            get
            {
                return option;
            }

            set
            {
                option = value;
            }
        }

        public bool IsVisible { get; set; }

        public string Title { get; set; }
    }
}
