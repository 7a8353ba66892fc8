/*
 * Integer resource ids for code; here, one drawable named icon.
 */
namespace Prirovo.Droid
{
    public class Resource
    {
        public class Drawable
        {
            public const int icon = 0x7f020000;
        }
    }
}
