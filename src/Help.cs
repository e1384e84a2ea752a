/*
 * Builds a support request page where the user picks a request type, types details and sends them
 * through SharedData. The constructor creates the controls and starts LoadRequestTypes, which
 * fills the picker from the name-to-id map that SharedData returns. The constructor also wires the
 * button to SendRequestData. SendRequestData looks the selected picker name up in that same map to
 * get the numeric id, so the picker items and the RequestTypes keys must stay in step. The
 * controls are placed by proportional positions in an AbsoluteLayout wrapped in a StackLayout.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SELTAVO
{
    public class Help : ContentPage
    {
        /// <summary>
        /// These label and editor fields are static, so each new Help page overwrites them and
        /// every instance refers to the controls of the page built most recently.
        /// </summary>
        static Label lblTitle = null;
        static Label lblRequestType = null;
        static Editor entRequest = null;
        static Label lblMessage = null;
        static Label lblVersion = null;

        private Picker pkrSupportType;
        private Button btnSubmit;
        /// <summary>
        /// Maps each request type name shown in the picker to the id sent with a request.
        /// LoadRequestTypes replaces the whole dictionary, and because it is static all instances
        /// share it.
        /// </summary>
        private static Dictionary<string, int> RequestTypes = new Dictionary<string, int>();

        public Help()
        {
            AbsoluteLayout pnlMain = new AbsoluteLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            lblTitle = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Text = "Support Request"
            };

            lblVersion = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Text = SharedGlobals.Version
            };

            pkrSupportType = new Picker()
            {
                Title = "Click to Select",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 240
            };

            lblRequestType = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Text = "Touch in the box to enter details",
                WidthRequest = 240
            };

            entRequest = new Editor()
            {
                WidthRequest = 240,
                HeightRequest = 200,
                Text = string.Empty,
                Keyboard = Keyboard.Chat,
                BackgroundColor = Color.FromRgb(230, 230, 230)
            };

            lblMessage = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Text = "Select Request Type",
                WidthRequest = 240
            };

            btnSubmit = new Button()
            {
                Text = " Send ",
                BackgroundColor = SharedGlobals.TheameColor,
                WidthRequest = 240,
                TextColor = Color.White,
                BorderWidth = 1
            };

            // The call is not awaited, so the constructor can finish and the page can be shown
            // before the picker has any items. The items appear once the SharedData call
            // completes.
            LoadRequestTypes();

            AbsoluteLayout.SetLayoutFlags(lblTitle, AbsoluteLayoutFlags.PositionProportional);
            // With PositionProportional, an x of 0.5 centres the control. For a 400 wide layout
            // and a 240 wide control, x = (400 - 240) * 0.5 = 80.
            AbsoluteLayout.SetLayoutBounds(lblTitle, new Rectangle(0.5, 0.05, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutFlags(lblMessage, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(lblMessage, new Rectangle(0.5, 0.16, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutFlags(lblRequestType, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(lblRequestType, new Rectangle(0.5, 0.26, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutFlags(pkrSupportType, AbsoluteLayoutFlags.PositionProportional);
            // The picker sits at 0.20, between the message label at 0.16 and the request type
            // label at 0.26, so the vertical order on screen differs from the Children.Add order
            // below.
            AbsoluteLayout.SetLayoutBounds(pkrSupportType, new Rectangle(0.5, 0.20, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutFlags(entRequest, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(entRequest, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutFlags(btnSubmit, AbsoluteLayoutFlags.PositionProportional);
            // A proportional y of 1 puts the button's bottom edge, not its top edge, at the bottom
            // of the layout.
            AbsoluteLayout.SetLayoutBounds(btnSubmit, new Rectangle(0.5, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutFlags(lblVersion, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(lblVersion, new Rectangle(0.5, 0.8, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            // The add order sets only the drawing order; placement on screen comes from the layout
            // bounds set above.
            pnlMain.Children.Add(lblTitle);
            pnlMain.Children.Add(lblMessage);
            pnlMain.Children.Add(lblRequestType);
            pnlMain.Children.Add(pkrSupportType);
            pnlMain.Children.Add(entRequest);
            pnlMain.Children.Add(lblVersion);
            pnlMain.Children.Add(btnSubmit);

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    // Only iOS gets padding, with a 20 unit top inset; Android keeps none.
                    Padding = new Thickness(10, 20, 10, 5);
                    break;
                case Device.Android:
                    break;
            }

            StackLayout stmain = new StackLayout();
            stmain.Children.Add(pnlMain);
            Content = stmain;

            btnSubmit.Clicked += SendRequestData;
        }

        public async void LoadRequestTypes()
        {
            // Items are only appended and never cleared, so calling this again on the same page
            // would list each type twice.
            RequestTypes = await SharedData.AS_GetRequestTypes();

            foreach (KeyValuePair<string, int> keyValuePair in RequestTypes)
            {
                pkrSupportType.Items.Add(keyValuePair.Key);
            }
        }

        private async void SendRequestData(object sender, EventArgs e)
        {
            int id = 0;
            string userID = string.Empty;

            try
            {
                // With nothing selected, SelectedIndex is -1, so Items[-1] throws
                // ArgumentOutOfRangeException and the catch below asks the user to choose a type.
                // A name missing from RequestTypes leaves id at 0.
                RequestTypes.TryGetValue(pkrSupportType.Items[pkrSupportType.SelectedIndex], out id);
                // If the user dictionary has no UserID entry, userID becomes null and is passed on
                // as it is.
                SharedGlobals.UserDic.TryGetValue("UserID", out userID);

                await SharedData.AS_InsertHelpRequest2(userID, id.ToString(), entRequest.Text, "1");

                await DisplayAlert("Send Request", "Your Request has been sent.", "OK");
                // Clearing the text and resetting the picker to -1 means a second tap cannot send
                // anything until a new type is picked.
                entRequest.Text = string.Empty;
                pkrSupportType.SelectedIndex = -1;
            }
            catch (ArgumentOutOfRangeException)
            {
                await DisplayAlert("Send Request", "Please Select a Request Type", "OK");
                return;
            }
            catch
            {
                // Any other exception, such as one from the insert call, lands here. The entered
                // text and the selection are kept, so the user can send again.
                await DisplayAlert("Send Request", "Data Service Currently Not Available.  Please Try again later or contact support", "OK");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
