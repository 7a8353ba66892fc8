// Stand-in of the app's back-end server (and SMS gateway / staff side) for local runs and tests.
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.StaticFiles;

namespace Prirovo.Server;

public static class ServerStandIn
{
    static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(24);
    static readonly TimeSpan PinLifetime = TimeSpan.FromMinutes(5);
    static readonly string[] VisitTypes = { "S", "F", "P", "C" };
    static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { PropertyNamingPolicy = null };

    // All state of one server; every request locks it.
    class State
    {
        public SeedData Seed;
        public Dictionary<string, (string Pin, DateTime Expires)> Pins = new();
        public Dictionary<string, Account> Accounts = new();
        public Dictionary<string, (string UserId, DateTime Expires)> Tokens = new();
        public HashSet<string> AdminMembers = new();
        public Dictionary<string, (string UserId, string Platform, string Handle)> Devices = new();
        public List<Visit> Visits = new();
        public Dictionary<int, List<(string Name, byte[] Bytes)>> VisitFiles = new();
        public List<Msg> Messages = new();
    }

    public static WebApplication Start(int port, TextWriter output)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = null;
            o.SerializerOptions.PropertyNameCaseInsensitive = true;
        });
        var app = builder.Build();
        app.Urls.Add($"http://127.0.0.1:{port}");

        var seedDir = Path.Combine(AppContext.BaseDirectory, "Seed");
        var s = new State { Seed = JsonSerializer.Deserialize<SeedData>(File.ReadAllText(Path.Combine(seedDir, "seed.json")), Json) };
        var types = new FileExtensionContentTypeProvider();

        app.Use(async (c, next) =>
        {
            var p = c.Request.Path;
            if (p.StartsWithSegments("/api") && !p.StartsWithSegments("/api/Account/NumberVerify") && !p.StartsWithSegments("/api/Account/Register"))
            {
                var h = c.Request.Headers.Authorization.ToString();
                string uid = null;
                lock (s)
                    if (h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && s.Tokens.TryGetValue(h[7..].Trim(), out var t) && t.Expires > DateTime.UtcNow)
                        uid = t.UserId;
                if (uid == null)
                {
                    c.Response.StatusCode = 401;
                    await c.Response.WriteAsJsonAsync(new { Message = "Authorization has been denied for this request." });
                    return;
                }
                c.Items["uid"] = uid;
            }
            await next();
        });

        app.MapPost("/api/Account/NumberVerify", (NumberIn b) =>
        {
            var n = b?.UserName?.Trim();
            lock (s)
            {
                if (n == null || !s.Seed.MasterNumbers.Contains(n))
                    return Results.Json(new RegistrationResponce(1, "This number is not in the master data."));
                var pin = RandomNumberGenerator.GetInt32(10000).ToString("D4");
                s.Pins[n] = (pin, DateTime.UtcNow + PinLifetime);
                output.WriteLine($"SMS to {n}: your verification PIN is {pin}");
                output.Flush();
            }
            return Results.Json(new RegistrationResponce(0));
        });

        app.MapPost("/api/Account/Register", (RegisterIn b) =>
        {
            var n = b?.UserName?.Trim();
            lock (s)
            {
                if (n == null || !s.Seed.MasterNumbers.Contains(n))
                    return Results.Json(new RegistrationResponce(1, "This number is not in the master data."));
                if (!s.Pins.TryGetValue(n, out var p) || p.Expires < DateTime.UtcNow)
                    return Results.Json(new RegistrationResponce(17, "The PIN has expired or was never sent; ask for a new one."));
                if (p.Pin != b.VerificationPIN?.Trim())
                    return Results.Json(new RegistrationResponce(15, "The PIN is not right."));
                s.Pins.Remove(n);
                if (!s.Accounts.TryGetValue(n, out var a))
                {
                    s.Accounts[n] = a = new Account { Id = Guid.NewGuid().ToString(), UserName = n, PhoneNumber = n,
                        FullName = b.FullName, OrganizationName = b.OrganizationName, UserType = "user", IsActive = true };
                    output.WriteLine($"account of {n}: user id {a.Id}");
                    output.Flush();
                }
                a.Password = Secret(6);
                return Results.Json(new RegistrationResponce(0, null, a.Password));
            }
        });

        app.MapPost("/Token", async (HttpRequest req) =>
        {
            var f = req.HasFormContentType ? await req.ReadFormAsync() : FormCollection.Empty;
            if (f["grant_type"] != "password")
                return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
            lock (s)
            {
                if (!s.Accounts.TryGetValue(f["username"].ToString().Trim(), out var a) || a.Password != f["password"])
                    return Results.Json(new { error = "invalid_grant", error_description = "The user name or password is incorrect." }, statusCode: 400);
                var token = Secret(24);
                var now = DateTime.UtcNow;
                s.Tokens[token] = (a.Id, now + TokenLifetime);
                return Results.Json(new Dictionary<string, object>
                {
                    ["access_token"] = token, ["token_type"] = "bearer", ["expires_in"] = (int)TokenLifetime.TotalSeconds,
                    ["userName"] = a.UserName, ["userId"] = a.Id, ["FullName"] = a.FullName,
                    ["PhoneNumber"] = a.PhoneNumber, ["OrganizationName"] = a.OrganizationName, ["RoleName"] = "user",
                    [".issued"] = now.ToString("r"), [".expires"] = (now + TokenLifetime).ToString("r"),
                });
            }
        });

        app.MapPost("/api/Account/RegisterToAdmin", (HttpContext c) =>
        {
            lock (s) s.AdminMembers.Add(Uid(c));
            return Results.Json(true);
        });

        app.MapGet("/api/Account/UserInfo/{id}", (string id) =>
        {
            lock (s)
            {
                var u = s.Accounts.Values.Concat(s.Seed.Staff).FirstOrDefault(x => x.Id == id);
                return u == null ? Results.NotFound() : Results.Json<Person>(u);
            }
        });

        app.MapPost("/api/UserNotifications", (HttpContext c, DeviceRegistration d) =>
        {
            lock (s)
            {
                var id = d?.RegisterationId != null && s.Devices.ContainsKey(d.RegisterationId) ? d.RegisterationId : Guid.NewGuid().ToString("N");
                s.Devices[id] = (Uid(c), d?.Platform, d?.Handle);
                return Results.Json(id);
            }
        });

        app.MapGet("/api/Attachments/{id:int}", (int id) =>
        {
            var a = s.Seed.Attachments.Find(x => x.AttachmentId == id);
            return a == null ? Results.NotFound() : Results.Json(a);
        });

        IResult SeedFile(string file)
        {
            if (file.Contains('/') || file.Contains('\\') || file.Contains("..") || file == "seed.json")
                return Results.BadRequest();
            var path = Path.Combine(seedDir, file);
            if (!File.Exists(path)) return Results.NotFound();
            return Results.File(File.ReadAllBytes(path), types.TryGetContentType(file, out var ct) ? ct : "application/octet-stream");
        }
        app.MapGet("/Attachments/{file}", SeedFile);
        app.MapGet("/Attach/{file}", SeedFile);

        app.MapPost("/api/VisitRequests", async (HttpContext c) =>
        {
            var form = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : FormCollection.Empty;
            Visit v;
            try { v = JsonSerializer.Deserialize<Visit>(form["VisitRequest"].ToString(), Json); }
            catch (JsonException) { v = null; }
            if (v == null)
                return Fail("BadRequest", "Request not received", "The form part VisitRequest is missing or not a visit request.");
            if (string.IsNullOrWhiteSpace(v.Subject))
                return Fail("SubjectRequired", "Subject missing", "The subject is required.");
            if (!VisitTypes.Contains(v.VisitType))
                return Fail("UnknownVisitType", "Unknown visit type", "The visit type must be one of S, F, P, C.");
            var files = new List<(string, byte[])>();
            foreach (var f in form.Files.GetFiles("File"))
            {
                using var ms = new MemoryStream();
                await f.CopyToAsync(ms);
                files.Add((f.FileName, ms.ToArray()));
            }
            lock (s)
            {
                var n = 1001 + s.Visits.Count;
                var stored = new Visit
                {
                    Id = s.Visits.Count + 1, VisitNumber = n, Stage = "Requested", RequesterId = Uid(c),
                    VisitType = v.VisitType, Subject = v.Subject, RequestDetails = v.RequestDetails, RequestedDate = v.RequestedDate,
                    RequestDate = v.RequestDate == default ? DateTime.UtcNow : v.RequestDate,
                    ImageNames = files.Count > 0 ? string.Join(",", files.Select(x => x.Item1)) : v.ImageNames,
                };
                s.Visits.Add(stored);
                s.VisitFiles[n] = files;
                return Results.Json(new ControllerResponce(true, 0, null,
                    new ResponceMessage("Request received", $"Your visit request number is {n}"), JsonSerializer.Serialize(stored, Json)));
            }
        });

        app.MapGet("/api/VisitRequests/{number:int}", (HttpContext c, int number) =>
        {
            lock (s)
            {
                var v = s.Visits.Find(x => x.VisitNumber == number && x.RequesterId == Uid(c));
                return v == null ? Results.NotFound() : Text(v);
            }
        });

        app.MapPost("/api/VisitRequests/Opinion", (HttpContext c, OpinionIn b) =>
        {
            lock (s)
            {
                var v = s.Visits.Find(x => x.VisitNumber == b?.VisitNumber && x.RequesterId == Uid(c));
                if (v == null || v.Stage != "Visited") return Results.BadRequest();
                v.Opinion = b.Opinion;
                v.OpinionRate = b.OpinionRate;
                v.Stage = "OpinionSubmitted";
                return Results.Ok();
            }
        });

        IResult Mark(int id, bool read)
        {
            lock (s)
            {
                var m = s.Messages.Find(x => x.MessageId == id);
                if (m == null) return Results.NotFound();
                m.Received = true;
                if (read) m.isRead = true;
                m.Status = m.isRead ? "Read" : "Received";
                return Results.Ok();
            }
        }
        app.MapPost("/api/Messages/{id:int}/Received", (int id) => Mark(id, false));
        app.MapPost("/api/Messages/{id:int}/Read", (int id) => Mark(id, true));

        app.MapGet("/api/Messages/NotReceived", (HttpContext c) =>
        {
            lock (s) return Text(s.Messages.Where(m => m.ReceiverId == Uid(c) && !m.Received).ToList());
        });

        app.MapPost("/staff/VisitRequests/{number:int}", (int number, StaffUpdate b) =>
        {
            lock (s)
            {
                var v = s.Visits.Find(x => x.VisitNumber == number);
                if (v == null) return Results.NotFound();
                if (b?.Stage != null) v.Stage = b.Stage;
                if (b?.ResponceDateTime != null) v.ResponceDateTime = b.ResponceDateTime.Value;
                if (b?.VisitDate != null) v.VisitDate = b.VisitDate.Value;
                if (b?.ClosedMessage != null) v.ClosedMessage = b.ClosedMessage;
                if (b?.Note != null)
                    v.Notes.Add(new Note { body = b.Note.body, deleted = b.Note.deleted, @private = b.Note.@private, created_at = DateTime.UtcNow });
                return Results.Ok();
            }
        });

        app.MapPost("/staff/Messages", (Msg m) =>
        {
            if (m == null || (m.MessageType ??= "Text") is not ("Text" or "Attachment")) return Results.BadRequest();
            lock (s)
            {
                m.MessageId = s.Messages.Count + 1;
                if (m.messageDate == default) m.messageDate = DateTime.UtcNow;
                m.isRead = false;
                m.SendingStatus = "Send";
                m.Status = null;
                s.Messages.Add(m);
                return Text(m);
            }
        });

        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    static string Uid(HttpContext c) => (string)c.Items["uid"];

    static string Secret(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

    // Serialized at once (inside the caller's lock), so later changes can't race the writing.
    static IResult Text(object o) => Results.Text(JsonSerializer.Serialize(o, Json), "application/json");

    static IResult Fail(string code, string title, string body) =>
        Results.Json(new ControllerResponce(false, 1, code, new ResponceMessage(title, body), null));
}
