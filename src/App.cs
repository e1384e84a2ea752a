/*
 * Sets the shared product name, version and help contact, then checks service health: when it
 * passes, the main page is the tabbed home root with its My List badge renderer attached;
 * otherwise it is the no-network page.
 */
using Xamarin.Forms;
using SELTAVO.Droid.Renderers;

namespace SELTAVO
{
    // the application that the platform (Android's MainActivity) loads
    public class App : Application
    {
        public App()
        {
            SharedGlobals.ProductName = "Soldelin";
            SharedGlobals.Version = "6.0.0";
            SharedGlobals.HelpEmail = "mobilesupport@soldelin.example";

            if (SharedData.ServiceHealth())
            {
                HomeRoot Root = new HomeRoot();
                new HomeRootRenderer(Root);
                MainPage = Root;
            }
            else
            {
                MainPage = new NoNetwork();
            }
        }
    }
}
