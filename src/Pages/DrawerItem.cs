/*
 * Plain data holder pairing a display text with an icon and a description.
 */
namespace CyteNix.Pages
{
    public class DrawerItem
    {
        public string Text { get; set; }

        public string Icon { get; set; }

        public string Description { get; set; }
    }
}
