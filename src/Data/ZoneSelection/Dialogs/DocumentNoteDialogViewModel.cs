/*
 * Carries the note being edited and the owner's close action, which reads Note back into the
 * document when the dialog closes.
 */
using CECommon.Structures;
using CyteNix.Data.Shared;
using CyteNix.Data.Shared.StructureViewModels;
using System;

namespace CyteNix.Data.ZoneSelection.Dialogs
{
    public class DocumentNoteDialogViewModel
    {
        #region Constructors

        public DocumentNoteDialogViewModel(string note, Action closeAction)
        {
            this.Note = note;
            this.CloseAction = closeAction;
        }

        #endregion
        #region Properties

        public string Note { get; set; }
        internal Action CloseAction { get; set; }

        #endregion
    }
}
