using System;
using System.Collections.Generic;
using Xamarin.Forms;
using SQLite;
using Prirovo.Models;
using System.Collections.ObjectModel;
using System.Linq;

namespace Prirovo.LocalDatabase
{
    public class MessageDatabase
    {
        SQLiteConnection connection;

        public MessageDatabase()
        {
            // All database access in this class goes through SQLiteLock, so the shared connection
            // is not used by two threads at once.
            lock (PrirovoSqlite.SQLiteLock)
            {
                connection = DependencyService.Get<ISQLite>().GetConnection();
                // CreateTable is a no-op when the table already exists, so constructing this class
                // again keeps existing messages.
                connection.CreateTable<Message>();
            }
        }
        public static ObservableCollection<Message> GetUserMessages(string firstId, string secondId)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {


                var connection = DependencyService.Get<ISQLite>().GetConnection();
                // Matches both directions of a direct chat, so messages sent and received appear
                // together in date order.
                var conversation = (from mn in connection.Table<Message>()
                             where (mn.SenderId == firstId && mn.ReceiverId == secondId)
                             || (mn.SenderId == secondId && mn.ReceiverId == firstId)
                             orderby mn.messageDate
                             select mn).ToList();
                // The result is copied into an ObservableCollection so a bound view can react to
                // later additions.
                var messages = new ObservableCollection<Message>();
                foreach (var item in conversation)
                {
                    messages.Add(item);
                }

                return messages;


            }
        }

