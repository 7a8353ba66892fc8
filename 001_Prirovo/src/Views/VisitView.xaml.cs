/*
 * Page listing visit requests from the local database, reloaded each time it appears; the button
 * opens VisitRequestPage with -1, and selecting a row opens it with that request's VisitNumber.
 */
using System;
using Prirovo.Models;
using Prirovo.LocalDatabase;
using Prirovo.LanguageResources;
using Prirovo.ViewCells;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prirovo.Views
{
    public partial class VisitView : ContentPage
    {

        public VisitView()
        {
            InitializeComponent();
            Title = MyLanguage.VisitView_Visits;
            Icon = "visitReq.png";
            PaidVisit.Clicked += PaidVisitClicked;
            VisitRequestsListView.ItemTemplate = new DataTemplate(typeof(VisitRequestViewCell));


        }

        void PaidVisitClicked(Object o, EventArgs e)
        {
            Navigation.PushAsync(new VisitRequestPage(-1));
        }



        /// <summary>
        /// Clearing the selection lets the same row be chosen again; the ItemSelected raised with
        /// null is ignored by the null check below.
        /// </summary>
        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = ((ListView)sender).SelectedItem as VisitRequest;
            if (item != null)
            {
                try
                {
                    await Navigation.PushAsync(new VisitRequestPage(item.VisitNumber));
                }
                catch (Exception ex)
                {
                   // A navigation failure shows the full exception text instead of propagating
                   // from the async void handler.
                   await  DisplayAlert("warning", ex.ToString(), "OK");
                }

             
             
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Clearing first makes the list rebind even if GetAll returns the same collection
            // instance.
            VisitRequestsListView.ItemsSource = null;
            VisitRequestsListView.ItemsSource = VisitRequestDatabase.GetAll();

        }
    }
}
