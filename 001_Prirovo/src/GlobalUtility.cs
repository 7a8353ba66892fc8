using System;
using System.Threading.Tasks;
using Prirovo.LocalDatabase;
using Prirovo.Models;
using Prirovo.PrirovoApiHttpClient;
using SQLite;

namespace Prirovo
{
    public static class GlobalUtility
    {
        public static string Language;
        public static CurrentUser myCurrentUser;

        /// <summary>
        /// "host:port" of the API server and of the file storage; both are the local server
        /// stand-in by default.
        /// </summary>
        public static string IPAddress = "127.0.0.1:5080";
        public static string FileStorageAddres = "127.0.0.1:5080";

        public static CurrentUser GetCurrentUser()
        {
            myCurrentUser = CurrentUserData.GetUser();
            return myCurrentUser;
        }

        /// <summary>
        /// An expired token is renewed by logging in again with the stored user name and password.
        /// </summary>
        public static string GetAccessToken(SQLiteConnection connection = null)
        {
            if (myCurrentUser.expires <= DateTime.UtcNow)
            {
                Task.Run(() => PrirovoAPI.Login(myCurrentUser.userName, myCurrentUser.password, connection)).Wait();
            }
            return myCurrentUser.access_token;
        }
    }
}
