/*
 * List cell for a VisitRequest that fills subject, details and local request date, and shows the
 * visit type's display name by looking up VisitRequestPage.VisitTypes.
 */
using Prirovo.Models;
using System.Linq;
using Prirovo.Views;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prirovo.ViewCells
{
    public partial class VisitRequestViewCell : ViewCell
    {
        public VisitRequestViewCell()
        {
            InitializeComponent();


        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var vr = BindingContext as VisitRequest;
            if (vr != null)
            {
                Subject.Text = vr.Subject;
                Description.Text = vr.RequestDetails;
                RequestDate.Text = vr.RequestDate.ToLocalTime().ToString();
                // Reverse lookup: picks the first Key whose Value equals the request's VisitType,
                // or the key type's default when no entry matches.
                VisitType.Text = (from t in VisitRequestPage.VisitTypes
                                  where t.Value == vr.VisitType
                                  select t.Key).FirstOrDefault();


            }
        }

    }
}
