/*
 * Common base for the view models. It raises PropertyChanged through SetProperty and exposes the
 * shared LocalDbManager. It also holds two loaders of master data used by the sale screens.
 * GetItemRate replaces App.ItemRateList only when the download succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using WelvaNia.Models;
using WelvaNia.Services;

namespace WelvaNia.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public LocalDbManager manager => App.manager;

        bool isBusy = false;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        string subtitle = string.Empty;
        public string Subtitle
        {
            get { return subtitle; }
            set { SetProperty(ref subtitle, value); }
        }

        string icon = string.Empty;
        public string Icon
        {
            get { return icon; }
            set { SetProperty(ref icon, value); }
        }

        string appVersion = string.Empty;
        public string AppVersion
        {
            get { return appVersion; }
            set { SetProperty(ref appVersion, value); }
        }

        /// <summary>
        /// Syncs the item master with the backend when the phone is online.
        /// </summary>
        public async Task GetItemEBS_Data()
        {
            if (App.IsConnected)
                await manager.SyncItemEBSAsync();
        }

        /// <summary>
        /// Loads the item rates that the sale entry shows as MOP price.
        /// </summary>
        public async Task GetItemRate()
        {
            // GetJsonData gives null when offline, on a non-200 status or on an
            // HttpRequestException; the previous list then stays.
            var rates = await WebService.GetJsonData<Mfr_Item_Rate>(App.AzureMobileAppUrl + "api/GetItemRate?ZUMO-API-VERSION=2.0.0");
            if (rates != null)
                App.ItemRateList = rates;
        }

        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            // Uses the type's Equals, so for collections and other reference types, assigning the
            // same object again raises nothing and returns false.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            // Runs before PropertyChanged, so listeners already see its effects.
            onChanged?.Invoke();
            // CallerMemberName fills in the calling property's name; for example, the IsBusy
            // setter raises "IsBusy".
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers, nothing happens.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
