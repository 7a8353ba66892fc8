/*
 * Builds the bubble for a message the current user sent, appending views to myCell whenever the
 * binding context becomes a Message. Attachment messages show an image from the shared attachments
 * folder or a document icon with the upload name, as the incoming cell does. The local date,
 * right-aligned text bound to MessageContent and a delivery tick follow on every platform.
 */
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


        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var message = BindingContext as Message;
            if (message != null)
            {

                if (message.MessageType == "Attachment")
                {
                    var attach = AttachmentDatabase.GetMessageAttachment(message.AttachmentId);
                    if (attach != null)
                    {


                        // Everything after the last dot is the extension, so "report.pdf" gives
                        // "pdf"; matching is case-sensitive, and a dotless name yields the whole
                        // name, which matches nothing.
                        string ext = attach.FileName.Substring(attach.FileName.LastIndexOf('.') + 1);
                        if (ext == "jpg" || ext == "png" || ext == "tiff" || ext == "jpeg")
                        {
                            // The file is expected under its local FileName; UploadName only
                            // labels documents.
                            myAttachment.Source = DependencyService.Get<IEServiceFileSystem>().GetSharedRootFolder() + "/Ishaar/Attachments/" + attach.FileName;
                            myAttachment.IsVisible = true;

                        }
                        else if (ext == "pdf" || ext == "html" || ext == "doc" || ext == "docm" || ext == "docx")
                        {
                            var rl = new RelativeLayout();

                            var nameLabel = new Label();
                            var icon = new Image();
                            switch (ext)
                            {
                                case "pdf": icon.Source = "pdf.png"; break;
                                case "html": icon.Source = "html.png"; break;
                                case "doc":
                                case "docm":
                                case "docx": icon.Source = "doc.png"; break;
                            }

                            rl.Children.Add(
                                        icon,
                                        Constraint.RelativeToParent((parent) =>
                                        {
                                            // The icon sits at the parent's X and Y and is fixed
                                            // at 32 by 32.
                                            return parent.X; 
                                        }),


                                        Constraint.RelativeToParent((parent) =>
                                        {
                                            return parent.Y; 
                                        }),

                                            Constraint.Constant(32),
                                            Constraint.Constant(32));

                            nameLabel.Text = attach.UploadName;
                            rl.Children.Add(
                                        nameLabel,
                                        Constraint.RelativeToView(icon,
                                        (parent, sibling) =>
                                        {
                                            // Label X is icon X plus 1.5 icon widths, so a 32-wide
                                            // icon at 0 places it at 48, leaving a 16-unit gap.
                                            return sibling.X + (sibling.Width * 1.5);
                                        }),

                                        Constraint.RelativeToView(icon,
                                        (parent, sibling) =>
                                        {
                                            // Label Y is a third of the icon height below its top,
                                            // about 10.7 for a 32-high icon.
                                            return sibling.Y + sibling.Height / 3;
                                        }));

                            this.myCell.Children.Add(rl);

                        }
                    }


                }



                MessageDate.Text = message.messageDate.ToLocalTime().ToString(CultureInfo.CurrentCulture);

                // Unlike the incoming cell, the text uses the hyperlink label on every platform
                // and is right-aligned.
                var messageContent = new AwesomeHyperLinkLabel
                {
                    TextColor = Color.FromHex("#000000"),
                    HorizontalTextAlignment = TextAlignment.End

                };

                messageContent.SetBinding(Label.TextProperty, "MessageContent");
                this.myCell.Children.Add(messageContent);

                // A fixed 12 by 12 image, aligned to the end, shows delivery state.
                Image check = new Image
                {
                    HorizontalOptions = LayoutOptions.End,
                    MinimumWidthRequest = 12,
                    MinimumHeightRequest = 12,
                    HeightRequest = 12,
                    WidthRequest = 12
                };

                // Checks run in order, so receipt status wins over sending status: Read gives blue
                // double ticks, Received black double ticks, a SendingStatus of Sent (stored as
                // "Send") a single tick, and anything else hides the image.
                if (message.Status == MessageStatus.Read)
                    check.Source = "double_blue_tick.PNG";
                else if (message.Status == MessageStatus.Received)
                    check.Source = "double_black_tick.png";
                else if (message.SendingStatus == SendingStatus.Sent)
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
