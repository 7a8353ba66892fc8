/*
 * Builds the bubble for a message from another user each time the cell's binding context becomes a
 * Message, appending views to receivedCell. Group and Ticket messages first get a bold sender name
 * from the local users database. Attachment messages look up their Attachment record and show
 * either an image from the shared attachments folder or, for document types, an icon with the
 * upload name beside it. The local date is then set, and the text is added as a hyperlink label on
 * Android or a plain label on iOS.
 */
using System;
using System.Globalization;
using Prirovo.Models;
using Prirovo.Interfaces;
using Prirovo.LocalDatabase;
using Prirovo.LanguageResources;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Prirovo.ViewCells
{
    public partial class IncomingViewCell : ViewCell
    {
        public IncomingViewCell()
        {
            InitializeComponent();

          
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var message = BindingContext as Message;
            if (message != null)
            {

                // Only these receiver types get a sender name; other messages start straight with
                // attachment or text.
                if (message.ReceiverType == "Group" || message.ReceiverType == "Ticket")
                {
                    var senderName = new Label
                    {
                        TextColor = Color.FromHex("#000000"),
                        FontAttributes = FontAttributes.Bold,
                        Text = "Medium Bold Font",
                        FontSize = 16,
                    };

                    // The existence check guards GetUserById; an unknown sender gets an empty name
                    // instead of the initial text.
                    if ( UsersDatabase.findUserById(message.SenderId))
                    {
                        senderName.Text = UsersDatabase.GetUserById(message.SenderId).FullName;
                    }
                    else
                    {
                        senderName.Text = "";

                    }

                    this.receivedCell.Children.Add(senderName);

                }


                if(message.MessageType =="Attachment")
                {
                    // If no Attachment record is found, nothing is drawn for the attachment, but
                    // the date and text still are.
                    var attach = AttachmentDatabase.GetMessageAttachment(message.AttachmentId);
                    if(attach!=null)
                    {


                        // Takes the text after the last dot, so "scan.v2.jpg" gives "jpg"; a
                        // dotless name gives the whole name, and matching is case-sensitive, so
                        // "JPG" fits neither list below.
                        string ext = attach.FileName.Substring(attach.FileName.LastIndexOf('.') + 1);
                        if (ext == "jpg" || ext == "png" || ext == "tiff" || ext == "jpeg")
                        {
                            // The file is looked up by its local FileName; UploadName is only used
                            // as the document label.
                            myAttachment.Source = DependencyService.Get<IEServiceFileSystem>().GetSharedRootFolder()+ "/Ishaar/Attachments/" + attach.FileName;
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
                                            // The name starts half an icon width past the icon's
                                            // right edge: a 32-wide icon at X 0 puts it at 48.
                                            return sibling.X + (sibling.Width * 1.5);
                                        }),

                                        Constraint.RelativeToView(icon,
                                        (parent, sibling) =>
                                        {
                                            // Offsets the label by a third of the icon height,
                                            // about 10.7 for a 32-high icon.
                                            return sibling.Y + sibling.Height / 3;
                                        }));

                            this.receivedCell.Children.Add(rl);

                        }
                    }


                }

               
                       

                      
                         // Stored dates are converted to local time and formatted with the current
                         // culture.
                         MessageDate.Text = message.messageDate.ToLocalTime().ToString(CultureInfo.CurrentCulture);

                        // Android binds the text to MessageContent through the binding context,
                        // iOS copies it once onto a gray label, and other platforms get no text
                        // label.
                        if (Device.RuntimePlatform == Device.Android)
                        {

                            var messageContent = new AwesomeHyperLinkLabel
                            {
                                TextColor = Color.FromHex("#000000"),
                            };

                            messageContent.SetBinding(Label.TextProperty, "MessageContent");

                            this.receivedCell.Children.Add(messageContent);

                    }
                    else if (Device.RuntimePlatform == Device.iOS)
                    {
                        var messageContent = new Label
                        {
                            BackgroundColor = Color.FromHex("#F5F5F5")
                            
                        };

                        messageContent.Text = message.MessageContent;
                        this.receivedCell.Children.Add(messageContent);

                    }
                    

                }
            }

        }


  
}
