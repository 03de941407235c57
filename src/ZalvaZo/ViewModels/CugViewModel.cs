/*
 * Drives a screen that lists Cug entries and adds new numbers. Creating the view model starts
 * loadHistory, which fetches the history list and two message lines and, on a 200 reply, starts
 * loadNetworks to fill Networks. AddCug sends the mobile number, transaction password and chosen
 * network along with the stored login. HistoryIsRunning is the shared busy flag. Because
 * loadNetworks is not awaited, loadHistory clears the flag before the network list arrives.
 * Results and errors go to Message1 and MessageColor and to App.Display.
 */
using ZalvaZo.HelperClasses;
using ZalvaZo.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ZalvaZo.ViewModels
{
    public class CugViewModel : HelperClasses.Notify
    {
        #region PROPERTIES
        public List<Cug> _cugHistory;
        public string _mobileNumber;
        public string _message1;
        public Color _messageColor;
        public string _tPassword;
        public string _message2;
        public string _network;
        public List<string> _networks;
        public bool _historyIsRunning;

        public List<Cug> CugHistory
        {
            get => _cugHistory; set
            {
                if (_cugHistory != value)
                {
                    this.SetProperty(ref _cugHistory, value, nameof(CugHistory));
                }
            }
        }

        public string MobileNumber
        {
            get => _mobileNumber; set
            {
                if (_mobileNumber != value)
                {
                    this.SetProperty(ref _mobileNumber, value, nameof(MobileNumber));
                }
            }
        }

        public string Message1
        {
            get => _message1; set
            {
                if (_message1 != value)
                {
                    this.SetProperty(ref _message1, value, nameof(Message1));
                }
            }
        }

        public Color MessageColor
        {
            get => _messageColor; set
            {
                if (_messageColor != value)
                {
                    this.SetProperty(ref _messageColor, value, nameof(MessageColor));
                }
            }
        }

        public string TPassword
        {
            get => _tPassword; set
            {
                if (_tPassword != value)
                {
                    this.SetProperty(ref _tPassword, value, nameof(TPassword));
                }
            }
        }

        public string Message2
        {
            get => _message2; set
            {
                if (_message2 != value)
                {
                    this.SetProperty(ref _message2, value, nameof(Message2));
                }
            }
        }

        public string Network
        {
            get => _network; set
            {
                if (_network != value)
                {
                    this.SetProperty(ref _network, value, nameof(Network));
                }
            }
        }

        public List<string> Networks
        {
            get => _networks; set
            {
                if (_networks != value)
                {
                    this.SetProperty(ref _networks, value, nameof(Networks));
                }
            }
        }

        public bool HistoryIsRunning { get => _historyIsRunning; set { if (_historyIsRunning != value) { this.SetProperty(ref _historyIsRunning, value, nameof(HistoryIsRunning)); } } }

        #endregion

        #region METHODS

        /// <summary>
        /// Started by the constructor without awaiting, so it keeps running after construction
        /// returns.
        /// </summary>
        public async void loadHistory()
        {
            HistoryIsRunning = true;

            string parameters = "username=" + Encode(App.Username) + "&password=" + Encode(App.Password);
            string url = "https://www.mobileapi.walletservice.example/cug_history.php?" + parameters;
            HttpClient client = new HttpClient();

            try
            {
                var response = await client.GetAsync(url);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Waits a fixed 2.5 seconds after the reply has arrived, before reading its
                    // body.
                    await Task.Delay(2500);
                    string json = await response.Content.ReadAsStringAsync();
                    var history = JsonConvert.DeserializeObject<CugHistory>(json);
                    // A JSON body of null makes history null and this line throw, which the catch
                    // reports through App.Display.
                    CugHistory = history.HistoryList;
                    Message1 = history.Message1;
                    Message2 = history.Message2;
                    // History loads always set red; only a status-1 reply in AddCug sets green.
                    MessageColor = Color.Red;
                    // The extra popup text is shown only when the reply includes Pop.
                    if (history.Pop != null)
                    {
                        App.Display(history.Pop);
                    }
                    // Networks are fetched only after a 200 history reply; a failed or non-200
                    // history load leaves Networks as it was.
                    loadNetworks();
                }
            }
            catch (Exception e)
            {
                // The exception text follows the full stop directly, so the user sees the fixed
                // phrase and the error message joined together.
                App.Display("Failed to load, Check connection." + e.Message);
            }
            client.Dispose();
            HistoryIsRunning = false;
        }

        public async void AddCug()
        {
            HistoryIsRunning = true;
            string parameters = "username=" + Encode(App.Username) + "&password=" + Encode(App.Password) + "&phone=" + Encode(MobileNumber) + "&tpassword=" + Encode(TPassword) + "&network=" + Encode(Network);
            string url = "https://www.mobileapi.walletservice.example/process_cug.php?" + parameters;
            HttpClient client = new HttpClient();
            try
            {
                var response = await client.GetAsync(url);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    await Task.Delay(2500);
                    string json = await response.Content.ReadAsStringAsync();
                    var logResult = JsonConvert.DeserializeObject<LogResult>(json);
                    // Message1 always takes the server's response, whatever the status. Status 1
                    // colours it green and any other status red, and the same text is also passed
                    // to App.Display.
                    Message1 = logResult.response;
                    if (logResult.status == 1)
                    {
                        MessageColor = Color.Green;
                    }
                    else
                    {
                        MessageColor = Color.Red;
                    }

                    App.Display(logResult.response);
                }
            }
            catch (Exception e)
            {
                App.Display("Failed to load, Check connection." + e.Message);
            }
            client.Dispose();
            HistoryIsRunning = false;
        }

        public async void loadNetworks()
        {
            // Sends no credentials and skips the fixed delay used by the other requests.
            string url = "https://www.mobileapi.walletservice.example/cug_networks.php";
            HttpClient client = new HttpClient();

            try
            {
                var response = await client.GetAsync(url);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string json = await response.Content.ReadAsStringAsync();
                    // Replaces the whole list with the JSON array of strings; a reply body of null
                    // sets Networks to null.
                    Networks = JsonConvert.DeserializeObject<List<string>>(json);
                }
            }
            catch (Exception e)
            {
                App.Display("Failed to load Networks." + e.Message);
            }
            client.Dispose();
            // Clears the flag again because loadHistory clears it without waiting for this call to
            // finish.
            HistoryIsRunning = false;
        }

        private static string Encode(string value)
        {
            // Null becomes an empty value and the rest is percent-escaped, so a number like +1 is
            // sent as %2B1.
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        #endregion

        #region COMMANDS

        /// <summary>
        /// Builds a new Command on each read. The parameter is ignored and AddCug starts without
        /// being awaited.
        /// </summary>
        public HelperClasses.Command AddNumber
        {
            get
            {
                return new HelperClasses.Command(obj =>
                {
                    AddCug();
                });
            }
        }


        #endregion


        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public CugViewModel()
        {
            // Construction returns at the first await inside loadHistory, before any history or
            // network data is set.
            loadHistory();
        }
    }
}
