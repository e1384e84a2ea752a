/*
 * Three Xamarin.Forms pages that share state through static SharedGlobals members and the
 * persisted Application.Current.Properties dictionary. The sign-in page restores remembered values
 * from Properties. It authenticates through SharedGlobals and SharedData, checks the returned
 * account row, writes an access log entry and copies the row into shared state before popping
 * itself off the modal stack. Both the "Remember Me?" switch and a successful sign-in write the
 * "UserID" and "UserPWD" keys back to Properties. The second page shows a connectivity message
 * with an image sized in tiers by SharedGlobals.sW, and the third shows a supplied image under a
 * make, model and year title inside a PinchToZoomContainer.
 */
using System;
using Xamarin.Forms;
using SELTAVO;
using System.Data;
using ZXing.Net.Mobile.Forms;
using System.Diagnostics;
using Plugin.Messaging;
using ZXing;
using System.Net;


namespace SELTAVO
{
/// <summary>
/// Sign-in page; on success it calls Navigation.PopModalAsync, so it has to be on the modal stack
/// when the Login button is used.
/// </summary>
public class Logon : ContentPage
    {
        Label lblUserName;
        Label lblPassword;
        Label lblSaveUser;
        Entry txtUserName;
        Entry txtPassword;
        Button btnLogon;
        Button btnHelp;
        /// <summary>
        /// Spinner whose visibility follows the page's IsBusy through the binding set in the
        /// constructor.
        /// </summary>
        ActivityIndicator AI;

