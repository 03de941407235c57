using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        // In the order of MenuItemType, so that an entry's index is its id.
        private readonly List<string> menuItems = new List<string>
        {
            "Home", "Account", "Transfer", "Fund Wallet", "Withdraw Cash", "History", "Chat with us", "CUG", "About", "Log Out"
        };

        public MenuPage()
        {
            InitializeComponent();
            ListViewMenu.ItemsSource = menuItems;
        }

        private async void ListViewMenu_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;
            // Cleared so that the same entry can be chosen again.
            ListViewMenu.SelectedItem = null;
            await App.RootPage.NavigateFromMenu(menuItems.IndexOf((string)e.SelectedItem));
        }
    }
}
