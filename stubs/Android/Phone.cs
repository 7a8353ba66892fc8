// Stand-in of the Android device: its storage folder, the UI thread, the installed app's
// manifest (read from the head's attributes), notifications and the open alert.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Android.StandIn
{
    public static class Phone
    {
        public static string Storage;
        public static Assembly App;
        public static readonly UiThread Ui = new UiThread();
        public static readonly ConcurrentDictionary<int, Notification> Notifications = new ConcurrentDictionary<int, Notification>();
        public static AlertArguments Alert;
        public static string GcmRegistrationId;
        public static readonly ConcurrentDictionary<Type, Service> Services = new ConcurrentDictionary<Type, Service>();

        /// <summary>
        /// Installs the app whose head is the given assembly, with its storage in the given folder.
        /// </summary>
        public static void Install(Assembly app, string storage)
        {
            App = app;
            Storage = Path.GetFullPath(storage);
            GcmRegistrationId = null;
            Services.Clear();
            Directory.CreateDirectory(Storage);
        }

        public static IEnumerable<Type> Components(string action)
        {
            return App.GetTypes().Where(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
        }

        public static Type MainActivity => App.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        /// <summary>
        /// Delivers the intent to each receiver whose intent filter names its action.
        /// </summary>
        public static void Broadcast(Intent intent)
        {
            foreach (var type in Components(intent.Action).Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t)))
                ((BroadcastReceiver)Activator.CreateInstance(type, true)).OnReceive(Application.Context, intent);
        }

        public static Service StartService(Type type)
        {
            return Services.GetOrAdd(type, t => (Service)Activator.CreateInstance(t, true));
        }

        /// <summary>
        /// Starts the intent's activity, or the main one, on the UI thread.
        /// </summary>
        public static void Launch(Intent intent)
        {
            Ui.Invoke(() =>
            {
                var activity = (Activity)Activator.CreateInstance(intent.Component ?? MainActivity);
                activity.Intent = intent;
                activity.Create();
            });
        }
    }

    /// <summary>
    /// The UI thread: runs posted work in order, and is the synchronization context of its code.
    /// </summary>
    public class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        int pending;

        public UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Console.Error.WriteLine(e); }
                finally { Interlocked.Decrement(ref pending); }
            }
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => Run(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public void Run(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
                return func();
            var result = new TaskCompletionSource<T>();
            Run(() =>
            {
                try { result.SetResult(func()); }
                catch (Exception e) { result.SetException(e); }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return 0; });

        /// <summary>
        /// Waits until nothing has been posted for the given quiet time, or the timeout passes.
        /// </summary>
        public void WaitIdle(int quietMs = 300, int timeoutMs = 10000)
        {
            var quiet = 0;
            for (var waited = 0; quiet < quietMs && waited < timeoutMs; waited += 25)
            {
                Thread.Sleep(25);
                quiet = pending == 0 ? quiet + 25 : 0;
            }
        }
    }
}
