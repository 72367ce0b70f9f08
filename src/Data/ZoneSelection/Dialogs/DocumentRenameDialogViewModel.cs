/*
 * Holds the file name being edited and the owner's close action, which reads UserFileName back and
 * applies it after stripping invalid file-name characters.
 */
using CECommon.Structures;
using CyteNix.Data.Shared;
using CyteNix.Data.Shared.StructureViewModels;
using System;

namespace CyteNix.Data.ZoneSelection.Dialogs
{
    public class DocumentRenameDialogViewModel
    {
        #region Constructors

        public DocumentRenameDialogViewModel(string userFileName, Action closeAction)
        {
            this.UserFileName = userFileName;
            this.CloseAction = closeAction;
        }

        #endregion
        #region Properties

        public string UserFileName { get; set; }
        internal Action CloseAction { get; set; }

        #endregion
    }
}
