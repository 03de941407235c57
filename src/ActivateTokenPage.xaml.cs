/*
 * Sends the registration data held in App.RegData, with the OTP the user typed, to a confirmation
 * endpoint as one URL-escaped JSON query parameter, then reports the server's answer. While the
 * request runs, the Proceed button is disabled and the activity indicator spins; both are restored
 * afterwards. A status of 1 shows the response in green and opens the login page. Any other status
 * shows it in red and stays here.
 */
using System;
using System.Net.Http;
using ZalvaZo.Models;
using EncryptionService;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivateTokenPage : ContentPage
    {
        public ActivateTokenPage()
        {
            InitializeComponent();
        }

        async void Proceed_Clicked(object sender, EventArgs e)
        {
            var paymentData = new RavePaymentDataEncryption();
            // The OTP is written into the shared App.RegData object first, so it is serialized in
            // the same JSON payload as the other registration fields.
            App.RegData.Otp = Otp.Text;
            //serialize
            string json = JsonConvert.SerializeObject(App.RegData);
            // Escaping the whole JSON stops braces, quotes and ampersands from breaking the query
            // string, so the server gets it as a single data value.
            string param = $"data={Uri.EscapeDataString(json)}";
            string requestUrl = $"https://mobileapi.payments.example/confirm_reg_token.php?{param}";

            HttpClient _client = new HttpClient();

            Activity1.IsRunning = true;
            Proceed.IsEnabled = false;

            try
            {
                HttpResponseMessage responseMessage = await _client.GetAsync(requestUrl);
                // A non-OK status gives no feedback: the label and alerts are skipped, and only
                // the button and indicator are reset below.
                if(responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string res = await responseMessage.Content.ReadAsStringAsync();
                    var result1 = JsonConvert.DeserializeObject<LogResult>(res);
                    if (result1.status == 1)
                    {
                        result.Text = result1.response;
                        result.TextColor = Color.Green;
                        result.IsVisible = true;

                        await DisplayAlert("", result1.response, "Cancel");
                        // DisplayAlert is awaited, so the login page opens only after the user
                        // dismisses the alert.
                        await Navigation.PushAsync(new LoginPage());
                    }
                    else
                    {
                        result.Text = result1.response;
                        result.TextColor = Color.Red;
                        result.IsVisible = true;

                        await DisplayAlert("", result1.response, "Cancel");
                    }
                }
            }
            catch
            {
                // Network failures and responses that cannot be deserialized or read as a
                // LogResult all end here with the same generic message.
                await DisplayAlert("Something went wrong", $"Connection err ", "Cancel");
            }


            // This runs after success, after a handled failure and after a non-OK status, so the
            // user can always try again.
            Proceed.IsEnabled = true;
            Activity1.IsRunning = false;

        }

    }
}
