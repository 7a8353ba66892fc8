/*
 * Starts MyGcmListenerService once the device has finished booting.
 */
using System;

using Android.App;
using Android.Content;
using Prirovo.Droid.GcmNotifications;

namespace Prirovo.Droid.GcmNotifications
{
    [BroadcastReceiver]
    [IntentFilter(new[] { "android.intent.action.BOOT_COMPLETED" })]
    class BootCompletedBroadcastMessageReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Explicit intents can reach OnReceive without passing the filter, so the action is
            // checked before the service is started.
            if (intent.Action == "android.intent.action.BOOT_COMPLETED")
            {

                //start Google Play Services on Boot Completion
                Intent GcmServiceIntent = new Intent(context, typeof(MyGcmListenerService));
                context.StartService(GcmServiceIntent);
            }
        }
    }
}
