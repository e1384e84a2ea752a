/*
 * Lets the user pick a brand, then a model, then a year from three cascading pickers, and then
 * opens a details page for that model and year. Brands come from the first column of the table
 * passed in, and each later picker is refilled from a SharedData lookup keyed on the text of the
 * choice before it. Three local flags, captured by the event handlers, record which pickers have
 * had a selection. The search button checks those flags and all three indexes before it fetches
 * details. The page's IsBusy flag drives the activity indicator around each lookup.
 */
using System;
using System.Data;
using Xamarin.Forms;

namespace SELTAVO
{
    public class SearchSpaEntry : ContentPage
    {
        ActivityIndicator AI;
        public SearchSpaEntry(DataTable dtBrands)
        {
            AI = new ActivityIndicator
            {
                IsEnabled = true,
                IsRunning = true,
                BindingContext = this
            };
            // BindingContext is the page itself, so IsVisible follows the page's IsBusy, and each
            // handler shows or hides the spinner just by setting IsBusy.
            AI.SetBinding(ActivityIndicator.IsVisibleProperty, "IsBusy");
            // These flags are only ever set to true, never back to false, so the search handler
            // also checks each SelectedIndex.
            bool Model = false, Make = false, Year = false;
            Button btnSearch = new Button
            {
                Text = "Search",
                BackgroundColor = SharedGlobals.TheameColor,
                WidthRequest = 240,
                BorderWidth = 1,
                TextColor = Color.White
            };
            Label TitleLbl = new Label
            {
                Text = "Select the Brand, Model and Year",
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            AbsoluteLayout MainLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            MainLayout.Padding = new Thickness(2);
            Label lblBrand = new Label { Text = "Brand", HorizontalOptions = LayoutOptions.Center };
            Label lblModel = new Label { Text = "Model", HorizontalOptions = LayoutOptions.Center };
            Label lblYear = new Label { Text = "Year", HorizontalOptions = LayoutOptions.Center };
            Picker pkrBrand = new Picker { Title = "Click to Select", VerticalOptions = LayoutOptions.CenterAndExpand, WidthRequest = 240 };
            Picker pkrModel = new Picker { Title = "Click to Select", VerticalOptions = LayoutOptions.CenterAndExpand, WidthRequest = 240 };
            Picker pkrYear = new Picker { Title = "Click to Select", VerticalOptions = LayoutOptions.CenterAndExpand, WidthRequest = 240 };

            // Only column 0 of each row is read; an empty table leaves the brand picker with no
            // items.
            foreach (DataRow row in dtBrands.Rows)
            {
                pkrBrand.Items.Add(row[0].ToString());
            }
            pkrBrand.SelectedIndexChanged += async (sender, args) => 
            {
                // An index of -1 means nothing is selected, so the user gets an alert and no
                // models are loaded.
                if (pkrBrand.SelectedIndex == -1)
                {
                    await DisplayAlert("Brand Selctor", "Please Choose a Brand", "OK");
                }
                else
                {
                    Make = true;
                    IsBusy = true;
                    // The lookup is keyed on the brand's display text, and IsBusy stays true only
                    // while this await is pending.
                    DataTable models = await SharedData.AS_GetModels(pkrBrand.Items[pkrBrand.SelectedIndex]);
                    IsBusy = false;
                    // Both dependent lists are cleared, because the years of the old model no
                    // longer apply once the brand changes.
                    pkrModel.Items.Clear();
                    pkrYear.Items.Clear();
                    foreach(DataRow Row in models.Rows)
                    {
                        pkrModel.Items.Add(Row[0].ToString());      
                    }
                }
            };
            // This sets the flag on any change, even one to -1, so the search handler's index
            // check is what actually requires a year.
            pkrYear.SelectedIndexChanged += (sender, e) => { Year = true; };
            pkrModel.SelectedIndexChanged += async (sender, args) =>
            {
                // While the model list is empty, for example just after the brand handler clears
                // it, the handler does nothing and shows no alert.
                if (pkrModel.Items.Count > 0)
                {
                if (pkrModel.SelectedIndex == -1)
                {
                    await DisplayAlert("Model Selctor", "Please Choose a Year", "OK");
                }
                else
                {
                    Model = true;
                    IsBusy = true;
                        // Years are looked up by the model text alone; the brand is not passed.
                        DataTable Years = await SharedData.AS_GetYears(pkrModel.Items[pkrModel.SelectedIndex]);
                   IsBusy = false;
                    pkrYear.Items.Clear();
                    foreach(DataRow Row in Years.Rows)
                    {
                        pkrYear.Items.Add(Row[0].ToString());
                    }
                }
                }
            };
            btnSearch.Clicked += async (sender, e) =>
            {
                // For example, if the brand and model are chosen but the year picker has never
                // fired, Year is false and the alert below is shown.
                if (Make && Model != false && Year != false && pkrBrand.SelectedIndex != -1 && pkrModel.SelectedIndex != -1 && pkrYear.SelectedIndex != -1)
                {
                   IsBusy = true;
                    DataTable dataTable = new DataTable();
                    // Details are fetched by model and year; the brand is only handed on to
                    // DetailSpa.
                    dataTable = await SharedData.AS_GetSpaDetails(pkrModel.Items[pkrModel.SelectedIndex], pkrYear.Items[pkrYear.SelectedIndex]);
                    await Navigation.PushAsync(new DetailSpa(pkrBrand.Items[pkrBrand.SelectedIndex], pkrModel.Items[pkrModel.SelectedIndex], pkrYear.Items[pkrYear.SelectedIndex], dataTable));
                   // This runs only after PushAsync completes, so the spinner stays visible
                   // through the navigation.
                   IsBusy = false;
                }
                else
                {
                    await DisplayAlert("SPA Search", "Please Select all three values for search criteria.", "OK");
                   IsBusy = false;
                }
            };
            AbsoluteLayout.SetLayoutFlags(lblBrand, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutFlags(lblModel, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutFlags(lblYear, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutFlags(pkrBrand, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutFlags(pkrModel, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutFlags(pkrYear, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutFlags(btnSearch, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutFlags(AI, AbsoluteLayoutFlags.All);
            // With AbsoluteLayoutFlags.All, x and y are fractions of the layout: labels sit at 0.1
            // across, pickers are centred at 0.5, rows step down by 0.1, and y = 1 puts the button
            // at the bottom edge.
            AbsoluteLayout.SetLayoutBounds(lblBrand, new Rectangle(0.1, 0.1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(pkrBrand, new Rectangle(0.5, 0.2, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(lblModel, new Rectangle(0.1, 0.3, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(pkrModel, new Rectangle(0.5, 0.4, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(lblYear, new Rectangle(0.1, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(pkrYear, new Rectangle(0.5, 0.6, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(AI, new Rectangle(0.5, 0.8, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutBounds(btnSearch, new Rectangle(0.5, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            MainLayout.Children.Add(lblBrand);
            MainLayout.Children.Add(pkrBrand);
            MainLayout.Children.Add(lblModel);
            MainLayout.Children.Add(pkrModel);
            MainLayout.Children.Add(lblYear);
            MainLayout.Children.Add(pkrYear);
            MainLayout.Children.Add(AI);
            MainLayout.Children.Add(btnSearch);
            // Only iOS gets extra page padding; Android keeps the default.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    Padding = new Thickness(10, 20, 10, 5);
                    break;
                case Device.Android:
                    break;
            }
            // The title label is stacked above the absolute layout, which fills the rest of the
            // height.
            Content = new StackLayout
            {
                Children = {
                      TitleLbl,
                    MainLayout,

                }
            };
        }
    }
}