        public static List<Message> GetGroupMessages(string groupId)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                var connection = DependencyService.Get<ISQLite>().GetConnection();
                // Group messages are matched by ReceiverId alone, so a group id must not equal a
                // user or ticket id.
                return (from mn in connection.Table<Message>()
                        where mn.ReceiverId == groupId
                        orderby mn.messageDate
                        select mn).ToList();

            }
        }
        /// <summary>
        /// The optional connection lets a caller reuse an open connection; otherwise the shared one
        /// from ISQLite is used.
        /// </summary>
        public static Message getMessageByServerId(int MessageServerId, SQLiteConnection connection = null)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                connection = connection ?? DependencyService.Get<ISQLite>().GetConnection();
                // When several rows share a server id, the first one found is returned. With no
                // match the result is null.
                return (from m in connection.Table<Message>()
                        where m.MessageServerId == MessageServerId
                        select m).FirstOrDefault();



            }
        }

        public static Message GetlastMessage(string firstId, string secondId)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {

                var connection = DependencyService.Get<ISQLite>().GetConnection();
                var conversation = (from mn in connection.Table<Message>()
                             where (mn.SenderId == firstId && mn.ReceiverId == secondId)
                      || (mn.SenderId == secondId && mn.ReceiverId == firstId)
                             orderby mn.messageDate
                             select mn);
                // An empty conversation returns a new blank Message rather than null, so callers
                // can read its fields without a null check.
                if (conversation.Count() == 0)
                {
                    return new Message();

                }
                else
                {
                    // Last() takes the final row in date order, the newest message.
                    return (conversation.Last());

                }



            }
        }
        public static Message GetlastGruopMessage(string firstId)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {

                var connection = DependencyService.Get<ISQLite>().GetConnection();
                var groupMessages = (from mn in connection.Table<Message>()
                             where (mn.ReceiverId == firstId)
                             orderby mn.messageDate
                             select mn);
                // As with direct chats, an empty group returns a blank Message instead of null.
                if (groupMessages.Count() == 0)
                {
                    return new Message();

                }
                else
                {
                    return (groupMessages.Last());

                }



            }
        }
        public static List<Message> GetUnsentMessages()
        {
            // Any failure, including a missing current user, yields an empty list, so callers see
            // "nothing to send" rather than an exception.
            try
            {
                lock(PrirovoSqlite.SQLiteLock)
                {


                    var connection = DependencyService.Get<ISQLite>().GetConnection();
                    // Messages still in "Sending" count as unsent only once they are more than two
                    // minutes old, so a send in progress is not picked up and sent a second time.
                    var SendingLimitTime = DateTime.UtcNow.AddMinutes(-2);
                    var senderId = GlobalUtility.myCurrentUser.userId;
                    // Only the current user's own outgoing messages are returned, because messages
                    // from other senders are never resent from this device.
                    return (from m in connection.Table<Message>()
                            where (m.SendingStatus == SendingStatus.NotSent || (m.SendingStatus == SendingStatus.Sending && m.messageDate < SendingLimitTime))
                            && m.SenderId == senderId
                            select m).ToList();

                }
            }
            catch (Exception)
            {

                return new List<Message>();
            }

        }
        public static List<Message> getUnReadGroupMessages(string GroupId, string type, SQLiteConnection connection = null)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                connection = connection ?? DependencyService.Get<ISQLite>().GetConnection();

                return (from um in connection.Table<Message>()
                        where um.ReceiverId == GroupId && um.ReceiverType == type && um.isRead == false
                        select um).ToList();


            }



        }
        public static List<int> getUnReadGroupMessagesServerId(string GroupId, string type)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                // This call takes SQLiteLock again on the same thread; C# lock is reentrant, so
                // the nested lock does not deadlock.
                return getUnReadGroupMessages(GroupId, type).Select(m => m.MessageServerId).ToList();

            }



        }
        /// <summary>
        /// The unread rows are read under one lock, and each row is then updated under its own
        /// lock. Other threads can run between those steps.
        /// </summary>
        public static void MarkGroupMessagesAsRead(string GroupId, string type, SQLiteConnection connection = null)
        {

            var GroupMessages = getUnReadGroupMessages(GroupId, type, connection);

            foreach (var m in GroupMessages)
            {
                // Each row is changed in memory first and then written back by primary key through
                // UpdateMessage.
                m.isRead = true;
                // A failed update returns false and is not checked here, so the remaining messages
                // are still marked.
                UpdateMessage(m, connection);
            }



        }
        public static List<Message> getUnReadUserMessages(string CurentUserId, string OtherUserId, string type, SQLiteConnection connection = null)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                connection = connection ?? DependencyService.Get<ISQLite>().GetConnection();

                return (from um in connection.Table<Message>()
                        where um.ReceiverId == CurentUserId && um.SenderId == OtherUserId
                              && um.ReceiverType == type && um.isRead == false
                        select um).ToList();


            }


        }
        public static List<int> getUnReadUserMessagesServerId(string CurentUserId, string OtherUserId, string type)
        {

            lock (PrirovoSqlite.SQLiteLock)
            {
                // The nested lock taken inside getUnReadUserMessages is reentrant on this thread
                // and does not block.
                return getUnReadUserMessages(CurentUserId, OtherUserId, type).Select(m => m.MessageServerId).ToList();

            }


        }
        public static void MarkUserMessagesAsRead(string CurentUserId, string OtherUserId, string type, SQLiteConnection connection = null)
        {

            var UserMessages = getUnReadUserMessages(CurentUserId, OtherUserId, type, connection);

            foreach (var m in UserMessages)
            {
                m.isRead = true;
                UpdateMessage(m, connection);
            }


        }
        public static string numberOfUnreadMessages(string firstId, string secondId, SQLiteConnection connection = null)
        {

            try
            {
                lock (PrirovoSqlite.SQLiteLock)
                {
                    connection = connection ?? DependencyService.Get<ISQLite>().GetConnection();
                    // The count is unread messages from secondId to firstId, plus every unread
                    // message addressed to secondId that firstId did not send.
                    var unread = (from mn in connection.Table<Message>()
                                 where (mn.SenderId == secondId && mn.ReceiverId == firstId && mn.isRead == false)
                          || (mn.ReceiverId == secondId && mn.SenderId != firstId && mn.isRead == false)
                                 select mn);
                    // Zero unread gives an empty string, so a badge can show nothing; otherwise
                    // the count is returned as text, e.g. 3 becomes "3".
                    if (unread.Count() == 0)
                    {
                        return "";

                    }
                    else
                    {
                        return ("" + unread.Count());

                    }

                }
            }
            catch (Exception)
            {

                throw;
            }

        }
        /// <summary>
        /// Every exception from Update is swallowed, and the caller gets false instead.
        /// </summary>
        public static bool UpdateMessage(Message updated, SQLiteConnection connection = null)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                try
                {
                    connection = connection ?? DependencyService.Get<ISQLite>().GetConnection();

                    connection.Update(updated);
                    return true;
                }
                catch (Exception)
                {
                }
                return false;
            }
        }
        public static void ClearAllMessagesData(string firstId, string secondId)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                var connection = DependencyService.Get<ISQLite>().GetConnection();
                connection.DeleteAll<Message>();
            }
        }
        public static void ClearThisUserMessagesData(string firstId, string secondId)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                var connection = DependencyService.Get<ISQLite>().GetConnection();
                // Rows are loaded into a list before any are deleted, so the table is not changed
                // while it is still being read.
                var deleteIt = (from mn in connection.Table<Message>()
                                where (mn.SenderId == firstId && mn.ReceiverId == secondId)
                         || (mn.SenderId == secondId && mn.ReceiverId == firstId)
                                select mn).ToList();
                // Each row is deleted by its primary key, MessageId.
                foreach (var d in deleteIt)
                    connection.Delete<Message>(d.MessageId);
            }
        }
        public static void ClearThisGroupMessagesData(string groupId)
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                var connection = DependencyService.Get<ISQLite>().GetConnection();
                var deleteIt = (from mn in connection.Table<Message>()
                                where mn.ReceiverId == groupId
                                select mn).ToList();
                foreach (var d in deleteIt)
                    connection.Delete<Message>(d.MessageId);
            }
        }
        public static void ClearGroupsMessagesData()
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                var connection = DependencyService.Get<ISQLite>().GetConnection();
                var deleteIt = (from mn in connection.Table<Message>()
                                where mn.ReceiverType == "Group"
                                select mn).ToList();
                foreach (var d in deleteIt)
                    connection.Delete<Message>(d.MessageId);
            }
        }
        public static void ClearTicketsMessagesData()
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                var connection = DependencyService.Get<ISQLite>().GetConnection();
                var deleteIt = (from mn in connection.Table<Message>()
                                where mn.ReceiverType == "Ticket"
                                select mn).ToList();
                foreach (var d in deleteIt)
                    connection.Delete<Message>(d.MessageId);
            }
        }
        public static void ClearUsersMessagesData()
        {
            lock (PrirovoSqlite.SQLiteLock)
            {
                var connection = DependencyService.Get<ISQLite>().GetConnection();
                var deleteIt = (from mn in connection.Table<Message>()
                                where mn.ReceiverType == "User"
                                select mn).ToList();
                foreach (var d in deleteIt)
                    connection.Delete<Message>(d.MessageId);
            }
        }
        public static void AddMessageData(Message response, SQLiteConnection connection = null)
        {

            try
            {
                lock (PrirovoSqlite.SQLiteLock)
                {
                    // An insert error is rethrown to the caller, unlike UpdateMessage, which
                    // returns false.
                    connection = connection ?? DependencyService.Get<ISQLite>().GetConnection();
                    connection.Insert(response);
                }
            }
            catch (Exception)
            {
                throw;
            }



        }

        public static void createDatabase(string path)
        {
            try
            {
                // This opens its own async connection at the given path, separate from the shared
                // ISQLite connection, and it does not take SQLiteLock.
                var connection = new SQLiteAsyncConnection(path, true);
                // Wait() blocks until the table exists, so the database is ready when this method
                // returns.
                connection.CreateTableAsync<Message>().Wait();
                connection.CloseAsync().Wait();
            }
            catch (SQLiteException ex)
            {
                throw ex;
            }


        }
    }
}