        public Logon()
        {
             // Each persisted key is optional, and a missing key leaves the SharedGlobals value
             // unchanged; a stored "SaveUser" value has to be a bool or the cast throws.
             if (Application.Current.Properties.ContainsKey("SaveUser"))
                {
                    SharedGlobals.SaveUserName = (bool)Application.Current.Properties["SaveUser"];
                }
                if (Application.Current.Properties.ContainsKey("UserID"))
                {
                    SharedGlobals.UserID = Application.Current.Properties["UserID"] as string;
                }
                if (Application.Current.Properties.ContainsKey("UserPWD"))
                {
                    SharedGlobals.UserPWD = Application.Current.Properties["UserPWD"] as string;
                }
            // BindingContext is the page itself, so the "IsBusy" binding resolves against
            // ContentPage.IsBusy; IsRunning stays true, so visibility alone decides whether the
            // spinner shows.
            AI = new ActivityIndicator
            {
                IsRunning = true,
                IsEnabled = true,
                BindingContext = this
            };
                 AI.SetBinding(ActivityIndicator.IsVisibleProperty, "IsBusy");

            Label Title = new Label
            {
                Text = SharedGlobals.ProductName,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
            };

            Xamarin.Forms.Switch switcher = new Xamarin.Forms.Switch
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The handler is attached before IsToggled is assigned further down, so that
            // assignment can already raise it.
            switcher.Toggled += new EventHandler<ToggledEventArgs>(switcher_Toggled);
            AbsoluteLayout LogonLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

        lblUserName = new Label()
        {
            Text = "User Name",
        };
        lblPassword = new Label()
        {
            Text = "Password"
        };

        lblSaveUser = new Label()
        {
            Text = "Remember Me?"
        };
            // Prefilled from the restored UserID, which may be null or empty.
            txtUserName = new Entry
            {
                WidthRequest = 290,
                Text = SharedGlobals.UserID,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            // Prefilled from the restored UserPWD; sign-in stores this key as empty, so after a
            // remembered sign-in the box starts blank.
            txtPassword = new Entry
            {
                WidthRequest = 290,
                IsPassword = true,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = SharedGlobals.UserPWD,
            };

            btnLogon = new Button
            {
                Text = "Login",
                BackgroundColor = SharedGlobals.TheameColor,
                WidthRequest = 290,
                TextColor = Color.White,
                BorderWidth = 1
            };

            btnHelp = new Button
            {
                Text = "Help",
                WidthRequest = 290,
                TextColor = SharedGlobals.TheameColor,
                BorderWidth = 0
            };

            btnLogon.Clicked += new EventHandler(LogonAction);
        btnHelp.Clicked += delegate
        {
            DisplayAlert("Logon Help", string.Format("Please Contact {0} \n provide your Dealer Number, UserID and a brief description of the issue.", SharedGlobals.HelpEmail), "Ok");
        };

        #region LayoutFlaginDefinitions
        //Set the AbsoluteLayout
        //proportional X,Y
        AbsoluteLayout.SetLayoutFlags(AI, AbsoluteLayoutFlags.PositionProportional);
        // PositionProportional makes X and Y fractions of the layout's size (0 to 1) while width
        // and height stay absolute, here AutoSize.
        AbsoluteLayout.SetLayoutFlags(btnHelp, AbsoluteLayoutFlags.PositionProportional);
        AbsoluteLayout.SetLayoutFlags(switcher, AbsoluteLayoutFlags.PositionProportional);
        AbsoluteLayout.SetLayoutFlags(Title, AbsoluteLayoutFlags.PositionProportional);
        AbsoluteLayout.SetLayoutFlags(lblUserName, AbsoluteLayoutFlags.PositionProportional);
        AbsoluteLayout.SetLayoutFlags(lblPassword, AbsoluteLayoutFlags.PositionProportional);
        AbsoluteLayout.SetLayoutFlags(txtUserName, AbsoluteLayoutFlags.PositionProportional);
        AbsoluteLayout.SetLayoutFlags(lblSaveUser, AbsoluteLayoutFlags.PositionProportional);
        AbsoluteLayout.SetLayoutFlags(txtPassword, AbsoluteLayoutFlags.PositionProportional);
        AbsoluteLayout.SetLayoutFlags(btnLogon, AbsoluteLayoutFlags.PositionProportional);

        //proportional x and y
        AbsoluteLayout.SetLayoutBounds(Title, new Rectangle(.5, .05, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
        // X of 0 pins the label to the left edge, while X of 0.5 on the entries centres them.
        AbsoluteLayout.SetLayoutBounds(lblUserName, new Rectangle(0, .2, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
        AbsoluteLayout.SetLayoutBounds(txtUserName, new Rectangle(0.5, .25, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
        AbsoluteLayout.SetLayoutBounds(lblPassword, new Rectangle(0, .35, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
        AbsoluteLayout.SetLayoutBounds(txtPassword, new Rectangle(0.5, .41, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
        AbsoluteLayout.SetLayoutBounds(lblSaveUser, new Rectangle(.5, .48, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
        AbsoluteLayout.SetLayoutBounds(switcher, new Rectangle(.5, .54, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));        
        AbsoluteLayout.SetLayoutBounds(btnHelp, new Rectangle(.5, .64, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
        AbsoluteLayout.SetLayoutBounds(AI, new Rectangle(.5, .69, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
        // Y of 1 puts the Login button against the bottom edge of the layout, below the spinner at
        // 0.69.
        AbsoluteLayout.SetLayoutBounds(btnLogon, new Rectangle(.5, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
        #endregion


        // The switch defaults to off, so only a true value changes it and raises switcher_Toggled,
        // which writes "SaveUser" back as true and saves Properties again.
        switcher.IsToggled = SharedGlobals.SaveUserName;


        LogonLayout.Children.Add(Title);
        LogonLayout.Children.Add(lblUserName);
        LogonLayout.Children.Add(txtUserName);
        LogonLayout.Children.Add(lblPassword);
        LogonLayout.Children.Add(txtPassword);
        LogonLayout.Children.Add(lblSaveUser);
        LogonLayout.Children.Add(switcher);
        LogonLayout.Children.Add(btnHelp);
        LogonLayout.Children.Add(btnLogon);
        LogonLayout.Children.Add(AI);
        // iOS gets 20 units of top padding and 10 on the sides; Android keeps the default padding.
        switch (Device.RuntimePlatform)
        {
            case Device.iOS:
                Padding = new Thickness(10, 20, 10, 5);
                break;
            case Device.Android:
                break;
        }

        // The AbsoluteLayout is wrapped in a StackLayout, and its FillAndExpand vertical option
        // lets it take the page height so proportional Y values span the screen.
        StackLayout sl = new StackLayout();
        sl.Children.Add(LogonLayout);

        Content = sl;
    }

        /// <summary>
        /// Keeps the in-memory flag and the persisted "SaveUser" key in step with the switch;
        /// turning it off also blanks the stored UserID and UserPWD.
        /// </summary>
        void switcher_Toggled(object sender, ToggledEventArgs e)
        {
            SharedGlobals.SaveUserName = e.Value;
            Application.Current.Properties["SaveUser"] = e.Value;

            //if user unchecks
            //removed saved properties
            if (!e.Value)
            {
                Application.Current.Properties["UserID"] = string.Empty;
                Application.Current.Properties["UserPWD"] = string.Empty;
            }
            // Not awaited, so the handler returns before the save finishes.
            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Runs the sign-in chain: service health, null check, credential check, account lookup and
        /// flag check, then the access log, shared state and persisted values, and finally the pop.
        /// Every failing stage shows its own alert and clears IsBusy.
        /// </summary>
        private async void LogonAction(object sender, EventArgs e)
        {
            try
            {
                // Checked before anything else; a false result skips to the "Data Service Issue"
                // alert.
                if (SharedData.ServiceHealth())
                {
                    // Only null is rejected here; empty strings still reach the authentication
                    // call.
                    if (txtPassword.Text != null && txtUserName.Text != null)
                    {
                        IsBusy = true;
                        // Only a result of 1 counts as success; any other value leads to the "Not
                        // Authenticated" alert.
                        int Results = await SharedGlobals.AS_Authenticate(txtUserName.Text, txtPassword.Text);
                        IsBusy = false;
                        if (Results == 1)
                        {
                            IsBusy = true;
                            // Later steps read only Rows[0], so a table with no rows throws, and
                            // the catch turns that into the "Data Service Issue" alert.
                            SharedGlobals.dtUserData = await SharedData.AS_GetUserDetail(txtUserName.Text);
                            IsBusy = false;

                            // Three checks must all pass: Locked is not "1", MobileAccess is "1",
                            // and the "site" bitmask contains every bit of SharedGlobals.Site. For
                            // example, site 6 (binary 110) with Site 2 gives 6 & 2 = 2 and passes,
                            // while Site 1 gives 0 and fails; a non-numeric site throws into the
                            // catch.
                            if (SharedGlobals.dtUserData.Rows[0]["Locked"].ToString() != "1" &&
                                SharedGlobals.dtUserData.Rows[0]["MobileAccess"].ToString() == "1" &&
                                (Convert.ToInt32(SharedGlobals.dtUserData.Rows[0]["site"].ToString()) & SharedGlobals.Site) == SharedGlobals.Site)
                            {
                                SharedGlobals.IsLoggedIn = true;
                                IsBusy = true;
                                DateTime LogonDateTime = DateTime.Now;
                                // The parts are joined unpadded as month-day-year
                                // hour:minute:second with a 24-hour hour, so 09:05:02 becomes
                                // 9:5:2.
                                string DateTimeLogon = string.Format("{0}-{1}-{2} {3}:{4}:{5}", LogonDateTime.Month.ToString(), LogonDateTime.Day.ToString(), LogonDateTime.Year.ToString(), LogonDateTime.Hour.ToString(), LogonDateTime.Minute.ToString(), LogonDateTime.Second.ToString());
                                // Sends the user's ID from the row, the formatted time and the
                                // device model, OS version and platform from the DeviceInfo
                                // plugin.
                                await SharedData.AS_UpdateAccessLog2(SharedGlobals.dtUserData.Rows[0]["UserID"].ToString(),
                                                DateTimeLogon,
                                                Plugin.DeviceInfo.CrossDeviceInfo.Current.Model,
                                                Plugin.DeviceInfo.CrossDeviceInfo.Current.Version,
                                                Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform.ToString());
                                IsBusy = false;

                                
                                // DefaultRegion must parse as an int, or the catch shows the
                                // service alert.
                                SharedGlobals.Region = Convert.ToInt32(SharedGlobals.dtUserData.Rows[0]["DefaultRegion"].ToString());
                            // Copies every column of the first row into SharedGlobals.UserDic as
                            // strings, keyed by column name.
                            foreach (DataColumn Col in SharedGlobals.dtUserData.Columns)
                            {
                                SharedGlobals.UserDic.Add(Col.ColumnName, SharedGlobals.dtUserData.Rows[0][Col.ColumnName].ToString());
                            }

                            // Remembering keeps only the typed user name; UserPWD is written empty
                            // in both branches, so a password is not persisted by sign-in.
                            if (SharedGlobals.SaveUserName)
                            {
                                Application.Current.Properties["UserID"] = txtUserName.Text;
                                Application.Current.Properties["UserPWD"] = string.Empty;

                                await Application.Current.SavePropertiesAsync();
                            }
                            else
                            {
                                Application.Current.Properties["UserID"] = string.Empty;
                                Application.Current.Properties["UserPWD"] = string.Empty;

                                await Application.Current.SavePropertiesAsync();
                            }
                            // Returns to the page underneath once the persisted values have been
                            // saved.
                            await Navigation.PopModalAsync();
                        }
                        else
                        {
                            // Reached when the account row fails the Locked, MobileAccess or site
                            // check.
                            IsBusy = false;
                            await this.DisplayAlert("Authorization", "Not Authorized, please Contact Support", "OK");
                        }
                    }
                    else
                    {
                        IsBusy = false;
                        await this.DisplayAlert("Authentication", "Not Authenticated, please check your input and try again", "OK");
                    }
                }
                    else
                    {
                        IsBusy = false;
                        await this.DisplayAlert("Authentication", "Please Enter a Valid UserID and Password", "OK");
                    }
                }
                else
                {
                    IsBusy = false;
                    await this.DisplayAlert("Data Service Issue", "Data Service Currently Not Available.  Please Try again later or contact support", "OK");
                }
            }
            catch
            {
                // Any exception from the service calls, row access or number parsing ends here and
                // shows the same message as an unhealthy service.
                IsBusy = false;
                await this.DisplayAlert("Data Service Issue", "Data Service Currently Not Available.  Please Try again later or contact support", "OK");
            }
        }

        /// <summary>
        /// Shows the same help alert as the anonymous handler on btnHelp.
        /// </summary>
        private void ShowLogonHelp(object sender, EventArgs e) {
			DisplayAlert("Logon Help", string.Format("Please Contact {0} \n provide your Dealer Number, UserID and a brief description of the issue.", SharedGlobals.HelpEmail), "Ok");
		}
}


    /// <summary>
    /// Page that tells the user to check the connection and offers a help alert with
    /// SharedGlobals.HelpEmail.
    /// </summary>
    public class NoNetwork : ContentPage
    {
        /// <summary>
        /// Field initializer, so the label exists before the constructor body runs.
        /// </summary>
        Label lblMessage = new Label
        {
            Text = "Please Check Your Internet Connection",
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
        };
        Image imgNoConnection;
        Button btnHelp;

        public NoNetwork()
        {
            Label Title = new Label
            {
                Text = string.Format("{0} Connectivity Issues", SharedGlobals.ProductName),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            btnHelp = new Button
            {
                Text = "Help",
                BorderWidth = 0
            };

            AbsoluteLayout NoNetworkLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // HeightRequest starts from sW and WidthRequest from sH, and the tiers below scale
            // both by the same divisor.
            imgNoConnection = new Image{Source = "TLV_IMG_NoNetwork.png",HeightRequest=SharedGlobals.sW,WidthRequest=SharedGlobals.sH,Aspect=Aspect.AspectFit};

            // The tiers go by sW: up to 1000 keeps full size, up to 1280 divides by 1.5, up to
            // 2000 by 2.5, and above that by 3.5. For example, sW 1920 falls in the third tier, so
            // HeightRequest becomes 1920 / 2.5 = 768.
            if (SharedGlobals.sW <= 1000)
            {
                imgNoConnection.HeightRequest = SharedGlobals.sW;
                imgNoConnection.WidthRequest = SharedGlobals.sH;
            }
            else if (SharedGlobals.sW > 1000 && SharedGlobals.sW <= 1280)
            {
                imgNoConnection.HeightRequest = SharedGlobals.sW / 1.5;
                imgNoConnection.WidthRequest = SharedGlobals.sH / 1.5;
            }
            else if (SharedGlobals.sW > 1280 && SharedGlobals.sW <= 2000)
            {
                imgNoConnection.HeightRequest = SharedGlobals.sW / 2.5;
                imgNoConnection.WidthRequest = SharedGlobals.sH / 2.5;
            }
            else if (SharedGlobals.sW > 2000)
            {
                imgNoConnection.HeightRequest = SharedGlobals.sW / 3.5;
                imgNoConnection.WidthRequest = SharedGlobals.sH / 3.5;
            }

            #region LayoutFlaginDefinitions
            //Set the AbsoluteLayout
            //proportional X,Y
            AbsoluteLayout.SetLayoutFlags(lblMessage, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutFlags(imgNoConnection, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutFlags(btnHelp, AbsoluteLayoutFlags.PositionProportional);


            //proportional x and y
            AbsoluteLayout.SetLayoutBounds(lblMessage, new Rectangle(.5, .05, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            // Y of 1 places Help at the bottom edge, with the image above it at 0.8 and the
            // message near the top at 0.05.
            AbsoluteLayout.SetLayoutBounds(btnHelp, new Rectangle(.5, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutBounds(imgNoConnection, new Rectangle(.5, .8, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            #endregion
            btnHelp.Clicked += delegate
            {
                DisplayAlert("Connection Help", string.Format("Please Contact {0} \n provide your Dealer Number, UserID and a brief description of the issue.", SharedGlobals.HelpEmail), "Ok");
            };
            switch (Device.RuntimePlatform) {
                case Device.iOS:
                    Padding = new Thickness (10, 20, 10, 5);
                    break;
                case Device.Android:
                    break;
            }               
            NoNetworkLayout.Children.Add(lblMessage);
            NoNetworkLayout.Children.Add(btnHelp);
            NoNetworkLayout.Children.Add(imgNoConnection);
			// Title sits in the StackLayout above the AbsoluteLayout, so proportional positions
			// apply only to the message, image and button.
			StackLayout sl = new StackLayout();
			sl.Children.Add(Title);
			sl.Children.Add(NoNetworkLayout);
            Content = sl;
        }

        private void ShowConnectionHelp(object sender, EventArgs e) {
			DisplayAlert("Connection Help", string.Format("Please Contact {0} \n provide your Dealer Number, UserID and a brief description of the issue.", SharedGlobals.HelpEmail), "Ok");
		}
}

    /// <summary>
    /// Page showing one image with a make, model and year heading.
    /// </summary>
    public class Overhead : ContentPage
{
        /// <summary>
        /// Only ImgOverhead.Source is used; the passed Image view itself is not added to this page.
        /// </summary>
        public Overhead(Image ImgOverhead,string Make,string Model,string Year)
    {
            // Heading reads make, model and year separated by single spaces.
            Label lblTitle = new Label
            {
                Text = String.Format("{0} {1} {2}",Make,Model,Year),
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
            };
        switch (Device.RuntimePlatform) {
            case Device.iOS:
                Padding = new Thickness (10, 20, 10, 5);
                break;
            case Device.Android:
                break;
        }                    
        // A new Image reuses the supplied source, sized to sW wide and sH high.
        Image image = new Image { Source = ImgOverhead.Source ,WidthRequest = SharedGlobals.sW,HeightRequest = SharedGlobals.sH};
            // The image goes into a PinchToZoomContainer placed below the title.
            var PTZ = new PinchToZoomContainer { Content = image };
                                
            StackLayout sl = new StackLayout();
			sl.Children.Add(lblTitle);
			sl.Children.Add(PTZ);
			Content = sl;
    }
    }
}
