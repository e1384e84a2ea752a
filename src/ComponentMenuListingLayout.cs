/*
 * A list cell that shows the Key of the bound key-value pair in a medium-size themed label.
 */
using System;
using Xamarin.Forms;

namespace SELTAVO
{
    public class ComponentMenuListingLayout : ViewCell
	{
        public ComponentMenuListingLayout()
		{
            Label lblMenuItem = new Label{ Text = "MenuItemName", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), TextColor = SharedGlobals.TheameColor};

            BindingContextChanged += (object sender, EventArgs e) =>
            {
                // The label inherits the cell's binding context, so "Key" resolves against the
                // bound pair; the binding is set again on every context change.
                lblMenuItem.SetBinding(Label.TextProperty,"Key");
            };
          
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(12, 8),
                Children = { lblMenuItem  }
            };
		}
    }
}
