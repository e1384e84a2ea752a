/*
 * Shows a titled page in which the source of a given image is redisplayed at the shared screen
 * size, inside a PinchToZoomContainer.
 */
using Xamarin.Forms;

namespace SELTAVO
{
    public class Diagram : ContentPage
    {
        public Diagram(string MenuName, Image imgDiagram)
        {
            Label PageHeader = new Label
            {
                Text = MenuName,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center
            };

            // Only the Source of the passed Image is used. Its own size, aspect and other settings
            // are not carried over, and the new Image requests the full sW by sH from
            // SharedGlobals.
            var img = new Image
            {
                Source = imgDiagram.Source,
                WidthRequest = SharedGlobals.sW,
                HeightRequest = SharedGlobals.sH
            };

            // As on the details page, only iOS gets padding with a 20-unit top inset.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    Padding = new Thickness(10, 20, 10, 5);
                    break;
                case Device.Android:
                    break;
            }
            StackLayout StackLayout = new StackLayout { 
            Children = 
                {
                    PageHeader,
                    new PinchToZoomContainer
                    {
                        Content = img
                    }
                }
            };
            Content = StackLayout;
        }
    }
}
