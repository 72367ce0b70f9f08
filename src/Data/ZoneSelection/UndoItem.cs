using CECommon.Interfaces;
using CECommon.Structures;
using System.Collections.Generic;

namespace CyteNix.Data.ZoneSelection
{
    /// <summary>
    /// One undoable correction step. Which optional properties are filled depends on UndoAction.
    /// </summary>
    public class UndoItem
    {
        public UndoItem(WorkflowDocument doc, List<IAlternative> alternatives, UndoActions action, IExtractionResult res)
        {
            Document = doc;
            Alternatives = alternatives;
            UndoAction = action;
            ExtractionResult = res;
            // For Confirmed, the list is empty but never null. Other actions leave Confidences
            // null unless the caller sets it.
            if (action == UndoActions.Confirmed)
            {
                Confidences = new List<double>(); // we don't need to save orginal confidences here (will use the same confs that we had after the execution of the confirm action), we only need the list to init it for (not null at any case)
            }
        }

        public WorkflowDocument Document { get; set; }

        public List<IAlternative> Alternatives { get; set; }

        public UndoActions UndoAction { get; set; }

        /// <summary>
        /// Org-prefixed members hold the state before the action, so undo can restore it.
        /// </summary>
        public string OrgActionName { get; set; }
        public string OldDescriptionValue { get; set; }
        public IExtractionResult OrgExtractionResult { get; set; }
        public IExtractionResult ExtractionResult { get; set; }

        public List<double> Confidences { get; set; }
        public int PageIndex { get; set; }

        public enum UndoActions
        {
            Added, Removed, Confirmed, BlackListed, Assigned, PageUnconfirmed, SetDescriptionValue
        }
    }
}
