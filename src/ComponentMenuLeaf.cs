using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Xamarin.Forms;

namespace SELTAVO
{
    /// <summary>
    /// Page listing the items under one leaf of the component menu, with a button that opens the
    /// leaf's diagram.
    /// </summary>
    public class ComponentMenuLeaf : ContentPage
    {
        public ComponentMenuLeaf(string Make, string Model, string Year, string Region, string ImageID,string DiagramID, string LeafName, DataTable MenuPage)
        {
            CreateMenu(Make, Model, Year, Region, ImageID,DiagramID, LeafName, MenuPage);
            this.Title = LeafName;
        }
        private void CreateMenu(string Make, string Model, string Year, string Region, string ImageID,string DiagramID, string LeafName, DataTable MenuPage)
        {

            //This creates the top label and button to view the diagram.

            var label = new Label { Text = string.Format("{0} {1} {2}", Make, Model, Year), };
            label.HorizontalOptions = LayoutOptions.CenterAndExpand;

            var button = new Button { Text = string.Format("View {0} Diagram", LeafName), BorderWidth = 1, BackgroundColor = SharedGlobals.TheameColor, WidthRequest = 240, TextColor = Color.White };

            //Create the List Of items with the images and detail button below
            ListView lv = new ListView();
            // Each DataRow becomes one ComponentMenuLeafLayout cell, which reads column 0 as image
            // bytes, 1 as item number, 2 as name and 3 as service note.
            lv.ItemsSource = MenuPage.Rows;
            lv.ItemTemplate = new DataTemplate(typeof(ComponentMenuLeafLayout));
            // this is a listview that shows a preview item and appairs clickable.
            // Right click or hold will allow user to ADD that item to My parts.
            // i.e the shopping cart in commerce

            //This function happens when you click on a specfic item.
            lv.ItemSelected += async (sender, e) =>
            {
                // Clearing SelectedItem on the next line raises ItemSelected again with null, and
                // this return ignores that second event.
                if (e.SelectedItem == null) return;
                lv.SelectedItem = null; // so the same row opens again once back
                IsBusy = true;
                //DETAIL VIEW .. action 
                // this should go to the detailpart page
                DataTable tmeDet = await SharedData.AS_GetItemDetail(((DataRow)e.SelectedItem).ItemArray[1].ToString());
                // The detail lookup uses column 1 of the tapped row, and the returned table must
                // hold at least one row for Rows[0].
                await Navigation.PushAsync(new DetailPart(tmeDet.Rows[0]));
                IsBusy = false;
            };

            button.Clicked += async (sender, e) =>
            {
                //Viweing of diagrams here
                Image img = new Image { Aspect = Aspect.AspectFit };
                DataTable DXdiagram =
           SharedData.GetExpDiagram(DiagramID);

                // A null table means no diagram. Otherwise the first row's ImageData must hold the
                // image bytes.
                if (DXdiagram != null)
                {
                    // FromStream calls this factory each time the image loads, so every load gets
                    // a fresh stream over the same bytes.
                    img.Source = ImageSource.FromStream(() => { return new MemoryStream((byte[])DXdiagram.Rows[0]["ImageData"]); });
                    
                    await Navigation.PushAsync(new Diagram(LeafName, img));
                }
                else
                {
                    await DisplayAlert("View Diagram", "No Diagram Avaliable \n Please inform the Norrirel support team.", "OK");
                }
            };

            //Page creation
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = { label, lv, button }
            };

            Content = layout;

        }
    }
}
