/*
 * Runs a TV subscription screen in three steps: picking a provider loads its package list from the
 * server, validating a smart card number asks the server for the customer name, and subscribing
 * sends the credentials with the chosen provider, package and card. The subscribe button is the
 * gate between steps: loading packages or starting a validation turns it off, and only a
 * successful validation turns it on. After a subscription attempt, the subscribe button is turned
 * back on whatever the outcome.
 */
using ZalvaZo.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TvSubPage : ContentPage
    {
        public TvSubPage()
        {
            InitializeComponent();

            // The order here matters: Sub_btn_Clicked turns SelectedIndex into the provider code,
            // so DSTv, GOTv and Startimes must stay at positions giving "01", "02" and "03",
            // matching Cable_SelectedIndexChanged.
            Cable.ItemsSource = new List<string> { "DSTv", "GOTv", "Startimes" };
            Sub_btn.IsEnabled = false;

            // Not awaited, so the animation keeps running after the constructor returns.
            bounce();
        }



        /// <summary>
        /// Three chained 250 ms steps, about 750 ms in all, ending at full size 1.
        /// </summary>
        public async void bounce()
        {
            await this.ScaleTo(0.2, 250, Easing.BounceIn);
            await this.ScaleTo(.5, 250, Easing.BounceOut);
            await this.ScaleTo(1, 250, Easing.BounceOut);
        }

        public async void loadCablePrices(string cable)
        {
            // Clearing first stops packages of the previously chosen provider from being picked
            // while the new list loads.
            Package.ItemsSource = null;
            Activity1.IsRunning = true;
            Sub_btn.IsEnabled = false;

            var httpClient = new HttpClient();
            try
            {
                HttpResponseMessage responseMessage = await httpClient.GetAsync("https://www.mobileapi.zenrirex.example/cable_prices.php?cable=" + cable);
                // On any status other than OK, the list stays empty and no message is shown.
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    // Expects a JSON array of strings, and its order decides the package code sent
                    // on subscribe.
                    Package.ItemsSource = JsonConvert.DeserializeObject<List<string>>(await responseMessage.Content.ReadAsStringAsync());
                }
            }
            catch
            {
                await DisplayAlert("", "Failed to load, Check connection.", "Ok");
            }

            Activity1.IsRunning = false;
        }



        private async void Sub_btn_Clicked(object sender, EventArgs e)
        {

            // Codes come from list positions: GOTv at index 1 gives "0" + 2 = "02", and the fifth
            // package (index 4) gives "05". Index 9 would give "010", and no selection (-1) gives
            // "00".
            string data = string.Format("username={0}&password={1}&cable={2}&amount={3}&smartcardno={4}",
                Uri.EscapeDataString(App.Username ?? ""),
                Uri.EscapeDataString(App.Password ?? ""),
                "0" + (Cable.SelectedIndex + 1),
                "0" + (Package.SelectedIndex + 1),
                Uri.EscapeDataString(SmartCardNo.Text ?? "")
                );

            string serviceurl = "https://www.mobileapi.zenrirex.example/subscribetv.php?" + data;
            var httpClient = new HttpClient();

            Activity1.IsRunning = true;
            Sub_btn.IsEnabled = false;
            try
            {
                HttpResponseMessage responseMessage = await httpClient.GetAsync(serviceurl);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    await Task.Delay(2500);
                    // If the body deserializes to null, reading result.response throws and the
                    // catch below shows the connection alert.
                    LogResult result = JsonConvert.DeserializeObject<LogResult>(await responseMessage.Content.ReadAsStringAsync());

                    this.result.Text = result.response;

                    if (result.status == 1)
                    {
                        this.result.TextColor = Color.Green;
                    }
                    else
                    {
                        this.result.TextColor = Color.Red;
                    }

                    await DisplayAlert("", result.response, "Ok");
                }
            }
            catch
            {
                await DisplayAlert("Something went wrong", "Connection err", "Cancel");
            }
            // This runs after any outcome, including a status other than OK, so a new validation
            // is not needed to subscribe again.
            Sub_btn.IsEnabled = true;
            Activity1.IsRunning = false;
        }

        private void Cable_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any other or null selection loads nothing.
            if ((string)Cable.SelectedItem == "DSTv")
            {
                loadCablePrices("01");
            }
            else if ((string)Cable.SelectedItem == "GOTv")
            {
                loadCablePrices("02");
            }
            else if ((string)Cable.SelectedItem == "Startimes")
            {
                loadCablePrices("03");
            }
        }

        private async void Validate_btn_Clicked(object sender, EventArgs e)
        {
            // The provider is sent here as its lowercased name, for example "dstv", not as the
            // numeric code. With no selection, the null-conditional yields null, which the
            // concatenation turns into an empty value.
            string serviceurl = "https://www.mobileapi.zenrirex.example/verifytvuser.php?provider=" + ((string)Cable.SelectedItem)?.ToLower() + "&cardnumber=" + Uri.EscapeDataString(SmartCardNo.Text ?? "");
            var httpClient = new HttpClient();

            Activity1.IsRunning = true;
            Sub_btn.IsEnabled = false;
            Validate_btn.IsEnabled = false;
            try
            {
                HttpResponseMessage responseMessage = await httpClient.GetAsync(serviceurl);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    await Task.Delay(2500);
                    string result = await responseMessage.Content.ReadAsStringAsync();

                    // Any body longer than one character is taken as the customer name. An empty
                    // or one-character body counts as failure, and Sub_btn stays off.
                    if (result.Length > 1)
                    {
                        Validate_lbl.Text = "Customer Name: " + result;
                        Validate_lbl.TextColor = Color.Green;
                        Sub_btn.IsEnabled = true;
                    }
                    else
                    {
                        Validate_lbl.Text = "Could not Validate";
                        Validate_lbl.TextColor = Color.Red;
                    }
                }
            }
            catch
            {
                await DisplayAlert("Something went wrong", "Connection err ", "Cancel");
            }

            // Only Validate_btn is restored here, so Sub_btn keeps whatever state the validation
            // left it in.
            Validate_btn.IsEnabled = true;
            Activity1.IsRunning = false;
        }
    }

}
