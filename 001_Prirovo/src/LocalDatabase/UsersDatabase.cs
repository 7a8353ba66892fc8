/*
 * Stores User rows in the local SQLite database and reads them back. The constructor makes sure
 * the table exists. The static methods each take PrirovoSqlite.SQLiteLock and, unless a connection
 * is handed in, fetch one from the platform ISQLite service. The table therefore has to exist
 * before they run, for example by constructing an instance first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prirovo.Models;
using SQLite;
using Xamarin.Forms;

namespace Prirovo.LocalDatabase
{
    /// <summary>
    /// The other users known on this device: the people the current user chats with.
    /// </summary>
    public class UsersDatabase
    {
        private SQLiteConnection connection;
        public UsersDatabase()
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                connection = DependencyService.Get<ISQLite>().GetConnection();
                connection.CreateTable<User>();
            }
        }

        public static List<User> GetUsers()
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                var connection = DependencyService.Get<ISQLite>().GetConnection();
                return connection.Table<User>().ToList();
            }
        }

        public static void AddOrUpdateUserData(User user)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                var connection = DependencyService.Get<ISQLite>().GetConnection();
                // A row that clashes with a stored one on a unique key is replaced instead of
                // causing an error.
                connection.InsertOrReplace(user);
            }
        }

        /// <summary>
        /// Returns false, as AddCurrentUserData does, when the insert fails, e.g. for a user
        /// already stored.
        /// </summary>
        public static bool AddUserData(User user, SQLiteConnection connection = null)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                try
                {
                    // A connection passed in is used as is; otherwise one is fetched from the
                    // platform.
                    connection = connection ?? DependencyService.Get<ISQLite>().GetConnection();
                    connection.Insert(user);
                    return true;
                }
                catch (Exception)
                {
                }
                return false;
            }
        }

        public static bool findUserById(string id, SQLiteConnection connection = null)
        {
            // Goes through GetUserById, so it takes the same lock and uses the same optional
            // connection.
            return GetUserById(id, connection) != null;
        }

        public static User GetUserById(string id, SQLiteConnection connection = null)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                connection = connection ?? DependencyService.Get<ISQLite>().GetConnection();
                // FirstOrDefault gives null when no row has this Id.
                return connection.Table<User>().Where(u => u.Id == id).FirstOrDefault();
            }
        }
    }
}
