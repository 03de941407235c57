/*
 * Login screen that sends the entered username and password to a remote authentication endpoint
 * and reads back a LogResult. On success it stores session values on App, saves the login record
 * with an encrypted password through App.DbCon, and replaces the application's main page. On
 * failure it shows the server's message or a generic error. Other buttons push the registration
 * and password-reset pages.
 */
using System;
using ZalvaZo.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net;
using System.Threading.Tasks;

namespace ZalvaZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage
    {
        public LoginPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Both fields are cleared every time the page shows, so returning from registration or
            // reset starts empty.
            Username.Text = Password.Text = "";
            Err.Text = App.LogNotice;
            Err.IsVisible = true;
            Err.TextColor = Color.Green;
        }
        async void Login_Clicked(object sender, System.EventArgs e)
        {
            LogIndicator.IsRunning = true;
            // Disabling the Sign button and the page blocks repeat taps while the request is
            // pending; they are re-enabled after the try/catch.
            Sign.IsEnabled = false;
            IsEnabled = false;
            // Escaping keeps characters such as & or = in credentials from splitting the query
            // string, and null text is sent as empty.
            var data = $"username={Uri.EscapeDataString(Username.Text ?? "")}&password={Uri.EscapeDataString(Password.Text ?? "")}";
            var url = $"https://www.mobileapi.zenrirex.example/authenticatelogin.php?{data}";
            var client = new HttpClient();
            try
            {
                var response = await client.GetAsync(url);
                // A non-OK status shows nothing and falls through to re-enabling the controls.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    await Task.Delay(2500);
                    var logResult = JsonConvert.DeserializeObject<LogResult>(await response.Content.ReadAsStringAsync());
                    // Status 1 means success and 0 carries a server message; a null result or any
                    // other status gets the generic text, which keeps whatever colour was last
                    // set.
                    if (logResult != null && logResult.status == 1)
                    {
                        App.Username = logResult.username;
                        App.Balance = logResult.balance;
                        // App keeps the typed password as entered, while the stored record gets
                        // the encrypted copy of the password from the response.
                        App.Password = Password.Text;
                        logResult.password = EncryptionHelper.Encrypt(logResult.password);
                        await App.DbCon.SaveLoginAsync(logResult);
                        LogIndicator.IsRunning = false;
                        App.LogNotice = "";
                        Application.Current.MainPage = new MainPage();
                    }
                    else
                    {
                        if(logResult != null && logResult.status == 0)
                        {
                            Err.Text = logResult.response;
                            Err.IsVisible = true;
                            Err.TextColor = Color.Red;
                        }
                        else
                        {
                            Err.Text = "Something went Wrong";
                            Err.IsVisible = true;
                        }
                    }
                }
            }
            catch
            {
                // Failures in the request, JSON parsing or saving all land here.
                await DisplayAlert("err", "Connection Error", "ok");
            }
            client.Dispose();
            LogIndicator.IsRunning = false;
            Sign.IsEnabled = true;
            IsEnabled = true;
        }

        async void SignUp_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new RegistrationPage { BindingContext = new Profile() });
        }

        async void Button_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new ResetPassword());
        }
    }
}
