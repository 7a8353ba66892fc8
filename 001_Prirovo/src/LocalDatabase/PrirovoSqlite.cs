/*
 * Holds the shared lock object that the local database classes lock on.
 */
namespace Prirovo.LocalDatabase
{
    public class PrirovoSqlite
    {
        public PrirovoSqlite()
        {


        }
        public static object SQLiteLock = new object();
    }
}
