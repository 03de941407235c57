/*
 * Lets the user buy airtime: on Buy, the stored credentials, amount, network code and mobile
 * number go as a GET query to a recharge endpoint, and the JSON reply is shown. The constructor
 * fills the network picker, calls Balance on the app's MainPage and starts a scale animation. The
 * button stays disabled and the spinner runs until the request ends.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ZalvaZo.Models;
using System.Net;

namespace ZalvaZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AirtimePage : ContentPage
    {
        public AirtimePage()
        {
            InitializeComponent();
            // The code sent is the picked index plus one, so this order gives Airtel 1 through
            // 9Mobile 4.
            Network.Items.Add("Airtel");
            Network.Items.Add("Mtn");
            Network.Items.Add("Glo");
            Network.Items.Add("9Mobile");

            ((MainPage)Application.Current.MainPage).Balance();
            // Not awaited, so the constructor returns while the animation is still running.
            bounce();
        }

        // page bounce animation on load
        public async void bounce()
        {
            await this.ScaleTo(0.2, 250, Easing.BounceIn);
            await this.ScaleTo(0.5, 250, Easing.BounceOut);
            await this.ScaleTo(1, 500, Easing.BounceOut);
        }

        private async void Buy_Clicked(object sender, EventArgs e)
        {
            // Escaping keeps & or = in the inputs from splitting the query; with no network
            // picked, SelectedIndex is -1 and network=0 is sent.
            string postData = string.Format("username={0}&password={1}&amount={2}&network={3}&mobilenumber={4}",
                                            Uri.EscapeDataString(App.Username ?? ""), Uri.EscapeDataString(App.Password ?? ""),
                                            Uri.EscapeDataString(Amount.Text ?? ""), Network.SelectedIndex+1,
                                            Uri.EscapeDataString(MobileNumber.Text ?? ""));

            string url = "https://www.mobileapi.topupvendor.example/recharge2.php?" + postData;

            var client = new HttpClient();
            Activity1.IsRunning = true;
            Buy_btn.IsEnabled = false;

            try{
                var response = await client.GetAsync(url);
                
                // Any other status shows nothing to the user.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    await Task.Delay(2500);
                    var data = await response.Content.ReadAsStringAsync();
                    LogResult res = JsonConvert.DeserializeObject<LogResult>(data);
                    result.Text = res.response;
                    // Only status 1 shows the message in green.
                    if (res.status == 1)
                    {
                        result.TextColor = Color.Green;
                    }
                    else
                    {
                        result.TextColor = Color.Red;
                    }

                    await DisplayAlert("", res.response, "Ok");
                }
            } catch{
                // Also catches unreadable JSON or a null deserialized result.
                await DisplayAlert("Something went wrong", "Connection err", "Cancel");
            }
            Buy_btn.IsEnabled = true;
            Activity1.IsRunning = false;
        }
    }
}
