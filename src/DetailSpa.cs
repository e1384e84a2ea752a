/*
 * Builds a read-only details page for one spa from the first row of the DataTable passed in: six
 * caption/value label pairs, an Overhead button that opens an image page, and a Components button
 * that loads a selection dictionary and opens a component listing. The constructor reads all table
 * values once, when the page is built. The button handlers run later and read the Make, Model,
 * Year and table arguments they capture. An activity indicator follows the page's IsBusy flag,
 * which only the Components handler changes while it waits on SharedData.
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace SELTAVO
{
    public class DetailSpa : ContentPage
    {
        /// <summary>
        /// Kept as a field so it lives with the page; the constructor binds its visibility to the
        /// page's own IsBusy, and the Components handler's IsBusy changes make it appear and
        /// disappear.
        /// </summary>
        ActivityIndicator AI;
        /// <summary>
        /// dtSpaDetails must hold at least one row with the Dementions, WaterCapacity, Weight, ER,
        /// OZStatus, Filter and ImageData columns. Only Rows[0] is ever read. An empty table makes
        /// the DataRowCollection indexer throw, and a missing column name makes the DataRow indexer
        /// throw, so either failure happens here, before the page exists.
        /// </summary>
        public DetailSpa(string Make, string Model, string Year, DataTable dtSpaDetails)
        {

            this.Title = "SPA Details";

            Label lblMakeModelYear = new Label
            {
                Text = string.Format("{0} {1} {2}", Make, Model, Year),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center
            };

            // IsRunning is always true. Whether the spinner is seen depends only on the IsVisible
            // binding below, which uses this page as its source.
            AI = new ActivityIndicator
            {
                IsEnabled = true,
                IsRunning = true,
                BindingContext = this
            };
            AI.SetBinding(ActivityIndicator.IsVisibleProperty, "IsBusy");




            Label lblDM = new Label
            {
                Text = "Dimensions:",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };

            Label lblDMs = new Label
            {
                Text = "PlaceHolder",
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            // The value is read once at construction. A DBNull cell turns into an empty string
            // through ToString, so the label shows blank rather than failing. The same applies to
            // each value label below.
            lblDMs.Text = dtSpaDetails.Rows[0]["Dementions"].ToString();

            Label lblWP = new Label
            {
                Text = "Water Capacity:",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };

            Label lblWPs = new Label
            {
                Text = "PlaceHolder",
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            lblWPs.Text = dtSpaDetails.Rows[0]["WaterCapacity"].ToString();


            Label lblWT = new Label
            {
                Text = "Weight:",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };

            Label lblWTs = new Label
            {
                Text = "PlaceHolder",
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            lblWTs.Text = dtSpaDetails.Rows[0]["Weight"].ToString();

            Label lblER = new Label
            {
                Text = "Electrical Requirements:",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };

            Label lblERs = new Label
            {
                Text = "PlaceHolder",
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            lblERs.Text = dtSpaDetails.Rows[0]["ER"].ToString();

            Label lblOZ = new Label
            {
                Text = "Ozonator:",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };

            Label lblOZs = new Label
            {
                Text = "PlaceHolder",
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            lblOZs.Text = dtSpaDetails.Rows[0]["OZStatus"].ToString();

            Label lblFTR = new Label
            {
                Text = "Filter:",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };

            Label lblFTRs = new Label
            {
                Text = "PlaceHolder",
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            lblFTRs.Text = dtSpaDetails.Rows[0]["Filter"].ToString();

            var btnOverhead = new Button
            {
                Text = "Overhead",
                BorderWidth = 1,
                BackgroundColor = SharedGlobals.TheameColor,
                WidthRequest = 140,
                TextColor = Color.White
            };


            // Builds a fresh Image on every click, sizes it from the shared screen dimensions, and
            // pushes an Overhead page only when the row carries usable image bytes. Otherwise it
            // shows an alert and stays on this page.
            btnOverhead.Clicked += async (sender, e) =>
            {
                var img = new Image
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = SharedGlobals.sW,
                    HeightRequest = SharedGlobals.sH
                };

                // The tiers pick a divisor from sW alone. The height comes from sW and the width
                // from sH. Example: sW = 1080 and sH = 1920 falls in the second tier, giving
                // height 1080 / 3.5 ≈ 308.6 and width 1920 / 3.5 ≈ 548.6. With sW = 800 the first
                // tier gives height 800 / 2.5 = 320.
                if (SharedGlobals.sW <= 1000)
                {
                    img.HeightRequest = SharedGlobals.sW / 2.5;
                    img.WidthRequest = SharedGlobals.sH / 2.5;
                }
                else if (SharedGlobals.sW > 1000 && SharedGlobals.sW <= 1280)
                {
                    img.HeightRequest = SharedGlobals.sW / 3.5;
                    img.WidthRequest = SharedGlobals.sH / 3.5;
                }
                else if (SharedGlobals.sW > 1280 && SharedGlobals.sW <= 2000)
                {
                    img.HeightRequest = SharedGlobals.sW / 4.5;
                    img.WidthRequest = SharedGlobals.sH / 4.5;
                }
                else if (SharedGlobals.sW > 2000)
                {
                    img.HeightRequest = SharedGlobals.sW / 5.5;
                    img.WidthRequest = SharedGlobals.sH / 5.5;
                }

                // The cast with as turns DBNull or any non-byte[] value into an empty array, so
                // such a cell takes the alert branch instead of throwing. An array must be longer
                // than 10 bytes to count as an image, so very short blobs are also rejected.
                if ((dtSpaDetails.Rows[0]["ImageData"] as byte[] ?? new byte[0]).Length > 10)
                {
                    // The factory delegate opens a new MemoryStream over the row's bytes each time
                    // the image source asks for data. The bytes stay in the DataTable and are not
                    // copied into the Image.
                    img.Source = ImageSource.FromStream(() => new MemoryStream((byte[])dtSpaDetails.Rows[0]["ImageData"]));

                    await this.Navigation.PushAsync(new Overhead(img, Make, Model, Year));
                }
                else
                {
                    await this.DisplayAlert("View Overhead", "There sems to be an issue with this Image", "OK");
                }

            };

            var btnComponents = new Button
            {
                Text = "Components",
                BorderWidth = 1,
                BackgroundColor = SharedGlobals.TheameColor,
                WidthRequest = 140,
                TextColor = Color.White
            };

            // IsBusy is raised before the await so the bound indicator shows while SharedData
            // loads the dictionary. It is lowered before navigation, so the spinner is hidden when
            // the user comes back to this page. The fixed "99", "XX" and "Components" arguments go
            // to ComponentMenuListing as given.
            btnComponents.Clicked += async (sender, e) =>
            {
                Dictionary<string, string> dicRemainingComponents = new Dictionary<string, string>();

                IsBusy = true;
                dicRemainingComponents = await SharedData.AS_GetTopLevelDetailSelection(Model, Year);
                IsBusy = false;
                await this.Navigation.PushAsync(new ComponentMenuListing(Make, Model, Year, "99", "XX",
                                                                         "Components", dicRemainingComponents));
            };
            // An AbsoluteLayout lets each child sit at a proportional position. FillAndExpand
            // gives it the height that the header label leaves inside the StackLayout, so the
            // proportional y values spread over that remaining space.
            var pnlMain = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            pnlMain.Padding = 2;

            // PositionProportional makes x and y fractions of the panel's size, from 0 to 1, while
            // the AutoSize width and height stay in absolute units. The control's own size is
            // taken into account, so 1.0 puts its far edge on the panel's edge rather than pushing
            // it off.
            AbsoluteLayout.SetLayoutFlags(lblDM, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutFlags(AI, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutFlags(lblDMs, AbsoluteLayoutFlags.PositionProportional);

            AbsoluteLayout.SetLayoutFlags(lblWP, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutFlags(lblWPs, AbsoluteLayoutFlags.PositionProportional);

            AbsoluteLayout.SetLayoutFlags(lblWT, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutFlags(lblWTs, AbsoluteLayoutFlags.PositionProportional);

            AbsoluteLayout.SetLayoutFlags(lblER, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutFlags(lblERs, AbsoluteLayoutFlags.PositionProportional);

            AbsoluteLayout.SetLayoutFlags(lblOZ, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutFlags(lblOZs, AbsoluteLayoutFlags.PositionProportional);

            AbsoluteLayout.SetLayoutFlags(lblFTR, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutFlags(lblFTRs, AbsoluteLayoutFlags.PositionProportional);

            AbsoluteLayout.SetLayoutFlags(btnOverhead, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutFlags(btnComponents, AbsoluteLayoutFlags.PositionProportional);



            // Captions and values alternate down the panel in steps of 0.05, from 0.05 to 0.6.
            // Adding a seventh pair would continue at 0.65 and 0.7, well above the buttons at 1.0.
            AbsoluteLayout.SetLayoutBounds(lblDM, new Rectangle(0, 0.05, AbsoluteLayout.AutoSize,
                                                                        AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(lblDMs, new Rectangle(0, 0.1, AbsoluteLayout.AutoSize,
                                                                 AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutBounds(lblWP, new Rectangle(0, 0.15, AbsoluteLayout.AutoSize,
                                                                         AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(lblWPs, new Rectangle(0, 0.2, AbsoluteLayout.AutoSize,
                                                                 AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutBounds(lblWT, new Rectangle(0, 0.25, AbsoluteLayout.AutoSize,
                                                                         AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(lblWTs, new Rectangle(0, 0.3, AbsoluteLayout.AutoSize,
                                                                 AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutBounds(lblER, new Rectangle(0, 0.35, AbsoluteLayout.AutoSize,
                                                                         AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(lblERs, new Rectangle(0, 0.4, AbsoluteLayout.AutoSize,
                                                                 AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutBounds(lblOZ, new Rectangle(0, 0.45, AbsoluteLayout.AutoSize,
                                                                         AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(lblOZs, new Rectangle(0, 0.5, AbsoluteLayout.AutoSize,
                                                                 AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutBounds(lblFTR, new Rectangle(0, 0.55, AbsoluteLayout.AutoSize,
                                                                          AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(lblFTRs, new Rectangle(0, 0.6, AbsoluteLayout.AutoSize,
                                                                  AbsoluteLayout.AutoSize));

            // Both buttons sit on the bottom edge: Overhead at the left (x 0) and Components at
            // the right (x 1.0).
            AbsoluteLayout.SetLayoutBounds(btnOverhead, new Rectangle(0, 1.0, AbsoluteLayout.AutoSize,
                                                                        AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(btnComponents, new Rectangle(1.0, 1.0, AbsoluteLayout.AutoSize,
                                                                        AbsoluteLayout.AutoSize));

            // Centred in the panel. It is added as the last child, so it is drawn over the labels
            // when visible.
            AbsoluteLayout.SetLayoutBounds(AI, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize,
                                              AbsoluteLayout.AutoSize));

            pnlMain.Children.Add(lblDM);
            pnlMain.Children.Add(lblDMs);

            pnlMain.Children.Add(lblWP);
            pnlMain.Children.Add(lblWPs);

            pnlMain.Children.Add(lblWT);
            pnlMain.Children.Add(lblWTs);

            pnlMain.Children.Add(lblER);
            pnlMain.Children.Add(lblERs);

            pnlMain.Children.Add(lblOZ);
            pnlMain.Children.Add(lblOZs);

            pnlMain.Children.Add(lblFTR);
            pnlMain.Children.Add(lblFTRs);

            pnlMain.Children.Add(btnOverhead);
            pnlMain.Children.Add(btnComponents);

            pnlMain.Children.Add(AI);

            // Only iOS gets page padding, with a 20-unit top inset. Android keeps the default.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    Padding = new Thickness(10, 20, 10, 5);
                    break;
                case Device.Android:
                    break;
            }
            // The make/model/year header sits above the absolute panel, so the panel's
            // proportional positions are measured below the header and not from the top of the
            // page.
            StackLayout StackLayout = new StackLayout {
                Children =
                {
                    lblMakeModelYear,
                    pnlMain
                }
            };
            Content = StackLayout;
        }
    }
}
