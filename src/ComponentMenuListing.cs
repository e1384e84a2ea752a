/*
 * A page that lists one level of a parts menu for a make, model and year, and opens the next page
 * when an entry is tapped. Each entry's value is a comma-separated record whose field 0 picks the
 * route. "0" loads a submenu into another instance of this page. "1" loads thumbnails and opens a
 * leaf page, or builds a synthetic submenu when there are none. "2" loads leaf items for a numeric
 * group range. The page's IsBusy flag is set around most of the awaited SharedData calls and
 * drives the activity indicator.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using System.Data;

namespace SELTAVO
{
    public class ComponentMenuListing : ContentPage
	{
		public ComponentMenuListing(string Make, string Model, string Year, string NextListType, string ParrentNode, string ParrentName, Dictionary<string, string> MenuPage)
		{
            // Callers in this class pass the tapped entry's Key, so the title names the menu item
            // that led here.
            Title = ParrentName;
		    CreateMenu(Make, Model, Year, NextListType, ParrentNode, ParrentName, MenuPage);
        }

	    void CreateMenu(string Make, string Model, string Year, string NextListType, string ParrentNode, string ParentName, Dictionary<string, string> MenuPage)
        {

            // A dictionary enumerates as KeyValuePair<string,string>, so each cell binds to one
            // pair and shows its Key.
            ListView lstView = new ListView
            {
                ItemsSource = MenuPage,
                ItemTemplate = new DataTemplate(typeof(ComponentMenuListingLayout))

            };

            // The indicator's binding context is the page itself, so its visibility follows the
            // page's IsBusy.
            var getDataIndic = new ActivityIndicator
            {
                IsEnabled = true,
                IsRunning = true,
                BindingContext = this
            };

            getDataIndic.SetBinding(IsVisibleProperty, "IsBusy");

            Label model = new Label { Text = string.Format("{0} {1} {2}", Make, Model, Year) };
            model.HorizontalOptions = LayoutOptions.CenterAndExpand;

            // Subscriptions
            lstView.ItemSelected += async (sender, e) =>
            {
                // Clearing the selection on the next line raises ItemSelected again with null, and
                // this return ends that second call.
                if (e.SelectedItem == null) return;
                lstView.SelectedItem = null; // so the same entry opens again once back
                KeyValuePair<string, string> itemKVP = (KeyValuePair<string, string>)e.SelectedItem;
                // For example, the value "1,42,0,0,0" gives ItemData[0] "1", which selects the
                // thumbnail route, and ItemData[1] "42", which is passed as the image id.
                var ItemData = itemKVP.Value.Split(',');

                switch (ItemData[0])
				{
                    //Standard SubMenu Item Coming ItemData[0]
                    case "0":
                        //Display SubMenu
                        Dictionary<string, string> SubMenu = new Dictionary<string, string> { };
                        IsBusy = true;
						// ItemData[2] is the parent node id for the next level; the new page
						// receives the loaded submenu directly.
						SubMenu = await SharedData.AS_GetNextLevelDetailSelection(Model: Model, Year: Year, ParentNodeID: ItemData[2]);
                        IsBusy = false;
                        await Navigation.PushAsync(new ComponentMenuListing(Make, Model, Year, ItemData[0], ItemData[2], itemKVP.Key, SubMenu));
                        break;

                    //Item coming with Diagram ItemData[1]
                    case "1":
                        //Launch Item Menu page
                        DataTable ItemThumbs = new DataTable();
                        IsBusy = true;
                        ItemThumbs = await SharedData.AS_GetItemThumbAndDescription(Model: Model, Year: Year, ImageID: ItemData[1]);
                        IsBusy = false;

                        // With no thumbnail rows, the item is treated as a range listing and
                        // rebuilt as a submenu instead of opening a leaf page.
                        if (ItemThumbs.Rows.Count == 0)
                        {
                            //we have no image meaning we have no Diagram
                            //we need to re-workl another datatable for all the range listings.
                            string[] ModelSplit = Model.Split(' ');
                            DataTable RangeTable = new DataTable();
							RangeTable = await SharedData.AS_GetSecondLevelDiagramData(ModelSplit[0], Year, ItemData[1]);

                            //Transform into the dictionay table.
                            Dictionary<string, string> ANewMenu = new Dictionary<string, string> { };

                            foreach (DataRow row in RangeTable.Rows)
                            {
                                var ckey = row[0].ToString().Split('^');
                                // A row[0] of "a^B^c^d^e^F" yields the key "B" and the value
                                // "1,F,0,0,0", so tapping it on the next page takes the thumbnail
                                // route with image id F. Each row needs at least six '^' fields,
                                // and a repeated key makes Dictionary.Add throw.
                                ANewMenu.Add(ckey[1], string.Format("{0},{1},{2},{3},{4}", "1", ckey[5], "0", "0", "0"));
                            }

                            //Navigate to new Menu
                            await Navigation.PushAsync(new ComponentMenuListing(Make, Model, Year, "0", "1", itemKVP.Key, ANewMenu));
                        }
                        else
                        {
                            //We have an image, no diagram.
                            await Navigation.PushAsync(new ComponentMenuLeaf
                                                        (Make, 
                                                         Model, 
                                                         Year, 
                                                         SharedGlobals.Region.ToString(), 
                                                         ItemData[1],
                                                         ItemData[1],
                                                         itemKVP.Key, 
                                                         ItemThumbs));
                        }
                        break;


                    //Item coming with no Diagram PartChildSKU ItemData[3], PartParentSKU ItemData[4]
                    case "2":
                        //Launch Item Menu page
                        DataTable LeafNoDiagram = new DataTable();
                        IsBusy = true;
                        string Parent = string.Empty;
                        string Child = string.Empty;
                        //lets make sure the parentSKU is less than childSKU
                        if (System.Convert.ToInt32(ItemData[4]) < System.Convert.ToInt32(ItemData[3]))
                        {
                            Parent = ItemData[4];
                            Child = ItemData[3];
                        }
                        else
                        {
                            Parent = ItemData[3];
                            Child = ItemData[4];
                        }

						LeafNoDiagram = await SharedData.AS_GetLeafItemsNoDiagram(ParentGroup: Parent, ChildGroup: Child, Model: Model, Year: Year);
                        IsBusy = false;

                        await Navigation.PushAsync(new ComponentMenuLeafNoDiagram(Parent, Child, Model, Year, Make, itemKVP.Key, LeafNoDiagram));
                        break;

                    case "9":
                        // Entries of type "9" only show an alert and open no page.
                        await DisplayAlert("MenuListing", "Case 9", "OK");
                        break;
                }

            };

            // Some per platform formatting. This is because Android and IOS both have their own ASS...!! RE : nav bar and stuff

            switch (Device.RuntimePlatform)
            {
                // Only iOS gets extra padding, mainly 20 at the top; Android keeps the default.
                case Device.iOS:
                    Padding = new Thickness(10, 20, 10, 5);
                    break;
                case Device.Android:
                    break;
            }

            // The save
            Content = new StackLayout
            {
                Children =
                {
                    model,
                    getDataIndic,
                    lstView
                }
            };
        }
	}
}
