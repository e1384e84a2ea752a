using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace SELTAVO
{
    // the camera scanner for the serial number: the scanned code goes to SearchSpaSN, which puts it in its entry when it appears again
    public class ScanPage : ZXingScannerPage
    {
        public ScanPage()
        {
            Title = "Scan";
            OnScanResult += (Result) =>
            {
                IsScanning = false; // one code, one return to the search
                // Navigation is UI work, so it runs on the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Set before the pop, so SearchSpaSN's OnAppearing reads the new code.
                    SharedGlobals.BarCodeData = Result.Text;
                    await Navigation.PopAsync();
                });
            };
        }
    }
}
