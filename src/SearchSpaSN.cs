/*
 * Builds a page for looking up an item by serial number. The number can be typed, or filled in
 * from SharedGlobals.BarCodeData each time the page appears, for example after ScanPage has been
 * shown. Search sends the upper-cased serial to SharedData.AS_GetSpaMenuFromSN and splits the
 * '^'-delimited reply. It then loads rows with AS_GetSpaDetails and pushes DetailSpa when any rows
 * come back. Every other outcome ends in an alert, and the scan image is sized from bands of the
 * screen width.
 */
using System;
using Xamarin.Forms;
using System.Data;
namespace SELTAVO
{
	public class SearchSpaSN : ContentPage
	{
		Button btnScan;
		Button btnSearch;
		Entry txtSpaSN;
		Image imgBarCode;
		/// <summary>
		/// Runs on every appearance, so a value stored in BarCodeData while another page was on top
		/// shows up on return. It also overwrites anything the user had typed.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			txtSpaSN.Text = SharedGlobals.BarCodeData;
		}

		public SearchSpaSN()
		{
			Label lblHeader = new Label
			{
				Text = "Enter Serial Number",
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			Label lblTitle = new Label
			{
				Text = "Search by Serial Number",
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			AbsoluteLayout MainLayout = new AbsoluteLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			txtSpaSN = new Entry
			{
				WidthRequest = 240
			};
			btnScan = new Button
			{
				Text = "Press To Scan",
                BackgroundColor = SharedGlobals.TheameColor,
				BorderWidth = 1,
				WidthRequest = 290,
				TextColor = Color.White
			};
			// These starting sizes are always replaced by one of the width bands below.
			imgBarCode = new Image
			{
				Source = "TLV_IMG_SpaScan.png",
				Aspect = Aspect.AspectFit,
				HeightRequest = SharedGlobals.sW,
				WidthRequest = SharedGlobals.sH
			};

			// The divisor grows with SharedGlobals.sW: up to 1000 uses 1.5, up to 1280 uses 2.5,
			// up to 2000 uses 3.5 and anything larger uses 4.5. For example, sW 1080 takes the
			// second band, so HeightRequest becomes 1080 / 2.5 = 432.
			if (SharedGlobals.sW <= 1000)
			{
				imgBarCode.HeightRequest = (SharedGlobals.sW) / 1.5;
				imgBarCode.WidthRequest = SharedGlobals.sH / 1.5;
			}
			else if ((SharedGlobals.sW > 1000) && (SharedGlobals.sW <= 1280))
			{
				imgBarCode.HeightRequest = (SharedGlobals.sW) / 2.5;
				imgBarCode.WidthRequest = SharedGlobals.sH / 2.5;

			}
			else if ((SharedGlobals.sW > 1280) && (SharedGlobals.sW <= 2000))
			{
				imgBarCode.HeightRequest = (SharedGlobals.sW) / 3.5;
				imgBarCode.WidthRequest = SharedGlobals.sH / 3.5;
			}
			else if ((SharedGlobals.sW > 2000))
			{
				imgBarCode.HeightRequest = (SharedGlobals.sW) / 4.5;
				imgBarCode.WidthRequest = SharedGlobals.sH / 4.5;
			}


			btnSearch = new Button
			{
				Text = "Search",
                BackgroundColor = SharedGlobals.TheameColor,
				BorderWidth = 1,
				WidthRequest = 240,
				TextColor = Color.White
			};
			btnScan.Clicked += onScanClicked;
			btnSearch.Clicked += onSearchClicked;
			// With flag All, the X and Y of each bounds rectangle are proportions of the layout
			// from 0 to 1. So .5 centres a view horizontally and Y 1 pins btnScan to the bottom,
			// while AutoSize keeps each view's natural size.
			AbsoluteLayout.SetLayoutFlags(txtSpaSN, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutFlags(lblHeader, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutFlags(btnSearch, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutFlags(imgBarCode, AbsoluteLayoutFlags.All);

			AbsoluteLayout.SetLayoutBounds(lblHeader, new Rectangle(.20, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutBounds(txtSpaSN, new Rectangle(.50, .06, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags(btnScan, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(btnScan, new Rectangle(.5, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutBounds(imgBarCode, new Rectangle(.50, .7, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutBounds(btnSearch, new Rectangle(.50, .19, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                       
            MainLayout.Children.Add(lblHeader);
			MainLayout.Children.Add(txtSpaSN);
			MainLayout.Children.Add(btnScan);
			MainLayout.Children.Add(btnSearch);
			MainLayout.Children.Add(imgBarCode);


			switch (Device.RuntimePlatform)
			{

				case Device.iOS:
					Padding = new Thickness(10, 20, 10, 5);
					break;

				case Device.Android:
					break;
			}

            var stack = new StackLayout();
			stack.Children.Add(lblTitle);
			stack.Children.Add(MainLayout);
			Content = stack;

        }
		async void onSearchClicked(object sender, EventArgs e)
		{
            
            // A null entry or a single character gets a prompt without calling the service.
            if ((txtSpaSN.Text != null) && (txtSpaSN.Text.Length > 1))
            {
                IsBusy = true;
                string SpaInfo;
                SpaInfo = await SharedData.AS_GetSpaMenuFromSN(txtSpaSN.Text.ToUpper(), SharedGlobals.Site);
               
                // A reply with no '^' is reported as an invalid serial rather than as not found.
                if(SpaInfo.Contains("^"))
                {
                    string[] Breakout;
                    Breakout = SpaInfo.Split('^');
                     
                    // Only the first field is checked here: it must be longer than six characters
                    // or contain one of the listed patterns. A field such as "AB1" that fails both
                    // tests is reported as not found.
                    if ((Breakout.GetLength(0)>0&&Breakout[0].Length>6)||(Breakout[0].ToLower().Contains("sx sx")|| Breakout[0].ToLower().Contains("tx tx") || Breakout[0].ToLower().Contains("sx  sx") || Breakout[0].ToLower().Contains("tx  tx") || Breakout[0].ToLower().Contains("tx t")))
                    {
                        // "NOTFOUND" is eight characters long, so it passes the length test above
                        // and needs this explicit check.
                        if (Breakout[0] != "NOTFOUND")
                        {

                            DataTable SpaTable;
                            // Breakout[1] always exists at this point, because a reply containing
                            // '^' splits into at least two parts.
                            SpaTable = await SharedData.AS_GetSpaDetails(Breakout[0], Breakout[1]);
                            if (SpaTable.Rows.Count > 0)
                            {
                                // IsBusy is cleared only after the navigation push has completed.
                                await Navigation.PushAsync(new DetailSpa(txtSpaSN.Text.ToUpper(), Breakout[0], Breakout[1], SpaTable));
                                IsBusy = false;
                            }
                            else
                            {
                                IsBusy = false;
                                await DisplayAlert("Search Serial Number", "The Serial Number Entered was not Found \n Please Check your entry.", "OK");
                            }
                        }
                        else
                        {
                            IsBusy = false;
                            await DisplayAlert("Search Serial Number", "The Serial Number Entered was not Found \n Please Check your entry.", "OK");
                        }
                    }
                    else
                    {
                        IsBusy = false;
                        await DisplayAlert("Search Serial Number", "The Serial Number Entered was not Found \n Please Check your entry.", "OK");
                    }
                }
                else
                {

                    IsBusy = false;
                    await DisplayAlert("Search Serial Number", "The Serial Number Entered is not Valid \n Please Check your entry.", "OK");

                }
               
            }
			else {
				await DisplayAlert("Serial Number Search", "Please Enter A Valid Serial Number", "OK");
			}
		}

		/// <summary>
		/// Nothing is returned from ScanPage here; a scanned value reaches the entry through
		/// OnAppearing.
		/// </summary>
		async void onScanClicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new ScanPage());
		}
	}
}
