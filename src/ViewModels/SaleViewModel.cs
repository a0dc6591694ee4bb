/*
 * Runs a sale-entry screen: it collects consumer details, builds a list of scanned products, and
 * submits either a sale or a "no sale" record for SelectedEntryDate. A scanned or typed code goes
 * to GetDataFromQR, which fills a pending detail model and MopPrice. AddQRCodeCommand then checks
 * the code against stored and already-listed details before appending it. Submit saves the
 * consumer, the purchase header and one detail row per product, in that order, reloading each
 * table after saving so the next record can take the stored consumer or purchase id. GetSaleList
 * reuses PurchaseItemDetailList to show per-item totals for a date range.
 */
using Acr.UserDialogs;
using WelvaNia.Models;
using Microsoft.AppCenter.Crashes;
using Plugin.Connectivity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing.Mobile;
namespace WelvaNia.ViewModels
{
    /// <summary>
    /// Bindable state and commands for one sale or no-sale entry. The entry fields,
    /// PurchaseItemDetailList and the cached manager lists are shared by all the commands, so the
    /// order of calls decides what each check sees.
    /// </summary>
    public class SaleViewModel : BaseViewModel
    {
        #region propery

        /// <summary>
        /// Date stamped on purchases, detail rows and no-sale rows. CheckSaleData and
        /// CheckNoSaleData compare it by calendar day. The constructor starts it at the
        /// construction time.
        /// </summary>
        private DateTime selectedEntryDate;
        private DateTime selectedDate;
        /// <summary>
        /// Set once by the constructor to two days before the construction time.
        /// </summary>
        private DateTime selectedMinDate;
        private ObservableCollection<Mfr_Item_Rate> _itemRateList = new ObservableCollection<Mfr_Item_Rate>();
        /// <summary>
        /// Inclusive bounds for GetSaleList, compared by calendar day only. From 5th 18:00 to 5th
        /// 09:00 still keeps every row dated the 5th.
        /// </summary>
        private DateTime _selectedFromDate = DateTime.Now;
        private DateTime _selectedToDate = DateTime.Now;
        public DateTime SelectedEntryDate
        {
            get
            {
                return selectedEntryDate;
            }

            set
            {
                SetProperty(ref selectedEntryDate, value);
            }
        }

        public DateTime SelectedDate
        {
            get
            {
                return selectedDate;
            }

            set
            {
                SetProperty(ref selectedDate, value);
            }
        }

        public DateTime SelectedMinDate
        {
            get
            {
                return selectedMinDate;
            }

            set
            {
                SetProperty(ref selectedMinDate, value);
            }
        }
        public ObservableCollection<Mfr_Item_Rate> ItemRateList
        {
            get
            {
                return _itemRateList;
            }
            set
            {
                SetProperty(ref _itemRateList, value);
            }
        }
        public DateTime SelectedFromDate
        {
            get
            {
                return _selectedFromDate;
            }
            set
            {
                SetProperty(ref _selectedFromDate, value);
            }
        }
        public DateTime SelectedToDate
        {
            get
            {
                return _selectedToDate;
            }
            set
            {
                SetProperty(ref _selectedToDate, value);
            }
        }
        #endregion
        /// <summary>
        /// Reloaded by CheckNoSaleData and after a no-sale save. Submit stops with an alert when it
        /// is still null after those loads.
        /// </summary>
        ObservableCollection<Mfr_No_Sale> _noSaleList = new ObservableCollection<Mfr_No_Sale>();
        public ObservableCollection<Mfr_No_Sale> NoSaleList
        {
            get
            {
                return _noSaleList;
            }
            set
            {
                SetProperty(ref _noSaleList, value);
            }
        }
        /// <summary>
        /// Picks the submit branch: true records a no-sale for the entry date, false saves the
        /// consumer and purchase.
        /// </summary>
        bool _isNoSale;
        public bool IsNoSale
        {
            get
            {
                return _isNoSale;
            }
            set
            {
                SetProperty(ref _isNoSale, value);
            }
        }
        /// <summary>
        /// Reloaded after the consumer save and searched by mobile number to get the stored
        /// ConsumerId for the purchase header.
        /// </summary>
        ObservableCollection<MfrConsumerDetail> consumerList = new ObservableCollection<MfrConsumerDetail>();
        public ObservableCollection<MfrConsumerDetail> ConsumerList
        {
            get
            {
                return consumerList;
            }
            set
            {
                SetProperty(ref consumerList, value);
            }
        }

        /// <summary>
        /// Starts as "M" and is overwritten when the mobile lookup finds a consumer.
        /// </summary>
        string gender = "M";

