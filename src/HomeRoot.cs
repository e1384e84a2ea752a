/*
 * Builds the main tabbed page with five tabs: Home, SPA search, part search, ToolBox and Help.
 * Whenever the page appears while no user is logged in, it opens a Logon page modally.
 */
using Xamarin.Forms;

namespace SELTAVO
{
    public class HomeRoot : TabbedPage
    {
        public HomeRoot()
        {
            Title = "Home";

            Children.Add(new Home()
            {
                Icon = "TLV_GL_HM.png"
            });

            // The two search pages are wrapped in a NavigationPage so they get their own
            // navigation stack. The tab shows the NavigationPage's Title and Icon.
            Children.Add(new NavigationPage(new SearchSpa() { Title = "SPA Search" })
            {
                Title = "SPA",
                Icon = "TLV_GL_SS.png",
            });

            Children.Add(new NavigationPage(new SearchPart() { Title = "Part Search"})
            {
                Title = "Part",
                Icon = "TLV_GL_PS.png",
            });

            Children.Add(new ToolBox()
            {
                Icon = "TLV_GL_PL.png"
            });

            Children.Add(new Help()
            {
                Title = "Help",
                Icon = "TLV_GL_Help.png"
            });
        }

        public void LoadItAndroid()
        {
            if (!SharedGlobals.IsLoggedIn)
            {
                Navigation.PushModalAsync(new Logon());
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!SharedGlobals.IsLoggedIn)
            {
                // PushModalAsync is not awaited, so OnAppearing returns before the Logon page is
                // shown.
                Navigation.PushModalAsync(new Logon());
            }
        }
    }
}
