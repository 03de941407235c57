/*
 * Wallet account activation screen: the button copies the sender and transaction password into the
 * shared App.RegData, sends it as escaped JSON in a data query parameter of a GET request, then
 * reads a LogResult reply. A status of 1 shows an alert, sets App.LogNotice and opens the login
 * page; any other status shows the reply text in red. The button is disabled and the indicator
 * runs until the request ends.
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
    public partial class WalletActivationPage : ContentPage
    {
        public WalletActivationPage()
        {
            InitializeComponent();
        }

        async void Activate_Btn_Clicked(object sender, EventArgs e)
        {
            var secr = new EncryptionService.RavePaymentDataEncryption();
            ActivationIndicator.IsRunning = true;
            // Keeping the button off until the end stops repeated taps from starting overlapping
            // activations.
            Activate_Btn.IsEnabled = false;
            

            App.RegData.Sender = Sender.Text;
            App.RegData.TransactionPas = TPassword.Text;
            var regString = JsonConvert.SerializeObject(App.RegData);
            // Escaping keeps the JSON quotes and braces valid inside the query string.
            var data = String.Format("data={0}", Uri.EscapeDataString(regString));
            var _url = "https://mobileapi.wallet-service.example/activate_account.php?" + data;

            HttpClient httpClient = new HttpClient();
            try
            {
                var response = await httpClient.GetAsync(_url);

                // Any status other than OK skips both branches and leaves Result unchanged.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    await Task.Delay(2500);
                    var content = await response.Content.ReadAsStringAsync();
                    LogResult text = JsonConvert.DeserializeObject<LogResult>(content);
                    if (text.status== 1)
                    {
                        await DisplayAlert("Registration", text.response, "Ok");
                        App.LogNotice = "Activation Successfull";
                        await Navigation.PushAsync(new LoginPage());
                        Result.TextColor = Color.Green;
                        
                    }
                    else
                    {
                        Result.Text = text.response;
                        Result.TextColor = Color.Red;
                    }
                }
            }
            catch
            {
                // Network, read or deserialization exceptions all end up here.
                Result.Text = "Err sending Notification";
                Result.TextColor = Color.Red;
            }
            httpClient.Dispose();

            Activate_Btn.IsEnabled = true;
            ActivationIndicator.IsRunning = false;
        }
    }
}
