using Xamarin.Forms;
using System.Data;
using System;
using System.Collections.Generic;

namespace SELTAVO
{
    /// <summary>
    /// Same item list as ComponentMenuLeaf, for leaves without a diagram: there is no diagram
    /// button and no title, and the cells use ComponentMenuLeafNoDiagramLayout.
    /// </summary>
    public class ComponentMenuLeafNoDiagram : ContentPage
    {
        public ComponentMenuLeafNoDiagram(string ParentGroup, string ChildGroup, string Model, string Year, string Make,string LeafName, DataTable MenuPage)
        {
            // The constructor's argument order differs from CreateMenu's, which takes Make first,
            // then Model and Year, then the groups.
            CreateMenu(Make,Model,Year,ParentGroup,ChildGroup, LeafName, MenuPage);
        }
        private void CreateMenu(string Make,string Model, string Year,string ParentGroup, string ChildGroup,string LeafName,DataTable MenuPage)
        {

            //This creates the top label.

            var label = new Label { Text = string.Format("{0} {1} {2}",Make, Model, Year), };
            label.HorizontalOptions = LayoutOptions.CenterAndExpand;

            //Create the List Of items with the images and detail button below
            ListView lv = new ListView();
            lv.ItemsSource = MenuPage.Rows;
            lv.ItemTemplate = new DataTemplate(typeof(ComponentMenuLeafNoDiagramLayout));
            // this is a listview that shows a preview item and appairs clickable.
            // Right click or hold will allow user to ADD that item to My parts.
            // i.e the shopping cart in commerce

            //This function happens when you click on a specfic item.
            lv.ItemSelected += async (sender, e) =>
            {
                // Clearing SelectedItem raises ItemSelected again with null, and this return
                // ignores that second event.
                if (e.SelectedItem == null) return;
                lv.SelectedItem = null; // so the same row opens again once back
                IsBusy = true;
                //DETAIL VIEW .. action 
                // this should go to the detailpart page
                DataTable tmedet = await SharedData.AS_GetItemDetail(((DataRow)e.SelectedItem).ItemArray[1].ToString());
                // The detail lookup uses column 1 of the tapped row, and the returned table must
                // hold at least one row.
                await Navigation.PushAsync(new DetailPart(tmedet.Rows[0]));
                IsBusy = false;
            };



            //Page creation
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = { label, lv }
            };

            Content = layout;

        }
    }
   
}
