/*
 * Handles a request form: on button press it sends a pins value, an email and the Username and
 * Password members as a GET query to a remote script. It then parses the JSON reply into LogResult
 * and shows the message in Result and in an alert. The spinner runs and the button stays disabled
 * for the whole request.
 */
using Newtonsoft.Json;
using System;
using static ZalvaZo.App;
using Xamarin.Forms;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;

namespace ZalvaZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaecPage : ContentPage
    {
        public WaecPage()
        {
            InitializeComponent();
            // bounce is not awaited, so the constructor returns while the page scales from 0.2 to
            // 0.5 to 1.0 over about 750 ms.
            bounce();
        }

        public async void bounce()
        {
            await this.ScaleTo(0.2, 250, Easing.BounceIn);
            await this.ScaleTo(0.5, 250, Easing.BounceOut);
            await this.ScaleTo(1.0, 250, Easing.BounceOut);
        }

        private async void Waec_btn_Clicked(object sender, EventArgs e)
        {
            // Each value falls back to an empty string when null and is percent-escaped, so input
            // such as "a&b" becomes "a%26b" and cannot split the query into extra parameters.
            var parameters = string.Format("username={0}&password={1}&pins={2}&email={3}", Uri.EscapeDataString(Username ?? ""), Uri.EscapeDataString(Password ?? ""), Uri.EscapeDataString(Pins.Text ?? ""), Uri.EscapeDataString(Email.Text ?? ""));
            var reqUri = "https://www.mobileapi.vendor.example/buywaec.php?" + parameters;

            HttpClient client = new HttpClient();
            Activity1.IsRunning = true;
            Waec_btn.IsEnabled = false;
            try
            {
                var response = await client.GetAsync(reqUri);
                // Only 200 OK is handled; any other status leaves Result unchanged and shows no
                // alert.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                 await Task.Delay(2500);
                    var result = JsonConvert.DeserializeObject<LogResult>(await response.Content.ReadAsStringAsync());
                    Result.Text = result.response + "\n\n" + result.pinresult;
                    // A status of 1 colors the text green, and any other value colors it red.
                    if(result.status == 1)
                    {
                        Result.TextColor = Color.Green;
                    }
                    else
                    {
                        Result.TextColor = Color.Red;
                    }
                    await DisplayAlert("", result.response + "\n\n" + result.pinresult, "Ok");
                }
            }
            catch
            {
                await DisplayAlert("Something went wrong", "Connection err", "Cancel");
            }

            // Reached after both success and the catch, so the button and spinner are always
            // restored.
            Waec_btn.IsEnabled = true;
            Activity1.IsRunning = false;
        }
        /// <summary>
        /// Property names match the reply's JSON keys in lowercase; username and password are
        /// parsed but never read here.
        /// </summary>
        private class LogResult
        {
            public string response { get; set; }
            public string pinresult { get; set; }
            public int status { get; set; }
            public string username { get; set; }
            public string password { get; set; }
        }
    }
}
