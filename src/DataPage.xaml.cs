/*
 * Runs a data-purchase page: building the page fills the Network picker from a provider list and
 * plays a scale animation, and neither call is awaited. Picking a network maps its name to an id
 * and loads that network's prices into the Amount picker. Buying sends the stored credentials,
 * both picker positions and the mobile number in one GET request, then shows the returned message.
 * The Activity1 spinner and Buy_btn are shared by all three requests, and each request turns them
 * on and off itself.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZalvaZo.Models;
namespace ZalvaZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataPage : ContentPage
    {
        public DataPage()
        {
            InitializeComponent();
            // This placeholder shows until a network is picked, because loadPrices replaces it
            // with the price list.
            Amount.ItemsSource = new List<String> { "Pls Select a Network" };
            loadProviders();
            bounce();
        }

        /// <summary>
        /// The page scales 0.2, then 0.5, then 1 over 1000 ms in total, and each step waits for the
        /// previous one.
        /// </summary>
        public async void bounce() //bounce page animation
        {
            await this.ScaleTo(0.2, 250, Easing.BounceIn);
            await this.ScaleTo(0.5, 250, Easing.BounceOut);
            await this.ScaleTo(1, 500, Easing.BounceOut);
        }

        public async void loadProviders()
        {
            Activity1.IsRunning = true;
            // Buy stays disabled after the load unless the server answers 200, so a failed load
            // leaves nothing to buy.
            Buy_btn.IsEnabled = false;
            Data_Container.IsEnabled = false;
            Data_Container.Opacity = 0.5;
            HttpClient client = new HttpClient();

            try
            {
                string url = $"https://api.topup-service.example/list_data_providers.php";
                HttpResponseMessage response = await client.GetAsync(url);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The 2.5 s pause keeps the spinner visible before the list appears.
                    await Task.Delay(2500);
                    string json = await response.Content.ReadAsStringAsync();
                    Network.ItemsSource = JsonConvert.DeserializeObject<List<string>>(json);
                    Buy_btn.IsEnabled = true;

                    Data_Container.IsEnabled = true;
                    Data_Container.Opacity = 1;
                }
                else
                {
                    // A non-OK reply is still parsed as a provider list and unlocks the pickers,
                    // but Buy stays disabled.
                    await Task.Delay(2500);
                    string json = await response.Content.ReadAsStringAsync();
                    Network.ItemsSource = JsonConvert.DeserializeObject<List<string>>(json);
                    Data_Container.IsEnabled = true;
                    Data_Container.Opacity = 1;
                }

            }
            catch
            {
                // Any exception, from the network or from JSON parsing, ends here and leaves the
                // container dimmed and disabled.
                await DisplayAlert("", "Failed to load, Check connection.", "Ok");
            }

            Activity1.IsRunning = false;
        }

        /// <summary>
        /// Holds the id of the most recently requested network, so a late reply for an earlier pick
        /// can be recognised.
        /// </summary>
        string pricesNet;

        public async void loadPrices(string net)
        {
            pricesNet = net;
            // The old prices are cleared so they can't be chosen while the new ones load.
            Amount.ItemsSource = null;
            Activity1.IsRunning = true;
            Buy_btn.IsEnabled = false;

            HttpClient client = new HttpClient();


            try
            {
                HttpResponseMessage response = await client.GetAsync($"https://api.topup-service.example/data_prices.php?net=" + net);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string json = await response.Content.ReadAsStringAsync();
                    // If id "1" is picked and then "2", pricesNet becomes "2" before the reply for
                    // "1" arrives, so that reply is dropped.
                    if (net == pricesNet)
                        Amount.ItemsSource = JsonConvert.DeserializeObject<List<string>>(json);

                }
                else
                {
                    
                    await DisplayAlert("", "Failed to load, Check connection.", "Ok");

                }

            }
            catch
            {
                await DisplayAlert("", "Failed to load, Check connection.", "Ok");
            }

            Activity1.IsRunning = false;
            // Buy is re-enabled whether the load succeeded or not.
            Buy_btn.IsEnabled = true;
        }



        async void Buy_Clicked(object sender, EventArgs e)
        {
            // The amount and network are sent as SelectedIndex + 1, so the third item gives 3 and
            // no selection (-1) gives 0. Null text becomes an empty string before escaping.
            string payload = "username=" + Uri.EscapeDataString(App.Username ?? "") + "&password=" + Uri.EscapeDataString(App.Password ?? "") + "&amount=" + (Amount.SelectedIndex + 1) + "&network=" +
                (Network.SelectedIndex + 1) + "&mobilenumber=" + Uri.EscapeDataString(MobileNumber.Text ?? "");
            string url = "https://api.topup-service.example/subscribedata.php?" + payload;
            HttpClient client = new HttpClient();
            Activity1.IsRunning = true;
            Buy_btn.IsEnabled = false;
            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                // A non-OK status shows no message and only restores the button and spinner.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    await Task.Delay(2500);
                    string json = await response.Content.ReadAsStringAsync();
                    var rs = JsonConvert.DeserializeObject<LogResult>(json);
                    result.Text = rs.response;
                    // A status of 1 colours the server's message green, and any other value
                    // colours it red.
                    if (rs.status == 1)
                    {
                        result.TextColor = Color.Green;

                    }
                    else
                    {
                        result.TextColor = Color.Red;
                    }
                    await DisplayAlert("", rs.response, "Ok");




                }

            }
            catch
            {
                await DisplayAlert("Something went wrong", "Connection err", "Cancel");
            }
            Buy_btn.IsEnabled = true;
            Activity1.IsRunning = false;
        }

        private void Network_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Each of the four known names maps to an id from "1" to "4". Any other name, or no
            // selection, loads nothing and leaves Amount as it was.
            if ((string)Network.SelectedItem == "Airtel")
            {
                loadPrices("1");
            }

            else if ((string)Network.SelectedItem == "Mtn")
            {
                loadPrices("2");
            }

            else if ((string)Network.SelectedItem == "Glo")
            {
                loadPrices("3");
            }

            else if ((string)Network.SelectedItem == "9Mobile")
            {
                loadPrices("4");
            }
        }
    }



}
