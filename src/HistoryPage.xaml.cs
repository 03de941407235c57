using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZalvaZo.Models;

namespace ZalvaZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryPage : ContentPage
    {
        public HistoryPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Read again each time the page shows, so rows replaced in the meantime appear; newest
            // first.
            HistoryList.ItemsSource = LocalDb.database.Table<History>().OrderByDescending(history => history.TransactionDate).ToList();
        }

        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await App.RootPage.NavigateFromMenu((int)MenuItemType.Home);
            });
            return true;
        }

        private async void HistoryList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;
            // Cleared so the same row can be opened again. This raises the handler once more with
            // null, which the check above skips.
            HistoryList.SelectedItem = null;
            await Navigation.PushAsync(new HistoryDetailPage((History)e.SelectedItem));
        }
    }
}
