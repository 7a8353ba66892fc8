/*
 * SQLite chat message row with local and server ids, sender and receiver, an attachment id, and
 * two states: SendingStatus for delivery and Status for receipt, whose values MessageStatus lists.
 */
using System;
using SQLite;


namespace Prirovo.Models
{
    public class MessageStatus
    {
        public const string Received = "Received";
        public const string Read = "Read";
    }

    public class Message
    {
        [PrimaryKey, AutoIncrement]
        public int MessageId { get; set; }
        public int MessageServerId { get; set; }
             
        public string MessageContent { get; set; }
        public string MessageType { get; set; }
        public DateTime messageDate { get; set; }
        public string SenderId { get; set; }
        public string ReceiverId { get; set; }
        public string ReceiverType { get; set; }
        public int AttachmentId{ get; set; }
        public  bool isRead { get; set; }
        public string SendingStatus { get; set; }     
        public string Status { get; set; }


        /// <summary>
        /// True whenever SenderId differs from the given id, including when exactly one of the two
        /// is null; the template selector passes the current user's id, so a message is outgoing
        /// only when that user sent it.
        /// </summary>
        public bool IsIncoming(string SenderId)
        {
            if (this.SenderId == SenderId)
                return false;
            return true;
        }



    }
}
