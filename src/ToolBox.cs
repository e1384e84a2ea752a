/*
 * Shows the shared parts list SharedGlobals.MyToolBox, a dictionary of key to ToolBoxItem, in a
 * ListView whose cells are ToolBoxLayout. Three buttons send the list by SMS or email, or clear
 * it. Clearing empties the dictionary, zeroes ActualItemCount, sets ToolBoxUpdated and sends a
 * "Clear" message. Pull-to-refresh rebinds the list only while ToolBoxUpdated is set. The page
 * also listens for "Clear" from DetailPart to reset the Android badge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Plugin.Messaging;

namespace SELTAVO
{
	public class ToolBox : ContentPage
	{
		public ToolBox()
		{
			Title = "MyList";
			CreateToolBox();

		}

        public void CreateToolBox()
		{
			// MessagingCenter matches on sender type, so this handler receives only
			// Send<DetailPart> "Clear". The Send<ToolBox> call in the clear handler reaches only
			// ToolBox-typed subscribers.
			MessagingCenter.Subscribe<DetailPart>(this, "Clear", (Page) =>
			{
				// The renderer call is marshalled to the main thread because MessagingCenter runs
				// callbacks on the sender's thread.
				Device.BeginInvokeOnMainThread(() =>
				{
					SELTAVO.Droid.Renderers.HomeRootRenderer.ClearBadge();
				});

			});

			Label lblHeader = new Label
			{
				Text = "My Parts List",
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.Center
			};


			Button btnSMS;
			Button btnEmail;
			Button btnClear;



			btnSMS = new Button
			{
				Text = "SMS List",
                BackgroundColor = SharedGlobals.TheameColor,
				BorderWidth = 1,
				WidthRequest = 100,
				TextColor = Color.White

			};

			btnClear = new Button
			{
				Text = "Clear",
                BackgroundColor = SharedGlobals.TheameColor,
				BorderWidth = 1,
				WidthRequest = 100,
				TextColor = Color.White

			};

			btnEmail = new Button
			{
				Text = "Email List",
                BackgroundColor = SharedGlobals.TheameColor,
				BorderWidth = 1,
				WidthRequest = 100,
				TextColor = Color.White

			};

			btnSMS.Clicked += Action_DoSMS;

			btnClear.Clicked += async (sender, e) =>
			{

				if (await DisplayAlert("My Parts List", "Would you like to clear the current list?", "Yes", "No"))
				{
					// These three steps go together: the list is emptied, the running total
					// ActualItemCount matches it at zero, and the flag makes the next
					// pull-to-refresh rebind the now-empty dictionary.
					SharedGlobals.MyToolBox.Clear();
                    SharedGlobals.ActualItemCount = 0;
                    SharedGlobals.ToolBoxUpdated = true;
					await DisplayAlert("My Parts List", "List Cleared", "Ok");
					MessagingCenter.Send<ToolBox>(this, "Clear");
				}
				else
				{
					await DisplayAlert("My Parts List", "Ok, Glad I aksed", "Ok");
				}
			};

			btnEmail.Clicked += Action_DoEmail;

			AbsoluteLayout.SetLayoutFlags(btnSMS, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutFlags(btnClear, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutFlags(btnEmail, AbsoluteLayoutFlags.PositionProportional);

			AbsoluteLayout.SetLayoutBounds(btnSMS, new Rectangle(0, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutBounds(btnClear, new Rectangle(.5, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutBounds(btnEmail, new Rectangle(1, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

			AbsoluteLayout MainLayout = new AbsoluteLayout();

			MainLayout.Children.Add(btnSMS);
			MainLayout.Children.Add(btnClear);
			MainLayout.Children.Add(btnEmail);


			// Create ListView
			ListView CurrentToolBox = new ListView();
			CurrentToolBox.IsPullToRefreshEnabled = true;
			// Each row is a KeyValuePair from the dictionary, which ToolBoxLayout casts its
			// binding context to. A dictionary raises no change events, so updates appear only
			// when ItemsSource is reassigned.
			CurrentToolBox.ItemsSource = SharedGlobals.MyToolBox;
			CurrentToolBox.ItemTemplate = new DataTemplate(typeof(ToolBoxLayout));

			// Build the page.
			var ToolBoxLayout = new StackLayout { Orientation = StackOrientation.Vertical };

			ToolBoxLayout.Children.Add(lblHeader);
			ToolBoxLayout.Children.Add(CurrentToolBox);
			ToolBoxLayout.Children.Add(MainLayout);

			// Setting ItemsSource to null before reassigning it forces the ListView to re-read the
			// dictionary. The flag is cleared only when a refresh was actually in progress, and
			// the final EndRefresh stops the spinner whether or not anything was rebound.
			CurrentToolBox.Refreshing += (sender, e) =>
			{
				if (SharedGlobals.ToolBoxUpdated == true)
				{
					CurrentToolBox.ItemsSource = null;
					CurrentToolBox.ItemsSource = SharedGlobals.MyToolBox;

					if (CurrentToolBox.IsRefreshing)
					{
						CurrentToolBox.EndRefresh();
						SharedGlobals.ToolBoxUpdated = false;
					}
				}
				CurrentToolBox.EndRefresh();
			};

			switch (Device.RuntimePlatform)
			{

				case Device.iOS:
					Padding = new Thickness(10, 20, 10, 5);
					break;

				case Device.Android:
					break;
			}

			// Set the content.
			Content = ToolBoxLayout;
		}

		/// <summary>
		/// Both cases, CanSendEmail being false and any exception, show the same configuration
		/// alert. DisplayAlert is not awaited here.
		/// </summary>
		void Action_DoEmail(object sender, EventArgs e)
		{
			try
			{
				var email = CrossMessaging.Current.EmailMessenger;
				if (email.CanSendEmail)
				{
					String MessageBody = CreateEmailMessageToSend();
					// The subject line carries ProductName, and the body has no title line of its
					// own.
					email.SendEmail(null, string.Format("My Parts List From {0} Mobile", SharedGlobals.ProductName), MessageBody);
				}
				else
				{

					DisplayAlert("Send List In Email", "This Device does not have a valid Email Configuration \n Please Check your email Configuration.", "OK");

				}
			}
			catch
			{

				DisplayAlert("Send List In Email", "This Device does not have a valid Email Configuration \n Please Check your email Configuration.", "OK");

			}
		}
		/// <summary>
		/// When the device cannot send SMS, nothing happens and no alert is shown.
		/// </summary>
		void Action_DoSMS(object sender, EventArgs e)
		{
			var messaging = CrossMessaging.Current;
			String MessageBody = CreateSMSMessageToSend();
			var smsMessenger = messaging.SmsMessenger;
			if (smsMessenger.CanSendSms)
			{
				smsMessenger.SendSms(null, MessageBody);
			}
		}
		/// <summary>
		/// Starts with three blank lines, then adds one block per entry. For example, key "A1" with
		/// description "Pump" and count 2 becomes "ItemNumber:A1 \n Desc:Pump \n QTY:2" followed by
		/// three newlines.
		/// </summary>
		String CreateEmailMessageToSend()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("\n");
			sb.Append("\n");
			sb.Append("\n");
			foreach (var ToolBoxItem in SharedGlobals.MyToolBox)
			{
				sb.Append(string.Format("ItemNumber:{0} \n Desc:{1} \n QTY:{2}\n\n\n", ToolBoxItem.Key, ToolBoxItem.Value.Description, ToolBoxItem.Value.Count));
			}
			return sb.ToString();
		}
		/// <summary>
		/// Same layout as the email body, but with a leading title line, since an SMS has no
		/// subject.
		/// </summary>
		String CreateSMSMessageToSend()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(string.Format("My Parts List from {0} Mobile", SharedGlobals.ProductName));
			sb.Append("\n");
			sb.Append("\n");
			sb.Append("\n");
			foreach (var ToolBoxItem in SharedGlobals.MyToolBox)
			{
				sb.Append(string.Format("ItemNumber:{0} \n Desc:{1} \n QTY:{2}\n\n\n", ToolBoxItem.Key, ToolBoxItem.Value.Description, ToolBoxItem.Value.Count));
			}
			return sb.ToString();
		}
	}
}
