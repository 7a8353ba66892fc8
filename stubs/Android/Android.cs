// Stand-in of the Android OS members that the app's Android head calls: contexts, intents,
// bundles, activities, services, receivers, the manifest attributes, logging, storage,
// downloads, notifications and ringtones.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;

namespace Android.Content
{
    public class Context
    {
        public const string DownloadService = "download";
        public const string NotificationService = "notification";

        public Context ApplicationContext => Application.Context;

        public Java.IO.File FilesDir => new Java.IO.File(Directory.CreateDirectory(Path.Combine(Phone.Storage, "data")).FullName);

        public object GetSystemService(string name)
        {
            // In this stub only these two names give a service and any other name gives null,
            // while Android also serves many other names.
            return name == DownloadService ? new DownloadManager() : name == NotificationService ? new NotificationManager() : null;
        }

        public void StartService(Intent service)
        {
            Phone.StartService(service.Component);
        }

        public void StartActivity(Intent intent)
        {
            Phone.Launch(intent);
        }
    }

    public abstract class BroadcastReceiver : Context
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x04000000 }

    public class Intent
    {
        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context context, Type type)
        {
            Component = type;
        }

        public string Action { get; }
        public Type Component { get; }
        public Bundle Extras { get; } = new Bundle();
        public ActivityFlags Flags { get; private set; }

        public Intent PutExtra(string name, string value)
        {
            Extras.Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            Extras.Put(name, value);
            return this;
        }

        public string GetStringExtra(string name) => Extras.GetString(name);

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void Put(string key, object value) => values[key] = value;

        public string GetString(string key) => values.TryGetValue(key, out var value) ? value as string : null;
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Path.Combine(Phone.Storage, "sdcard"));
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }

        /// <summary>
        /// Empty in this stub; on Android the base OnCreate does the activity's own setup and has
        /// to be called by overrides.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        internal void Create() => OnCreate(null);

        public void RunOnUiThread(Action action) => Phone.Ui.Run(action);
    }

    public class Service : Context
    {
    }

    public class Notification
    {
        public int Icon { get; private set; }
        public string Title { get; private set; }
        public string Text { get; private set; }
        public bool AutoCancel { get; private set; }
        public PendingIntent ContentIntent { get; private set; }

        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetSmallIcon(int icon) { notification.Icon = icon; return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Notification Build() => notification;
        }
    }

    /// <summary>
    /// Keeps each notification under its id, as the status bar shows it.
    /// </summary>
    public class NotificationManager
    {
        public void Notify(int id, Notification notification) => Phone.Notifications[id] = notification;
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, UpdateCurrent = 0x08000000 }

    public class PendingIntent
    {
        public Intent Intent { get; private set; }

        /// <summary>
        /// This stub ignores requestCode and flags; Android uses them to match, and with
        /// UpdateCurrent to update, an existing pending intent.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent { Intent = intent };
        }

        public void Send() => Phone.Launch(Intent);
    }

    /// <summary>
    /// Downloads each enqueued URL into the external storage in the background.
    /// </summary>
    public class DownloadManager
    {
        static readonly HttpClient client = new HttpClient();

        public class Request
        {
            internal readonly string Uri;
            internal string Path;

            public Request(Android.Net.Uri uri)
            {
                Uri = uri.ToString();
            }

            public Request SetDestinationInExternalPublicDir(string dirType, string subPath)
            {
                Path = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, dirType.Trim('/'), subPath);
                return this;
            }

            /// <summary>
            /// Does nothing in this stub; on Android it lets the media scanner index the downloaded
            /// file.
            /// </summary>
            public void AllowScanningByMediaScanner()
            {
            }
        }

        public long Enqueue(Request request)
        {
            Task.Run(async () =>
            {
                try
                {
                    File.WriteAllBytes(request.Path, await client.GetByteArrayAsync(request.Uri));
                }
                catch (Exception e)
                {
                    Util.Log.Error("DownloadManager", request.Uri + ": " + e.Message);
                }
            });
            // Every download gets id 1 in this stub, while Android returns a distinct id for each
            // request.
            return 1;
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string value;

        Uri(string value)
        {
            this.value = value;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => value;
    }
}

namespace Android.Media
{
    public enum RingtoneType { Notification = 2 }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }
}

namespace Android.Util
{
    /// <summary>
    /// Writes the log to the console's error output, apart from the screen.
    /// </summary>
    public static class Log
    {
        public static void Info(string tag, string message) => Console.Error.WriteLine("I/" + tag + ": " + message);
        public static void Warn(string tag, string message) => Console.Error.WriteLine("W/" + tag + ": " + message);
        public static void Error(string tag, string message) => Console.Error.WriteLine("E/" + tag + ": " + message);
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            AbsolutePath = path;
        }

        public string AbsolutePath { get; }
    }
}

namespace Java.Lang
{
    public class Exception : System.Exception
    {
    }

    public static class Thread
    {
        public static void Sleep(long millis) => System.Threading.Thread.Sleep((int)millis);
    }
}
