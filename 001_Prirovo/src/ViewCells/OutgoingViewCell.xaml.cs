using System;
using System.Globalization;
using Prirovo.Models;
using Prirovo.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prirovo.LocalDatabase;
using Prirovo.Views;



namespace Prirovo.ViewCells
{
    public partial class OutgoingViewCell : ViewCell
    {
        public OutgoingViewCell()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Builds the outgoing cell: attachment, date, text, then a delivery tick, added in that
        /// order below the XAML views.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var tt = BindingContext as Message;
            if (tt != null)
            {

                if (tt.MessageType == "Attachment")
                {
                    var attach = AttachmentDatabase.GetMessageAttachment(tt.AttachmentId);
                    if (attach != null)
                    {


                        // Same extension rule as the incoming cell: the text after the last dot,
                        // compared case-sensitively.
                        string ext = attach.FileName.Substring(attach.FileName.LastIndexOf('.') + 1);
                        if (ext == "jpg" || ext == "png" || ext == "tiff" || ext == "jpeg")
                        {
                            myAttachment.Source = DependencyService.Get<IEServiceFileSystem>().GetSharedRootFolder() + "/Ishaar/Attachments/" + attach.FileName;
                            myAttachment.IsVisible = true;

                        }
                        else if (ext == "pdf" || ext == "html" || ext == "doc" || ext == "docm" || ext == "docx")
                        {
                            var rl = new RelativeLayout();

                            var l2 = new Label();
                            var imgSrc = new Image();
                            switch (ext)
                            {
                                case "pdf": imgSrc.Source = "pdf.png"; break;
                                case "html": imgSrc.Source = "html.png"; break;
                                case "doc":
                                case "docm":
                                case "docx": imgSrc.Source = "doc.png"; break;
                            }

                            rl.Children.Add(
                                        imgSrc,
                                        Constraint.RelativeToParent((parent) =>
                                        {
                                            return parent.X; 
                                        }),


                                        Constraint.RelativeToParent((parent) =>
                                        {
                                            return parent.Y; 
                                        }),

                                            Constraint.Constant(32),
                                            Constraint.Constant(32));

                            l2.Text = attach.UploadName;
                            rl.Children.Add(
                                        l2,
                                        Constraint.RelativeToView(imgSrc,
                                        (parent, sibling) =>
                                        {
                                            // The label sits half an icon width right of the
                                            // 32-wide icon, at 48 from its X.
                                            return sibling.X + (sibling.Width * 1.5);
                                        }),

                                        Constraint.RelativeToView(imgSrc,
                                        (parent, sibling) =>
                                        {
                                            return sibling.Y + sibling.Height / 3;
                                        }));

                            this.myCell.Children.Add(rl);

                        }
                    }


                }



                // The date is shown in local time and the current culture.
                MessageDate.Text = tt.messageDate.ToLocalTime().ToString(CultureInfo.CurrentCulture);

                var messageContent = new AwesomeHyperLinkLabel
                {
                    TextColor = Color.FromHex("#000000"),
                    HorizontalTextAlignment = TextAlignment.End

                };

                messageContent.SetBinding(Label.TextProperty, "MessageContent");
                this.myCell.Children.Add(messageContent);

                Image check = new Image
                {
                    HorizontalOptions = LayoutOptions.End,
                    MinimumWidthRequest = 12,
                    MinimumHeightRequest = 12,
                    HeightRequest = 12,
                    WidthRequest = 12
                };

                // Read takes priority over Received, and both over Sent; any other state hides the
                // tick.
                if (tt.Status == MessageStatus.Read)
                    check.Source = "double_blue_tick.PNG";
                else if (tt.Status == MessageStatus.Received)
                    check.Source = "double_black_tick.png";
                else if (tt.SendingStatus == SendingStatus.Sent)
                    check.Source = "black_tick.PNG";
                else
                    check.IsVisible = false;

                this.myCell.Children.Add(check);

            }

        }

        async void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {

        }




    }
}
