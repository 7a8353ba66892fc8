using Xamarin.Forms;

namespace Prirovo
{
    /// <summary>
    /// A label whose links the platform makes tappable.
    /// </summary>
    public class AwesomeHyperLinkLabel : Label
    {
    }
}
