/*
 * Follows the app from its start through login to the Home tab. Each test begins with Driver.Start
 * or LoginAs, which reset the shared statics and, unless asked to keep it, delete the properties
 * file; the test then reads the page in front and the alerts. The login tests cover refused users,
 * a service gone between start and login, and the remember-me switch carried over a restart
 * through the kept properties file.
 */
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xunit;
using static SELTAVO.Tests.Driver;

namespace SELTAVO.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsHomeRootWithLogonInFront()
        {
            App app = Start();

            // Start builds HomeRoot with five tabs and shows Logon in front of it as a modal page.
            HomeRoot root = Assert.IsType<HomeRoot>(app.MainPage);
            Assert.Equal(new[] { "Home", "SPA", "Part", "MyList", "Help" }, root.Children.Select(tab => tab.Title));
            Assert.IsType<Logon>(Front);
            Assert.Contains("Soldelin", Texts(Front));
        }

        [Fact]
        public void ServiceDownShowsNoNetworkWithItsHelp()
        {
            // With the service down at start, the main page is NoNetwork instead; its image height
            // is the screen width divided by 2.5, so 1281 gives 512.4.
            App app = Start(serviceUp: false, screenWidth: 1281);

            Assert.IsType<NoNetwork>(app.MainPage);
            Assert.Equal(1281 / 2.5, Find<Image>(Front).HeightRequest);
            Tap(Front, "Help");
            Assert.Equal("Connection Help", NextAlert().Title);
        }

        [Fact]
        public void LoginSignsInAndLogsTheAccess()
        {
            LoginAs("dealer", "Spa-2026");

            Assert.True(SharedGlobals.IsLoggedIn);
            Assert.Equal(1, SharedGlobals.Region);
            // UserDic holds the user's details after login, with ID 101 here, the same ID that
            // opens the access log line.
            Assert.True(SharedGlobals.UserDic.TryGetValue("UserID", out string id) && id == "101");
            Assert.Contains("UserAccess2\t101\t", KeptLog);
            // A successful login closes the Logon modal, leaving the tabs in front.
            Assert.Empty(Application.Current.ModalStack);
        }

        [Fact]
        public void RememberMeFillsInTheNextStartAndOffClearsIt()
        {
            Start();
            // Remember-me is turned on before logging in so that the user name is saved to the
            // properties.
            Find<Switch>(Front).IsToggled = true;
            Type(Front, false, "dealer");
            Type(Front, true, "Spa-2026");
            Tap(Front, "Login");
            Until<Home>();

            // keepProperties restarts with the same properties file, so the saved user name fills
            // the Logon entry.
            Start(keepProperties: true);
            Assert.Equal("dealer", Find<Entry>(Front, entry => !entry.IsPassword).Text);
            // the password is not kept on the device
            Assert.Equal("", Find<Entry>(Front, entry => entry.IsPassword).Text);
            Assert.DoesNotContain("Spa-2026", File.ReadAllText(Application.PropertiesFile));
            Switch remember = Find<Switch>(Front);
            Assert.True(remember.IsToggled);
            // Turning the switch off on Logon, without logging in again, is enough to clear the
            // saved name for the next start.
            remember.IsToggled = false;

            Start(keepProperties: true);
            Assert.Equal("", Find<Entry>(Front, entry => !entry.IsPassword).Text);
            Assert.False(Find<Switch>(Front).IsToggled);
        }

        /// <summary>
        /// A wrong password is Not Authenticated, while users with a valid password whom the app
        /// still turns away are Not Authorized.
        /// </summary>
        [Theory]
        [InlineData("dealer", "wrong", "Not Authenticated")]
        [InlineData("locked", "Lock-2026", "Not Authorized")]
        [InlineData("desktop", "Desk-2026", "Not Authorized")]
        [InlineData("othersite", "Site-2026", "Not Authorized")]
        public void LoginRefusedSaysWhy(string user, string password, string message)
        {
            Start();
            Type(Front, false, user);
            Type(Front, true, password);
            Tap(Front, "Login");

            Assert.StartsWith(message, NextAlert().Message);
            Assert.IsType<Logon>(Front);

            // the back button closes Logon, and Home puts it back: a refused user is not logged in
            Front.Navigation.PopModalAsync();
            Assert.IsType<Logon>(Front);
        }

        [Fact]
        public void LoginWithTheServiceGoneSaysSoAndHelpAnswers()
        {
            Start();
            // The service goes down only after the start, so Logon is in front rather than
            // NoNetwork and the failure shows at login.
            Service(up: false);
            Page logon = Front;
            Type(logon, false, "dealer");
            Type(logon, true, "Spa-2026");
            Tap(logon, "Login");
            Assert.Equal("Data Service Issue", NextAlert().Title);

            Tap(logon, "Help");
            Assert.Equal("Logon Help", NextAlert().Title);
        }

        [Fact]
        public void HomeShowsTheMessageAndTheRegionSwitchForBothRegions()
        {
            LoginAs("dealer", "Spa-2026");
            Home home = (Home)Front;

            // The home message is shown as HTML in a WebView.
            Assert.Contains("Welcome To Soldelin", Texts(home));
            Assert.Contains("Dealer News", ((HtmlWebViewSource)Find<WebView>(home).Source).Html);
            Switch region = Find<Switch>(home);
            // A user with both regions sees the switch, on for Domestic, region 1; turning it off
            // gives Export, region 2.
            Assert.True(region.IsVisible && region.IsToggled);
            Assert.Contains("Region = Domestic", Texts(home));

            region.IsToggled = false;
            Assert.Equal(2, SharedGlobals.Region);
            Assert.Contains("Region = Export", Texts(home));
        }

        [Fact]
        public void HomeHidesTheRegionSwitchForOneRegion()
        {
            LoginAs("domestic", "Home-2026");

            Assert.False(Find<Switch>(Front).IsVisible);
            // For a one-region user the switch is hidden, and so is the first label that is not
            // the welcome text.
            Assert.False(Find<Label>(Front, label => !label.Text.StartsWith("Welcome")).IsVisible);
        }
    }
}
