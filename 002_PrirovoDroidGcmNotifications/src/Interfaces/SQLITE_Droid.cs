using System.IO;
using Prirovo.Droid.Interfaces;
using Prirovo.LocalDatabase;
using SQLite;
using Xamarin.Forms;

[assembly: Dependency(typeof(SQLITE_Droid))]
namespace Prirovo.Droid.Interfaces
{
    /// <summary>
    /// A new connection to the app's database file in the app's private folder.
    /// </summary>
    public class SQLITE_Droid : ISQLite
    {
        public SQLiteConnection GetConnection()
        {
            return new SQLiteConnection(Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "Prirovo.db3"));
        }
    }
}
