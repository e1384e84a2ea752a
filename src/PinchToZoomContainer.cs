using System;
using Xamarin.Forms;

namespace SELTAVO
{
    // holds an Overhead or a Diagram image that the user zooms with a pinch
    public class PinchToZoomContainer : ContentView
    {
        public PinchToZoomContainer()
        {
            PinchGestureRecognizer Pinch = new PinchGestureRecognizer();
            Pinch.PinchUpdated += (sender, e) =>
            {
                // e.Scale is the change since the previous update, so multiplying adds up the
                // pinch; other statuses leave the scale alone.
                if (e.Status == GestureStatus.Running)
                {
                    // never smaller than the normal size
                    Content.Scale = Math.Max(1, Content.Scale * e.Scale);
                }
            };
            GestureRecognizers.Add(Pinch);
        }
    }
}
