/*
 * Shows a welcome line, an HTML message fetched for the current site, and a switch with a label
 * for choosing between two regions. The constructor loads the HTML synchronously through
 * GetMessageData before it builds the layout. Toggling the switch while logged in writes region 1
 * or 2 to SharedGlobals.Region and calls SetState. SetState shows the region controls and syncs
 * their text and switch position, but only for users whose AllowedRegions value is "3".
 * OnAppearing hides both controls each time the page appears and lets SetState reveal them again.
 */
using System;
using System.Data;
using Xamarin.Forms;

namespace SELTAVO
{
    public class Home : BaseContentPage
    {
        /// <summary>
        /// Static, so the last region text survives into later Home instances and becomes the
        /// label's initial text.
        /// </summary>
        private static string RegionMessage = string.Empty;
        private static Label lblRegion = null;
        private Switch swRegion;

        public Home()
        {
            Title = "Home";

            // GetMessageData runs synchronously and sits outside the try block below, so any
            // exception it throws leaves the constructor.
            string html = GetMessageData();

            WebView wvw = new WebView();
            HtmlWebViewSource webViewSource = new HtmlWebViewSource();

            try
            {
                webViewSource.Html = html;
                wvw.Source = webViewSource;
                wvw.WidthRequest = 300;
                wvw.HeightRequest = 400;
            }
            catch
            {
                webViewSource.Html = "<html><body></body></html>";
            }

            Label lblWelcomeMessage = new Label()
            {
                Text = "Welcome To " + SharedGlobals.ProductName,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center
            };

            AbsoluteLayout pnlMain = new AbsoluteLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            swRegion = new Switch()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            lblRegion = new Label()
            {
                Text = RegionMessage
            };

            swRegion.Toggled += swRegion_Toggled;

            AbsoluteLayout.SetLayoutFlags(lblWelcomeMessage, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutFlags(swRegion, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutFlags(lblRegion, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutFlags(wvw, AbsoluteLayoutFlags.PositionProportional);

            AbsoluteLayout.SetLayoutBounds(lblWelcomeMessage, new Rectangle(0.5, 0.05, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            // The switch at x 0.2 and the label at x 0.7 share y 0.2, so they sit side by side on
            // one row.
            AbsoluteLayout.SetLayoutBounds(swRegion, new Rectangle(0.2, 0.2, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(lblRegion, new Rectangle(0.7, 0.2, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            // The WebView sits low on the page at y 0.8, using the 300 by 400 size requested
            // above.
            AbsoluteLayout.SetLayoutBounds(wvw, new Rectangle(0.5, 0.8, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            pnlMain.Children.Add(lblWelcomeMessage);
            pnlMain.Children.Add(swRegion);
            pnlMain.Children.Add(lblRegion);
            pnlMain.Children.Add(wvw);

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    Padding = new Thickness(10, 20, 10, 5);
                    break;
                case Device.Android:
                    break;
            }

            StackLayout stmain = new StackLayout();
            stmain.Children.Add(pnlMain);
            Content = stmain;
        }

        public string GetMessageData()
        {
            string html = string.Empty;
            DataTable dataTable = new DataTable();
            dataTable = SharedData.GetHomeMessage(SharedGlobals.Site);
            // Takes the first column of the first row. An empty table makes Rows[0] throw, and a
            // DBNull cell becomes an empty string.
            html = dataTable.Rows[0].ItemArray[0].ToString();

            return html;
        }

        public void swRegion_Toggled(Object sender, ToggledEventArgs e)
        {
            // While no user is logged in, toggling changes nothing in SharedGlobals.
            if (SharedGlobals.IsLoggedIn)
            {
                if (e.Value)
                {
                    // On means region 1 and off means region 2. SetState then sets IsToggled to
                    // the value it already has, so Toggled does not fire again.
                    SharedGlobals.Region = 1;
                    SetState();
                }
                else
                {
                    SharedGlobals.Region = 2;
                    SetState();
                }
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// This method gets show that states to show and changes that value in the toggle and label.
        /// </summary>
        public void SetState()
        {
            string allowedRegions = string.Empty;
            // If the key is missing, allowedRegions becomes null, the check below fails and the
            // controls stay as they are.
            SharedGlobals.UserDic.TryGetValue("AllowedRegions", out allowedRegions);

            // Allowed Regions 1 and 2 = 3
            if (allowedRegions == "3")
            {
                // Set the Value of the visabllity for the Region this user has access to login to.
                lblRegion.IsVisible = true;
                swRegion.IsVisible = true;
                // A Region other than 1 or 2 shows the controls but leaves the label text and the
                // switch position unchanged.
                switch (SharedGlobals.Region)
                {
                    case 1:
                        RegionMessage = string.Format("Region = {0}", "Domestic");
                        lblRegion.Text = RegionMessage;
                        swRegion.IsToggled = true;
                        break;

                    case 2:
                        RegionMessage = string.Format("Region = {0}", "Export");
                        lblRegion.Text = RegionMessage;
                        swRegion.IsToggled = false;
                        break;
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Both controls are hidden on every appearance, so ones shown earlier stay hidden
            // unless the user is logged in and SetState shows them again.
            lblRegion.IsVisible = false;
            swRegion.IsVisible = false;
            if (SharedGlobals.IsLoggedIn)
            {
                SetState();
            }
        }
    }
}
