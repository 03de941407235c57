/*
 * Runs a password-reset page: the button handler checks that both entry fields hold text, sends
 * them as escaped query parameters in a GET request, and shows the server's reply in a notice
 * label, green when the decoded status is 1 and red otherwise. A busy indicator runs during the
 * request and is stopped afterwards.
 */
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
    public partial class ResetPassword : ContentPage
    {
        public ResetPassword()
        {
            InitializeComponent();
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            // Only null is rejected here; an empty string goes on to the request.
            if (Username.Text == null)
            {
                Notice.Text = "Username can't be empty";
                Notice.TextColor = Color.Red;
                Notice.IsVisible = true;
            }
            else if (Email.Text == null)
            {
                Notice.Text = "Email can't be empty";
                Notice.TextColor = Color.Red;
                Notice.IsVisible = true;
            }
            else
            {
                ResetIndicator.IsRunning = true;

                var client = new HttpClient();
                // EscapeDataString keeps characters such as & or = in the inputs from splitting
                // the query string.
                var uri = "https://service.example/reset_password.php?username=" + Uri.EscapeDataString(Username.Text) + "&email=" + Uri.EscapeDataString(Email.Text);

                try
                {
                    var response = await client.GetAsync(uri);

                    // Any status other than OK leaves the notice unchanged, so no message is
                    // shown.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var logResult = JsonConvert.DeserializeObject<LogResult>(await response.Content.ReadAsStringAsync());

                        if (logResult.status == 1)
                        {
                            Notice.Text = logResult.response;
                            Notice.TextColor = Color.Green;
                            Notice.IsVisible = true;
                        }
                        else
                        {
                            Notice.Text = logResult.response;
                            Notice.TextColor = Color.Red;
                            Notice.IsVisible = true;
                        }
                    }
                }
                catch
                {
                    // Network errors, unparseable JSON and a null decoded result all end up here.
                    Notice.Text = "Err, Something went wrong.";
                    Notice.TextColor = Color.Red;
                    Notice.IsVisible = true;
                }
            }

            // Also reached after a validation failure, where the indicator was never started.
            ResetIndicator.IsRunning = false;
        }
    }
}
