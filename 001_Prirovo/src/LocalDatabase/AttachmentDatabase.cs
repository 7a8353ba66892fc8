/*
 * Reads and writes Models.Attachment rows in the local SQLite database reached through the ISQLite
 * dependency service. All methods except createDatabase run inside PrirovoSqlite.SQLiteLock, the
 * lock CurrentUserData also takes, so attachment and user-data calls are serialized. Most static
 * methods fetch a connection, run one query or change, and close it. AddAttachmentData can reuse a
 * connection passed in by the caller.
 */
using SQLite;
using System;
using System.Linq;
using Xamarin.Forms;

namespace Prirovo.LocalDatabase
{
    public class AttachmentDatabase
    {
        private SQLiteConnection connection;
        /// <summary>
        /// Ensures the attachment table exists. The connection kept in the field is not used by any
        /// of the static members.
        /// </summary>
        public AttachmentDatabase()
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                connection = DependencyService.Get<ISQLite>().GetConnection();
                connection.CreateTable<Models.Attachment>();
            }
        }
        /// <summary>
        /// Returns the attachment whose local AttachmentId matches, or null when none does.
        /// </summary>
        public static Models.Attachment GetMessageAttachment(int attachmentId)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                var connection = DependencyService.Get<ISQLite>().GetConnection();
                var response = connection.Table<Models.Attachment>().Where(mn => mn.AttachmentId == attachmentId).FirstOrDefault();
                connection.Close();
                return response;
            }
        }
        /// <summary>
        /// Same lookup as GetMessageAttachment, but it matches on ServerAttachmentId.
        /// </summary>
        public static Models.Attachment GetMessageAttachmentByServerId(int attachmentServerId)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                var connection = DependencyService.Get<ISQLite>().GetConnection();
                var response = connection.Table<Models.Attachment>().Where(mn => mn.ServerAttachmentId == attachmentServerId).FirstOrDefault();
                connection.Close();
                return response;
            }
        }

        /// <summary>
        /// Returns null when no row matches, because the null response makes reading FileName throw
        /// and the catch runs. It also returns null on any other query failure, and the catch
        /// closes the connection in both cases.
        /// </summary>
        public static string GetMessageAttachmentName(int attachmentId)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                var connection = DependencyService.Get<ISQLite>().GetConnection();
                try
                {

                    var response = connection.Table<Models.Attachment>().Where(mn => mn.AttachmentId == attachmentId).FirstOrDefault();
                    connection.Close();
                    return response.FileName;
                }
                catch (Exception es) { connection.Close(); }
                return null;
            }
        }

        /// <summary>
        /// Returns true only when a row with old.AttachmentId exists and the update commits. In
        /// every other case, including any exception, it returns false.
        /// </summary>
        public static bool UpdateAttachment(Models.Attachment old, Models.Attachment updated)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                var connection = DependencyService.Get<ISQLite>().GetConnection();
                try
                {
                    var existingitem = connection.Table<Models.Attachment>().Where(a => a.AttachmentId == old.AttachmentId).FirstOrDefault();
                    if (existingitem != null)
                    {
                        connection.BeginTransaction();
                        // Update finds the row by updated's own primary key, so the check on old
                        // only decides whether this call runs.
                        connection.Update(updated);
                        connection.Commit();
                        connection.Close();
                        return true;
                    }
                }
                catch (Exception ex)
                {

                }
                connection.Close();
                return false;

            }
        }
        public static void ClearAttachmentsData()
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                var connection = DependencyService.Get<ISQLite>().GetConnection();
                connection.DeleteAll<Models.Attachment>();
                connection.Close();
            }
        }
        public static void AddAttachmentData(Models.Attachment response, SQLiteConnection connection = null)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                // A caller-supplied connection is used as given and is not closed here.
                connection = connection ?? DependencyService.Get<ISQLite>().GetConnection();
                connection.Insert(response);
            }
        }

        public static void createDatabase(string path)
        {
            // Opens a separate async connection on path with DateTime values stored as ticks, then
            // creates the table. It blocks on each step with Wait and does not take SQLiteLock.
            var con = new SQLiteAsyncConnection(path, true);
            try
            {
                con.CreateTableAsync<Models.Attachment>().Wait();
                con.CloseAsync().Wait();
            }
            catch (SQLiteException e)
            {
                throw e;
            }
        }
    }
}