        public string Gender
        {
            get
            {
                return gender;
            }
            set
            {
                SetProperty(ref gender, value);
            }
        }
        /// <summary>
        /// Set only by the mobile lookup. When it is non-empty, submit sends it with the consumer
        /// record.
        /// </summary>
        string _consumerId;
        public string ConsumerId
        {
            get
            {
                return _consumerId;
            }
            set
            {
                SetProperty(ref _consumerId, value);
            }
        }
        string firstName;
        public string FirstName
        {
            get
            {
                return firstName;
            }
            set
            {
                SetProperty(ref firstName, value);
            }
        }
        string lastName;
        public string LastName
        {
            get
            {
                return lastName;
            }
            set
            {
                SetProperty(ref lastName, value);
            }
        }
        /// <summary>
        /// Submit also reads this field directly when it matches the reloaded consumers to the
        /// entered number.
        /// </summary>
        string mobileNo;
        public string MobileNo
        {
            get
            {
                return mobileNo;
            }
            set
            {
                // A changed number drops the consumer that the last lookup found, so submit
                // saves a new consumer instead of updating that one.
                if (SetProperty(ref mobileNo, value))
                    ConsumerId = null;
            }
        }
        string emailID;
        public string EmailID
        {
            get
            {
                return emailID;
            }
            set
            {
                SetProperty(ref emailID, value);
            }
        }
        string pinCode;
        public string PinCode
        {
            get
            {
                return pinCode;
            }
            set
            {
                SetProperty(ref pinCode, value);
            }
        }
        /// <summary>
        /// Defaults to twenty years before the construction time until the user or the mobile
        /// lookup changes it.
        /// </summary>
        DateTime dob = DateTime.Now.AddYears(-20);
        public DateTime DOB
        {
            get { return dob; }
            set
            {
                SetProperty(ref dob, value);
            }
        }
        string searchedText;
        public string SearchedText
        {
            get
            {
                return searchedText;
            }
            set
            {
                SetProperty(ref searchedText, value);
            }
        }

        ObservableCollection<string> searchedList = new ObservableCollection<string>();
        public ObservableCollection<string> SearchedList
        {
            get
            {
                return searchedList;
            }
            set
            {
                SetProperty(ref searchedList, value);
            }
        }

        /// <summary>
        /// Holds the text before the first '/' of a scan, or a typed code. The duplicate checks
        /// compare it with MASTER_QR_ID.
        /// </summary>
        string qrCodeNumber;
        public string QRCodeNumber
        {
            get
            {
                return qrCodeNumber;
            }
            set
            {
                SetProperty(ref qrCodeNumber, value);
            }
        }
        Item_EBS itemebs;
        public Item_EBS ItemEBS
        {
            get
            {
                return itemebs;
            }
            set
            {
                SetProperty(ref itemebs, value);
            }
        }
        /// <summary>
        /// Pending product built by GetDataFromQR from a successful lookup. Add copies ItemRate
        /// into it, appends it and then clears it.
        /// </summary>
        MfrConsumerPurchaseDetail _mfrConsumerPurchaseDetailModel;
        public MfrConsumerPurchaseDetail MfrConsumerPurchaseDetailModel
        {
            get
            {
                return _mfrConsumerPurchaseDetailModel;
            }
            set
            {
                SetProperty(ref _mfrConsumerPurchaseDetailModel, value);
            }
        }

        /// <summary>
        /// During entry it holds the products to submit, one row per added code. GetSaleList
        /// replaces it with grouped summary rows, so the same bound list serves both views.
        /// </summary>
        ObservableCollection<MfrConsumerPurchaseDetail> purchaseItemDetailList = new ObservableCollection<MfrConsumerPurchaseDetail>();
        public ObservableCollection<MfrConsumerPurchaseDetail> PurchaseItemDetailList
        {
            get
            {
                return purchaseItemDetailList;
            }
            set
            {
                SetProperty(ref purchaseItemDetailList, value);
            }
        }

        /// <summary>
        /// Stored detail rows loaded from the manager. CheckQRValidation uses them to reject codes
        /// already sold, and submit refreshes them so later checks see the new rows.
        /// </summary>
        ObservableCollection<MfrConsumerPurchaseDetail> temp_purchaseItemDetailList = new ObservableCollection<MfrConsumerPurchaseDetail>();
        public ObservableCollection<MfrConsumerPurchaseDetail> Temp_PurchaseItemDetailList
        {
            get
            {
                return temp_purchaseItemDetailList;
            }
            set
            {
                SetProperty(ref temp_purchaseItemDetailList, value);
            }
        }

        /// <summary>
        /// Null until CheckSaleData or a sale submit loads it. The no-sale branch stops when it is
        /// still null.
        /// </summary>
        ObservableCollection<MfrConsumerPurchase> purchaseList;
        public ObservableCollection<MfrConsumerPurchase> PurchaseList
        {
            get
            {
                return purchaseList;
            }
            set
            {
                SetProperty(ref purchaseList, value);
            }
        }

        /// <summary>
        /// Sum of the summary rows' Rate values, which GetSaleList sets to quantity times rate per
        /// item.
        /// </summary>
        double totalValue;
        public double TotalValue
        {
            get
            {
                return totalValue;
            }
            set
            {
                SetProperty(ref totalValue, value);
            }
        }

