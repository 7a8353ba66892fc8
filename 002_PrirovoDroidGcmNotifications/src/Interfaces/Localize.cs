/*
 * The Android ILocalize for the DependencyService; it returns the thread's current UI culture.
 */
using System.Globalization;
using Prirovo.Droid.Interfaces;
using Prirovo.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(Localize))]
namespace Prirovo.Droid.Interfaces
{
    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            return CultureInfo.CurrentUICulture;
        }
    }
}
