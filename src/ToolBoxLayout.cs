/*
 * Cell for one MyToolBox entry, filled from a KeyValuePair binding context with an image, the key,
 * the description and the count. The "Remove" context action deletes the shown key from the shared
 * dictionary, lowers ActualItemCount by the item's count, flags ToolBoxUpdated and saves the
 * dictionary into Application properties. Each cell also subscribes to "Boom" from DetailPart to
 * update the Android badge.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
namespace SELTAVO
{
	public class  ToolBoxLayout : ViewCell
	{
		public ToolBoxLayout()
		{			
			var ItemImage = new Image();
			// Every constructed cell registers its own subscriber, so a single DetailPart "Boom"
			// calls UpdateBadge once per subscribed cell.
			MessagingCenter.Subscribe<DetailPart>(this, "Boom", (Page) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					SELTAVO.Droid.Renderers.HomeRootRenderer.UpdateBadge();
				});

			});
			// Set up the "QTY" label.
			var lblQTY = new Label
			{
				Text = "QTY",
				FontSize = 15,
				TextColor = SharedGlobals.TheameColor,



			};

			var lblDescription = new Label
			{
				Text = "MenuItemName",
				FontSize = 10,
				TextColor = SharedGlobals.TheameColor


			};



			// Set up "MenuItemNumber" label.
			var lblItemNum = new Label
			{
				Text = "MenuItemNumber",
				FontSize = 12,
				TextColor = SharedGlobals.TheameColor
			};



			// Watch for the Binding Context invocation.
			BindingContextChanged += (sender, e) =>
			{
				// A context that is not the expected KeyValuePair, null included, throws on the
				// cast. The exception is swallowed and the placeholder texts remain.
				try
				{
						var ThisDICItem = (KeyValuePair<string, ToolBoxItem>)BindingContext;
                        lblDescription.Text = ThisDICItem.Value.Description;
						lblQTY.Text = ThisDICItem.Value.Count.ToString();
						lblItemNum.Text = ThisDICItem.Key;
						// The stream factory is deferred, so the MemoryStream is built only when
						// the image loads; null ImageData gives no source at all.
						var ImageSourceStream = ImageSource.FromStream(() => new MemoryStream(ThisDICItem.Value.ImageData));
						ItemImage.Source = ThisDICItem.Value.ImageData == null ? null : ImageSourceStream;
                        
               }
				catch
                { }

			};

            // Add a "Delete" option to the context menu.
            var deleteAction = new MenuItem { Text = "Remove", IsDestructive = true };
			deleteAction.SetBinding (MenuItem.CommandParameterProperty, new Binding ("."));

			deleteAction.Clicked += (sender, e) => 
			{
                //DELETE ITEM FROM DICTIONARY

				ToolBoxItem ExistingToolBoxItem = null;
				// The lookup uses the key shown in lblItemNum, not the bound CommandParameter. The
				// count is subtracted before removal, so a total of 5 with an item count of 2
				// drops to 3.
				SharedGlobals.MyToolBox.TryGetValue(lblItemNum.Text, out (ExistingToolBoxItem));
				if (ExistingToolBoxItem != null)
				{
                    SharedGlobals.ActualItemCount = SharedGlobals.ActualItemCount - ExistingToolBoxItem.Count;
					MessagingCenter.Send<ToolBoxLayout>(this, "Boom");

				}
				SharedGlobals.MyToolBox.Remove(lblItemNum.Text);
				
				SharedGlobals.ToolBoxUpdated = true;

				// Both branches leave "MyToolBox" holding the current dictionary.
				// SavePropertiesAsync is not awaited.
				if (Application.Current.Properties.ContainsKey("MyToolBox"))
				{
					Application.Current.Properties.Remove("MyToolBox");
					Application.Current.Properties.Add("MyToolBox", SharedGlobals.MyToolBox);
                }

				else
				{
					Application.Current.Properties.Add("MyToolBox", SharedGlobals.MyToolBox);
                }
				Application.Current.SavePropertiesAsync();
            };
			ContextActions.Add (deleteAction);




			
            var stackLayoutInner = new StackLayout { Orientation = StackOrientation.Vertical };
			stackLayoutInner.Children.Add(lblItemNum);
			stackLayoutInner.Children.Add(lblDescription);
			stackLayoutInner.WidthRequest = 200;
            var stackLayout = new StackLayout {Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.StartAndExpand};
			stackLayout.Padding = new Thickness(12, 8);
			stackLayout.Children.Add(ItemImage);

			stackLayout.Children.Add(stackLayoutInner);
			stackLayout.Children.Add(lblQTY);

            View = stackLayout;
        }
	}



}