        /// <summary>
        /// Rate typed by the user. Add rejects only an exact zero and copies this value into the
        /// pending model.
        /// </summary>
        double _itemRate;
        public double ItemRate
        {
            get
            {
                return _itemRate;
            }
            set
            {
                SetProperty(ref _itemRate, value);
            }
        }
        /// <summary>
        /// Rate from App.ItemRateList for the scanned item code. When the code is not listed, it
        /// becomes 0 because FirstOrDefault returns the default.
        /// </summary>
        double _mopPrice;
        public double MopPrice
        {
            get
            {
                return _mopPrice;
            }
            set
            {
                SetProperty(ref _mopPrice, value);
            }
        }
        bool _isManuall;
        public bool IsManuall
        {
            get
            {
                return _isManuall;
            }
            set
            {
                SetProperty(ref _isManuall, value);
            }
        }
        #region commpand
        /// <summary>
        /// Entry and picker dates start at the construction time, and the minimum date is two days
        /// earlier.
        /// </summary>
        public SaleViewModel()
        {
            SelectedDate = System.DateTime.Now;
            SelectedEntryDate = SelectedDate;
            SelectedMinDate = SelectedDate.AddDays(-2);
        }
        /// <summary>
        /// Created on first read and reused afterwards, so bindings always get the same Command
        /// instance.
        /// </summary>
        Command addQRCodeCommand;

        public Command AddQRCodeCommand
        {
            get
            {
                return addQRCodeCommand ?? (addQRCodeCommand = new Command(() => ExecuteAddQRCodeCommand()));
            }
        }
        /// <summary>
        /// Validates the typed code and rate, runs the duplicate check, then appends the pending
        /// model. This is an async void handler, so its errors are only reported to Crashes and
        /// never reach the caller.
        /// </summary>
        async void ExecuteAddQRCodeCommand()
        {
            try
            {
                // A blank or whitespace-only code stops here before any loading indicator is
                // shown.
                if (string.IsNullOrEmpty(QRCodeNumber) || string.IsNullOrWhiteSpace(QRCodeNumber))
                {
                    await UserDialogs.Instance.AlertAsync("Please Scan QR Code or Enter Manually!");
                    return;
                }

                if (ItemRate == 0)
                {
                    await UserDialogs.Instance.AlertAsync("Please Enter Product Rate!");
                    return;
                }

                // CheckQRValidation also returns false when stored details fail to load or the
                // check throws. That case takes the else branch too, clearing the fields and
                // showing the same already-added message.
                UserDialogs.Instance.ShowLoading();
                if (await CheckQRValidation())
                {
                    // The model is null when no lookup has succeeded since the last Add. Nothing is
                    // added in that case, and the entered code and rate are kept.
                    if (MfrConsumerPurchaseDetailModel != null)
                    {
                        // The rate entered at add time is the one saved. Later edits to ItemRate
                        // do not change rows already in the list.
                        MfrConsumerPurchaseDetailModel.Rate = ItemRate;
                        PurchaseItemDetailList.Add(MfrConsumerPurchaseDetailModel);
                        QRCodeNumber = string.Empty;
                        ItemRate = 0;
                        MopPrice = 0;
                        MfrConsumerPurchaseDetailModel = null;
                    }
                }
                else
                {
                    // A rejected code clears the code, both rates and the pending model, so the
                    // user must scan or type again.
                    QRCodeNumber = string.Empty;
                    ItemRate = 0;
                    MopPrice = 0;
                    MfrConsumerPurchaseDetailModel = null;
                    await UserDialogs.Instance.AlertAsync("This Product is already added!");
                }
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                // Reports the inner exception when there is one, with an attribute naming this
                // class and method so reports can be told apart.
                Dictionary<string, string> attributes = new Dictionary<string, string> { { "SaleViewModel", "ExecuteAddQRCodeCommand" } };
                Crashes.TrackError(ex.InnerException ?? ex, attributes);
            }
        }

        /// <summary>
        /// Loads stored detail rows into Temp_PurchaseItemDetailList, passing App.IsConnected as
        /// the manager flag. An HttpRequestException shows a network alert, and any other error is
        /// reported.
        /// </summary>
        async Task GetProductCost()
        {
            try
            {
                Temp_PurchaseItemDetailList = await manager.GetConsumerPurchaseDetailAsync(App.IsConnected);
            }
            catch (HttpRequestException)
            {
                await UserDialogs.Instance.AlertAsync("Unable to Connect to Server. Please check your Network and Try Again!", "Network Error", "OK");
            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string> { { "SaleViewModel", "GetProductCost" } };
                Crashes.TrackError(ex.InnerException ?? ex, attributes);
            }
        }

        Command _scanQRCodeCommand;

        public Command ScanQRCodeCommand
        {
            get
            {
                return _scanQRCodeCommand ?? (_scanQRCodeCommand = new Command(() => ExecuteScanQRCodeCommand()));
            }
        }
        /// <summary>
        /// Opens the camera scanner, takes the code part of the result and looks it up. The loading
        /// indicator is hidden on every exit path, including the finally block.
        /// </summary>
        async void ExecuteScanQRCodeCommand()
        {
            try
            {
                var scanner = new MobileBarcodeScanner();
                scanner.AutoFocus();
                scanner.UseCustomOverlay = false;
                scanner.TopText = "Hold the camera up to the barcode\nAbout 6 inches away";
                scanner.BottomText = "Wait for the QR Code to automatically scan!";
                var options = new MobileBarcodeScanningOptions();
                // Decoding is limited to the Data Matrix format, so other symbologies are not
                // returned by Scan.
                options.PossibleFormats = new List<ZXing.BarcodeFormat>() { ZXing.BarcodeFormat.DATA_MATRIX, };
                // Shared with the timer closure below. Setting it false after Scan returns is what
                // stops the refocus timer.
                var scanning = true;
                // Refocuses every second while the scanner is open. Returning false stops the
                // timer once Scan has returned, with or without a value.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    if (scanning)
                    {
                        scanner.AutoFocus();
                        return true;
                    }
                    return false;
                });
                var result = await scanner.Scan(options);
                scanning = false;

