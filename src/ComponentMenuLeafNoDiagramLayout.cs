/*
 * A list cell that shows one DataRow as a thumbnail, an item number with an optional red notice,
 * and a name, and offers a context action that adds the row's part to the shared toolbox. The
 * row's columns are read by position: 0 is image bytes, 1 the item number, 2 the name, and 3 a
 * note. Two lambdas share the captured labels and RawImage: the binding handler fills them, and
 * the Clicked handler later reads them to build or bump the toolbox entry.
 */
using System;
using System.IO;

using Xamarin.Forms;

using System.Data;

namespace SELTAVO
{
    public class ComponentMenuLeafNoDiagramLayout : ViewCell
	{
        public ComponentMenuLeafNoDiagramLayout()
		{
            Label lblMenuItem = new Label { Text = "MenuItemName", FontSize = 10, TextColor = SharedGlobals.TheameColor };
            Label lblMenuItemNumber = new Label { Text = "MenuItemNumber", FontSize = 12, TextColor = SharedGlobals.TheameColor };
            Label lblServiceNote = new Label { Text = string.Empty, FontSize = 10, TextColor = Color.Red };

            StackLayout itemNumLayout = new StackLayout {Orientation = StackOrientation.Vertical, Children = { lblMenuItemNumber, lblServiceNote } };

            Image ItemImage = new Image();
            // Holds the bytes of the currently bound row so that a part added from the context
            // menu carries the same image the cell shows.
            byte[] RawImage = null;

            BindingContextChanged += (object sender, EventArgs e) =>
            {
                System.Data.DataRow ThisRowItem = (DataRow)BindingContext;
                // Casting a null context yields null and exits here; a context of any other type
                // throws at the cast.
                if (ThisRowItem == null) return;

                lblMenuItem.Text = ThisRowItem.ItemArray[2].ToString();
                lblMenuItemNumber.Text = ThisRowItem.ItemArray[1].ToString();
                try
				{
				    // Clears the note first so that a row whose column 3 is empty, or DBNull
				    // (whose ToString is empty), does not keep a note from an earlier context.
				    lblServiceNote.Text = string.Empty;
				    if (ThisRowItem.ItemArray[3].ToString().Length > 0)
				    {
					    lblServiceNote.Text = "IMPORTANT INFORMATION AVAILABLE";
				    }
					ImageSource imgsrc = ImageSource.FromStream(() => { return new MemoryStream((byte[])ThisRowItem.ItemArray[0]); });
					ItemImage.Source = imgsrc;
                    RawImage = (byte[])ThisRowItem.ItemArray[0];
				}
				catch (Exception)
				{
					RawImage = null;
					ItemImage.Source = null;
					Console.WriteLine();
				}
            };
            StackLayout cellWrapper = new StackLayout { Orientation = StackOrientation.Horizontal,  Children = { itemNumLayout , lblMenuItem } };

            MenuItem addToPartList = new MenuItem { Text = "Add To My Parts List", IsDestructive = false};

            // Binds the parameter to the whole bound DataRow, although the Clicked handler reads
            // the labels instead.
            addToPartList.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            addToPartList.Clicked += (sender, e) => {
                // Parts are keyed by the displayed item number, column 1, so two rows with the
                // same number share one toolbox entry.
                if (!SharedGlobals.MyToolBox.ContainsKey(lblMenuItemNumber.Text))
                {
                    ToolBoxItem NewPart = new ToolBoxItem(lblMenuItemNumber.Text, lblMenuItem.Text, RawImage, 1);
                    SharedGlobals.MyToolBox.Add(lblMenuItemNumber.Text, NewPart);
                    // The count rises on both branches, so it counts taps rather than distinct
                    // parts: adding the same part twice gives 2.
                    SharedGlobals.ActualItemCount++;
                    // Notifies any MessagingCenter subscriber of "Boom", with this cell as the
                    // sender.
                    MessagingCenter.Send<ComponentMenuLeafNoDiagramLayout>(this, "Boom");
                }
                else
                {
                    ToolBoxItem foundItem = null;
                    SharedGlobals.MyToolBox.TryGetValue(lblMenuItemNumber.Text, out foundItem);
                    // The existing entry is given UpdateCount(1), then removed and re-added under
                    // the same key.
                    foundItem.UpdateCount(1);
                    SharedGlobals.MyToolBox.Remove(lblMenuItemNumber.Text);
                    SharedGlobals.MyToolBox.Add(lblMenuItemNumber.Text, foundItem);
                    SharedGlobals.ActualItemCount++;
                    MessagingCenter.Send<ComponentMenuLeafNoDiagramLayout>(this, "Boom");
                }
            };

            ContextActions.Add(addToPartList);
            
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(12, 8),
                Children = { ItemImage, cellWrapper } 
            };
		}
    }
}
