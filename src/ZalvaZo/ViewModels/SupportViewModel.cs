using System;
using System.Net.Http;
using Newtonsoft.Json;
using ZalvaZo.Models;
using Xamarin.Forms;
using SQLite;
namespace ZalvaZo.ViewModels
{
    public class SupportViewModel : ViewModelBase
    {

        public SupportViewModel()
        {
            var transaction = LocalDb.database.Table<Outbox>();
            foreach (Outbox outbox in transaction)
            {
                Supports.Add(new Support() { Body = outbox.Message, Status = outbox.Status, Subject = outbox.Type });
            }
            IsBusy = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;
            });
        }
        private bool _supportloading = false;
        public bool SupportLoading
        {
            get => _supportloading;
            set
            {
                if (_supportloading != value)
                {
                    _supportloading = value;
                    OnPropertyChanged("SupportLoading");
                }
            }
        }
    }
}