                if (result != null)
                {
                    UserDialogs.Instance.ShowLoading();
                    // Only the text before the first '/' is kept. For "ABC123/XYZ", QRCodeNumber
                    // becomes "ABC123".
                    string[] segments = result.ToString().Split('/');
                    if (segments.Length > 0)
                    {
                        QRCodeNumber = segments[0];
                        // The returned status is not checked here. GetDataFromQR shows its own
                        // alert on failure, and the user still has to press Add.
                        await GetDataFromQR(QRCodeNumber);
                    }
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await UserDialogs.Instance.AlertAsync("Unable to Scan QR Code", "Information", "OK");
                }
            }
            catch (HttpRequestException)
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync("Unable to Connect to Server. Please check your Network and Try Again!", "Network Error", "OK");
                return;
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Dictionary<string, string> attributes = new Dictionary<string, string> { { "SaleViewModel", "ExecuteScanQRCodeCommand" } };
                Crashes.TrackError(ex.InnerException ?? ex, attributes);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
        /// <summary>
        /// Fetches product rows for the code from App.CRMBaseUrl/fetchqrdetails/{qrcode}. It
        /// returns true only when exactly one row comes back and its strErr_msg equals "Sucess". In
        /// that case it builds the pending model with quantity 1 and sets MopPrice. Any other
        /// message is shown as an alert, several rows give a count alert, and a null list asks the
        /// user to retry.
        /// </summary>
        public async Task<bool> GetDataFromQR(string qrcode)
        {
            bool status = false;
            try
            {
                var productList = await WebService.GetJsonData<Product>(string.Format("{0}/{1}/{2}", App.CRMBaseUrl, "fetchqrdetails", qrcode));
                if (productList != null)
                {
                    if (productList.Count == 1)
                    {
                        var p_data = productList.FirstOrDefault();
                        if (p_data.strErr_msg == "Sucess")
                        {
                            MfrConsumerPurchaseDetailModel = new MfrConsumerPurchaseDetail();
                            MfrConsumerPurchaseDetailModel.MASTER_QR_ID = p_data.strQrID;
                            MfrConsumerPurchaseDetailModel.ITM_NM = p_data.strProduct_Name;
                            MfrConsumerPurchaseDetailModel.ITM_CD = p_data.strItmCd;
                            MfrConsumerPurchaseDetailModel.QTY = 1;
                            // Uses the app-wide rate list, not this class's ItemRateList, to find
                            // the rate for the scanned item code.
                            MopPrice = App.ItemRateList.Where(x => x.ITM_CD == p_data.strItmCd).Select(y => y.Rate).FirstOrDefault();
                            status = true;
                        }
                        else
                        {
                            UserDialogs.Instance.Alert(p_data.strErr_msg);
                        }
                        return status;
                    }
                    else
                    {
                        UserDialogs.Instance.Alert("There are" + productList.Count + "items linked with entered QR Code");
                    }
                }
                else
                {
                    UserDialogs.Instance.Alert("Please Try Again!");
                }
                return status;
            }
            catch (Exception ex)
            {
                // Failures here are reported under the "SubmitProductDetail" attribute value.
                Dictionary<string, string> attributes = new Dictionary<string, string> { { "SaleViewModel", "SubmitProductDetail" } };
                Crashes.TrackError(ex.InnerException ?? ex, attributes);
            }
            return status;
        }

