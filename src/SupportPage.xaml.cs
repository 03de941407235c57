/*
 * Code-behind for a support form page. On construction the page plays a three-step scale
 * animation. Tapping send builds a query string from the stored credentials and the form fields,
 * sends it as a GET to a support endpoint, and shows the message from the JSON reply in a result
 * label. While a send is in progress the spinner runs and the send button is disabled. The
 * hardware back button goes to the home menu item instead of closing the page.
 */
using ZalvaZo.Models;
using ZalvaZo.ViewModels;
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
    public partial class SupportPage : ContentPage
    {
        public SupportPage()
        {
            InitializeComponent();
            // bounce is async void and is not awaited, so the constructor returns before the
            // animation finishes.
            bounce();
        }

        public async void bounce()
        {
            await this.ScaleTo(0.2, 250, Easing.BounceIn);
            await this.ScaleTo(0.5, 250, Easing.BounceOut);
            await this.ScaleTo(1.0, 250, Easing.BounceOut);
        }

        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await App.RootPage.NavigateFromMenu((int)MenuItemType.Home);
            });
            // Returning true marks the back press as handled, so the default pop does not run and
            // the root page does the navigation instead.
            return true;
        }

        private static string Encode(object value)
        {
            // Null values, such as no department selected, become an empty string, and escaping
            // keeps characters like &, = and spaces in the text from breaking the query.
            return Uri.EscapeDataString(value?.ToString() ?? "");
        }

        private async void Send_Clicked(object sender, EventArgs e)
        {
            SendingIndicator.IsRunning = true;
            Send_btn.IsEnabled = false;
            Result.Text = "Sending...";
            Result.TextColor = Color.Green;
            string parameters = $@"username={Encode(App.Username)}&password={Encode(App.Password)}&heading={Encode(Subject.Text)}&message={Encode(Body.Text)}&department={Encode(Department.SelectedItem)}";
            string url = @"https://www.mobileapi.example/send_support.php?" + parameters;
            var client = new HttpClient();
            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                response.EnsureSuccessStatusCode();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    await Task.Delay(2500);
                    LogResult logResult = JsonConvert.DeserializeObject<LogResult>(await response.Content.ReadAsStringAsync());
                    // A status of 1 shows the server message in green and 0 shows it in red. Any
                    // other status, or a null deserialization result, shows a generic error.
                    if (logResult != null && logResult.status == 1)
                    {
                        Result.Text = logResult.response;
                        Result.TextColor = Color.Green;
                        SendingIndicator.IsRunning = false;
                    }
                    else if (logResult != null && logResult.status == 0)
                    {
                        Result.Text = logResult.response;
                        Result.TextColor = Color.Red;
                        SendingIndicator.IsRunning = false;
                    }
                    else
                    {
                        Result.Text = "Something went Wrong";
                        Result.TextColor = Color.Red;
                        SendingIndicator.IsRunning = false;
                    }
                }
            }
            catch
            {
                Result.Text = "Connection Failed";
                Result.TextColor = Color.Red;
                SendingIndicator.IsRunning = false;
            }
            // Runs after every outcome, so a failed send does not leave the button disabled.
            Send_btn.IsEnabled = true;
        }
    }
}
