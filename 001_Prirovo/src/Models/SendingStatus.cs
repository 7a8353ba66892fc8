/*
 * Text values for sending state; Sent is stored as the text "Send", not "Sent".
 */
namespace Prirovo.Models
{
    public class SendingStatus
    {
        public const string NotSent = "NotSent";
        public const string Sent = "Send";
        public const string Sending = "Sending";
    }
}
