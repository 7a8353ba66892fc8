/*
 * SQLite row holding only a server message id, which as primary key appears at most once.
 */
using SQLite;

namespace Prirovo.Models
{
    public class UnsentReadMessage
    {
        [PrimaryKey]
        public int MessageServerId { get; set; }
        
    }
}
