using Xamarin.Forms;

namespace SELTAVO.Droid.Renderers
{
    // On Android this renderer shows SharedGlobals.ActualItemCount as a badge on HomeRoot's My Parts List tab.
    // With no Android here the badge is the count in that tab's title: "MyList (3)", back to "MyList" at 0.
    public class HomeRootRenderer
    {
        /// <summary>
        /// Static, so the last renderer built sets it; the static methods need one built first, as
        /// it starts null.
        /// </summary>
        private static Page MyListTab;

        public HomeRootRenderer(HomeRoot Root)
        {
            // Takes the fourth child, so Root must hold at least four pages.
            MyListTab = Root.Children[3];
            MessagingCenter.Subscribe<ComponentMenuLeafLayout>(this, "Boom", (Sender) => UpdateBadge());
            MessagingCenter.Subscribe<ComponentMenuLeafNoDiagramLayout>(this, "Boom", (Sender) => UpdateBadge());
            MessagingCenter.Subscribe<ToolBoxLayout>(this, "Boom", (Sender) => UpdateBadge());
            MessagingCenter.Subscribe<ToolBox>(this, "Clear", (Sender) => ClearBadge());
        }

        public static void UpdateBadge()
        {
            // A count of zero or less shows the bare title.
            if (SharedGlobals.ActualItemCount > 0)
            {
                MyListTab.Title = string.Format("MyList ({0})", SharedGlobals.ActualItemCount);
            }
            else
            {
                ClearBadge();
            }
        }

        public static void ClearBadge()
        {
            MyListTab.Title = "MyList";
        }
    }
}
