/*
 * Submits a withdrawal from a page whose back button leads to the Home menu entry instead of
 * popping. The click handler locks the button and starts the spinner. It then sends the stored
 * login, the transaction password and the amount as one escaped GET query. Finally it maps the
 * JSON status to a coloured label and an alert before unlocking the button.
 */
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

            // Returning true tells Xamarin.Forms the press was handled, so the default pop is
            // cancelled and only the queued Home navigation runs.
            return true;
        }

        private async void Withdraw_btn_Clicked(object sender, EventArgs e)
        {
            ValidateIndicator.IsRunning = true;
            Withdraw_btn.IsEnabled = false;
            Withdraw_lbl.Text = "Processing...";

            string parameters = "username=" + Encode(App.Username) + "&password=" + Encode(App.Password) + "&tpsd=" + Encode(Transaction_Psd.Text) + "&amount=" + Encode(Amount.Text);
            string url = "https://www.mobileapi.walletservice.example/submitwithdrawal.php?" + parameters;
            var client = new HttpClient();
            
            try
            {
                var response = await client.GetAsync(url);
                // Any non-2xx status throws here and lands in the catch, so the user sees
                // Connection Failed rather than a server message.
                response.EnsureSuccessStatusCode();

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    await Task.Delay(2500);
                    string json = await response.Content.ReadAsStringAsync();
                    var logResult = JsonConvert.DeserializeObject<LogResult>(json);

                    // Status 1 means success and 0 a refusal. Any other value, or a null result
                    // from a JSON body of null, falls to the generic message.
                    if (logResult != null && logResult.status == 1)
                    {

                        Withdraw_lbl.Text = logResult.response;
                        Withdraw_lbl.TextColor = Color.Green;
                        await DisplayAlert("Withdraw", logResult.response, "OK");
                    }
                    else if (logResult != null && logResult.status == 0)
                    {
                        Withdraw_lbl.Text = logResult.response;
                        Withdraw_lbl.TextColor = Color.Red;
                        await DisplayAlert("Transfer", logResult.response, "OK");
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
            // Null becomes an empty value and reserved characters are percent-escaped, so an
            // amount typed as 5&x=1 is sent as 5%26x%3D1 and adds no parameter.
            return Uri.EscapeDataString(value ?? string.Empty);
        }
    }
}
