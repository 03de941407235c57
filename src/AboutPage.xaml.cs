using ZalvaZo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Back returns to Home through the menu; true tells the platform the press is handled, so
        /// the page is never popped.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await App.RootPage.NavigateFromMenu((int)MenuItemType.Home);
            });
            return true;
        }
    }
}
