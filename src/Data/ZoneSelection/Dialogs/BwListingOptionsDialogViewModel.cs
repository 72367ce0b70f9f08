namespace CyteNix.Data.ZoneSelection.Dialogs
{
    public class BwListingOptionsDialogViewModel
    {
        private BwListingOptions option;

        public BwListingOptionsDialogViewModel(bool isLearnGlobalAllowed)
        {
            Option = BwListingOptions.CurrentDocument;
            IsLearnGlobalAllowed = isLearnGlobalAllowed;
        }

        public BwListingOptions Option
        {
            get
            {
                return option;
            }

            set
            {
                // Any change of option clears IsLearnGlobal, so a global choice cannot carry over
                // to another scope.
                option = value;
                IsLearnGlobal = false;

                // The global-learning choice is shown only for AllDocuments, and only when the
                // constructor allowed it.
                if (value != BwListingOptions.AllDocuments)
                {
                    IsLearnGlobalVisible = false;
                }
                else
                {
                    IsLearnGlobalVisible = IsLearnGlobalAllowed;
                }
            }
        }

        public bool IsVisible { get; set; }

        /// <summary>
        /// True when this dialog will be used for blacklisting, false when it will be used for whitelisting
        /// </summary>
        public bool IsBlackList { get; set; }

        private bool IsLearnGlobalAllowed { get; set; }

        /// <summary>
        /// True iff the alternative should be added to all profiles instead of only the profile used to process this workflow case.
        /// </summary>
        public bool IsLearnGlobal { get; set; }
        public bool IsLearnGlobalVisible { get; set; }

        public string Title { get; set; }
    }
}
