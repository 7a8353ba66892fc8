// The stand-in phone (a console device) that installs and launches the app: boot, launch, then typed commands.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Gcm;
using Android.OS;
using Android.StandIn;
using Plugin.Connectivity;
using Xamarin.Forms;

static class Program
{
    const string Help = "commands: type NAME TEXT | tap NAME [N] | pick NAME INDEX | date NAME yyyy-mm-dd | toggle NAME | tab N | back | accept | cancel | push message|SystemMessage JSON | notifications | open N | sleep | resume | network on|off | quit";

    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: Device STORAGE_FOLDER [SERVER_HOST:PORT]");
            return 2;
        }
        Phone.Install(typeof(Prirovo.Droid.MainActivity).Assembly, args[0]);
        if (args.Length > 1)
            Prirovo.GlobalUtility.IPAddress = Prirovo.GlobalUtility.FileStorageAddres = args[1];
        // Boot is broadcast each time this device starts, so boot receivers run before every
        // launch of the app, not only when a phone powers on.
        Phone.Broadcast(new Intent("android.intent.action.BOOT_COMPLETED"));
        Phone.Launch(new Intent(Android.App.Application.Context, Phone.MainActivity));
        Show(300);

        string line;
        while ((line = Console.ReadLine()?.Trim()) != null && line != "quit")
        {
            if (line.Length == 0) continue;
            var p = line.Split(' ', 3);
            try
            {
                var wait = Run(p[0], p.Length > 1 ? p[1] : "", p.Length > 2 ? p[2] : "");
                if (wait >= 0) Show(wait);
            }
            catch (Exception e) { Error(e); }
        }
        return 0;
    }

    /// <summary>Waits for the UI thread to go quiet (again after the extra wait), then prints the screen.</summary>
    static void Show(int extraMs)
    {
        Phone.Ui.WaitIdle();
        if (extraMs > 0)
        {
            Thread.Sleep(extraMs);
            Phone.Ui.WaitIdle();
        }
        try { Console.Write(Phone.Ui.Invoke(Screen.Render)); }
        catch (Exception e) { Error(e); }
    }

    static void Error(Exception e)
    {
        Console.WriteLine("error: " + (e.InnerException ?? e).Message);
        if (!(e is ArgumentException || e is FormatException)) Console.Error.WriteLine(e);
    }

    static T Named<T>(string name) where T : class =>
        Phone.Ui.Invoke(() => Screen.Find(name)) as T ?? throw new ArgumentException("no " + typeof(T).Name + " named '" + name + "' on screen");

    static int Number(string s) => int.TryParse(s, out var n) ? n : throw new ArgumentException("not a number: '" + s + "'");

    static void Ui(Action action) => Phone.Ui.Invoke(action);

    /// <summary>Runs one command; gives the extra wait before the screen, or -1 for no screen.</summary>
    static int Run(string cmd, string arg, string rest)
    {
        switch (cmd)
        {
            case "type":
                var input = Named<InputView>(arg);
                Ui(() => input.Text = rest);
                return 0;
            case "tap":
                var view = Named<View>(arg);
                if (view is Button button) Ui(button.SendClicked);
                else if (view is ListView list) { var row = Number(rest); Ui(() => list.NotifyRowTapped(row - 1, null)); }
                else if (view is Grid grid)
                {
                    var n = Number(rest);
                    Ui(() =>
                    {
                        var image = Screen.Images(grid).ElementAtOrDefault(n - 1) ?? throw new ArgumentException("no image " + n + " in " + arg);
                        foreach (var tap in image.GestureRecognizers.OfType<TapGestureRecognizer>()) tap.SendTapped(image);
                    });
                }
                else throw new ArgumentException("cannot tap a " + view.GetType().Name);
                return 300;
            case "pick":
                var picker = Named<Picker>(arg);
                var index = Number(rest);
                Ui(() => picker.SelectedIndex = index);
                return 0;
            case "date":
                var datePicker = Named<DatePicker>(arg);
                var date = DateTime.ParseExact(rest, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                Ui(() => datePicker.Date = date);
                return 0;
            case "toggle":
                var sw = Named<Switch>(arg);
                Ui(() => sw.IsToggled = !sw.IsToggled);
                return 0;
            case "tab":
                var tab = Number(arg);
                Ui(() =>
                {
                    Screen.Shown(out var tabs);
                    if (tabs == null || tab < 1 || tab > tabs.Children.Count) throw new ArgumentException("no tab " + tab);
                    tabs.CurrentPage = tabs.Children[tab - 1];
                });
                return 300;
            case "back":
                Ui(() =>
                {
                    if (!(Application.Current.MainPage is NavigationPage nav) || nav.Navigation.NavigationStack.Count < 2)
                        throw new ArgumentException("nothing to go back to");
                    nav.PopAsync();
                });
                return 300;
            case "accept":
            case "cancel":
                Ui(() =>
                {
                    var alert = Phone.Alert ?? throw new ArgumentException("no alert open");
                    Phone.Alert = null;
                    alert.SetResult(cmd == "accept");
                });
                return 300;
            case "push":
                if (arg != "message" && arg != "SystemMessage") throw new ArgumentException("push message|SystemMessage JSON");
                var type = Phone.Components("com.google.android.c2dm.intent.RECEIVE").First(t => typeof(GcmListenerService).IsAssignableFrom(t));
                var service = (GcmListenerService)Phone.StartService(type);
                var bundle = new Bundle();
                bundle.Put(arg, rest);
                Task.Run(() =>
                {
                    try { service.OnMessageReceived("gcm", bundle); }
                    catch (Exception e) { Console.Error.WriteLine("push: " + e); }
                });
                return 1500;
            case "notifications":
                var all = Phone.Notifications.OrderBy(p => p.Key).Select((p, i) => (i + 1) + ". " + p.Value.Title + ": " + p.Value.Text).ToList();
                Console.WriteLine(all.Count == 0 ? "no notifications" : string.Join("\n", all));
                return -1;
            case "open":
                var number = Number(arg);
                var entry = Phone.Notifications.OrderBy(p => p.Key).ElementAtOrDefault(number - 1);
                if (entry.Value == null) throw new ArgumentException("no notification " + number);
                if (entry.Value.AutoCancel) Phone.Notifications.TryRemove(entry.Key, out _);
                entry.Value.ContentIntent?.Send();
                return 300;
            case "sleep":
                Ui(() => Application.Current.SendSleep());
                return 0;
            case "resume":
                Ui(() => Application.Current.SendResume());
                return 300;
            case "network":
                if (arg != "on" && arg != "off") throw new ArgumentException("network on|off");
                CrossConnectivity.Current.IsConnected = arg == "on";
                return 0;
            default:
                Console.WriteLine(Help);
                return -1;
        }
    }
}
