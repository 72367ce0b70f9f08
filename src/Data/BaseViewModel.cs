namespace CyteNix.Data
{
    /// <summary>
    /// Common base of the screens' older view models.
    /// </summary>
    public abstract class BaseViewModel
    {
    }
}
