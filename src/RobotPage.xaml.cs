/*
 * Shows a page that plays a scale-up animation on creation and, when the send button is tapped,
 * sends the App username and password plus the entered payment fields as query parameters in a GET
 * request, then shows the JSON reply's message in green or red. The button stays disabled and the
 * indicator runs until the request finishes or fails.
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
    public partial class RobotPage : ContentPage
    {
        public RobotPage()
        {
            InitializeComponent();
            bounce();
        }
        /// <summary>
        /// Three awaited 250 ms steps scale the page to 0.2, 0.5 and then full size; being async
        /// void, the constructor does not wait for it.
        /// </summary>
        public async void bounce()
        {
            await this.ScaleTo(0.2, 250, Easing.BounceIn);
            await this.ScaleTo(0.5, 250, Easing.BounceOut);
            await this.ScaleTo(1, 250, Easing.BounceOut);
        }
        async void Send_btn_Clicked(object sender, EventArgs e)
        {
            SendingIndicator.IsRunning = true;
            Send_btn.IsEnabled = false;
            // Each value is URL-escaped and null text becomes empty; the date is sent as
            // year/month/day, and Description is sent as teller.
            string parameters = string.Format("username={0}&password={1}&depositor={2}&dateofpayment={3}&teller={4}&amount={5}", Uri.EscapeDataString(App.Username ?? ""), Uri.EscapeDataString(App.Password ?? ""), Uri.EscapeDataString(Depositor.Text ?? ""), Uri.EscapeDataString(DatePaid.Date.ToString("yyyy/MM/dd")), Uri.EscapeDataString(Description.Text ?? ""), Uri.EscapeDataString(Amount.Text ?? ""));
            string url = "https://mobileapi.payments.example/robot.php?" + parameters;
            HttpClient client = new HttpClient();
            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    await Task.Delay(2500);
                    LogResult logResult = JsonConvert.DeserializeObject<LogResult>(await response.Content.ReadAsStringAsync());
                    // A status of 1 shows the reply in green; any other value shows it in red.
                    if (logResult.status == 1)
                    {
                        Result.Text = logResult.response;
                        Result.TextColor = Color.Green;
                    }
                    else
                    {
                        Result.Text = logResult.response;
                        Result.TextColor = Color.Red;
                    }
                }
            }
            catch
            {
                Result.Text = "Err sending Notification";
                Result.TextColor = Color.Red;
            }
            Send_btn.IsEnabled = true;
            SendingIndicator.IsRunning = false;
        }
    }
}
