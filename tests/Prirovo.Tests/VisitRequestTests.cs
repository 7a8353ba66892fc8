/*
 * Tests the visit request page against the server: creating a request with a type, subject and
 * camera photo, showing an existing request's details, notes and stage, and sending an opinion
 * once the request was visited. Request creates a request through the API, stores it locally and
 * posts staff updates, so the page has notes of each kind to filter. Open pushes the page for a
 * number and waits until it raises an alert or stops its loading indicator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.StandIn;
using Newtonsoft.Json;
using Prirovo.LanguageResources;
using Prirovo.LocalDatabase;
using Prirovo.Models;
using Prirovo.PrirovoApiHttpClient;
using Prirovo.Views;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace Prirovo.Tests
{
    public class VisitRequestTests : TestPhone
    {
        static void Tap(string name) => Ui(() => Named<Button>(name).SendClicked());

        static void Open(int number)
        {
            Ui(() => Application.Current.MainPage.Navigation.PushAsync(new VisitRequestPage(number)));
            // Loading ends either with an alert or with the indicator stopped, so both end the
            // wait.
            WaitFor(() => Phone.Alert != null || !Named<ActivityIndicator>("Indicator").IsRunning);
        }

        /// <summary>
        /// A request made through the app's API and stored locally with two photo names, then
        /// moved to the stage by the staff with a public, a private and a deleted note.
        /// </summary>
        static async Task<int> Request(string stage)
        {
            // An empty list sends the request without attachments; the answer's data holds the
            // created request as JSON.
            var answer = await PrirovoAPI.PostVisitRequest(new VisitRequest { VisitType = "F", Subject = "Leak", RequestDetails = "Kitchen" }, new List<Tuple<string, string, Stream>>());
            var vr = JsonConvert.DeserializeObject<VisitRequest>(answer.data);
            // Photo names are set only on the local copy, so the page's two image cells come from
            // local storage, as the later assertions check.
            vr.ImageNames = "a.jpg,b.jpg";
            VisitRequestDatabase.Add(vr);
            var path = "/staff/VisitRequests/" + vr.VisitNumber;
            // The first update sets the stage and visit date with a visible note; the next two add
            // a private and a deleted note, which the page must hide.
            await Server(path, new { Stage = stage, VisitDate = DateTime.UtcNow, Note = new { body = "shown" } });
            await Server(path, new { Note = new { body = "private", @private = true } });
            await Server(path, new { Note = new { body = "deleted", deleted = true } });
            return vr.VisitNumber;
        }

        [Fact]
        public async Task ANewRequestIsSentWithItsPhotoAndStored()
        {
            await SignIn("966500000002");
            Launch();
            var tabs = (TabbedPage)CurrentPage;
            // Index 1 is the visits tab, after chats.
            var visits = Ui(() => tabs.Children[1]);
            Ui(() => tabs.CurrentPage = visits);
            Ui(() => visits.FindByName<Button>("PaidVisit").SendClicked());
            Assert.IsType<VisitRequestPage>(CurrentPage);

            Tap("SubmitVisitRequest");
            Assert.Equal(MyLanguage.VisitRequestPage_MustChooseFromList, Answer());

            // Choosing a type alone still fails, now on the missing subject.
            Ui(() => Named<Picker>("VisitTypePicker").SelectedIndex = 2);
            Tap("SubmitVisitRequest");
            Assert.Contains("subject", Answer(), StringComparison.OrdinalIgnoreCase);

            Ui(() => Named<Entry>("SubjectEntry").Text = "Broken door");
            Tap("TakePhoto");
            WaitFor(() => Ui(() => Named<Grid>("ImagesGrid").Children.Count) == 1);
            // Single fails unless exactly one file is there, which holds on fresh storage.
            var photo = Directory.GetFiles(Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Ishaar", "Attachments")).Single();
            // The camera picture must be saved scaled to 700 by 525.
            Assert.Equal(new SKSizeI(700, 525), SKBitmapInfo(photo));

            Tap("SubmitVisitRequest");
            // The visit number is taken from the digits in the success alert.
            var number = int.Parse(new string(Answer().Where(char.IsDigit).ToArray()));
            var stored = VisitRequestDatabase.GetVisitRequest(number);
            Assert.Equal("Broken door", stored.Subject);
            Assert.Equal(Path.GetFileName(photo), stored.ImageNames);
        }

        static SKSizeI SKBitmapInfo(string path)
        {
            using (var codec = SKCodec.Create(path))
                return codec.Info.Size;
        }

        [Fact]
        public async Task AnExistingRequestShowsItsDetailsNotesImagesAndStage()
        {
            await SignIn("966500000002");
            var number = await Request(VisitStage.Visited);
            Launch();
            Open(number);

            Assert.Equal(number.ToString(), Named<Label>("VisitNumber").Text);
            Assert.Equal("Leak", Named<Entry>("SubjectEntry").Text);
            Assert.Equal(MyLanguage.VisitRequestPage_FreeVisit, Named<Label>("VisitTypeString").Text);
            Assert.Equal(2, Ui(() => Named<Grid>("ImagesGrid").Children.Count));
            Assert.Equal(new[] { "shown" }, Ui(() => Named<StackLayout>("NotesGrid").Children.OfType<Editor>().Select(e => e.Text).ToArray()));
            Assert.True(Named<StackLayout>("OpinionGrid").IsVisible);
            Assert.True(Named<Label>("VisitDateLable").IsVisible);
            Assert.False(Named<Label>("ClosedMessage").IsVisible);

            // An unknown number raises the retry alert and its page is left, so the earlier
            // request's page is current again.
            Open(99999);
            Assert.Equal(MyLanguage.LoginPage_Try_AgainLater, Answer());
            Assert.IsType<VisitRequestPage>(CurrentPage);
            Assert.Equal(number.ToString(), Named<Label>("VisitNumber").Text);

            // A request on the server but not stored locally still loads, with no image cells
            // since only local copies carry photo names.
            var answer = await PrirovoAPI.PostVisitRequest(new VisitRequest { VisitType = "F", Subject = "Not stored here" }, new List<Tuple<string, string, Stream>>());
            Open(JsonConvert.DeserializeObject<VisitRequest>(answer.data).VisitNumber);
            Assert.Equal("Not stored here", Named<Entry>("SubjectEntry").Text);
            Assert.Empty(Ui(() => Named<Grid>("ImagesGrid").Children));
        }

        [Fact]
        public async Task TheOpinionIsSentOnceTheRequestWasVisited()
        {
            await SignIn("966500000002");
            var number = await Request(VisitStage.Visited);
            Launch();
            Open(number);

            Ui(() => Named<Editor>("OpinionEditor").Text = "Quick and clean");
            Ui(() => Named<Switch>("OpinionSwich").IsToggled = true);
            Tap("SubmitOpinion");
            Assert.Equal(MyLanguage.SentSuccessfully, Answer());
            // After a successful send the submit button hides.
            Assert.False(Named<Button>("SubmitOpinion").IsVisible);

            // Tapping the hidden button sends again; the server refuses and the button returns.
            Tap("SubmitOpinion");
            Assert.Equal(MyLanguage.LoginPage_Try_Again, Answer());
            Assert.True(Named<Button>("SubmitOpinion").IsVisible);
        }
    }
}
