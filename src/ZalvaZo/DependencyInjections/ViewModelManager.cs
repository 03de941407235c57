using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using ZalvaZo.Models;

namespace ZalvaZo.DependencyInjections
{
    /// <summary>
    /// Refreshes what the app keeps from its server, for the signed-in user, when the app sleeps
    /// or resumes (App.Refresh).
    /// </summary>
    public class ViewModelManager
    {
        private static ViewModelManager instance;
        private readonly HttpClient client = new HttpClient();

        public bool IsConnected { get; private set; }

        public static ViewModelManager Instance()
        {
            return instance ?? (instance = new ViewModelManager());
        }

        private Task<string> Get(string endpoint)
        {
            string memberAuth = "username=" + Uri.EscapeDataString(App.Username ?? "") + "&password=" + Uri.EscapeDataString(App.Password ?? "");
            return client.GetStringAsync(App.BaseUrl + "/" + endpoint + "?" + memberAuth);
        }

        public async Task GetNews()
        {
            try
            {
                App.HomeNotice = await Get("news.php");
                IsConnected = true;
            }
            catch (Exception)
            {
                IsConnected = false;
            }
        }

        /// <summary>Keeps what an endpoint answers in Application.Current.Properties under a name.</summary>
        private async Task Keep(string name, string endpoint)
        {
            Application.Current.Properties[name] = await Get(endpoint);
        }

        public Task GetBonus() => Keep("Bonus", "bonus.php");

        /// <summary>
        /// Replaces the local History rows with the user's transactions and the Outbox rows with
        /// the user's last 10 support messages.
        /// </summary>
        public async Task RestockDataBase()
        {
            var history = JsonConvert.DeserializeObject<List<History>>(await Get("transactions.php"));
            var outbox = JsonConvert.DeserializeObject<List<Outbox>>(await Get("support_messages.php"));
            LocalDb.database.RunInTransaction(() =>
            {
                LocalDb.database.DeleteAll<History>();
                LocalDb.database.InsertAll(history);
                LocalDb.database.DeleteAll<Outbox>();
                LocalDb.database.InsertAll(outbox);
            });
        }

        public Task GetCugHistory() => Keep("CugHistory", "cug_history.php");

        public Task GetRequeryCode() => Keep("RequeryCode", "requery_code.php");

        public Task GetMyDataBundle() => Keep("MyDataBundle", "data_bundle.php");

        public Task GetSupportPhone() => Keep("SupportPhone", "support_phone.php");

        /// <summary>
        /// Deletes the local History rows older than 30 days.
        /// </summary>
        public Task DeleteOldHistoryDataBase()
        {
            var oldest = DateTime.Now.AddDays(-30);
            LocalDb.database.Table<History>().Delete(history => history.TransactionDate < oldest);
            return Task.CompletedTask;
        }

        public void Dispose(bool disposing)
        {
            client.Dispose();
            if (instance == this)
                instance = null;
        }
    }
}
