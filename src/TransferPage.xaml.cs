/*
 * Checks a receiver against a remote endpoint and, once it is accepted, sends a fund transfer
 * request for it. Validation puts the Receiver text in a GET query and reads a LogResult reply:
 * status 1 reveals the Transfer button, while any other outcome hides it. The transfer sends
 * App.Username, App.Password and the page's fields as a GET query, then reports the reply in a
 * label and an alert. Both handlers disable buttons while a request is in flight, create and
 * dispose their own HttpClient, and turn the controls back on afterwards.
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
    public partial class TransferPage : ContentPage
    {
        public TransferPage()
        {
            InitializeComponent();

            // Transfer stays hidden until a validation reply has status 1, which is the only path
            // that shows it.
            Transfer_btn.IsVisible = false;

            App.RootPage.Balance();
        }

        protected override bool OnBackButtonPressed()
        {
            // The override must return synchronously, so the async navigation to Home is queued on
            // the main thread, and returning true stops the default back handling.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await App.RootPage.NavigateFromMenu((int)MenuItemType.Home);
            });

            return true;
        }

        private async void Validate_btn_Clicked(Object sender, EventArgs e)
        {
            ValidateIndicator.IsRunning = true;
            Validate_btn.IsEnabled = false;
            Validate_lbl.Text = "Validating...";
            // A null entry becomes an empty string, and escaping keeps characters such as & or =
            // inside the value; "a b&c" is sent as "a%20b%26c".
            string request = $"receiver={Uri.EscapeDataString(Receiver.Text ?? string.Empty)}";

            string url = $"https://www.mobileapi.wallet.example/validate_receiver.php?" + request;
            HttpClient client = new HttpClient();
            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                // Non-2xx replies throw here and land in the catch. Other 2xx codes such as 204
                // skip every branch below, leaving "Validating..." shown and the indicator
                // running.
                response.EnsureSuccessStatusCode();

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The reply is parsed only after a 2.5 second pause.
                    await Task.Delay(2500);

                    // A body that deserializes to null, or a status other than 0 or 1, falls
                    // through to the generic error branch.
                    var logResult = JsonConvert.DeserializeObject<LogResult>(await response.Content.ReadAsStringAsync());
                    if (logResult != null && logResult.status == 1)
                    {
                        Validate_lbl.Text = logResult.response;
                        Validate_lbl.TextColor = Color.Green;
                        ValidateIndicator.IsRunning = false;
                        Transfer_btn.IsVisible = true;
                    }
                    else if (logResult != null && logResult.status == 0)
                    {
                        Validate_lbl.Text = logResult.response;
                        Validate_lbl.TextColor = Color.Red;
                        ValidateIndicator.IsRunning = false;
                        Transfer_btn.IsVisible = false;
                    }
                    else
                    {
                        Validate_lbl.Text = "Something went Wrong";
                        Validate_lbl.TextColor = Color.Red;
                        ValidateIndicator.IsRunning = false;
                        Transfer_btn.IsVisible = false;
                    }
                }
            }
            catch
            {
                Validate_lbl.Text = "Connection Failed";
                Validate_lbl.TextColor = Color.Red;
                ValidateIndicator.IsRunning = false;
                Transfer_btn.IsVisible = false;
            }
            // Runs after success or failure, so the Validate button is always re-enabled. The
            // Transfer button's visibility stays as the branch above left it.
            client.Dispose();
            Validate_btn.IsEnabled = true;
        }

        private async void Transfer_btn_Clicked(Object sender, EventArgs e)
        {
            ValidateIndicator.IsRunning = true;
            Validate_btn.IsEnabled = false;
            // Both buttons are disabled so neither a second transfer nor a revalidation can start
            // while this request is pending.
            Transfer_btn.IsEnabled = false;
            Transfer_lbl.Text = "Transferring...";

            // Each value is escaped separately, and null becomes empty, so every field arrives as
            // its own query parameter.
            string request = $"username={Uri.EscapeDataString(App.Username ?? string.Empty)}&password={Uri.EscapeDataString(App.Password ?? string.Empty)}&tpsd={Uri.EscapeDataString(Transaction_Psd.Text ?? string.Empty)}&rwallet={Uri.EscapeDataString(Receiver.Text ?? string.Empty)}&amount={Uri.EscapeDataString(Amount.Text ?? string.Empty)}";

            string url = $"https://www.mobileapi.wallet.example/authenticateFundTransfer.php?" + request;
            HttpClient client = new HttpClient();
            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                response.EnsureSuccessStatusCode();

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    await Task.Delay(2500);

                    var logResult = JsonConvert.DeserializeObject<LogResult>(await response.Content.ReadAsStringAsync());
                    if (logResult != null && logResult.status == 1)
                    {
                        Transfer_lbl.Text = logResult.response;
                        Transfer_lbl.TextColor = Color.Green;
                        // Both known statuses show an alert, and the awaited DisplayAlert keeps
                        // the handler paused until it is dismissed.
                        await DisplayAlert("Transfer", logResult.response, "OK");
                    }
                    else if (logResult != null && logResult.status == 0)
                    {
                        Transfer_lbl.Text = logResult.response;
                        Transfer_lbl.TextColor = Color.Red;
                        await DisplayAlert("Transfer", logResult.response, "OK");
                    }
                    else
                    {
                        Transfer_lbl.Text = "Something went Wrong";
                        Transfer_lbl.TextColor = Color.Red;
                    }
                }
            }
            catch
            {
                Transfer_lbl.Text = "Connection Failed";
                Transfer_lbl.TextColor = Color.Red;
                await DisplayAlert("Transfer", "Connection Failed", "OK");
            }
            client.Dispose();
            // The indicator and buttons are reset only here, after any alert has been closed.
            ValidateIndicator.IsRunning = false;
            Validate_btn.IsEnabled = true;
            Transfer_btn.IsEnabled = true;
        }
    }
}
