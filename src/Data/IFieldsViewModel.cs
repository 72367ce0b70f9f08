/*
 * Contract giving a fields view model a settable link to its batch view.
 */
namespace CyteNix.Data
{
    public interface IFieldsViewModel
    {
        IBatchViewModel Parent { get; set; }
    }
}
