// Stand-in for the maker's CEScriptObjects library (not served here): the base of a project's zone selection script
// class, written from its callers in src/.
using CECommon;

namespace CEScriptObjects
{
    /// <summary>
    /// A project overrides the events it handles.
    /// </summary>
    public abstract class ZoneSelectionScriptBase : ScriptBase
    {
        public SCProcess Batch { get; set; }

        public virtual void Batch_Loaded(SCProcess batch)
        {
        }

        public virtual void Batch_Closed(SCProcess batch, ActivityStates state)
        {
        }

        public virtual void Document_Loaded(SCDocument document)
        {
        }

        public virtual void Document_Validated(SCDocument document)
        {
        }

        public virtual void ActionButton_Clicked(SCProcess batch, SCDocument document, int mediumIndex, int pageIndex, string buttonName)
        {
        }
    }
}
