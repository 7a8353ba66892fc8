/*
 * List cell for a User that sets the profile image: a bundled placeholder when the user has no
 * picture, otherwise an image fetched over HTTP from the configured server's Attach path.
 */
using System;
using Prirovo.Models;
using Prirovo.LocalDatabase;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ImageCircle.Forms.Plugin.Abstractions;

namespace Prirovo.ViewCells
{
    public partial class ChatListViewCell : ViewCell
    {
        public ChatListViewCell()
        {
            InitializeComponent();

        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

          
            var user = BindingContext as User;
            // A context that is not a User, including null, leaves the current image in place.
            if (user != null)
            {
                ImageSource src = null;
               


                if (string.IsNullOrEmpty(user.Pic))
                {
                    src = "user.png";
                }
                else
                {
                    var uri = new Uri("http://" + GlobalUtility.IPAddress + "/Attach/" + user.Pic);
                    // TimeSpan(5, 0, 0, 0) is days, hours, minutes and seconds, so a downloaded
                    // picture is reused for five days.
                    src = new UriImageSource() { Uri = uri, CachingEnabled = true, CacheValidity = new TimeSpan(5, 0, 0, 0) };
                }

                this.ProfileImage.Source = src;
                

            }
        }
    }
}
