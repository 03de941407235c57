/*
 * Collects card details from the form, passes the PIN through EncryptData with a key derived from
 * App.SKey, and sends them with the user's credentials, amount and reference as a GET query
 * string. A JSON reply with status 1 stores the returned references in App.RegData and opens
 * ActivateTokenPage; any other status shows the server's message in red and in an alert.
 */
using EncryptionService;
using ZalvaZo.Models;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardActivationPage : ContentPage
    {
        public CardActivationPage()
        {
            InitializeComponent();
        }

        private async void Continue_Clicked(object sender, EventArgs e)
        {
            var enc = new RavePaymentDataEncryption();
            string sKey = enc.GetEncryptionKey(App.SKey);
            string pin = Pin.Text;
            // Joins month, year and CVV with "|", so inputs 04, 27 and 123 give "04|27|123", which
            // is sent as post_data1 without EncryptData.
            string dt = Mnth.Text + "|" + Yr.Text + "|" + Cvv.Text;
            string encPin = enc.EncryptData(sKey, pin);
            // App.AtmCard is set before the request, so it keeps these values even if activation
            // fails.
            App.AtmCard = new Card
            {
                Data1 = dt,
                Pin = encPin,
                CardNo = CardNo.Text
            };

            // Null app values become empty strings before escaping, but encPin and dt have no such
            // guard.
            string param = string.Format("username={0}&password={1}&cardno={2}&amount={3}&txref={4}&post_data={5}&post_data1={6}",
                Uri.EscapeDataString(App.Username ?? ""), Uri.EscapeDataString(App.Password ?? ""), Uri.EscapeDataString(CardNo.Text ?? ""),
                Uri.EscapeDataString(App.Amount ?? ""), Uri.EscapeDataString(App.Ref ?? ""), Uri.EscapeDataString(encPin), Uri.EscapeDataString(dt));
            string url = "https://mobileapi.payments.example/rave_activate.php?" + param;
            var httpClient = new HttpClient();
            Activity1.IsRunning = true;
            // Disabling Continue blocks a duplicate request while this one is pending; the last
            // lines re-enable it.
            Continue.IsEnabled = false;
            try
            {
                var response = await httpClient.GetAsync(url);
                // A non-OK status shows nothing and falls through to the reset lines.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var templates = JsonConvert.DeserializeObject<LogResult>(await response.Content.ReadAsStringAsync());

                    if (templates.status == 1)
                    {
                        string res = templates.response;
                        result.Text = res;
                        result.TextColor = Color.Green;
                        result.IsVisible = true;
                        // ActivateTokenPage reads these references from App.RegData, so they are
                        // set before navigating.
                        App.RegData.TxRef = templates.txRef;
                        App.RegData.FlwRef = templates.flwRef;
                        App.RegData.Amount = App.Amount;
                        await Navigation.PushAsync(new ActivateTokenPage());
                    }
                    else
                    {
                        result.Text = templates.response;
                        result.TextColor = Color.Red;
                        result.IsVisible = true;
                        await DisplayAlert("", templates.response, "Ok");
                    }
                }
            }
            catch
            {
                // Also catches a null reply body, which makes the templates.status read throw.
                await DisplayAlert("Connection err", "Something went wrong", "Cancel");
            }
            httpClient.Dispose();
            Continue.IsEnabled = true;
            Activity1.IsRunning = false;
        }
    }
}
