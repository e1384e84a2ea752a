/*
 * Lets callers fire the appearing hooks by hand, and SendAppearing pushes a modal Logon page when
 * nobody is logged in.
 */
using Xamarin.Forms;

namespace SELTAVO
{
	public class BaseContentPage : ContentPage
	{
		public BaseContentPage()
		{

		}

		public void SendAppearing()
		{
			this.OnAppearing();
			base.OnAppearing();
			if (!SharedGlobals.IsLoggedIn)
			{
				this.Navigation.PushModalAsync(new Logon());
			}
		}

		public void SendDisappearing()
		{
			this.OnDisappearing();
		}
	}

}
