/*
 * Sends one SMS from a page form by building a GET query with the app's stored credentials and the
 * sender, message and mobile number fields. The gateway's JSON reply is read into a LogResult,
 * whose response text is shown in the Result label and in an alert, coloured by its status.
 */
using System;
using System.Net;
using System.Net.Http;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZalvaZo.Models;
using Newtonsoft.Json;


namespace ZalvaZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BulkSms : ContentPage
    {
        public BulkSms()
        {
            InitializeComponent();
            
        }

        async void Sms_btn_Clicked(object sender, EventArgs e)
        {


            // Each value is percent-escaped so spaces or ampersands in the message keep the query
            // intact, and null fields become empty values.
            string parameters = "username=" + Uri.EscapeDataString(App.Username ?? "") + "&password=" + Uri.EscapeDataString(App.Password ?? "") + "&sender=" + Uri.EscapeDataString(Sender.Text ?? "") + "&message=" + Uri.EscapeDataString(Message.Text ?? "") + "&mobilenumber=" + Uri.EscapeDataString(Mobilenumber.Text ?? ""); 

            string url = "https://www.mobileapi.smsgateway.example/send_sms.php?" + parameters;

            var client = new HttpClient();
           
            // The button stays disabled while the request runs, so a second tap can't send twice.
            Activity1.IsRunning = true;
            Sms_btn.IsEnabled = false;
            try
            {
                var responseMsg = await client.GetAsync(url);
               
                // Only a 200 reply is read; any other status goes straight to re-enabling the
                // button.
                if (responseMsg.StatusCode == HttpStatusCode.OK)
                {
                    await System.Threading.Tasks.Task.Delay(2500);
                   
                    var json = await responseMsg.Content.ReadAsStringAsync();
                    var data = JsonConvert.DeserializeObject<LogResult>(json);

                    Result.Text = data.response;

                    // Status 1 shows green; any other value shows red.
                    if (data.status == 1)
                    {
                        Result.TextColor = Color.Green;


                    }
                    else
                    {
                        Result.TextColor = Color.Red;
                    }

                    await DisplayAlert("", data.response, "Ok");
                }
            }
            catch
            {
                
                // Network and JSON parsing exceptions both end here.
                await DisplayAlert("Something went wrong", "Connection err", "Cancel");
               
            }


            Sms_btn.IsEnabled = true;
            Activity1.IsRunning = false;

        }
    }
}
