/*
 * Keeps the signed-in user's CurrentUser record in local SQLite under the same SQLiteLock as
 * AttachmentDatabase. The static methods treat the table as holding a single user: GetUser reads
 * the first row, Add inserts, Update overwrites by key, and Clear empties the table. Static calls
 * use a caller-supplied connection or fetch one from ISQLite, and they do not close it. GetUsers
 * instead reads through the connection opened by the constructor.
 */
using Prirovo.Models;
using SQLite;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Prirovo.LocalDatabase
{
    public class CurrentUserData
    {
        private SQLiteConnection connection;
        public CurrentUserData()
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                connection = DependencyService.Get<ISQLite>().GetConnection();
                connection.CreateTable<CurrentUser>();
            }
        }

        /// <summary>
        /// Copies every row into an ObservableCollection, so an empty table gives an empty
        /// collection.
        /// </summary>
        public ObservableCollection<CurrentUser> GetUsers()
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                var result = connection.Table<CurrentUser>().ToList();

                ObservableCollection<CurrentUser> CurrentUserCollection = new ObservableCollection<CurrentUser>();

                foreach (CurrentUser obj in result)
                    CurrentUserCollection.Add(obj);
                return CurrentUserCollection;
            }

        }


        /// <summary>
        /// Returns null both when the table is empty and when any exception occurs while reading.
        /// </summary>
        public static CurrentUser GetUser(SQLiteConnection connection = null)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {

                try
                {
                    connection = connection ?? DependencyService.Get<ISQLite>().GetConnection();
                    return connection.Table<CurrentUser>().FirstOrDefault();
                }
                catch (Exception exception)
                {
                    return null;
                }
            }
        }

        public static void ClearCurrentUserData(SQLiteConnection connection = null)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                connection = connection ?? DependencyService.Get<ISQLite>().GetConnection();
                connection.DeleteAll<CurrentUser>();
            }
        }
        /// <summary>
        /// CreateTable runs first so the insert works even if the table was never created. Any
        /// failure returns false.
        /// </summary>
        public static bool AddCurrentUserData(CurrentUser response, SQLiteConnection connection = null)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                try
                {
                    connection = connection ?? DependencyService.Get<ISQLite>().GetConnection();
                    connection.CreateTable<CurrentUser>();
                    connection.Insert(response);
                    return true;
                }
                catch (Exception exception)
                {
                }
                return false;
            }
        }
        public static bool UpdateCurrentUserData(CurrentUser Updated)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                try
                {
                    var connection = DependencyService.Get<ISQLite>().GetConnection();
                    // Only confirms a row exists; Update then matches on Updated's own key, so
                    // Updated must carry the stored user's access_token.
                    if (connection.Table<CurrentUser>().FirstOrDefault() != null)
                    {
                        // The transaction wraps the single update. The method returns false when
                        // no user row exists or when an exception is thrown.
                        connection.BeginTransaction();
                        connection.Update(Updated);
                        connection.Commit();
                        return true;
                    }
                }
                catch (Exception exception)
                {
                }
                return false;
            }
        }
    }
}
