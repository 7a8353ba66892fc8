/*
 * Platform hook that returns the culture the device's user interface uses.
 */
using System.Globalization;

namespace Prirovo.Interfaces
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
    }
}
