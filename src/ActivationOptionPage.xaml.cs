/*
 * Offers two ways to activate. The wallet option just opens WalletActivationPage. The card option
 * asks the server for a transaction reference for App.RegData's username and a fixed amount of
 * 2500. It then decrypts the encrypted reply with a key derived from the secret key. The secret
 * key, reference and amount are stored on App before CardActivationPage opens, so later pages can
 * read them there.
 */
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
    public partial class ActivationOptionPage : ContentPage
    {
        public ActivationOptionPage()
        {
            InitializeComponent();
        }

        async void Wallet_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new WalletActivationPage());
        }

        async void Card_Clicked(object sender, EventArgs e)
        {
            var paymentData = new RavePaymentDataEncryption();
            string SecKey = "<PAYMENT_SECRET_KEY>";

            // A null username is sent as an empty string rather than throwing, and the amount is
            // always 2500.
            string param = $"username={Uri.EscapeDataString(App.RegData.Username ?? string.Empty)}&amount={2500}";
            string requestUrl = $"https://mobileapi.payments.example/generate_aref.php?{param}";

            HttpClient _client = new HttpClient();

            Activity1.IsRunning = true;
            Card.IsEnabled = false;

            try
            {
                HttpResponseMessage responseMessage = await _client.GetAsync(requestUrl);
                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // After a 200 response the handler pauses 2.5 seconds before reading the body,
                    // while the activity indicator keeps spinning.
                    await Task.Delay(2500);
                    string res = await responseMessage.Content.ReadAsStringAsync();
                    var result1 = JsonConvert.DeserializeObject<LogResult>(res);
                    // On status 1 the response field holds ciphertext, so it is decrypted before
                    // use. On any other status it is plain text shown to the user.
                    if(result1.status == 1)
                    {
                        // The decryption key is derived from the same secret key that is later
                        // stored in App.SKey.
                        string key = paymentData.GetEncryptionKey(SecKey);
                        var decryptedData = paymentData.DecryptData(result1.response, key);
                        // The decrypted text is itself LogResult JSON. txRef and amount come from
                        // this inner object, not the outer one.
                        var finalResult = JsonConvert.DeserializeObject<LogResult>(decryptedData);
                        // If the decrypted JSON is the literal null, nothing is stored, no message
                        // appears and the page stays as it is.
                        if (finalResult != null)
                        {
                            App.SKey = SecKey;
                            App.Ref = finalResult.txRef;
                            App.Amount = finalResult.amount;
                            await Navigation.PushAsync(new CardActivationPage());
                        }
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
            catch (Exception ex)
            {
                // Unlike the token confirmation page, this alert includes the exception message.
                await DisplayAlert("Something went wrong", $"Connection err {ex.Message}", "Cancel");
            }


            // Re-enables the card button and stops the indicator on every path that reaches here,
            // so the user can try again.
            Card.IsEnabled = true;
            Activity1.IsRunning = false;
        }
    }
}
