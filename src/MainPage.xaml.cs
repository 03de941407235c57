/*
 * Shows the app's root menu-and-detail shell with a balance button that fetches the signed-in
 * user's account record from a login endpoint. The constructor registers the page as the app-wide
 * root and alert target, then starts a balance load. NavigateFromMenu builds each menu page once,
 * caches it in a dictionary keyed by menu id, and swaps it into the detail area. The balance calls
 * save the returned record locally and show the balance. On any failure they show a reload icon,
 * and the button's tap handler is switched between opening the wallet page and retrying.
 */
using Xamarin.Forms;

namespace ZalvaZo.Views
{
	using ZalvaZo.Models;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;

    [DesignTimeVisible(true)]
	public partial class MainPage : MasterDetailPage
	{
        /// <summary>
        /// Caches one NavigationPage per menu id, so a page that is opened again keeps its own
        /// navigation stack.
        /// </summary>
        Dictionary<int, NavigationPage> MenuPages = new Dictionary<int, NavigationPage>();
        public MainPage()
		{
			InitializeComponent();
            // Other code can call App.Display to show a message through this page's alert.
            App.Display = MessageAlert;
            App.RootPage = this;
            MasterBehavior = MasterBehavior.Popover;
            // The detail page from the XAML is registered as the Browse entry, so choosing Browse
            // at startup does not build a second HomePage.
            MenuPages.Add((int)MenuItemType.Browse, (NavigationPage)Detail);
            bal.Text = "...";
            bal.Icon = "reload.png";
            LoadBalance();
            // Once the first load completes, SetBalanceTap replaces this handler with the one that
            // fits the result.
            bal.Clicked += Balance_Clicked;
		}
        /// <summary>
        /// A tap while a balance is shown opens the wallet-funding page through the same menu
        /// navigation.
        /// </summary>
        private async void Balance_Clicked(object sender, EventArgs e)
        {
            await App.RootPage.NavigateFromMenu((int)MenuItemType.FundWallet);
        }

        /// <summary>
        /// A tap after a failed load fetches the balance again.
        /// </summary>
        private void Reload_Clicked(object sender, EventArgs e)
        {
            Balance();
        }

        /// <summary>Makes a tap on the balance run this handler alone.</summary>
        private void SetBalanceTap(EventHandler handler)
        {
            // Both known handlers are removed first, and removing one that is not attached does
            // nothing, so repeated loads never stack handlers.
            bal.Clicked -= Balance_Clicked;
            bal.Clicked -= Reload_Clicked;
            bal.Clicked += handler;
        }

