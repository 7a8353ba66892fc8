/*
 * Data shapes for a controller result: a success flag, a numeric code, an error code, a message
 * with title, body and internal text, and a string payload.
 */
namespace Prirovo.Models
{
    public class ControllerResponce
    {
        public ControllerResponce()
        {
        }
        public bool IsSuccessful { get; set; }
        public int Code { get; set; }
        public string ErrorCode { get; set; }
        public ResponceMessage Message { get; set; }
        public string data { get; set; }
    }
    public class ResponceMessage
    {
        public ResponceMessage()
        {
        }
        public string Title { get; set; }
        public string Body { get; set; }
        public string internalMessage { get; set; }
    }
}
