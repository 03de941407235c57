/*
 * Page code that points the app-wide alert delegate at its own dialog, mirrors the chosen picker
 * item into a text field, and turns the back button into navigation to the home menu entry.
 */
using System;
using ZalvaZo.Models;
using ZalvaZo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivateCug
    {
        public ActivateCug()
        {
            InitializeComponent();
            App.Display = MessageAlert;
        }

        public async void MessageAlert(string message)
        {
            await DisplayAlert("", message, "Ok");
        }

        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (sender != null)
                Network.Text = (string)Networks.SelectedItem;
        }

        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await App.RootPage.NavigateFromMenu((int)MenuItemType.Home);
            });

            // Returning true tells Xamarin.Forms the press is handled, so the default page pop
            // does not follow.
            return true;
        }
    }
}
