// Stand-in of the ImageCircle plugin: an Image that the platform would draw as a circle.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
    }
}
