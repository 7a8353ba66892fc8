/*
 * Platform source of a connection to the app's SQLite database.
 */
using SQLite;

namespace Prirovo.LocalDatabase
{
    public interface ISQLite
    {
        SQLiteConnection GetConnection();
    }
}
