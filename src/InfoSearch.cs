/*
 * Two Xamarin.Forms search pages. SearchPart takes a typed part number, looks it up through
 * SharedData.AS_GetItemDetail, and opens DetailPart when exactly one row comes back. SearchSpa
 * offers two buttons: one loads a DataTable through SharedData.AS_GetLines and hands it to
 * SearchSpaEntry, the other opens SearchSpaSN directly. On both pages an activity indicator's
 * visibility is bound to the page's IsBusy, which the handlers set around awaited data calls.
 * Controls sit at proportional positions in an AbsoluteLayout placed under a heading label in a
 * StackLayout.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using System.Data;

namespace SELTAVO{
	//
	//   Search Part Number
	//   Enter and go
	//
	public class SearchPart : ContentPage {
		Button 	        btnSearchPart;
		Entry           txtPartNumber;
		Label	        lblInstructions;
		Image           imgPS;
		ActivityIndicator AI;
		public SearchPart ()
		{
			// The spinner always runs, but the binding below shows it only while IsBusy is true;
			// BindingContext = this makes nameof(IsBusy) resolve against this page.
			AI = new ActivityIndicator { IsEnabled = true, IsRunning = true, BindingContext = this };

			AI.SetBinding (ActivityIndicator.IsVisibleProperty, nameof(IsBusy));

			Label lblSearchInstructions = new Label { Text = "Please Enter a Part Number to Search", FontSize = Device.GetNamedSize (NamedSize.Medium, typeof(Label)), FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center };
			lblInstructions = new Label { Text = "Part Number", FontSize = Device.GetNamedSize (NamedSize.Medium, typeof(Label)), FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center };
			// These first size values are replaced by the screen-size branches below.
			imgPS = new Image {  Source="TLV_IMG_PartSearch.png", 
                                    HeightRequest = SharedGlobals.sW,
                                    WidthRequest = SharedGlobals.sH,
                                    Aspect = Aspect.AspectFit
			};

			//resize image for screen size
			if (SharedGlobals.sW <= 1000) {
				// Wider screens get larger divisors. For example, an sW of 800 gives a height of
				// about 533.3, 1080 gives 432, 1440 gives about 411.4, and 2560 gives about 568.9.
				imgPS.HeightRequest = SharedGlobals.sW / 1.50;
				imgPS.WidthRequest = SharedGlobals.sH / 1.50;
			}else if (SharedGlobals.sW > 1000 &&  SharedGlobals.sW <= 1280) {
				imgPS.HeightRequest = SharedGlobals.sW / 2.50;
				imgPS.WidthRequest = SharedGlobals.sH / 2.50;
			}else if (SharedGlobals.sW > 1280 &&  SharedGlobals.sW <= 2000) {
				imgPS.HeightRequest = SharedGlobals.sW / 3.50;
				imgPS.WidthRequest = SharedGlobals.sH / 3.50;
			}else if (SharedGlobals.sW > 2000) {
				imgPS.HeightRequest = SharedGlobals.sW / 4.50;
				imgPS.WidthRequest = SharedGlobals.sH / 4.50;
			}
			var LayoutSPview = new AbsoluteLayout { VerticalOptions = LayoutOptions.FillAndExpand, Padding= 2 };

			//                     *** Buton Options for the Bottom
			btnSearchPart = new Button { Text = " Search", BackgroundColor = SharedGlobals.TheameColor, BorderWidth = 1, WidthRequest = 290, TextColor=Color.White };
			txtPartNumber = new Entry { WidthRequest = 240, Text=String.Empty};
			// DoSearch reads txtPartNumber, so the entry must exist before the button can be
			// clicked.
			btnSearchPart.Clicked += DoSearch;


			// ********  set location entry screen
			AbsoluteLayout.SetLayoutFlags (AI, AbsoluteLayoutFlags.PositionProportional);
			// With PositionProportional, the X and Y in each Rectangle below are fractions of the
			// layout's size, while width and height stay AutoSize.
			AbsoluteLayout.SetLayoutFlags (lblInstructions, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutFlags (btnSearchPart, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutFlags (imgPS, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutFlags (txtPartNumber, AbsoluteLayoutFlags.PositionProportional);
			// An X of 0.5 centres each control. The Y values run from 0.07 for the label down to 1
			// for the search button, which pins the button to the bottom edge.
			AbsoluteLayout.SetLayoutBounds (lblInstructions, 
				new Rectangle (0.5, 0.07f, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

			AbsoluteLayout.SetLayoutBounds (txtPartNumber, 
				new Rectangle (0.5, 0.16f, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

			AbsoluteLayout.SetLayoutBounds (imgPS,
				new Rectangle (0.5, 0.60f, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

			AbsoluteLayout.SetLayoutBounds (AI,
				new Rectangle (0.5, 0.80f, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

			AbsoluteLayout.SetLayoutBounds (btnSearchPart, new Rectangle (0.5, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

			//                     Sets Searchline on the stacklayout
			LayoutSPview.Children.Add (lblInstructions);
			LayoutSPview.Children.Add (txtPartNumber);
			LayoutSPview.Children.Add (imgPS);

			//                     Sets Menu on the stacklayout
			LayoutSPview.Children.Add (AI);
			LayoutSPview.Children.Add (btnSearchPart);

			//                     sets the master layout and padding when need (2 fields)
			switch (Device.RuntimePlatform) {
			// Only iOS gets extra page padding; Android keeps the default.
			case Device.iOS:
				Padding = new Thickness (10, 20, 10, 5);
				break;
			case Device.Android:
				break;
			}

			var stackLayoutMain = new StackLayout ();

			stackLayoutMain.Children.Add (lblSearchInstructions);
			stackLayoutMain.Children.Add (LayoutSPview);

			Content = stackLayoutMain;
		}

		/// <summary>
		/// The search runs only for a non-empty entry. It marks the page busy while the lookup is
		/// awaited, then either alerts or navigates, depending on how many rows came back.
		/// </summary>
		private async void  DoSearch(object sender, EventArgs e){

			// The constructor sets Text to String.Empty, so an untouched entry lands in this alert
			// branch. Whitespace-only text is not caught here and goes to the lookup.
			if (txtPartNumber.Text.Length == 0 || txtPartNumber == null) {
				await DisplayAlert ("Part Search", "Please Enter a Valid Part Number", "OK");
			} else {
				// Get the part Number from the current entry
				DataTable 	dtItems = new DataTable ();


				// Search for the item
				IsBusy = true;
					// IsBusy is true only for this await, so the spinner shows just during the
					// lookup.
					dtItems = await SharedData.AS_GetItemDetail(txtPartNumber.Text);
				IsBusy = false; 

				// Zero rows or several rows both count as not found. With exactly one row, the
				// entry is cleared before DetailPart is pushed, so going back shows an empty box.
				if (dtItems.Rows.Count != 1) {
					await DisplayAlert ("Part Search", "Item Number Not Found.  Please check your entry and try again.", "OK");
				} else {
					// clear the current part Entry 
					txtPartNumber.Text = String.Empty;
					//  push the found item
					await Navigation.PushAsync (new DetailPart(dtItems.Rows[0]));
				}
			}

		}
	}

	//
	//  Search Front End SPA 
	//  Options screens including entry options
	public class SearchSpa : ContentPage {

		Button 			btnSearchBySN;
		Button 		    btnSearchByEntry;
		ActivityIndicator AI;

		/// <summary>
		/// Builds the page with the same busy-indicator binding and proportional AbsoluteLayout
		/// scheme as SearchPart, but with two method buttons instead of an entry.
		/// </summary>
		public SearchSpa ()
		{
			AI = new ActivityIndicator { IsEnabled = true, IsRunning = true, BindingContext = this};

			AI.SetBinding (ActivityIndicator.IsVisibleProperty, nameof(IsBusy));

			Label lblSearchInstructions = new Label { Text = "Please Select a Search Method", FontSize = Device.GetNamedSize (NamedSize.Medium, typeof(Label)), FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center };

			//layout called SPA view
			var LayoutSPview = new AbsoluteLayout { VerticalOptions = LayoutOptions.FillAndExpand};

			btnSearchByEntry = new Button { Text = " Search By Entry ", BackgroundColor = SharedGlobals.TheameColor, BorderWidth = 1, WidthRequest = 240 };
			btnSearchBySN = new Button { Text = " Search By Serial ", BackgroundColor = SharedGlobals.TheameColor, BorderWidth = 1, WidthRequest = 240 };

			btnSearchByEntry.TextColor = Color.White;
			btnSearchBySN.TextColor = Color.White;

			btnSearchByEntry.Clicked += ActionSearchByEntry;
			btnSearchBySN.Clicked += ActionSearchBySN;
		 
			// ********  set location entry screen
			AbsoluteLayout.SetLayoutFlags (btnSearchByEntry, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutFlags (btnSearchBySN, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutFlags (AI, AbsoluteLayoutFlags.PositionProportional);

			// The buttons sit at 20 and 40 percent of the layout height and the spinner at 60
			// percent, all centred.
			AbsoluteLayout.SetLayoutBounds (btnSearchByEntry, 
				new Rectangle (0.5, 0.20f, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

			AbsoluteLayout.SetLayoutBounds (btnSearchBySN, 
				new Rectangle (0.5, 0.40f, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

			AbsoluteLayout.SetLayoutBounds (AI,
				new Rectangle (0.5, 0.60f, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

			//                     Sets items on the stacklayout
			LayoutSPview.Children.Add (btnSearchByEntry);
			LayoutSPview.Children.Add (btnSearchBySN);

			LayoutSPview.Children.Add (AI);

			//                     sets the master layout and padding when need (2 fields)
			switch (Device.RuntimePlatform) {
			case Device.iOS:
				Padding = new Thickness (10, 20, 10, 5);
				break;
			case Device.Android:
				break;
			}

			var stackLayoutMain = new StackLayout { Spacing = 2};

			stackLayoutMain.Children.Add (lblSearchInstructions);
			stackLayoutMain.Children.Add (LayoutSPview);
			Content = stackLayoutMain;

		}

		/// <summary>
		/// IsBusy is cleared only after PushAsync completes, so the spinner covers both the line
		/// fetch and the push of SearchSpaEntry with the fetched table.
		/// </summary>
		async void ActionSearchByEntry (object sender, EventArgs e)
		{

			IsBusy = true;

			DataTable dtLines = await SharedData.AS_GetLines ();

			// push the search graphical screen
			await Navigation.PushAsync (new SearchSpaEntry (dtLines));

			IsBusy = false;
		}

		/// <summary>
		/// No data is fetched here, so the busy state is left untouched.
		/// </summary>
		async void ActionSearchBySN (object sender, EventArgs e)
		{
		 
			await Navigation.PushAsync (new SearchSpaSN ());
		}

	}
}
