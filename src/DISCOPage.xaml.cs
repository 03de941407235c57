/*
 * Drives an electricity-payment screen: on construction it fills the distributor picker from a
 * remote list, then the user picks a distributor and package, validates a meter number and submits
 * a payment. Picker positions are turned into one-based, zero-prefixed codes in both the validate
 * and submit URLs, so the order of the downloaded distributor list decides which code is sent.
 * Validation must succeed before the submit button is enabled, and that button stays hidden until
 * a validate or submit call finishes. Each network call runs Activity1 as a busy indicator.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using ZalvaZo.Models;
using Newtonsoft.Json;
using System.Net;

namespace ZalvaZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DISCOPage : ContentPage
    {
        
        public DISCOPage()
        {
            InitializeComponent();
            // Placeholder shown until the load replaces ItemsSource; loadDistributors is not
            // awaited, so the constructor carries on at once.
            Distributor.ItemsSource = new List<string>() { "Pls Select a Distributor" };
            loadDistributors();
            Sub_Btn.IsVisible = false;
            bounce();
        }

        /// <summary>
        /// Three chained scale animations of 250 ms each (0.2, then 0.5, then 1), so the page
        /// settles at full size after about 750 ms.
        /// </summary>
        public async void bounce()
        {
            await this.ScaleTo(0.2, 250, Easing.BounceIn);
            await this.ScaleTo(0.5, 250, Easing.BounceOut);
            await this.ScaleTo(1, 250, Easing.BounceOut);
        }

        public async void loadDistributors()
        {
            // The container is dimmed and disabled while loading and is restored only when a
            // response arrives, so after an exception it stays dimmed and disabled with just the
            // spinner stopped.
            Activity1.IsRunning = true;
            DISCO_Container.IsEnabled = false;
            DISCO_Container.Opacity = 0.5;
            HttpClient client = new HttpClient();
            try
            {
                var url = "https://mobileapi.payprovider.example/load_disco.php";
                var response = await client.GetAsync(url);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                 
                    Distributor.ItemsSource = JsonConvert.DeserializeObject<List<string>>(result);
                    DISCO_Container.Opacity = 1;
                    DISCO_Container.IsEnabled = true;
                }
                else
                {
                    // A non-OK response is handled like an OK one: its body is still parsed as a
                    // list of strings.
                    var result  = await response.Content.ReadAsStringAsync();
                    Distributor.ItemsSource = JsonConvert.DeserializeObject<List<string>>(result);
                    DISCO_Container.Opacity = 1;
                    DISCO_Container.IsEnabled = true;
                }
            }
            catch
            {
                await DisplayAlert("", "Failed to load, Check connection.", "Ok");
            }
            finally
            {
                Activity1.IsRunning = false;
            }

        }
        private void Distributor_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the fourth entry (index 3) offers just Prepaid; every other index, including -1
            // for no selection, offers both.
            if(Distributor.SelectedIndex != 3)
            {
                Package.ItemsSource = new List<string>() { "Prepaid", "Postpaid" };
            }
            else
            {
                Package.ItemsSource = new List<string>() { "Prepaid" };

            }
        }

        /// <summary>
        /// Null becomes an empty string before percent-encoding, so a blank entry gives an empty
        /// query value.
        /// </summary>
        private static string Escape(string value)
        {
            return Uri.EscapeDataString(value ?? "");
        }

        private async  void Sub_Btn_Clicked(object sender, EventArgs e)
        {

            // Positions become one-based codes with a leading zero: index 0 gives "01", index 11
            // gives "012", and no selection (-1) gives "00".
            var provider = Distributor.SelectedIndex + 1;
            var package = Package.SelectedIndex + 1;

            // User-typed fields are percent-encoded so characters such as & or = cannot split the
            // query; the numeric codes go in unescaped.
            string parameters = String.Format("username={0}&password={1}&provider={2}&package={3}&amount={4}&meterno={5}&cnum={6}",
                Escape(App.Username), Escape(App.Password), "0" + provider, "0"+package, Escape(Amount.Text), Escape(Meter_No.Text), Escape(Phone.Text));

            var url = "https://mobileapi.payprovider.example/subscribe_electricity.php?" + parameters;


            HttpClient client = new HttpClient();

            Activity1.IsRunning = true;
            DISCO_Container.Opacity = 0.5;
            Sub_Btn.IsEnabled = false;
            try
            {
                
                var response = await client.GetAsync(url);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Fixed 2.5 second pause after the response arrives, before its body is read.
                    await Task.Delay(2500);
                    var content = await response.Content.ReadAsStringAsync();

                    var result = JsonConvert.DeserializeObject<LogResult>(content);

                    // Status 1 colours the message green, anything else red; a non-OK response
                    // skips this block and leaves the label unchanged.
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
            // Reached after success, a non-OK response or an exception, and re-enables submit
            // whatever the earlier validation result was.
            Sub_Btn.IsVisible = true;
            Sub_Btn.IsEnabled = true;
            DISCO_Container.Opacity = 1;
            Activity1.IsRunning = false;

        }

        private async void Validate_btn_Clicked(object sender, EventArgs e)
        {



             var provider = Distributor.SelectedIndex + 1;
            var package = Package.SelectedIndex + 1;
            // Same position-to-code mapping as submit, with the package code sent as type.
            var url = String.Format("https://mobileapi.payprovider.example/verifyeuser.php?provider={0}&type={1}&meternumber={2}", "0"+provider, "0" + package, Escape(Meter_No.Text));


            HttpClient client = new HttpClient();

            Activity1.IsRunning = true;
            // Submit stays disabled until a validation succeeds.
            Sub_Btn.IsEnabled = false;
            Validate_btn.IsEnabled = false;
            try
            {
                var response = await client.GetAsync(url);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    await Task.Delay(2500);
                    var content = await response.Content.ReadAsStringAsync();

                    var result = JsonConvert.DeserializeObject<LogResult>(content);

                    // Accepted when the message is longer than two characters or the status is 1,
                    // so a long message passes even with another status.
                    if (result.response.Length > 2 || result.status == 1)
                    {
                        Validate_lbl.Text = "Customer Info: " + "\n" + result.response;
                        Validate_lbl.TextColor = Color.Green;
                        Sub_Btn.IsEnabled = true;
                    }
                    else
                    {
                        Validate_lbl.Text = "Could not Validate " + "\n" + result.response;
                        Validate_lbl.TextColor = Color.Red;
                        this.Sub_Btn.IsEnabled = false;
                    }
              
                }

            }
            catch
            {
                await DisplayAlert("Something went wrong", "Connection err ", "Cancel");
            }
            // Sub_Btn is shown, but its enabled state is whatever the result above left, so it is
            // still disabled after a non-OK response or an exception.
            Sub_Btn.IsVisible = true;
            Validate_btn.IsEnabled = true;
            Activity1.IsRunning = false;
        }
    }
}
