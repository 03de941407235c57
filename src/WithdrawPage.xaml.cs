using ZalvaZo.Models;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WithdrawPage : ContentPage
    {
        public WithdrawPage()
        {
            InitializeComponent();
            App.RootPage.Balance();
        }
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () => {
                await App.RootPage.NavigateFromMenu((int)MenuItemType.Home);
            });

            return true;
        }

        private async void Withdraw_btn_Clicked(object sender, EventArgs e)
        {
            ValidateIndicator.IsRunning = true;
            Withdraw_btn.IsEnabled = false;
            Withdraw_lbl.Text = "Processing...";

            string memberAuth = "username=" + Encode(App.Username) + "&password=" + Encode(App.Password) + "&tpsd=" + Encode(Transaction_Psd.Text) + "&amount=" + Encode(Amount.Text);
            string url_remote = "https://www.mobileapi.walletservice.example/submitwithdrawal.php?" + memberAuth;
            var client = new HttpClient();
            
            try
            {
                var result = await client.GetAsync(url_remote);
                result.EnsureSuccessStatusCode();

                if (result.StatusCode == HttpStatusCode.OK)
                {
                    await Task.Delay(2500);
                    string response = await result.Content.ReadAsStringAsync();
                    var results = JsonConvert.DeserializeObject<LogResult>(response);

                    if (results != null && results.status == 1)
                    {

                        Withdraw_lbl.Text = results.response;
                        Withdraw_lbl.TextColor = Color.Green;
                        await DisplayAlert("Withdraw", results.response, "OK");
                    }
                    else if (results != null && results.status == 0)
                    {
                        Withdraw_lbl.Text = results.response;
                        Withdraw_lbl.TextColor = Color.Red;
                        await DisplayAlert("Transfer", results.response, "OK");
                    }
                    else
                    {
                        Withdraw_lbl.Text = "Something went Wrong";
                        Withdraw_lbl.TextColor = Color.Red;
                    }
                }
            }
            catch
            {
                Withdraw_lbl.Text = "Connection Failed";
                Withdraw_lbl.TextColor = Color.Red;
                await DisplayAlert("Transfer", "Connection Failed", "OK");
            }
            client.Dispose();
            ValidateIndicator.IsRunning = false;
            Withdraw_btn.IsEnabled = true;
        }

        private static string Encode(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }
    }
}
