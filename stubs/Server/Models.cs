// Stand-in of the app's back-end server (and SMS gateway / staff side) for local runs and tests.
using System.Text.Json.Serialization;

namespace Prirovo.Server;

public class Person
{
    public string Id { get; set; }
    public string Email { get; set; }
    public string PhoneNumber { get; set; }
    public string UserName { get; set; }
    public string FullName { get; set; }
    public string UserType { get; set; }
    public bool IsActive { get; set; }
    public string Pic { get; set; }
}

public class Account : Person
{
    [JsonIgnore] public string OrganizationName { get; set; }
    [JsonIgnore] public string Password { get; set; }
}

public class AttachmentInfo
{
    public int AttachmentId { get; set; }
    public string FileName { get; set; }
    public string UploadName { get; set; }
    public DateTime UploadDateTime { get; set; }
    public string UploaderId { get; set; }
}

public class SeedData
{
    public List<string> MasterNumbers { get; set; } = new();
    public List<Person> Staff { get; set; } = new();
    public List<AttachmentInfo> Attachments { get; set; } = new();
}

public class Note
{
    public string body { get; set; }
    public DateTime created_at { get; set; }
    public bool deleted { get; set; }
    public bool @private { get; set; }
}

public class Visit
{
    public int Id { get; set; }
    public int VisitNumber { get; set; }
    public string VisitType { get; set; }
    public string Subject { get; set; }
    public string RequestDetails { get; set; }
    public string ImageNames { get; set; }
    public DateTime RequestedDate { get; set; }
    public DateTime ResponceDateTime { get; set; }
    public DateTime VisitDate { get; set; }
    public string ClosedMessage { get; set; }
    public string Opinion { get; set; }
    public string OpinionRate { get; set; }
    public string Stage { get; set; }
    public string RequesterId { get; set; }
    public DateTime RequestDate { get; set; }
    public object FreshServiceTicket => new { notes = Notes.Select(n => new { note = n }) };
    [JsonIgnore] public List<Note> Notes { get; } = new();
}

public class Msg
{
    public int MessageId { get; set; }
    public string MessageContent { get; set; }
    public string MessageType { get; set; }
    public DateTime messageDate { get; set; }
    public string SenderId { get; set; }
    public string ReceiverId { get; set; }
    public string ReceiverType { get; set; }
    public int AttachmentId { get; set; }
    public bool isRead { get; set; }
    public string SendingStatus { get; set; }
    public string Status { get; set; }
    [JsonIgnore] public bool Received { get; set; }
}

public record NumberIn(string UserName);
public record RegisterIn(string UserName, string FullName, string OrganizationName, string VerificationPIN);
public record RegistrationResponce(int Status, string Error_text = null, string Password = null);
public record DeviceRegistration(string Platform, string Handle, string RegisterationId);
public record OpinionIn(int VisitNumber, string Opinion, string OpinionRate);
public record StaffUpdate(string Stage, DateTime? ResponceDateTime, DateTime? VisitDate, string ClosedMessage, Note Note);
public record ResponceMessage(string Title, string Body, string internalMessage = null);
public record ControllerResponce(bool IsSuccessful, int Code, string ErrorCode, ResponceMessage Message, string data);
