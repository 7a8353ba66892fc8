/*
 * Constructing this class creates the UnsentReadMessage table when it is missing. It holds
 * PrirovoSqlite.SQLiteLock while doing so, so the work does not overlap other calls that take the
 * same lock.
 */
using Prirovo.Models;
using SQLite;
using Xamarin.Forms;

namespace Prirovo.LocalDatabase
{
    public class UnsentReadMessagesDatabase
    {
        private SQLiteConnection connection;
        public UnsentReadMessagesDatabase()
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                connection = DependencyService.Get<ISQLite>().GetConnection();
                connection.CreateTable<UnsentReadMessage>();
            }
        }
    }
}
