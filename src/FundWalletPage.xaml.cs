using System;
using System.Net.Http;
using System.Threading.Tasks;
using ZalvaZo.Models;
using EncryptionService;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalvaZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FundWalletPage : ContentPage
    {
        public FundWalletPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await App.RootPage.NavigateFromMenu((int)MenuItemType.Home);
            });
            return true;
        }

        /// <summary>
        /// Asks for a payment reference for the amount, as ActivationOptionPage does for the
        /// activation fee, and goes on to the card.
        /// </summary>
        async void Card_Clicked(object sender, EventArgs e)
        {
            var paymentData = new RavePaymentDataEncryption();
            string SecKey = "<PAYMENT_SECRET_KEY>";

            // Both values are escaped, so a space or & in them cannot break the query; null is
            // sent as empty.
            string param = $"username={Uri.EscapeDataString(App.Username ?? string.Empty)}&amount={Uri.EscapeDataString(Amount.Text ?? string.Empty)}";
            string requestUrl = $"https://mobileapi.payments.example/generate_aref.php?{param}";

            HttpClient _client = new HttpClient();

            // The button stays disabled until the request ends, so a second tap cannot ask for a
            // second reference.
            Activity1.IsRunning = true;
            Card.IsEnabled = false;

            try
            {
                HttpResponseMessage responseMessage = await _client.GetAsync(requestUrl);
                // Any other status leaves the page unchanged and shows no message.
                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    await Task.Delay(2500);
                    var result1 = JsonConvert.DeserializeObject<LogResult>(await responseMessage.Content.ReadAsStringAsync());
                    // Status 1: response holds the payment data, encrypted with the key made from
                    // SecKey. Otherwise response is a message and is shown in red.
                    if (result1.status == 1)
                    {
                        string key = paymentData.GetEncryptionKey(SecKey);
                        var finalResult = JsonConvert.DeserializeObject<LogResult>(paymentData.DecryptData(result1.response, key));
                        App.SKey = SecKey;
                        App.Ref = finalResult.txRef;
                        App.Amount = finalResult.amount;
                        await Navigation.PushAsync(new AtmCardPage());
                    }
                    else
                    {
                        result.Text = result1.response;
                        result.TextColor = Color.Red;
                    }
                }
            }
            catch (Exception ex)
            {
                // This catches network errors and also bad JSON and failed decryption, all shown
                // as a connection error.
                await DisplayAlert("Something went wrong", $"Connection err {ex.Message}", "Cancel");
            }

            // Reached on every path, the catch included, so the button always comes back.
            Card.IsEnabled = true;
            Activity1.IsRunning = false;
        }

        async void Bank_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RobotPage());
        }
    }
}
