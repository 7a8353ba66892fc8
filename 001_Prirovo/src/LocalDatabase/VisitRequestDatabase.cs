/*
 * Keeps VisitRequest rows in the local SQLite database. The constructor creates the table when it
 * is missing. The static methods read all rows, read one by VisitNumber, or insert one. Each of
 * them works under PrirovoSqlite.SQLiteLock with a connection fetched from the platform ISQLite
 * service.
 */
using System.Collections.Generic;
using System.Linq;
using Prirovo.Models;
using SQLite;
using Xamarin.Forms;

namespace Prirovo.LocalDatabase
{
    /// <summary>
    /// The visit requests made on this device, with the names of their photos.
    /// </summary>
    public class VisitRequestDatabase
    {
        private SQLiteConnection connection;
        public VisitRequestDatabase()
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                connection = DependencyService.Get<ISQLite>().GetConnection();
                connection.CreateTable<VisitRequest>();
            }
        }

        public static List<VisitRequest> GetAll()
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                var connection = DependencyService.Get<ISQLite>().GetConnection();
                return connection.Table<VisitRequest>().ToList();
            }
        }

        /// <summary>
        /// Returns null when no request with this number is stored.
        /// </summary>
        public static VisitRequest GetVisitRequest(int visitNumber)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                var connection = DependencyService.Get<ISQLite>().GetConnection();
                // If several rows share the number, the first row the query returns is given.
                return connection.Table<VisitRequest>().Where(v => v.VisitNumber == visitNumber).FirstOrDefault();
            }
        }

        public static void Add(VisitRequest vr)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                var connection = DependencyService.Get<ISQLite>().GetConnection();
                // A plain Insert, so a request that clashes with a stored row on a unique key
                // throws instead of replacing it.
                connection.Insert(vr);
            }
        }
    }
}
