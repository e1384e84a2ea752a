/*
 * Builds a page showing one part from a data row: item number, description, read-only service
 * notes, an image decoded from the row's raw bytes, and a button that adds the part to the shared
 * `SharedGlobals.MyToolBox` dictionary. Each click updates that dictionary and `ActualItemCount`,
 * then sends the "Boom" message. The subscription made at the start of the constructor handles
 * that message by refreshing the home badge on the main thread. Controls sit at proportional
 * positions in an AbsoluteLayout, stacked under the item number heading.
 */
using System;
using SELTAVO.Droid.Renderers;
using System.Data;
using Xamarin.Forms;
using System.Collections.Generic;

namespace SELTAVO
{
	#region Deatail Pages
	public class DetailPart : ContentPage
	{
		public DetailPart(DataRow DR)
		{
            // The subscription is keyed on the sender type DetailPart, so every live DetailPart
            // that subscribed receives "Boom" sent by any of them. The sender argument is ignored.
            MessagingCenter.Subscribe<DetailPart>(this, "Boom", (Page) =>
            {
                // The badge is UI state, and the message may arrive off the UI thread, so the
                // update is marshalled to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    HomeRootRenderer.UpdateBadge();
                }); 
            }); 
			#region View Controls
			ActivityIndicator activityIndicator = new ActivityIndicator
			{
				IsEnabled = true,
				IsRunning = true,
				BindingContext = this
			};
			// The indicator shows only while the page's IsBusy is true, because its binding
			// context is this page.
			activityIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
			// Appending "" turns a null or DBNull column into text instead of throwing. This text
			// is later the toolbox dictionary key.
			Label lblItemNumber = new Label
			{
				Text = DR["ItemNumber"]
					 + "",
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.Center
			};
			Label lblDesriptionData = new Label
			{
				Text = DR["NAVDescription"] + "",
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			// The editor is disabled so the notes stay read-only. The ScrollView wrapping it is
			// 200 tall while the editor asks for 400, so the notes scroll.
			Editor entServiceNotes = new Editor
			{
				Text = DR["ServiceNote"] + "",
				WidthRequest = 290,
				HeightRequest = 400,
				IsEnabled = false,
				TextColor = Color.Red
			};
			ScrollView scrollServiceNotes = new ScrollView
			{
				Content = entServiceNotes,
				WidthRequest = 290,
				HeightRequest = 200
			};
			Label lblServiceNotes = new Label
			{
				Text = "ServiceNotes",
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				FontAttributes = FontAttributes.Bold
			};
			AbsoluteLayout absouteLayOut = new AbsoluteLayout
			{
				Padding = 2,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Button btnAddToMyPartList = new Button
			{
				Text = "Add To My Parts List",
				BackgroundColor = SharedGlobals.TheameColor,
				WidthRequest = 290,
				TextColor = Color.White,
				BorderWidth = 1
			};
			btnAddToMyPartList.Clicked += (sender, e) =>
			{
				// Parts are matched by their displayed item number, so the same number always maps
				// to one entry.
				if (SharedGlobals.MyToolBox.ContainsKey(lblItemNumber.Text) == true)
				{
					ToolBoxItem Item = null;
					SharedGlobals.MyToolBox.TryGetValue(lblItemNumber.Text, out Item);
					Item.UpdateCount(1);
					SharedGlobals.MyToolBox.Remove(lblItemNumber.Text);
					SharedGlobals.MyToolBox.Add(lblItemNumber.Text, Item);
					// Both branches raise ActualItemCount by one per click, so two clicks on one
					// part leave one entry and raise the counter by two.
					SharedGlobals.ActualItemCount++;
				}
				else
				{
					ToolBoxItem Item = new ToolBoxItem(lblItemNumber.Text,
						lblDesriptionData.Text,
						DR["ImageData"] as byte[], 1);
					SharedGlobals.MyToolBox.Add(lblItemNumber.Text, Item);
					SharedGlobals.ActualItemCount++;
				}
                MessagingCenter.Send(this,"Boom");
			};
			ImageSource imageSource = null;
			try
			{
				// Unlike the `as` above, this cast throws on DBNull or other types, and the catch
				// then leaves the image empty.
				byte[] imageData = (byte[])DR["ImageData"];
				// The factory builds a new MemoryStream over the same array each time the image
				// loads, so the stream can be reread.
				imageSource = ImageSource.FromStream(
					() => new System.IO.MemoryStream(imageData)
				);
			}
			catch
			{
				imageSource = null;
			}
			Image imgPartSkeleton = new Image
			{
				Aspect = Aspect.AspectFit,
				Source = imageSource,
				WidthRequest = SharedGlobals.sW,
				HeightRequest = SharedGlobals.sH
			};
			#region Layout Options
			// The divisor grows with the sW threshold; for example, sW = 1200 takes the second
			// branch, giving a height request of 1200 / 3.5 ≈ 342.9 and a width request of sH /
			// 3.5.
			if (SharedGlobals.sW <= 1000)
			{
				imgPartSkeleton.HeightRequest = SharedGlobals.sW / 2.5;
				imgPartSkeleton.WidthRequest = SharedGlobals.sH / 2.5;
			}
			else if (SharedGlobals.sW > 1000 && SharedGlobals.sW <= 1280)
			{
				imgPartSkeleton.HeightRequest = SharedGlobals.sW / 3.5;
				imgPartSkeleton.WidthRequest = SharedGlobals.sH / 3.5;
			}
			else if (SharedGlobals.sW > 1280 && SharedGlobals.sW <= 2000)
			{
				imgPartSkeleton.HeightRequest = SharedGlobals.sW / 4.5;
				imgPartSkeleton.WidthRequest = SharedGlobals.sH / 4.5;
			}
			else if (SharedGlobals.sW > 2000)
			{
				imgPartSkeleton.HeightRequest = SharedGlobals.sW / 5.5;
				imgPartSkeleton.WidthRequest = SharedGlobals.sH / 5.5;
			}

			// With PositionProportional, X and Y below are fractions (0 to 1) of the layout's free
			// space, while sizes stay AutoSize.
			AbsoluteLayout.SetLayoutFlags(lblDesriptionData, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutFlags(scrollServiceNotes, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutFlags(lblServiceNotes, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutFlags(btnAddToMyPartList, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutFlags(imgPartSkeleton, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutFlags(activityIndicator, AbsoluteLayoutFlags.PositionProportional);

			AbsoluteLayout.SetLayoutBounds(imgPartSkeleton, new Rectangle(0.5, 0.80f, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutBounds(lblDesriptionData, new Rectangle(0.5, 0.00, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutBounds(lblServiceNotes, new Rectangle(0, 0.08f, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutBounds(scrollServiceNotes, new Rectangle(0.5, 0.2f, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			// Y = 1 pins the button to the bottom edge, and X = 0.5 centres it.
			AbsoluteLayout.SetLayoutBounds(btnAddToMyPartList, new Rectangle(0.5, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutBounds(activityIndicator, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

			// Children added later draw on top, so the button and indicator sit above the image.
			absouteLayOut.Children.Add(imgPartSkeleton);
			absouteLayOut.Children.Add(lblDesriptionData);
			absouteLayOut.Children.Add(lblServiceNotes);
			absouteLayOut.Children.Add(scrollServiceNotes);
			absouteLayOut.Children.Add(activityIndicator);
			absouteLayOut.Children.Add(btnAddToMyPartList);

			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
					// The 20-unit top padding applies only on iOS. Android keeps the default
					// padding.
					Padding = new Thickness(10, 20, 10, 5);
					break;
				case Device.Android:
					break;
			}
			#endregion
			#endregion
			#region Content
			// Spacing 0 places the item number heading directly above the absolute layout.
			Content = new StackLayout
			{
				Children = {
                    lblItemNumber,
					absouteLayOut,
				},
				Spacing = 0,
			};

			#endregion

		}

	}
	#endregion

}
