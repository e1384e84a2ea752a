// Stand-in for ZXing.Net.Mobile.Forms, the camera scanner page. There is no camera here:
// the driver hands the page a ZXing.Result, as the camera would on reading a code.
using System;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public event Action<Result> OnScanResult;

        // The camera scans while this is on: from when the page appears.
        public bool IsScanning { get; set; }

        protected override void OnAppearing() => IsScanning = true;

        // The camera reads a code.
        public void Scan(Result result)
        {
            if (IsScanning) OnScanResult?.Invoke(result);
        }
    }
}
