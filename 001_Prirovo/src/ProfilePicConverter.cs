using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prirovo
{
    /// <summary>
    /// A user's Pic becomes the picture on the server, or the bundled one when it is empty.
    /// </summary>
    public class ProfilePicConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var pic = value as string;
            if (string.IsNullOrEmpty(pic))
                return ImageSource.FromFile("user.png");
            return ImageSource.FromUri(new Uri("http://" + GlobalUtility.FileStorageAddres + "/Attach/" + pic));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
