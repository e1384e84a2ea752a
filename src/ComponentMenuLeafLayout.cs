using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.IO;
using System.Data;

namespace SELTAVO
{
    /// <summary>
    /// List cell for one leaf-item row: thumbnail, item number, name and a red flag when the row
    /// has a service note. Its context action adds the item to SharedGlobals.MyToolBox.
    /// </summary>
    public class ComponentMenuLeafLayout : ViewCell
    {
        
        public ComponentMenuLeafLayout()
        {
            //This sets up the layout page for the items below the diagram for the specific things.
            Image ItemImage = new Image();
            // Holds the image bytes of the row currently bound, so the context action can store
            // them with the toolbox item.
            byte[] RawImage = null;
            Label lblMenuItem = new Label { Text = "MenuItemName", FontSize = 10, TextColor = SharedGlobals.TheameColor };
            Label lblMenuItemNumber = new Label { Text = "MenuItemNumber", FontSize = 12, TextColor = SharedGlobals.TheameColor };
            Label lblServiceNote = new Label { Text = string.Empty, FontSize = 10, TextColor = Color.Red };
            //what do we do once a binding occurs
            this.BindingContextChanged += (sender, e) =>
            {
                //from the ROW that is bound.
                DataRow ThisRowItem = (DataRow)BindingContext;
                // The cell can be rebound to another row. A null context leaves the previous text
                // in place.
                if (ThisRowItem == null) return;

                lblMenuItem.Text = ThisRowItem.ItemArray[2].ToString();
                lblMenuItemNumber.Text = ThisRowItem.ItemArray[1].ToString();

                // Cleared first so a rebound cell does not keep the flag from its previous row.
                lblServiceNote.Text = string.Empty;
                // Any non-empty column 3 shows the flag. A DBNull value prints as empty and shows
                // none.
                if(ThisRowItem.ItemArray[3].ToString().Length > 0)
                {
                    lblServiceNote.Text = "IMPORTANT INFORMATION AVAILABLE";
                }

                try
                {
                    // The cast inside the lambda only runs when the image loads. The cast on the
                    // next line throws for a non-byte value such as DBNull, so the catch clears
                    // both fields before Source is set.
                    ImageSource IS = ImageSource.FromStream(() => { return new MemoryStream((byte[])ThisRowItem.ItemArray[0]); });
                    RawImage = (byte[])ThisRowItem.ItemArray[0];
                    ItemImage.Source = IS;
                }
                catch (Exception)
                {
                    // no image no biggie...
                    RawImage = null;
                    ItemImage.Source = null;
                }
            };

            

            StackLayout itemNumLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { lblMenuItemNumber, lblServiceNote } };
            //This adds the actual numbers to the second line
            StackLayout cellWrapper = new StackLayout { Orientation = StackOrientation.Vertical, Children = { itemNumLayout, lblMenuItem } };

            // This right or hold pop up menu allows you to "Add To My Parts List" (or a Shopping Cart within the commerce mobile app)
            MenuItem addToPartList = new MenuItem { Text = "Add To My Parts List", IsDestructive = false, };
            addToPartList.SetBinding(MenuItem.CommandParameterProperty, new Binding(".")); // bind the Context toget the Note ID.
            addToPartList.Clicked += (sender, e) => // code that is to be run after the eventd of clicking add to toolbox occurs
            {
                // The toolbox is keyed by the item-number label text, so it always follows the row
                // bound at the moment of the click.
                if (!SharedGlobals.MyToolBox.ContainsKey(lblMenuItemNumber.Text))
                {
                    ToolBoxItem tmeTool = new ToolBoxItem(lblMenuItemNumber.Text, lblMenuItem.Text, RawImage, 1);
                    SharedGlobals.MyToolBox.Add(lblMenuItemNumber.Text, tmeTool);
                    SharedGlobals.ActualItemCount++;
                    // Sent with ComponentMenuLeafLayout as the sender type. Only subscriptions
                    // made for that type receive it.
                    MessagingCenter.Send<ComponentMenuLeafLayout>(this, "Boom");
                }
                else
                {
                    // An existing entry has its count raised by one and is then removed and added
                    // back. ActualItemCount rises by one on either path.
                    ToolBoxItem actualitem = null;
                    SharedGlobals.MyToolBox.TryGetValue(lblMenuItemNumber.Text, out actualitem);
                    actualitem.UpdateCount(1);
                    SharedGlobals.MyToolBox.Remove(lblMenuItemNumber.Text);   // remove the item from the toolboxdic
                    SharedGlobals.MyToolBox.Add(lblMenuItemNumber.Text, actualitem);
                    SharedGlobals.ActualItemCount++;
                    MessagingCenter.Send<ComponentMenuLeafLayout>(this, "Boom");
                }
            };
            this.ContextActions.Add(addToPartList); //context Action Item.

            //This is the final layout of the page... and creating the units for it
            var layout = new StackLayout
            {
                Padding = new Thickness(12, 8),
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = { ItemImage, cellWrapper },
            };
            //returns a view that contains a object, which has many things.
            View = layout;
        }
    }
}