        /// <summary>
        /// Returns true when QRCodeNumber is neither already stored nor already listed. With an
        /// empty pending list, it reloads the stored details and checks only those. Otherwise it
        /// reuses the cached Temp list and checks both it and the pending list. For example, a code
        /// that is stored gives false in both branches, and a code added a moment ago gives false
        /// in the second branch. A failed load or an exception also gives false.
        /// </summary>
        async Task<bool> CheckQRValidation()
        {
            bool result = false;
            try
            {
                if (PurchaseItemDetailList.Count == 0)
                {
                    // The first product of an entry triggers this reload, so codes saved by
                    // another submit since the screen opened are seen.
                    Temp_PurchaseItemDetailList = await manager.GetConsumerPurchaseDetailAsync(App.IsConnected);
                    if (Temp_PurchaseItemDetailList != null)
                    {
                        if (Temp_PurchaseItemDetailList.FirstOrDefault(x => x.MASTER_QR_ID == QRCodeNumber) == null)
                        {
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    if (Temp_PurchaseItemDetailList.FirstOrDefault(x => x.MASTER_QR_ID == QRCodeNumber) == null)
                    {
                        if (PurchaseItemDetailList.FirstOrDefault(x => x.MASTER_QR_ID == QRCodeNumber) == null)
                        {
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string> { { "SaleViewModel", "CheckQRValidation" } };
                Crashes.TrackError(ex.InnerException ?? ex, attributes);
            }
            return result;
        }
        /// <summary>
        /// Checks the sale form field by field and shows an alert for the first failure only,
        /// returning false. The mobile number must be at least 10 characters, so longer input
        /// passes. The pin code must be exactly 6 characters, with digits not checked. At least one
        /// product must be listed.
        /// </summary>
        bool CheckValidation()
        {
            if (string.IsNullOrEmpty(FirstName) || string.IsNullOrWhiteSpace(FirstName))
            {
                UserDialogs.Instance.Alert("Please Enter First Name!");
                return false;
            }

            if (string.IsNullOrEmpty(LastName) || string.IsNullOrWhiteSpace(LastName))
            {
                UserDialogs.Instance.Alert("Please Enter Last Name!");
                return false;
            }

            if (string.IsNullOrEmpty(MobileNo) || string.IsNullOrWhiteSpace(MobileNo))
            {
                UserDialogs.Instance.Alert("Please Enter Mobile No.!");
                return false;
            }

            if (MobileNo.Length < 10)
            {
                UserDialogs.Instance.Alert("Please Enter 10 digit Mobile No!");
                return false;
            }
            if (string.IsNullOrEmpty(EmailID) || string.IsNullOrWhiteSpace(EmailID))
            {
                UserDialogs.Instance.Alert("Please Enter Email ID!");
                return false;
            }
            else
            {
                // Matched case-insensitively. The 250 ms timeout makes a pathological input throw
                // RegexMatchTimeoutException instead of running on.
                Regex regex = new Regex(@"^(?(\"")(\"".+?(?<!\\)\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                if (!regex.IsMatch(EmailID))
                {
                    UserDialogs.Instance.Alert("Please enter valid Email ID!");
                    return false;
                }
            }
            if (string.IsNullOrEmpty(PinCode) || string.IsNullOrWhiteSpace(PinCode))
            {
                UserDialogs.Instance.Alert("Please Enter PinCode!");
                return false;
            }
            if (PinCode.Length != 6)
            {
                UserDialogs.Instance.Alert("Please Enter Only 6 Digit PinCode!");
                return false;
            }
            if (PurchaseItemDetailList.Count == 0)
            {
                UserDialogs.Instance.Alert("Please Add Product!");
                return false;
            }
            return true;
        }

        Command submitCommand;
        public Command SubmitCommand
        {
            get
            {
                // Awaits the submit task inside the command lambda, so its completion follows
                // ExecuteSubmitCommand.
                return submitCommand ?? (submitCommand = new Command(async () => await ExecuteSubmitCommand()));
            }
        }

        /// <summary>
        /// The sale branch is refused when a no-sale already exists for the entry date and
        /// promoter. Otherwise it saves the consumer, reloads consumers to find its id, and saves a
        /// purchase header. It then reloads purchases to find the header id and saves one detail
        /// row per listed product. The no-sale branch refuses when either a purchase or a no-sale
        /// already exists for the entry date, then saves one no-sale row. Both branches pop to the
        /// root page on success.
        /// </summary>
        public async Task ExecuteSubmitCommand()
        {
            if (!IsNoSale)
            {
                // CheckNoSaleData also refreshes NoSaleList, which the null check below relies on.
                if (await CheckNoSaleData())
                {
                    UserDialogs.Instance.Alert($"On {SelectedEntryDate.Date.ToString("dd-MMM-yyyy")}, We already found Sales Entry. Hence No Sales option will not Applicable!");
                }
                else
                {
                    if (NoSaleList == null)
                    {
                        UserDialogs.Instance.Alert("No Sale List - Please Try Again!");
                        return;
                    }
                    // Runs before the loading indicator is shown, so a validation alert is not
                    // hidden behind it.
                    if (CheckValidation())
                    {
                        try
                        {
                            UserDialogs.Instance.ShowLoading();

                            var mfrConsumerDetail = new MfrConsumerDetail();
                            // A ConsumerId from the mobile lookup is sent with the record. Without
                            // one, the record carries only the entered details.
                            if (!string.IsNullOrEmpty(ConsumerId))
                            {
                                mfrConsumerDetail.ConsumerId = ConsumerId;
                            }
                            mfrConsumerDetail.MobileNo = MobileNo;
                            mfrConsumerDetail.FirstName = FirstName;
                            mfrConsumerDetail.LastName = LastName;
                            mfrConsumerDetail.Gender = Gender;
                            mfrConsumerDetail.DOB = DOB;
                            mfrConsumerDetail.EmailId = EmailID;
                            mfrConsumerDetail.ConsumerPincode = PinCode;
                            mfrConsumerDetail.ConsumerArea = "demo";
                            mfrConsumerDetail.DeviceId = App.DeviceDetail.Id;
                            mfrConsumerDetail.LastUpdatedBy = App.User_Model.V5ID;
                            mfrConsumerDetail.Source = "mobile";
                            mfrConsumerDetail.V5ID = App.User_Model.V5ID;
                            mfrConsumerDetail.Promoter_Id = App.User_Model.Promoter_ID;

                            // After a successful save, all consumers are reloaded with false so
                            // the stored record's id can be found by mobile number.
                            if (await manager.SaveConsumerDetailAsync(mfrConsumerDetail))
                            {
                                ConsumerList = await manager.GetConsumerAsync(false);
                            }
                            else
                            {
                                UserDialogs.Instance.Alert("Consumer Data not Saved, Please Try Again!");
                                return;
                            }
                            if (ConsumerList == null)
                            {
                                UserDialogs.Instance.Alert("Consumer Data not Saved, Please Try Again!");
                                return;
                            }
                            // Takes the first consumer whose mobile number equals the entered one.
                            // The purchase header uses that consumer's id.
                            var consumerData = ConsumerList.Where(x => x.MobileNo == mobileNo);
                            var last_consumer_data = consumerData.FirstOrDefault();

                            var mfrConsumerPurchase = new MfrConsumerPurchase()
                            {
                                ConsumerId = last_consumer_data.ConsumerId,
                                DeviceId = App.DeviceDetail.Id,
                                LastUpdatedBy = App.User_Model.V5ID,
                                Promoter_emp_cd = App.User_Model.Promoter_ID,
                                Purchase_Date = SelectedEntryDate,
                                Source = "Mobile",
                                V5ID = App.User_Model.V5ID,
                                Promoter_Id = App.User_Model.Promoter_ID
                            };
                            // Purchases are reloaded after the save so the new header's
                            // ConsumerPurchaseId can be picked up for the detail rows.
                            if (await manager.SaveConsumerPurchaseAsync(mfrConsumerPurchase))
                            {
                                PurchaseList = await manager.GetConsumerPurchaseAsync(false);
                            }
                            else
                            {
                                UserDialogs.Instance.Alert("Data not Saved, Please Try Again!");
                                return;
                            }

                            if (PurchaseList == null)
                            {
                                UserDialogs.Instance.Alert("Purchase Data not Saved, Please Try Again!");
                                return;
                            }

                            // Of this consumer's purchases, the row taken is the one that comes
                            // last in the order the manager returns.
                            var purchaseData = PurchaseList.Where(x => x.ConsumerId == last_consumer_data.ConsumerId).ToList();

                            var last_purchase_data = purchaseData.LastOrDefault();
                            // Saves one detail row per listed product, stamped with the header id
                            // and entry date. The loop stops at the first failed save, and rows
                            // saved before it stay saved.
                            foreach (var item in PurchaseItemDetailList)
                            {
                                var purchaseDetailData = new MfrConsumerPurchaseDetail()
                                {
                                    ConsumerPurchaseId = last_purchase_data.ConsumerPurchaseId,
                                    ITM_CD = item.ITM_CD,
                                    ITM_NM = item.ITM_NM,
                                    LastUpdatedBy = App.User_Model.V5ID,
                                    MASTER_QR_ID = item.MASTER_QR_ID,
                                    QTY = item.QTY,
                                    Rate = item.Rate,
                                    UNIT_QR_ID = item.UNIT_QR_ID,
                                    V5ID = App.User_Model.V5ID,
                                    Promoter_Id = App.User_Model.Promoter_ID,
                                    Purchase_Date = SelectedEntryDate
                                };
                                if (!await manager.SaveConsumerPurchaseDetailAsync(purchaseDetailData))
                                {
                                    UserDialogs.Instance.Alert("Purchase Item Detail Data not Saved, Please Try Again!");
                                    return;
                                }
                            }
                            // Refreshes the cached stored details so later duplicate checks
                            // include the codes just saved.
                            Temp_PurchaseItemDetailList = await manager.GetConsumerPurchaseDetailAsync(false);
                            // When connected, the three loads run again with App.IsConnected as
                            // the flag, and their results are discarded.
                            if (App.IsConnected)
                            {
                                await manager.GetConsumerAsync(App.IsConnected);
                                await manager.GetConsumerPurchaseAsync(App.IsConnected);
                                await manager.GetConsumerPurchaseDetailAsync(App.IsConnected);
                            }
                            
                            await UserDialogs.Instance.AlertAsync("Sales transaction is successfully completed");
                            await App.temp_masterPage.Navigation.PopToRootAsync();
                        }
                        catch (Exception ex)
                        {
                            Dictionary<string, string> attributes = new Dictionary<string, string> { { "SaleViewModel", "ExecuteSubmitCommand-RegisterSale" } };
                            Crashes.TrackError(ex.InnerException ?? ex, attributes);
                            UserDialogs.Instance.Alert("Sales data not saved, Please Try Again!");
                        }
                        finally
                        {
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                }
            }
            else
            {
                // No-sale branch. The loading indicator is hidden by the finally block on every
                // return below.
                try
                {
                    UserDialogs.Instance.ShowLoading();
                    // CheckSaleData matches purchases by date only, not by promoter, so any
                    // purchase on the entry date blocks a no-sale.
                    if (await CheckSaleData())
                    {
                        UserDialogs.Instance.Alert("Already Sale Data Saved for " + SelectedEntryDate.Date.ToString("dd-MMM-yyyy") ?? "");
                        return;
                    }
                    // CheckSaleData sets PurchaseList, so null here means both of its load
                    // attempts returned nothing.
                    if (PurchaseList == null)
                    {
                        UserDialogs.Instance.Alert("Purchase List - Please Try Again!");
                        return;
                    }
                    if (await CheckNoSaleData())
                    {
                        UserDialogs.Instance.Alert("Already No Sale Data Saved for " + SelectedEntryDate.Date.ToString("dd-MMM-yyyy") ?? "");
                        return;
                    }
                    if (NoSaleList == null)
                    {
                        UserDialogs.Instance.Alert("No Sale List - Please Try Again!");
                        return;
                    }

                    // One row per promoter and date. The check above keeps a second row for the
                    // same day from being saved.
                    var noSaleData = new Mfr_No_Sale()
                    {
                        Promoter_Id = App.User_Model.Promoter_ID,
                        No_Sale_Date = SelectedEntryDate,
                        DeviceId = App.DeviceDetail.Id,
                        LAST_UPD_BY = App.User_Model.V5ID,
                        V5ID = App.User_Model.V5ID
                    };
                    // After saving, NoSaleList is reloaded with App.IsConnected as the flag.
                    if (await manager.SaveNoSaleAsync(noSaleData))
                    {
                        NoSaleList = await manager.GetNoSaleAsync(App.IsConnected);
                    }
                    else
                    {
                        UserDialogs.Instance.Alert("Data not Saved, Please Try Again!");
                        return;
                    }
                    await UserDialogs.Instance.AlertAsync("Data Saved Successfully");
                    await App.temp_masterPage.Navigation.PopToRootAsync();
                }
                catch (Exception ex)
                {
                    Dictionary<string, string> attributes = new Dictionary<string, string> { { "SaleViewModel", "ExecuteSubmitCommand-NoSale" } };
                    Crashes.TrackError(ex.InnerException ?? ex, attributes);
                }
                finally { UserDialogs.Instance.HideLoading(); }
            }
        }

        Command validateMobileCommand;

        public Command ValidateMobileCommand
        {
            get
            {
                return validateMobileCommand ?? (validateMobileCommand = new Command(() => ExecuteValidateMobileCommand()));
            }
        }

        /// <summary>
        /// Looks up a consumer by mobile number and fills the form. It also sets ConsumerId so
        /// submit sends the found consumer's id. Not-registered, error-message and offline cases
        /// clear the name, email and pin fields. Gender, DOB and ConsumerId are left as they were.
        /// </summary>
        async void ExecuteValidateMobileCommand()
        {
            try
            {
                if (string.IsNullOrEmpty(MobileNo) || string.IsNullOrWhiteSpace(MobileNo))
                {
                    UserDialogs.Instance.Alert("Please Enter Mobile No!");
                    return;
                }
                // The lookup needs exactly 10 characters, while CheckValidation accepts 10 or
                // more.
                if (MobileNo.Length != 10)
                {
                    UserDialogs.Instance.Alert("Please Enter 10 digit Mobile No!");
                    return;
                }
                UserDialogs.Instance.ShowLoading();
                var consumer = new MfrConsumerDetail()
                {
                    MobileNo = MobileNo
                };
                // Checked after ShowLoading; the finally block hides the indicator on this early
                // return.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    UserDialogs.Instance.Alert("Internet not available");
                    FirstName = LastName = EmailID = PinCode = string.Empty;
                    return;
                }
                var response = await WebService.PostData(consumer, "api/GetConsumerData?ZUMO-API-VERSION=2.0.0");
                if (response != null)
                {
                    // A response with any status other than 200 falls through with no alert and no
                    // field changes.
                    if (response.status_code == 200)
                    {
                        var consumerData = JsonConvert.DeserializeObject<RootObjectMfrConsumerDetail>(response.response_body);
                        if (consumerData.statusCode == "OK")
                        {
                            var userData = consumerData.user_detail;
                            if (userData == null)
                            {
                                UserDialogs.Instance.Alert("User not Registered!");
                                FirstName = LastName = EmailID = PinCode = string.Empty;
                                return;
                            }
                            Gender = userData.Gender;
                            FirstName = userData.FirstName;
                            LastName = userData.LastName;
                            EmailID = userData.EmailId;
                            PinCode = userData.ConsumerPincode;
                            // The received date of birth is converted to local time before
                            // binding.
                            DOB = userData.DOB.ToLocalTime();
                            // Set last. A later change to MobileNo clears it through the MobileNo
                            // setter.
                            ConsumerId = userData.ConsumerId;
                        }
                        else if (consumerData.statusCode == "NotFound")
                        {
                            UserDialogs.Instance.Alert("User not Registered!");
                            FirstName = LastName = EmailID = PinCode = string.Empty;
                            return;
                        }
                        else
                        {
                            UserDialogs.Instance.Alert(consumerData.responseMessage);
                            FirstName = LastName = EmailID = PinCode = string.Empty;
                            return;
                        }
                    }
                }
                else
                {
                    UserDialogs.Instance.Alert("Network Error", null, "OK");
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string> { { "SaleViewModel", "ExecuteValidateMobileCommand" } };
                Crashes.TrackError(ex.InnerException ?? ex, attributes);
                // Besides the report, the exception message is shown to the user.
                UserDialogs.Instance.Alert(ex.Message);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        #endregion

        Command getSaleListCommand;

        public Command GetSaleListCommand
        {
            get
            {
                return getSaleListCommand ?? (getSaleListCommand = new Command(() => ExecuteGetSaleListCommand()));
            }
        }
        /// <summary>
        /// When connected, starts the three manager loads on background tasks without awaiting
        /// them. It then builds the summary from GetSaleList(false) without waiting for those
        /// loads.
        /// </summary>
        async void ExecuteGetSaleListCommand()
        {
            if (App.IsConnected)
            {
                Task.Run(() => manager.GetConsumerAsync(App.IsConnected));
                Task.Run(() => manager.GetConsumerPurchaseAsync(App.IsConnected));
                Task.Run(() => manager.GetConsumerPurchaseDetailAsync(App.IsConnected));
            }

            await GetSaleList(false);
        }

        /// <summary>
        /// Groups stored detail rows within the From/To range by "name (code)". QTY becomes the
        /// summed quantity, and Rate becomes the summed quantity times rate. For example, rows of 2
        /// at 10 and 1 at 15 for one item give QTY 3 and Rate 35. The groups replace
        /// PurchaseItemDetailList, and TotalValue is their Rate total. A null load leaves both
        /// unchanged.
        /// </summary>
        public async Task GetSaleList(bool IsSync)
        {
            // Returns at once while IsBusy is set. The finally block below always resets IsBusy to
            // false.
            if (IsBusy)
            {
                return;
            }
            try
            {
                var data = await manager.GetConsumerPurchaseDetailAsync(IsSync);
                if (data != null)
                {
                    var grouped = from purchaseDetail in data.ToList().Where(x => x.Purchase_Date.Date >= SelectedFromDate.Date).Where(x => x.Purchase_Date.Date <= SelectedToDate.Date)
                                  group purchaseDetail by purchaseDetail.ITM_NM + " (" + purchaseDetail.ITM_CD + ")" into orders
                                  select new MfrConsumerPurchaseDetail
                                  {
                                      ITM_NM = orders.Key,
                                      QTY = orders.Sum(X => X.QTY),
                                      Rate = orders.Sum(Y => Y.QTY * Y.Rate)
                                  };
                    PurchaseItemDetailList = new ObservableCollection<MfrConsumerPurchaseDetail>(grouped);
                    TotalValue = PurchaseItemDetailList.Sum(x => x.Rate);
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string> { { "SaleViewModel", "GetSaleList" } };
                Crashes.TrackError(ex.InnerException ?? ex, attributes);
                UserDialogs.Instance.Alert(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Reloads NoSaleList and returns true when a row matches the entry date and the current
        /// promoter. A null load is retried once. Still null, or an exception, gives false, so a
        /// failed load is treated as no existing no-sale.
        /// </summary>
        async Task<bool> CheckNoSaleData()
        {
            try
            {
                NoSaleList = await manager.GetNoSaleAsync(App.IsConnected);
                if (NoSaleList != null)
                {
                    var list = NoSaleList.Where(x => x.No_Sale_Date.Date == SelectedEntryDate.Date).Where(x => x.Promoter_Id == App.User_Model.Promoter_ID);
                    if (list.FirstOrDefault() == null)
                    {
                        return false;
                    }
                    return true;

                }
                else
                {
                    // Second load attempt, with the same flag and the same filter as the first.
                    NoSaleList = await manager.GetNoSaleAsync(App.IsConnected);
                    if (NoSaleList != null)
                    {
                        var list = NoSaleList.Where(x => x.No_Sale_Date.Date == SelectedEntryDate.Date).Where(x => x.Promoter_Id == App.User_Model.Promoter_ID);
                        if (list.FirstOrDefault() == null)
                        {
                            return false;
                        }
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string> { { "SaleViewModel", "CheckNoSaleData" } };
                Crashes.TrackError(ex.InnerException ?? ex, attributes);
                return false;
            }
        }
        /// <summary>
        /// Reloads PurchaseList and returns true when any purchase falls on the entry date. The
        /// promoter is not compared. A null load is retried once, and failures give false.
        /// </summary>
        async Task<bool> CheckSaleData()
        {
            try
            {
                PurchaseList = await manager.GetConsumerPurchaseAsync(App.IsConnected);
                if (PurchaseList != null)
                {
                    var list = PurchaseList.Where(x => x.Purchase_Date.Date == SelectedEntryDate.Date);
                    if (list.FirstOrDefault() == null)
                    {
                        return false;
                    }
                    return true;

                }
                else
                {
                    // Second load attempt. Its result also stays in PurchaseList for the caller's
                    // null check.
                    PurchaseList = await manager.GetConsumerPurchaseAsync(App.IsConnected);
                    if (PurchaseList != null)
                    {
                        var list = PurchaseList.Where(x => x.Purchase_Date.Date == SelectedEntryDate.Date);
                        if (list.FirstOrDefault() == null)
                        {
                            return false;
                        }
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string> { { "SaleViewModel", "CheckSaleData" } };
                Crashes.TrackError(ex.InnerException ?? ex, attributes);
                return false;
            }
        }
    }
}
