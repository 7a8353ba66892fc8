using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prirovo.LocalDatabase;
using Prirovo.Models;
using SQLite;

namespace Prirovo.PrirovoApiHttpClient
{
    /// <summary>
    /// The calls of the server's API.
    /// </summary>
    public static class PrirovoAPI
    {
        static string Url(string path)
        {
            return "http://" + GlobalUtility.IPAddress + path;
        }

        public static Dictionary<string, string> Headers(SQLiteConnection connection = null)
        {
            // The token is read when the dictionary is built, so a call made right after expiry
            // first blocks on a new login inside GetAccessToken.
            return new Dictionary<string, string> { ["Authorization"] = "Bearer " + GlobalUtility.GetAccessToken(connection) };
        }

        /// <summary>
        /// Asks the server whether the stored user's token is still accepted, and logs in again
        /// when it is refused.
        /// </summary>
        public static async Task CheckAccessTokenAuthorization()
        {
            try
            {
                var user = CurrentUserData.GetUser();
                // With no stored user, or no stored password, there is nothing to log in with, so
                // the check is skipped.
                if (user == null || string.IsNullOrEmpty(user.password))
                    return;
                // The stored token is used directly rather than through Headers, so an expired
                // token is sent as is and the server's answer decides.
                var headers = new Dictionary<string, string> { ["Authorization"] = "Bearer " + user.access_token };
                var response = await MyApiHttpClient.GetAsync(Url("/api/Account/UserInfo/" + user.userId), "", headers);
                // Only a 401 leads to a new login; other status codes leave the user as stored,
                // and exceptions, including a refused login, are swallowed below.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                    await Login(user.userName, user.password);
            }
            catch (Exception)
            {
            }
        }

        public static Task<RegistrationResponce> NumberVerifiy(string phone)
        {
            return PostForRegistration("/api/Account/NumberVerify", new RegisterBindingModel { UserName = phone });
        }

        public static Task<RegistrationResponce> Register(string phone, string fullName, string organization, string pin)
        {
            return PostForRegistration("/api/Account/Register", new RegisterBindingModel { UserName = phone, FullName = fullName, OrganizationName = organization, VerificationPIN = pin });
        }

        static async Task<RegistrationResponce> PostForRegistration(string path, RegisterBindingModel model)
        {
            // These calls send no Authorization header. The body is deserialized without checking
            // the status code, so the outcome has to be read from the RegistrationResponce itself.
            var response = await MyApiHttpClient.PostAsync(Url(path), JsonConvert.SerializeObject(model), "", null, true);
            return JsonConvert.DeserializeObject<RegistrationResponce>(MyApiHttpClient.GetHttpResponseMessageContent(response));
        }

