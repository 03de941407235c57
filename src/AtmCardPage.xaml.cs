/*
 * Collects card details on this page, encrypts the PIN with a key derived from App.SKey, stores
 * the card on App.AtmCard, and sends the card fields with the stored username, password, amount
 * and reference as query parameters of a GET request. Only an HTTP 200 reply is read. A JSON
 * status of 1 shows the reply in green, saves the transaction references on App and opens
 * TokenPage. Any other status shows the reply in red and in an alert.
 */
using ZalvaZo.Models;
using EncryptionService;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AtmCardPage : ContentPage
    {
        public AtmCardPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null becomes an empty string, and reserved characters are percent-encoded, so "a
        /// b&amp;c" becomes "a%20b%26c" and cannot split the query string.
        /// </summary>
        static string Esc(object value) => Uri.EscapeDataString(value?.ToString() ?? "");

        async void Continue_Clicked(object sender, EventArgs e)
        {
            var encryptor = new RavePaymentDataEncryption();

            var encryptionKey = encryptor.GetEncryptionKey(App.SKey);
            var pin = Pin.Text;
            // Month, year and CVV are joined with pipes, so "04", "27" and "123" give "04|27|123".
            var data1 = Mnth.Text + "|" + Yr.Text + "|" + Cvv.Text;

            var pinCode = encryptor.EncryptData(encryptionKey, pin);

            App.AtmCard = new ZalvaZo.Models.Card()
            {
                Data1 = data1,
                Pin = pinCode,
                CardNo = CardNo.Text
            };

            var ps = $"username={Esc(App.Username)}&password={Esc(App.Password)}&cardno={Esc(CardNo.Text)}&amount={Esc(App.Amount)}&txref={Esc(App.Ref)}&post_data={Esc(pinCode)}&post_data1={Esc(data1)}";
            var uripath = $"https://mobileapi.payments.example/rave_pay.php?" + ps;

            var client = new HttpClient();

            // The button stays disabled until the finally block, which blocks a second request
            // while one is pending.
            Activity1.IsRunning = true;
            Continue.IsEnabled = false;

            try
            {
                var response = await client.GetAsync(uripath);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var log = await response.Content.ReadAsStringAsync();
                    var content = JsonConvert.DeserializeObject<LogResult>(log);

                    if (content.status == 1)
                    {
                        var r = content.response;

                        result.Text = r;
                        result.TextColor = Color.Green;
                        result.IsVisible = true;

                        // TokenPage is pushed only after these references are stored on App.
                        App.TxRef = content.txRef;
                        App.FlwRef = content.flwRef;

                        await Navigation.PushAsync(new TokenPage());
                    }
                    else
                    {
                        result.Text = content.response;
                        result.TextColor = Color.Red;
                        result.IsVisible = true;

                        await DisplayAlert("", content.response, "Ok");

                    }
                }
            }
            catch
            {
                // Any network failure or JSON parse exception ends up here.
                await DisplayAlert("Something went wrong", $"Connection err ", "Ok");
            }

            finally
            {
                Continue.IsEnabled = true;
                Activity1.IsRunning = false;
                client.Dispose();
            }
        }
    }
}
