/*
 * SQLite row for one attachment, keyed by an auto-incremented local id and also holding the
 * server's id, file and upload names, uploader, time and sending status.
 */
using System;
using SQLite;

namespace Prirovo.Models
{
    public class Attachment
    {

        [PrimaryKey, AutoIncrement]
        public int AttachmentId { get; set; }

        public int ServerAttachmentId{ get; set; } 
        public string FileName { get; set; }
        public string UploadName { get; set; }
        public DateTime UploadDateTime { get; set; }
        public string UploaderId { get; set; }
        public string SendingStatus { get; set; }

    }
}
