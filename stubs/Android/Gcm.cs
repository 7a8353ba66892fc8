// Stand-in of GCM (Gcm.Client and Android.Gms.Gcm): a registration is answered with the
// device's registration id through the app's own receiver and service.
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;

namespace Gcm.Client
{
    public static class Constants
    {
        public const string PERMISSION_GCM_INTENTS = "com.google.android.c2dm.permission.SEND";
        public const string INTENT_FROM_GCM_MESSAGE = "com.google.android.c2dm.intent.RECEIVE";
        public const string INTENT_FROM_GCM_REGISTRATION_CALLBACK = "com.google.android.c2dm.intent.REGISTRATION";
        public const string EXTRA_REGISTRATION_ID = "registration_id";
    }

    public static class GcmClient
    {
        public static void Register(Context context, params string[] senderIds)
        {
            // No server is contacted here: the id is a random string of 32 hex digits that stays
            // the same until the next install, so a second Register sends the same id.
            Phone.GcmRegistrationId = Phone.GcmRegistrationId ?? Guid.NewGuid().ToString("N");
            var intent = new Intent(Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK).PutExtra(Constants.EXTRA_REGISTRATION_ID, Phone.GcmRegistrationId);
            Task.Run(() => Phone.Broadcast(intent));
        }
    }

    public abstract class GcmBroadcastReceiverBase<TService> : BroadcastReceiver where TService : GcmServiceBase
    {
        public override void OnReceive(Context context, Intent intent)
        {
            ((GcmServiceBase)Phone.StartService(typeof(TService))).Handle(context, intent);
        }
    }

    public abstract class GcmServiceBase : Service
    {
        /// <summary>
        /// The sender ids are ignored here.
        /// </summary>
        protected GcmServiceBase(params string[] senderIds)
        {
        }

        internal void Handle(Context context, Intent intent)
        {
            if (intent.Action == Constants.INTENT_FROM_GCM_MESSAGE)
                OnMessage(context, intent);
            else if (intent.Action == Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK)
                OnRegistered(context, intent.GetStringExtra(Constants.EXTRA_REGISTRATION_ID));
        }

        protected abstract void OnRegistered(Context context, string registrationId);
        protected abstract void OnUnRegistered(Context context, string registrationId);
        protected abstract void OnError(Context context, string errorId);
        protected abstract void OnMessage(Context context, Intent intent);

        protected virtual bool OnRecoverableError(Context context, string errorId) => true;
    }
}

namespace Android.Gms.Gcm
{
    public class GcmListenerService : Service
    {
        public virtual void OnMessageReceived(string from, Bundle data)
        {
        }
    }
}
