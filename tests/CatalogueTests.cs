/*
 * Drives the app through the Driver helpers it imports statically. Each test signs in, moves
 * between pages by tapping or selecting visible text, and waits with Until for the page or value
 * it expects. It then checks what the front page shows against Data, the catalogue JSON it reads.
 * Shared state such as SharedGlobals.MyToolBox and ActualItemCount is read directly to confirm
 * what the list actions stored.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Xamarin.Forms;
using Xunit;
using ZXing;
using static SELTAVO.Tests.Driver;

namespace SELTAVO.Tests
{
    public class CatalogueTests
    {
        /// <summary>
        /// Signs in, opens Search By Serial on the SPA tab, types the serial and searches, then
        /// waits for the detail page. screenWidth is passed on to LoginAs, which is how the serial
        /// test controls the derived image height.
        /// </summary>
        static DetailSpa OpenSpa(string serial, int screenWidth = 0)
        {
            LoginAs("dealer", "Spa-2026", screenWidth);
            Tap(Tab("SPA"), "Search By Serial");
            Page search = Until<SearchSpaSN>();
            Find<Entry>(search).Text = serial;
            Tap(search, "Search");
            return Until<DetailSpa>();
        }

        /// <summary>
        /// This property is read again on each use, so after every Select or Back it gives the list
        /// on whichever page is now in front.
        /// </summary>
        static ListView List => Find<ListView>(Front);

        static byte[] DataImage(JsonNode image) => Convert.FromBase64String((string)image);

        /// <summary>
        /// First throws if the number is not in Data, so a typo in a test fails loudly rather than
        /// comparing against null.
        /// </summary>
        static JsonNode Item(string number) => Data["Items"].AsArray().First(item => (string)item["ItemNumber"] == number);

        [Fact]
        public void SearchByEntryPicksBrandModelYearAndOpensTheSpa()
        {
            LoginAs("dealer", "Spa-2026");
            Page spaTab = Tab("SPA");
            // Replies are held until letThrough runs, which keeps the page in its busy state long
            // enough for the spinner check.
            Action letThrough = HoldService();
            Tap(spaTab, "Search By Entry");
            // while the lines are on their way the page shows it is busy
            Assert.True(Find<ActivityIndicator>(spaTab).IsVisible);
            letThrough();
            Page search = Until<SearchSpaEntry>();
            Picker[] pickers = search.Descendants().OfType<Picker>().ToArray();
            Assert.Equal(new[] { "Soldelin", "Norrirel" }, pickers[0].Items);

            Tap(search, "Search");
            // Searching before all three pickers are set gives this alert instead of navigating.
            Assert.Equal("Please Select all three values for search criteria.", NextAlert().Message);

            Pick(pickers[0], "Soldelin");
            // The model picker fills only after the brand is picked, so this waits until its first
            // item is no longer null.
            Until(() => pickers[1].Items.FirstOrDefault());
            Assert.Equal(new[] { "Soldelin Aurora", "Soldelin Vista" }, pickers[1].Items);
            Pick(pickers[1], "Soldelin Aurora");
            Until(() => pickers[2].Items.FirstOrDefault());
            Assert.Equal(new[] { "2019", "2020" }, pickers[2].Items);
            Pick(pickers[2], "2020");
            Tap(search, "Search");

            DetailSpa spa = Until<DetailSpa>();
            // Captions end with a colon and are dropped. What remains is the title, brand, model
            // and year joined, followed by the six spec values in page order.
            Assert.Equal(new[] { "Soldelin Soldelin Aurora 2020", "213 x 213 x 91 cm", "1300 l", "415 kg", "240V 50A", "Yes", "2 x 50 sq ft" },
                Texts(spa).Where(text => !text.EndsWith(":")));
        }

        [Fact]
        public void SearchBySerialFindsTheSpaOrSaysWhy()
        {
            // The serial is typed in lower case, and the page title below shows it upper-cased.
            DetailSpa spa = OpenSpa("sa19000123", screenWidth: 1281);
            Assert.Contains("SA19000123 Soldelin Aurora 2019", Texts(spa));
            Assert.Contains("408 kg", Texts(spa));

            Back();
            Page search = Until<SearchSpaSN>();
            // A width of 1281 gives an image height of 1281 / 3.5 = 366.
            Assert.Equal(1281 / 3.5, Find<Image>(search).HeightRequest);
            // Each pair is a serial and part of the alert it must raise. There is one alert per
            // search, read in order: unknown, not found, invalid and empty.
            foreach (var (serial, message) in new[] { ("ZZ99999999", "was not Found"), ("TX20000654", "was not Found"), ("SX00000000", "is not Valid"), ("", "Please Enter A Valid Serial Number") })
            {
                Find<Entry>(search).Text = serial;
                Tap(search, "Search");
                Assert.Contains(message, NextAlert().Message);
            }
        }

        [Fact]
        public void ScanPutsTheCodeInTheSerialEntry()
        {
            LoginAs("dealer", "Spa-2026");
            Tap(Tab("SPA"), "Search By Serial");
            Tap(Until<SearchSpaSN>(), "Press To Scan");

            ScanPage scan = Until<ScanPage>();
            scan.Scan(new Result("NC21000789", null, null, BarcodeFormat.CODE_128));
            // the camera reads the code again before the page is gone
            scan.Scan(new Result("NC21000789", null, null, BarcodeFormat.CODE_128));
            // ScanPage turned IsScanning off on the first result, so the second Scan raised no
            // event and only one PopAsync ran. The search page is therefore in front, showing the
            // scanned code.
            Page search = Until<SearchSpaSN>();
            Assert.Equal("NC21000789", Find<Entry>(search).Text);
            Tap(search, "Search");
            Assert.Contains("NC21000789 Norrirel Cascade 2021", Texts(Until<DetailSpa>()));
        }

        [Fact]
        public void OverheadShowsTheSpaImageWhichAPinchZooms()
        {
            Tap(OpenSpa("SA19000123"), "Overhead");

            PinchToZoomContainer zoom = Find<PinchToZoomContainer>(Until<Overhead>());
            Assert.Equal(DataImage(Data["Spas"][0]["Image"]), Bytes(((Image)zoom.Content).Source));
            PinchGestureRecognizer pinch = (PinchGestureRecognizer)zoom.GestureRecognizers.Single();
            pinch.SendPinch(zoom, 2.5);
            Assert.Equal(2.5, zoom.Content.Scale);
            // 2.5 × 0.2 gives 0.5, which the Math.Max in PinchToZoomContainer raises back to the
            // normal scale of 1.
            pinch.SendPinch(zoom, 0.2);
            Assert.Equal(1, zoom.Content.Scale);
        }

        [Fact]
        public void OverheadOfASpaWithoutImageSaysSo()
        {
            // no image, then an empty one
            foreach (string serial in new[] { "SV20000456", "AT21000321" })
            {
                Tap(OpenSpa(serial), "Overhead");

                Assert.Equal("There sems to be an issue with this Image", NextAlert().Message);
                // After the alert, no Overhead page is pushed and the detail page stays in front.
                Assert.IsType<DetailSpa>(Front);
            }
        }

        [Fact]
        public void ComponentsOpenEachKindOfEntry()
        {
            Tap(OpenSpa("SA19000123"), "Components");
            Assert.Equal("Components", Until<ComponentMenuListing>().Title);
            // Each cell of the top menu carries a single text, its name.
            Assert.Equal(new[] { "Pumps", "Jets", "Plumbing", "Filters", "Covers" }, List.Cells.Select(cell => Texts(cell).Single()));

            Action letThrough = HoldService();
            Select(List, "Pumps");
            // while the submenu is on its way the list shows it is busy
            Assert.True(Find<ActivityIndicator>(Front).IsVisible);
            letThrough();
            // Submenus reuse the listing page, so the wait is on the front title becoming the
            // chosen entry.
            Assert.Equal(new[] { "Jet Pump", "Pump Fittings" }, Until(() => Front.Title == "Pumps" ? List : null).Cells.Select(cell => Texts(cell).Single()));
            Back();
            // back on the list, the same entry opens again
            Select(List, "Pumps");
            Until(() => Front.Title == "Pumps" ? List : null);
            Back();

            Select(List, "Jets");
            Page leaf = Until<ComponentMenuLeaf>();
            // Leaf cells read number, note flag and description. 2001 has a service note, so the
            // flag is shown, while 2002 has none and shows an empty string.
            Assert.Equal(new[] { "2001", "IMPORTANT INFORMATION AVAILABLE", "Directional Jet 3in" }, Texts(List.Cells[0]));
            Assert.Equal(new[] { "2002", "", "Pulsator Jet 5in" }, Texts(List.Cells[1]));
            Assert.Equal(DataImage(Item("2001")["Image"]), Bytes(Find<Image>(List.Cells[0]).Source));
            Back();

            Select(List, "Plumbing");
            Assert.Equal(new[] { "Manifolds", "Valves" }, Until(() => Front.Title == "Plumbing" ? List : null).Cells.Select(cell => Texts(cell).Single()));
            Select(List, "Valves");
            Assert.Equal("3101", Texts(Until<ComponentMenuLeaf>()).ElementAt(1));
            Back();
            // The first Back leaves the Valves leaf and the second leaves the Plumbing submenu,
            // returning to the top list.
            Back();

            Select(List, "Filters");
            Until<ComponentMenuLeafNoDiagram>();
            Assert.Equal(new[] { "4001", "4002", "4003" }, List.Cells.Select(cell => Texts(cell)[0]));
            Assert.Equal("IMPORTANT INFORMATION AVAILABLE", Texts(List.Cells[0])[1]);
            Back();

            Select(List, "Covers");
            // Covers opens no page and raises only this alert.
            Assert.Equal("Case 9", NextAlert().Message);
        }

        [Fact]
        public void LeafShowsItsDiagramAndPartDetails()
        {
            Tap(OpenSpa("SA19000123"), "Components");
            Until<ComponentMenuListing>();
            Select(List, "Jets");
            Tap(Until<ComponentMenuLeaf>(), "View Jets Diagram");

            Image diagram = (Image)Find<PinchToZoomContainer>(Until<Diagram>()).Content;
            Assert.Equal(DataImage(Data["Diagrams"]["JETS"]), Bytes(diagram.Source));
            Back();

            Select(List, "2001");
            DetailPart part = Until<DetailPart>();
            Assert.Equal("2001", Texts(part)[0]);
            Assert.Equal("Directional Jet 3in", Texts(part)[1]);
            Assert.Equal("Turn left to release from the wall fitting.", Find<Editor>(part).Text);
            Assert.Equal(DataImage(Item("2001")["Image"]), Bytes(Find<Image>(part).Source));
            Back();
            // The same part must open a second time after returning from it.
            Select(List, "2001");
            Until<DetailPart>();
            Back();
            Back();

            Select(List, "Filters");
            Until<ComponentMenuLeafNoDiagram>();
            Select(List, "4002");
            Assert.Equal("Filter Lid", Texts(Until<DetailPart>())[1]);
            Back();
            Select(List, "4002");
            Until<DetailPart>();
        }

        [Fact]
        public void CellsTheListRebindsShowTheirNewRowOrNone()
        {
            Tap(OpenSpa("SA19000123"), "Components");
            Until<ComponentMenuListing>();
            Select(List, "Pumps");
            Until(() => Front.Title == "Pumps" ? List : null);
            Select(List, "Pump Fittings");
            Until<ComponentMenuLeafNoDiagram>();
            // Row finds the cell whose row has item number 1005, a part with no picture.
            Assert.Null(Find<Image>(Row(List, "1005")).Source);
            // a cell that showed a part is bound to a part without a picture
            List.Cells[0].BindingContext = Row(List, "1005").BindingContext;
            // The old picture must be cleared, not kept from the row the cell showed before.
            Assert.Null(Find<Image>(List.Cells[0]).Source);
            List.Cells[0].ContextActions.Single().Activate();
            // The cell's only context action adds its row to the tool box, here with no image
            // bytes.
            Assert.True(SharedGlobals.MyToolBox.TryGetValue("1005", out ToolBoxItem ring) && ring.ImageData == null);
            Back();
            Back();
            // A null context must not throw in the cell's binding handlers.
            List.Cells[0].BindingContext = null;

            Select(List, "Jets");
            Until<ComponentMenuLeaf>();
            List.Cells[0].BindingContext = null;
            List.Cells[1].BindingContext = Row(List, "2003").BindingContext;
            Assert.Null(Find<Image>(List.Cells[1]).Source);
            List.Cells[1].ContextActions.Single().Activate();
            Assert.True(SharedGlobals.MyToolBox.TryGetValue("2003", out ToolBoxItem escutcheon) && escutcheon.ImageData == null);
            Back();

            Select(List, "Filters");
            Until<ComponentMenuLeafNoDiagram>();
            List.Cells[0].BindingContext = List.Cells[1].BindingContext;
            // Rebinding the first cell shows the second row's number, its empty note flag and its
            // description.
            Assert.Equal(new[] { "4002", "", "Filter Lid" }, Texts(List.Cells[0]));
            List.Cells[0].BindingContext = null;
        }

        [Fact]
        public void PartSearchFindsANumberOrSaysWhy()
        {
            LoginAs("dealer", "Spa-2026");
            Page search = Tab("Part");
            foreach (var (number, message) in new[] { ("", "Please Enter a Valid Part Number"), ("9999", "Item Number Not Found") })
            {
                Find<Entry>(search).Text = number;
                Tap(search, "Search");
                // StartsWith is used because the alert may carry more text after this prefix.
                Assert.StartsWith(message, NextAlert().Message);
            }

            Find<Entry>(search).Text = "1004";
            Tap(search, "Search");
            Assert.Equal("Pump Gasket", Texts(Until<DetailPart>())[1]);
            // A successful search empties the part entry.
            Assert.Equal("", Find<Entry>(search).Text);

            // a part without a picture shows none and goes on the list
            Back();
            Find<Entry>(search).Text = "1005";
            Tap(search, "Search");
            DetailPart part = Until<DetailPart>();
            Assert.Null(Find<Image>(part).Source);
            Tap(part, "Add To My Parts List");
            Assert.True(SharedGlobals.MyToolBox.TryGetValue("1005", out ToolBoxItem ring) && ring.ImageData == null);
            // The row on the My List tab also shows no picture for this part.
            Assert.Null(Find<Image>(Row(Find<ListView>(Tab("MyList")), "1005")).Source);
        }

        [Fact]
        public void AddingPartsCountsThemOnTheMyListTab()
        {
            LoginAs("dealer", "Spa-2026");
            Page search = Tab("Part");
            Find<Entry>(search).Text = "1001";
            Tap(search, "Search");
            Tap(Until<DetailPart>(), "Add To My Parts List");
            // Tapping twice on the same detail page adds the part twice, so the count is 2, not 1.
            Tap(Front, "Add To My Parts List");
            Back();
            // Index 3 is the tab that HomeRootRenderer keeps and retitles.
            Page myList = ((TabbedPage)Application.Current.MainPage).Children[3];
            Assert.Equal("MyList (2)", myList.Title);

            Tap(Tab("SPA"), "Search By Serial");
            Find<Entry>(Until<SearchSpaSN>()).Text = "SA19000123";
            Tap(Front, "Search");
            Tap(Until<DetailSpa>(), "Components");
            Until<ComponentMenuListing>();
            Select(List, "Pumps");
            Until(() => Front.Title == "Pumps" ? List : null);
            Select(List, "Jet Pump");
            Until<ComponentMenuLeaf>();
            Row(List, "1001").ContextActions.Single().Activate();
            Back();
            Select(List, "Pump Fittings");
            Until<ComponentMenuLeafNoDiagram>();
            Row(List, "1004").ContextActions.Single().Activate();

            // Part 1001 was added twice from the search and once from its leaf, giving 3, and 1004
            // once. ActualItemCount is 3 + 1 = 4, which the renderer shows as "MyList (4)".
            Assert.True(SharedGlobals.MyToolBox.TryGetValue("1001", out ToolBoxItem pump) && pump.Count == 3);
            Assert.True(SharedGlobals.MyToolBox.TryGetValue("1004", out ToolBoxItem gasket) && gasket.Count == 1);
            Assert.Equal(4, SharedGlobals.ActualItemCount);
            Assert.Equal("MyList (4)", myList.Title);
        }
    }
}
