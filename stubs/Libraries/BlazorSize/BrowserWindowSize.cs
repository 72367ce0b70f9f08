// Stand-in for BlazorPro.BlazorSize (not served here): BrowserWindowSize, written from its callers in src/.
namespace BlazorPro.BlazorSize
{
    public class BrowserWindowSize
    {
        public int Width { get; set; }
    }
}
