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
    public partial class TokenPage : ContentPage
    {
        public TokenPage()
        {
            InitializeComponent();
        }
        private static string Encode(object value)
        {
            return Uri.EscapeDataString(Convert.ToString(value) ?? string.Empty);
        }
        private async void Proceed_Clicked(object sender, EventArgs e)
        {
            string t_username = App.Username;
            string password = App.Password;
            string loginData =
                $"username={Encode(t_username)}&password={Encode(password)}&otp={Encode(Otp.Text)}&flwref={Encode(App.FlwRef)}" +
                $"&txref={Encode(App.TxRef)}";
            string url =
                $"https://mobileapi.payments.example/confirm_token.php?{loginData}";
            var client = new HttpClient();
            Activity1.IsRunning = true;
            Proceed.IsEnabled = false;
            try
            {
                var response = await client.GetAsync(url);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string resultString = await response.Content.ReadAsStringAsync();
                    LogResult logResult = JsonConvert.DeserializeObject<LogResult>(resultString);
                    if (logResult.status == 1)
                    {
                        result.Text = logResult.response;
                        result.TextColor = Color.Green;
                        result.IsVisible = true;
                        await DisplayAlert("", logResult.response, "Cancel"); ;

                    }
                    else
                    {
                        result.Text = logResult.response;
                        result.TextColor = Color.Red;
                        result.IsVisible = true;
                        await DisplayAlert("", logResult.response, "Cancel");
                    }
                }
            }
            catch
            {
                await DisplayAlert("Something went wrong", "Connection err ", "Cancel");
            }
            client.Dispose();
            Proceed.IsEnabled = true;
            Activity1.IsRunning = false;
        }
        private async void Resend_Clicked(object sender, EventArgs e)
        {
            string loginData =
              $"username={Encode(App.Username)}&password={Encode(App.Password)}&cardno={Encode(App.AtmCard.CardNo)}" +
              $"&amount={Encode(App.Amount)}&txref={Encode(App.Ref)}&post_data={Encode(App.AtmCard.Pin)}&post_data1={Encode(App.AtmCard.Data1)}";
            string url = $"https://mobileapi.payments.example/rave_pay.php?{loginData}";
            var client = new HttpClient();
            Activity1.IsRunning = true;
            Resend.IsEnabled = false;
            try
            {
                var response = await client.GetAsync(url);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    await System.Threading.Tasks.Task.Delay(2500);
                    string resultString = await response.Content.ReadAsStringAsync();
                    LogResult logResult = JsonConvert.DeserializeObject<LogResult>(resultString);
                    if (logResult.status == 1)
                    {
                        result.Text = "Token Resent Successfully";
                        result.TextColor = Color.Green;
                        result.IsVisible = true;
                        App.TxRef = logResult.txRef;
                        App.FlwRef = logResult.flwRef;

                    }
                    else
                    {
                        result.Text = logResult.response;
                        result.TextColor = Color.Red;
                        result.IsVisible = true;
                        await DisplayAlert("", logResult.response, "Ok");
                    }
                }

            }
            catch
            {
                await DisplayAlert("Something went wrong", "Connection err ", "Cancel");
            }
            client.Dispose();

            Resend.IsEnabled = true;
            Activity1.IsRunning = false;

        }
    }
}
