/*
 * Exercises the parts list through the UI. Each test logs in through Driver, fills the MyList tab
 * by searching parts on the Part tab, then taps its buttons and checks the rows, the tab title,
 * the shared item count, the alerts and the outgoing messages. Driver.Start resets the statics and
 * deletes the properties file, so every test begins with an empty list. The support-request test
 * drives the Help tab against the service's log and against a service switched off.
 */
using System.Linq;
using Plugin.Messaging;
using Xamarin.Forms;
using Xunit;
using static SELTAVO.Tests.Driver;

namespace SELTAVO.Tests
{
    public class PartsListTests
    {
        // Logs in and adds parts from the Part tab, a tap of "Add To My Parts List" each.
        static ToolBox ListWith(params string[] numbers)
        {
            // Every call starts a fresh app, so the list built below holds only the numbers passed
            // in.
            LoginAs("dealer", "Spa-2026");
            foreach (string number in numbers)
            {
                Page search = Tab("Part");
                // The Part tab's first Entry is the search box; Search opens a DetailPart page,
                // waited for with Until because it can appear after Tap returns.
                Find<Entry>(search).Text = number;
                Tap(search, "Search");
                Tap(Until<DetailPart>(), "Add To My Parts List");
                // Popping DetailPart puts the search page back in front for the next loop turn.
                Back();
            }
            return (ToolBox)Tab("MyList");
        }

        static ListView List(Page page) => Find<ListView>(page);

        [Fact]
        public void MyListFollowsAdditionsAndRemoveTakesOneOut()
        {
            // Adding 2001 twice gives one row with quantity 2, not two rows; each cell's labels
            // read number, description and quantity in that order.
            ToolBox myList = ListWith("1001", "2001", "2001");
            Assert.Equal(new[] { "1001", "Jet Pump 2HP", "1" }, Texts(Row(List(myList), "1001")));
            Assert.Equal(new[] { "2001", "Directional Jet 3in", "2" }, Texts(Row(List(myList), "2001")));
            Assert.NotNull(Find<Image>(Row(List(myList), "2001")).Source);

            // Remove takes out the whole 2001 row, quantity 2 included, leaving only 1001.
            Row(List(myList), "2001").ContextActions.Single(action => action.Text == "Remove").Activate();

            Assert.Equal(new[] { "1001" }, List(myList).Cells.Select(cell => Texts(cell)[0]));
            // ActualItemCount counts rows, and the tab title carries that count in brackets; the
            // list stored in Properties must be the very same object as the shared list.
            Assert.Equal(1, SharedGlobals.ActualItemCount);
            Assert.Equal("MyList (1)", myList.Title);
            Assert.Same(SharedGlobals.MyToolBox, Application.Current.Properties["MyToolBox"]);

            // The list's refresh handling must end the refresh before BeginRefresh returns, so
            // IsRefreshing already reads false.
            List(myList).BeginRefresh();
            Assert.False(List(myList).IsRefreshing);
        }

        [Fact]
        public void ClearAsksFirst()
        {
            ToolBox myList = ListWith("1001");

            // Start set Page.Answer to decline every alert, so this Clear is refused: the question
            // and the reply to No follow, and the row stays.
            Tap(myList, "Clear");
            Assert.Equal("Would you like to clear the current list?", NextAlert().Message);
            Assert.Equal("Ok, Glad I aksed", NextAlert().Message);
            Assert.Single(List(myList).Cells);

            // Answering Yes, matched by the accept button's text, empties the list; NextAlert
            // drops the question, then the confirmation is read.
            Page.Answer = alert => alert.Accept == "Yes";
            Tap(myList, "Clear");
            NextAlert();
            Assert.Equal("List Cleared", NextAlert().Message);
            Assert.Empty(List(myList).Cells);
            Assert.Equal(0, SharedGlobals.ActualItemCount);
            // With no items left the title loses its bracketed count.
            Assert.Equal("MyList", myList.Title);
        }

        [Fact]
        public void ListGoesByEmailAndSms()
        {
            // Two adds of 4001 give quantity 2, which each message body must carry.
            ToolBox myList = ListWith("4001", "4001");

            // The outbox keeps sending order, so the SMS is sent[0] and the email sent[1].
            Tap(myList, "SMS List");
            Tap(myList, "Email List");
            Message[] sent = CrossMessaging.Current.Outbox.ToArray();
            Assert.StartsWith("My Parts List from Soldelin Mobile", sent[0].Body);
            Assert.Equal("My Parts List From Soldelin Mobile", sent[1].Subject);
            Assert.All(sent, message => Assert.Contains("ItemNumber:4001 \n Desc:Filter Cartridge 50 \n QTY:2", message.Body));

            // When email can't be sent, the app shows an alert and adds nothing to the outbox, so
            // the count stays at two.
            CrossMessaging.Current.EmailMessenger.CanSendEmail = false;
            Tap(myList, "Email List");
            Assert.Contains("valid Email Configuration", NextAlert().Message);
            Assert.Equal(2, CrossMessaging.Current.Outbox.Count);
        }

        [Fact]
        public void SupportRequestIsSentWithItsType()
        {
            LoginAs("dealer", "Spa-2026");
            Page help = Tab("Help");
            Picker types = Find<Picker>(help);
            // The request types arrive after the tab appears, so the test waits until the last one
            // is loaded.
            Until(() => types.Items.Contains("Account Access") ? types : null);
            Assert.Equal(new[] { "App Issue", "Parts Question", "Account Access" }, types.Items);

            // Sending with no type picked is refused with an alert.
            Tap(help, "Send");
            Assert.Equal("Please Select a Request Type", NextAlert().Message);

            Pick(types, "Parts Question");
            Find<Editor>(help).Text = "Need a seal kit for 1001";
            Tap(help, "Send");
            Assert.Equal("Your Request has been sent.", NextAlert().Message);
            // The service logs the call name, then user ID 101, 2 for the picked type, the text
            // and a trailing 1, tab-separated.
            Assert.Contains("InsertHelpRequest2\t101\t2\tNeed a seal kit for 1001\t1", KeptLog);
            // After a successful send the picker and editor are reset; the picker's reset is
            // waited for because it can come after the alert.
            Until(() => types.SelectedIndex == -1 ? types : null);
            Assert.Equal("", Find<Editor>(help).Text);

            Pick(types, "App Issue");
            Find<Editor>(help).Text = "Scan button does nothing";
            // With the service down the send fails with an alert and the typed text stays in the
            // editor for another try.
            Service(up: false);
            Tap(help, "Send");
            Assert.StartsWith("Data Service Currently Not Available", NextAlert().Message);
            Assert.Equal("Scan button does nothing", Find<Editor>(help).Text);
        }
    }
}
