/*
 * Shows one visit request, either as a form for a new one or as a read-only view of an existing
 * one. A negative number opens the form, where photos are taken, resized into a per-platform
 * attachments folder and tracked by file name in images. Submitting opens a stream for each
 * tracked name and posts the request with them. The server's reply is saved locally with the names
 * joined by commas. For an existing request, UpdateView loads it from the server, takes the
 * attachment names from that local record, and shows sections by the request's stage.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prirovo.Models;
using Plugin.Connectivity;
using Prirovo.LocalDatabase;
using Newtonsoft.Json;
using ImageCircle;
using Prirovo.Interfaces;
using System.IO;
using Plugin.Permissions.Abstractions;
using Plugin.Media.Abstractions;
using Plugin.Media;



namespace Prirovo.Views
{
	public partial class VisitRequestPage : ContentPage
	{
		/// <summary>
		/// Server copy of the request, set only by UpdateView; the submit handlers build their own
		/// VisitRequest objects instead.
		/// </summary>
		VisitRequest vr;
		int vrNumber;


		/// <summary>
		/// Maps each localized label shown in the picker to the code sent to the server. The picker
		/// takes the keys in insertion order, so index 0 is the placeholder that
		/// SubmitVisitRequestClicked rejects. Two labels that localize to the same text would throw
		/// on duplicate key while this field is initialized.
		/// </summary>
		public static readonly Dictionary<string, string> VisitTypes = new Dictionary<string, string>
		{
			{ LanguageResources.MyLanguage.VisitRequestPage_ChooseFromList, "Choose"},
			{ LanguageResources.MyLanguage.VisitRequestPage_SchedualedVisit, "S" },
			{ LanguageResources.MyLanguage.VisitRequestPage_FreeVisit, "F" },
			{ LanguageResources.MyLanguage.VisitRequestPage_PaidVisit, "P" },
			{ LanguageResources.MyLanguage.VisitView_Consultant, "C" }
		};

		/// <summary>
		/// File names only, without folder, of photos taken on this page; filePath is prefixed
		/// wherever a name is loaded or read.
		/// </summary>
		List<string> images = new List<string>();
        List<MediaFile> streams = new List<MediaFile>();


		/// <summary>
		/// Attachments folder ending in a slash; it stays empty on platforms other than Android and
		/// iOS.
		/// </summary>
		string filePath = "";
		MediaFile mediaFile;
        public VisitRequestPage(int vrNumber)
        {
            try
            {
                InitializeComponent();

                this.vrNumber = vrNumber;

                if (Device.RuntimePlatform == Device.Android)
                {
                    filePath = DependencyService.Get<IEServiceFileSystem>().GetSharedRootFolder() + "/Ishaar/Attachments/";

                }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    filePath = DependencyService.Get<IEServiceFileSystem>().GetSharedRootFolder() + "/IshaarAttachments/";
                }


                // A negative number means a new request: show the photo and submit buttons and
                // hide the sections that only apply after submission.
                if (vrNumber < 0)//Requesting a new Visit
                {
                    TakePhoto.IsVisible = true;
                    SubmitVisitRequest.IsVisible = true;
                    OpinionGridVisibility(false);
                    ResponceVisibility(false);
                    VisitDateVisibility(false);
                }
                else
                {
                    // Started without being awaited, so the handlers below are wired and the
                    // picker filled while the request is still loading.
                    UpdateView();
                }
                OpinionSwich.Toggled += OpinionSwichToggled;
                SubmitOpinion.Clicked += SubmitOpinionClicked;
                SubmitVisitRequest.Clicked += SubmitVisitRequestClicked;
                VisitTypePicker.PropertyChanged += VisitTypePickerChanged;
                TakePhoto.Clicked += OnButtonClickedTakePhoto;
                foreach (var i in VisitTypes.Keys)
                {
                    VisitTypePicker.Items.Add(i);
                }

                // Starts on the placeholder label, so the user must pick a real type before
                // submitting.
                VisitTypePicker.SelectedIndex = 0;
                // Keeps the requested date from being set in the past.
                RequestedDatePicker.MinimumDate = DateTime.Now;

            }
            catch (Exception) { }
		}

		/// <summary>
		/// Loads the request and turns the form into a read-only view. The detail controls are
		/// filled and disabled, and the editors are swapped for labels. When the server returns
		/// null, the user is alerted and the page is popped.
		/// </summary>
		async Task UpdateView()
        {
            Indicator.IsRunning = true;
            Indicator.IsVisible = true;
            vr = await PrirovoApiHttpClient.PrirovoAPI.GetVisitRequest(vrNumber);

            if (vr == null)
            {
                await DisplayAlert(LanguageResources.MyLanguage.VisitRequestPage_CouldNotGetVRDetails
                	, LanguageResources.MyLanguage.LoginPage_Try_AgainLater, LanguageResources.MyLanguage.OK);
                await Navigation.PopAsync();
                return;
            }

            // The local record is the only source of the attachment names; the server copy is then
            // given those names, and a request missing from the local database shows no images.
            var vrLocal = VisitRequestDatabase.GetVisitRequest(vrNumber);
            // The ticket is read as dynamic JSON. Each note is shown only when it is neither
            // deleted nor private, and it adds three children: a date label, a disabled editor and
            // a separator line.
            if (vr.FreshServiceTicket != null)
            {
                dynamic fresh_data = vr.FreshServiceTicket;

                if (fresh_data.notes != null)
				{
		            NotesLable.IsVisible = true;
		            foreach (var item in fresh_data.notes)
		            {
		                var note = item.note;
		                if (!(bool)note.deleted && !(bool)note.@private)
		                {
		                    NotesGrid.Children.Add(new Label() { Text = ((DateTime)note.created_at).ToString("yyyy/MM/dd HH:mm") });
		                    NotesGrid.Children.Add(new Editor() { Text = (string)note.body, HeightRequest = 100, MinimumHeightRequest = 100, BackgroundColor = Color.FromHex("#efefef"), IsEnabled = false });
		                    NotesGrid.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = Color.Black, HorizontalOptions = LayoutOptions.FillAndExpand });

		                }
		            }
		        }
            }



            vr.ImageNames = vrLocal?.ImageNames;

            // Reverse lookup from server code to label; an unknown code yields null, leaving the
            // type label empty.
            var VisitTypeKey = VisitTypes.Where(t => t.Value == vr.VisitType).Select(t => t.Key).FirstOrDefault();

            VisitNumber.Text = vr.VisitNumber.ToString();
            VisitTypeString.Text = VisitTypeKey;
            VisitTypePicker.IsVisible = false;
            VisitTypeString.IsVisible = true;

            SubjectEntry.Text = vr.Subject;
            SubjectEntry.IsEnabled = false;

            DetailsEditor.Text = vr.RequestDetails;
            DetailsEditor.IsEnabled = false;


            RequestedDateLabel.Text = vr.RequestedDate.ToLocalTime().ToString("yyyy/MM/dd");
            RequestedDateLabel.IsVisible = true;
            RequestedDatePicker.IsVisible = false;

            string[] images = new string[] { };

            // A null or empty name list leaves images empty, so no preview or thumbnails appear.
            if (!String.IsNullOrEmpty(vr.ImageNames))
            {
                images = vr.ImageNames.Split(',');
            }

            if (images.Length > 0)
            {
                ViewImage.Source = filePath + images[0];
            }

            foreach (var file in images)
            {

                var image = new Image
                {
                    Source = filePath + file,
                    Aspect = Aspect.Fill
                };
                // add new column
                int column = ImagesGrid.Children.Count;
                // The new column index equals the child count because each thumbnail sits alone in
                // row 0. For example, with two thumbnails the third goes into column 2 after a
                // third column is added.
                ImagesGrid.ColumnDefinitions.Add(new ColumnDefinition{ Width = new GridLength(100)});
                ImagesGrid.Children.Add(image, column,0);

                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += OnTapGestureRecognizerTapped;
                image.GestureRecognizers.Add(tapGestureRecognizer);


            }
            

            // ToLocalTime treats Unspecified kinds as UTC, so server times are shown converted to
            // the device zone.
            ResponceTimeLable.Text = vr.ResponceDateTime.ToLocalTime().ToString();

            VisitDateLable.Text = vr.VisitDate.ToLocalTime().ToString();
            ClosedMessage.Text = vr.ClosedMessage;

            // Consultant requests carry no requested date, so those rows are hidden.
            if (vr.VisitType == "C")
                RequestedDatePickerVisibility(false);

            // Later stages reveal more sections: Visited also shows the opinion grid, while Closed
            // shows only the closing message. Any stage not listed keeps the visibility the XAML
            // gives it.
            if (vr.Stage == VisitStage.OpinionSubmitted)
            {
                VisitDateVisibility();
                ResponceVisibility();
            }
            else if (vr.Stage == VisitStage.Visited)
            {
                OpinionGridVisibility();
                VisitDateVisibility();
                ResponceVisibility();
            }
            else if (vr.Stage == VisitStage.VisitDetermined)
            {
                VisitDateVisibility();
                ResponceVisibility();
            }
            else if (vr.Stage == VisitStage.Responced)
            {
                ResponceVisibility();
            }
            else if (vr.Stage == VisitStage.Closed)
            {
                VisitRequestClosed();
            }

            Indicator.IsRunning = false;
            Indicator.IsVisible = false;

        }

		/// <summary>
		/// Runs on every picker property change and re-reads the current selection; the consultant
		/// code hides the requested-date rows.
		/// </summary>
		void VisitTypePickerChanged(object o, EventArgs e)
		{
			if (VisitTypes[VisitTypePicker.Items[VisitTypePicker.SelectedIndex]] == "C")
                RequestedDatePickerVisibility(false);
            else
                RequestedDatePickerVisibility();
		}

        void OpinionSwichToggled(object o, EventArgs e)
        {
            // This label text is what SubmitOpinionClicked sends as the opinion rate.
            OpinionLabel.Text = OpinionSwich.IsToggled ? LanguageResources.MyLanguage.VisitRequestPage_Satisfied : LanguageResources.MyLanguage.VisitRequestPage_NotSatisfied;
        }

        void RequestedDatePickerVisibility(bool status = true)
        {
            RequestedDatePickerLabel.IsVisible = status;
            RequestedDatePicker.IsVisible = status;
            RequestedDateLabel.IsVisible = status;
        }

        void ResponceVisibility(bool status = true)
        {
            ResponceTimeTitle.IsVisible = status;
            ResponceTimeLable.IsVisible = status;
        }

        void VisitDateVisibility(bool status = true)
        {
            VisitDateTitle.IsVisible = status;
            VisitDateLable.IsVisible = status;
        }

        void OpinionGridVisibility(bool status = true)
        {
            OpinionGrid.IsVisible = status;
        }

        void VisitRequestClosed(bool status = true)
        {
            ClosedMessageLabel.IsVisible = status;
            ClosedMessage.IsVisible = status;
        }

        /// <summary>
        /// Sends only the number, opinion text and rate label. The button stays hidden after
        /// success, so the opinion cannot be sent twice, and it comes back only on failure for a
        /// retry.
        /// </summary>
        async void SubmitOpinionClicked(object o, EventArgs e)
        {
            var vr = new VisitRequest();

            vr.VisitNumber = vrNumber;
            vr.Opinion = OpinionEditor.Text;
            vr.OpinionRate = OpinionLabel.Text;
			SubmitOpinion.IsVisible = false;
			SubmitOpinionIndicator.IsVisible = true;
			
            var res = await PrirovoApiHttpClient.PrirovoAPI.PostVisitRequestOpinion(vr);
            if (res)
                await DisplayAlert("", LanguageResources.MyLanguage.SentSuccessfully, LanguageResources.MyLanguage.LoginPage_OK);
            else
            {
                await DisplayAlert("", LanguageResources.MyLanguage.LoginPage_Try_Again, LanguageResources.MyLanguage.LoginPage_OK);
                SubmitOpinion.IsVisible = true;
            }
			SubmitOpinionIndicator.IsVisible = false;
        }

        /// <summary>
        /// Validates the type, collects image streams, posts, and on success stores the server's
        /// copy locally. The submit button reappears on every failure path.
        /// </summary>
        async void SubmitVisitRequestClicked(object o, EventArgs e)
        {
			try
			{
				var VisitTypeKey = VisitTypePicker.Items[VisitTypePicker.SelectedIndex];
	            if (VisitTypes[VisitTypeKey] == "Choose")
	            {
	                await DisplayAlert("", LanguageResources.MyLanguage.VisitRequestPage_MustChooseFromList, LanguageResources.MyLanguage.LoginPage_OK);
	                return;
	            }
	            var vr = new VisitRequest()
	            {
	                VisitType = VisitTypes[VisitTypeKey],
	                Subject = SubjectEntry.Text,
	                RequestDetails = DetailsEditor.Text,
	                RequestDate = DateTime.UtcNow,
	                RequestedDate = RequestedDatePicker.Date
	            };

	            SubmitVisitRequest.IsVisible = false;
				SubmitVisitRequestIndicator.IsVisible = true;
				SubmitVisitRequestIndicator.IsRunning = true;

	            // Each tuple holds the fixed text "File", the file name and its open stream; empty
	            // names are skipped.
	            var streams = new List<Tuple<string, string, Stream>>();

	            for(int i = 0; i < images.Count; i++)
	            {
		            if(!String.IsNullOrEmpty(images[i]))
		            {
			            Stream imageStream = DependencyService.Get<IEServiceFileSystem>().GetFileStream(filePath + images[i]);
			            streams.Add(Tuple.Create("File", images[i], imageStream));
		            }
	            }
	            // Drops the time of day, so a date picked at 14:30 becomes midnight of that day
	            // with an Unspecified kind.
	            vr.RequestedDate = new DateTime(vr.RequestedDate.Year, vr.RequestedDate.Month, vr.RequestedDate.Day);
	            var responce = await PrirovoApiHttpClient.PrirovoAPI.PostVisitRequest(vr, streams);

				// A null response and an unsuccessful one both restore the submit button so the
				// user can retry.
				if(responce == null)
				{
					await DisplayAlert("", LanguageResources.MyLanguage.LoginPage_Try_Again
					, LanguageResources.MyLanguage.LoginPage_OK);

					SubmitVisitRequest.IsVisible = true;
					return;
				}
				if(!responce.IsSuccessful)
				{
					await DisplayAlert(responce.Message.Title, responce.Message.Body
					, LanguageResources.MyLanguage.LoginPage_OK);

					SubmitVisitRequest.IsVisible = true;
					return;
				}


				// The attachment names are stored only in this local record, which UpdateView
				// later reads to show the images.
				var v = JsonConvert.DeserializeObject<VisitRequest>(responce.data);
				v.ImageNames = string.Join(",", images);
		        VisitRequestDatabase.Add(v);

				await DisplayAlert(responce.Message.Title, responce.Message.Body
				, LanguageResources.MyLanguage.LoginPage_OK);
			}
			catch(Exception)
			{
				await DisplayAlert("", LanguageResources.MyLanguage.LoginPage_Try_Again
				, LanguageResources.MyLanguage.LoginPage_OK);

				SubmitVisitRequest.IsVisible = true;
			}
			finally
			{
				// Runs on every path, including the early returns, so the indicator never stays
				// spinning.
				SubmitVisitRequestIndicator.IsVisible = false;
	            SubmitVisitRequestIndicator.IsRunning = false;
			}
		}

		/// <summary>
		/// Copies the tapped thumbnail's source into the large preview.
		/// </summary>
		void OnTapGestureRecognizerTapped(object sender, EventArgs args)
		{
		    if (sender == null)
		        return;

		    var img = (Image)sender;

		    ViewImage.Source = img.Source;
		}

		/// <summary>
		/// Takes a photo, saves a resized copy under a timestamp name in the attachments folder,
		/// records the name and adds a thumbnail. Any exception is caught and the photo is dropped.
		/// </summary>
		async void OnButtonClickedTakePhoto(object sender, EventArgs e)
        {
            try
            {
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    return;
                }

                var CameraStatus = await PermissionsChecker.PermissionCheck(Permission.Camera,this);
                var StorageRead = await PermissionsChecker.PermissionCheck(Permission.Storage, this);


                // Both camera and storage permission must be granted; otherwise the handler
                // returns without feedback.
                if (CameraStatus != PermissionStatus.Granted || StorageRead != PermissionStatus.Granted)
                    return;
                mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Sample",
                    Name = "test.jpg",
                });

                if (mediaFile == null)
                    return;

                // The name is taken after the last slash and the extension keeps its dot. A name
                // with no dot makes Substring(-1) throw, which the catch absorbs.
                var name = mediaFile.Path.Substring(mediaFile.Path.LastIndexOf('/') + 1);
                var ext = name.Substring(name.LastIndexOf('.'));
				var newName = DateTime.Now.ToString("yyyyMMdd_HHmmssyyyyyyy") +ext;


                var fileSystem = DependencyService.Get<IEServiceFileSystem>();
                

                // The resized copy in the attachments folder is the file later read by name at
                // submit time, which is why the camera original can be deleted below.
                DependencyService.Get<IImageService>().ResizeImage(mediaFile.Path, filePath + newName, 700, 700);
                images.Add(newName);
                ViewImage.Source = filePath + newName;
                ViewImage.Aspect = Aspect.AspectFit;

                var image = new Image
                {
                    Source = ViewImage.Source,
                    Aspect = Aspect.Fill
                };
                // add new column
                int column = ImagesGrid.Children.Count;
                ImagesGrid.ColumnDefinitions.Add(new ColumnDefinition{ Width = new GridLength(100)});
                ImagesGrid.Children.Add(image, column,0);

                streams.Add(mediaFile);
                fileSystem.DeleteFile(mediaFile.Path);
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += OnTapGestureRecognizerTapped;
                image.GestureRecognizers.Add(tapGestureRecognizer);
            }
            catch (Exception)
            {
            }
		}
	}
}