        public async Task NavigateFromMenu(int id)
        {
            if (!MenuPages.ContainsKey(id))
            {
                // Only the ids listed here get a page built. LogOut is handled below without a
                // page.
                switch (id)
                {
                    case (int)MenuItemType.Browse:
                        MenuPages.Add(id, new NavigationPage(new HomePage()));
                        break;
                    case (int)MenuItemType.Account:
                        MenuPages.Add(id, new NavigationPage(new AccountPage()));
                        break;
                    case (int)MenuItemType.Transfer:
                        MenuPages.Add(id, new NavigationPage(new TransferPage()));
                        break;
                    case (int)MenuItemType.FundWallet:
                        MenuPages.Add(id, new NavigationPage(new FundWalletPage()));
                        break;
                    case (int)MenuItemType.WithdrawCash:
                        MenuPages.Add(id, new NavigationPage(new WithdrawPage()));
                        break;
                    case (int)MenuItemType.History:
                        MenuPages.Add(id, new NavigationPage(new HistoryPage()));
                        break;
                    case (int)MenuItemType.ChatWithUs:
                        MenuPages.Add(id, new NavigationPage(new SupportPage()));
                        break;
                    case (int)MenuItemType.Cug:
                        MenuPages.Add(id, new NavigationPage(new ActivateCug()));
                        break;
                    case (int)MenuItemType.About:
                        MenuPages.Add(id, new NavigationPage(new AboutPage()));
                        break;
                }
            }
            if (id != (int)MenuItemType.LogOut)
            {
                var newPage = MenuPages[id];
                // If the chosen page is already shown, nothing changes, including whether the menu
                // is open.
                if (newPage != null && Detail != newPage)
                {
                    Detail = newPage;
                    // On Android it waits 100 ms after swapping the page and before hiding the
                    // popover menu.
                    if (Device.RuntimePlatform == Device.Android)
                        await Task.Delay(100);
                    IsPresented = false;
                }
            }
            else
            {
                bool logout = await DisplayAlert("Logout", "Do you really want to Logout?", "Yes", "No");
                if (logout)
                {
                    // The saved login is removed before the login screen replaces the whole app
                    // root, so this shell and its cached pages are no longer shown.
                    App.DbCon.DropLogin();
                    Application.Current.MainPage = new NavigationPage(new LoginPage());
                }
            }
        }
        public async void MessageAlert(string message)
        {
            await DisplayAlert("", message, "Ok");
        }
        /// <summary>
        /// Retry path: unlike LoadBalance, it keeps the current label text while the request runs
        /// and only clears the icon.
        /// </summary>
        public async void Balance()
        {
            string formcontent = string.Format("username={0}&password={1}", Uri.EscapeDataString(App.Username ?? ""), Uri.EscapeDataString(App.Password ?? ""));
            string uri = "https://www.mobileapi.example/authenticatelogin.php?" + formcontent;
            // Clearing the icon marks the request as running. Every failure branch below puts the
            // reload icon back.
            bal.Icon = "";
            HttpClient httpclient = new HttpClient();
            try
            {
                HttpResponseMessage response = await httpclient.GetAsync(uri);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string dataresult = await response.Content.ReadAsStringAsync();
                    LogResult logResult = JsonConvert.DeserializeObject<LogResult>(dataresult);
                    // The request counts as a success only with HTTP 200 and a parsed body whose
                    // status is 1. Any other result, including a body that parses to null, takes
                    // the retry path.
                    if (logResult != null && logResult.status == 1)
                    {
                        // The record is stored under the current user's id, and its password is
                        // encrypted before it is saved locally.
                        logResult.id = App.UserId;
                        logResult.password = EncryptionHelper.Encrypt(logResult.password);
                        await App.DbCon.SaveLoginAsync(logResult);
                        // For example, a balance of 1500 shows "Balance: N1500".
                        bal.Text = "Balance: N" + logResult.balance;
                        SetBalanceTap(Balance_Clicked);
                    }
                    else
                    {
                        bal.Icon = "reload.png";
                        SetBalanceTap(Reload_Clicked);
                    }
                }
                else
                {
                    bal.Icon = "reload.png";
                    SetBalanceTap(Reload_Clicked);
                }
            }
            catch 
            {
                bal.Icon = "reload.png";
                SetBalanceTap(Reload_Clicked);
            }
            httpclient.Dispose();
        }
        public async void LoadBalance()
        {
            string formcontent = string.Format("username={0}&password={1}", Uri.EscapeDataString(App.Username ?? ""), Uri.EscapeDataString(App.Password ?? ""));
            string uri = "https://www.mobileapi.example/authenticatelogin.php?" + formcontent;
            bal.Icon = "";
            // The first load shows "Updating..." in place of the "..." set by the constructor
            // until the result arrives.
            bal.Text = "Updating...";
            HttpClient httpclient = new HttpClient();

            try
            {
                HttpResponseMessage response = await httpclient.GetAsync(uri);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string dataresult = await response.Content.ReadAsStringAsync();
                    LogResult logResult = JsonConvert.DeserializeObject<LogResult>(dataresult);
                    if (logResult != null && logResult.status == 1)
                    {
                        logResult.id = App.UserId;
                        logResult.password = EncryptionHelper.Encrypt(logResult.password);

                        await App.DbCon.SaveLoginAsync(logResult);
                        bal.Text = "Balance: N" + logResult.balance;
                        SetBalanceTap(Balance_Clicked);
                    }
                    else
                    {
                        bal.Icon = "reload.png";
                        SetBalanceTap(Reload_Clicked);
                    }
                }
                else
                {
                    bal.Icon = "reload.png";
                    SetBalanceTap(Reload_Clicked);
                }

            }
            catch
            {
                bal.Icon = "reload.png";
                SetBalanceTap(Reload_Clicked);
            }
            httpclient.Dispose();
        }
    }
}
