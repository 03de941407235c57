/*
 * Holds the support screen's state. It loads every row of the local Outbox table into the
 * observable Supports list, copying Message to Body, Status to Status and Type to Subject. It also
 * exposes a fixed list of three department names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using Newtonsoft.Json;
using ZalvaZo.Models;
using Xamarin.Forms;
using SQLite;
namespace ZalvaZo.ViewModels
{
    public class SupportViewModel : BaseViewModel
    {

        public SupportViewModel()
        {
            foreach (Outbox outbox in LocalDb.database.Table<Outbox>())
            {
                Supports.Add(new Support() { Body = outbox.Message, Status = outbox.Status, Subject = outbox.Type });
            }
            IsBusy = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;
            });
        }
        public ObservableCollection<Support> Supports { get; } = new ObservableCollection<Support>();
        public List<string> Departments { get; } = new List<string> { "Accounts", "Technical", "General" };
        private bool _supportloading = false;
        public bool SupportLoading
        {
            get => _supportloading;
            set
            {
                if (_supportloading != value)
                {
                    _supportloading = value;
                    // The notification is raised only when the value actually changes, so bound
                    // views are not refreshed for redundant sets.
                    OnPropertyChanged("SupportLoading");
                }
            }
        }
    }
}
