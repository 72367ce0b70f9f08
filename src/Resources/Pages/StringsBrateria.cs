namespace CyteNix
{
    /// <summary>
    /// Keys of the texts the batch screens show when a batch cannot be closed; each key is the constant's own name.
    /// </summary>
    public class StringsBrateria
    {
        public const string Confirm_BatchCloseFailed_Title = nameof(Confirm_BatchCloseFailed_Title);
        public const string Confirm_BatchCloseFailed_Empty = nameof(Confirm_BatchCloseFailed_Empty);
        public const string Confirm_BatchCloseFailed_Invalid = nameof(Confirm_BatchCloseFailed_Invalid);
    }
}

namespace CyteNix.Localization
{
    /// <summary>
    /// Keys of the general texts; each key is the constant's own name.
    /// </summary>
    public class Lang
    {
        public const string Message_Error_View_Update = nameof(Message_Error_View_Update);
    }
}