        /// <summary>
        /// Stores the signed-in user, with its token and password, as the one current user.
        /// Throws with the server's message when the server refuses the login.
        /// </summary>
        public static async Task Login(string phone, string password, SQLiteConnection connection = null)
        {
            // The OAuth password-grant form body. Escaping keeps characters such as "&" or "+"
            // from being read as form syntax; for example, "a&b" is sent as "a%26b".
            var body = "grant_type=password&username=" + Uri.EscapeDataString(phone) + "&password=" + Uri.EscapeDataString(password);
            var response = await MyApiHttpClient.PostAsync(Url("/Token"), body, "", null, false);
            var json = JObject.Parse(MyApiHttpClient.GetHttpResponseMessageContent(response));
            // The body is parsed before the status check because the error text sits in the same
            // JSON; a non-JSON reply makes JObject.Parse throw first.
            if (!response.IsSuccessStatusCode)
                throw new Exception((string)json["error_description"]);

            // ToObject fills the CurrentUser fields whose names match keys of the token reply; the
            // password and the dotted .issued and .expires keys are set by hand below.
            var user = json.ToObject<CurrentUser>();
            user.password = password;
            // Parsed as universal time because GetAccessToken compares expires with
            // DateTime.UtcNow.
            user.issued = DateTime.Parse((string)json[".issued"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
            user.expires = DateTime.Parse((string)json[".expires"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
            // Carried over from the user in memory so that a new login keeps them; they are null
            // when no user is loaded.
            user.RegisterationId = GlobalUtility.myCurrentUser?.RegisterationId;
            user.PNS_Handle = GlobalUtility.myCurrentUser?.PNS_Handle;
            // Clearing before adding keeps the new row from sitting beside the old one.
            CurrentUserData.ClearCurrentUserData(connection);
            CurrentUserData.AddCurrentUserData(user, connection);
            GlobalUtility.myCurrentUser = user;
        }

        public static async Task<bool> RegisterToAdmin()
        {
            try
            {
                var response = await MyApiHttpClient.PostAsync(Url("/api/Account/RegisterToAdmin"), "", "", Headers(), true);
                // Success needs a 2xx status and a body of exactly true; any other body, including
                // "false", gives false.
                return response.IsSuccessStatusCode && MyApiHttpClient.GetHttpResponseMessageContent(response) == "true";
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when the request can't be had from the server.
        /// </summary>
        public static async Task<VisitRequest> GetVisitRequest(int number)
        {
            try
            {
                var response = await MyApiHttpClient.GetAsync(Url("/api/VisitRequests/" + number), "", Headers());
                if (!response.IsSuccessStatusCode)
                    return null;
                return JsonConvert.DeserializeObject<VisitRequest>(MyApiHttpClient.GetHttpResponseMessageContent(response));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends the request with its files, each given as (part name, file name, stream).
        /// Returns null when the server can't be reached.
        /// </summary>
        public static async Task<ControllerResponce> PostVisitRequest(VisitRequest vr, List<Tuple<string, string, Stream>> files)
        {
            try
            {
                var content = new MultipartFormDataContent();
                // The request travels as JSON in the form part named VisitRequest, alongside one
                // part per file.
                content.Add(new StringContent(JsonConvert.SerializeObject(vr)), "VisitRequest");
                foreach (var file in files)
                    content.Add(new StreamContent(file.Item3), file.Item1, file.Item2);
                var request = new HttpRequestMessage(HttpMethod.Post, Url("/api/VisitRequests")) { Content = content };
                // Goes through Send directly because the body is multipart rather than a string.
                var response = await MyApiHttpClient.Send(request, Headers());
                return JsonConvert.DeserializeObject<ControllerResponce>(MyApiHttpClient.GetHttpResponseMessageContent(response));
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // The streams are disposed whether the upload worked or not, so callers can't
                // reuse them afterwards.
                foreach (var file in files)
                    file.Item3.Dispose();
            }
        }

        public static Task<bool> PostVisitRequestOpinion(VisitRequest vr)
        {
            // Only the number, opinion and rate are sent, as an anonymous object whose property
            // names become the JSON keys.
            return PostSucceeds("/api/VisitRequests/Opinion", JsonConvert.SerializeObject(new { vr.VisitNumber, vr.Opinion, vr.OpinionRate }));
        }

        public static Task<bool> MessageReceived(int serverId)
        {
            // Example: serverId 42 posts an empty body to "/api/Messages/42/Received".
            return PostSucceeds("/api/Messages/" + serverId + "/Received", "");
        }

        public static Task<bool> MessageRead(int serverId)
        {
            return PostSucceeds("/api/Messages/" + serverId + "/Read", "");
        }

        static async Task<bool> PostSucceeds(string path, string body)
        {
            try
            {
                // Any status outside 2xx gives false, as does a request that throws.
                var response = await MyApiHttpClient.PostAsync(Url(path), body, "", Headers(), true);
                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Fetches the user's info from the server and stores it; returns null on failure.
        /// </summary>
        public static async Task<User> GetUserById(string id)
        {
            try
            {
                var response = await MyApiHttpClient.GetAsync(Url("/api/Account/UserInfo/" + id), "", Headers());
                if (!response.IsSuccessStatusCode)
                    return null;
                var user = JsonConvert.DeserializeObject<User>(MyApiHttpClient.GetHttpResponseMessageContent(response));
                // The fetched user is cached locally, replacing any stored row that clashes with
                // it.
                UsersDatabase.AddOrUpdateUserData(user);
                return user;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
