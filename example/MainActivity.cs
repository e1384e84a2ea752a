// The host's part, as Android's MainActivity does it on a phone: it tells the app the screen's size, loads the app and starts it.
// Here it then prints what the page in front shows.
using System;
using Xamarin.Forms;
using SELTAVO;

public static class MainActivity
{
    public static void Main()
    {
        SharedGlobals.sW = 1080;
        SharedGlobals.sH = 1920;
        App app = new App();
        app.SendStart();

        Page page = app.PageInFront;
        Console.WriteLine("== {0} ==", page.Title ?? page.GetType().Name);
        foreach (Element element in page.Descendants())
        {
            if (element is Label label) Console.WriteLine(label.Text);
            if (element is Button button) Console.WriteLine("[{0}]", button.Text);
            if (element is Entry entry) Console.WriteLine("[{0}]", entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text);
        }
    }
}
