/*
 * Backs a consumer-lead entry form. A lookup by mobile number fills the consumer fields from a web
 * service. Submit validates the form, creates a consumer record first when none was found, then
 * saves and syncs the lead. IsData links the two commands: ExecuteValidateMobileCommand sets it
 * true only when the service returns a consumer, and it turns false on a failed lookup or whenever
 * MobileNo changes. ConsumerId carries the consumer's id into the lead, taken either from the
 * lookup or from a fresh save. Both command methods report outcomes through UserDialogs alerts
 * rather than return values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using WelvaNia.Models;
using WelvaNia.Models.RestResponse;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace WelvaNia.ViewModels
{
    public class ConsumerLeadViewModel : BaseViewModel
    {
        /// <summary>
        /// IsData starts false, so a submit with no prior lookup first creates a consumer record.
        /// </summary>
        public ConsumerLeadViewModel()
        {
            IsData = false;
        }

        /// <summary>
        /// The reload after a consumer save replaces this collection as a whole; a null reload is
        /// treated as a failed save.
        /// </summary>
        private ObservableCollection<MfrConsumerDetail> consumerList = new ObservableCollection<MfrConsumerDetail>();
        public ObservableCollection<MfrConsumerDetail> ConsumerList
        {
            get { return consumerList; }
            set { SetProperty(ref consumerList, value); }
        }


        private ObservableCollection<MfrConsumerLead> consumerLeadList = new ObservableCollection<MfrConsumerLead>();
        public ObservableCollection<MfrConsumerLead> ConsumerLeadList
        {
            get { return consumerLeadList; }
            set { SetProperty(ref consumerLeadList, value); }
        }

        private MfrConsumerDetail _mfrConsumerDetail;
        public MfrConsumerDetail MfrConsumerDetail
        {
            get { return _mfrConsumerDetail; }
            set { SetProperty(ref _mfrConsumerDetail, value); }
        }


        /// <summary>
        /// True only while the form holds a consumer returned by the lookup. Submit then skips
        /// creating a consumer and uses the looked-up ConsumerId.
        /// </summary>
        private bool _isData;
        public bool IsData
        {
            get { return _isData; }
            set { SetProperty(ref _isData, value); }
        }


        private string mobileNo;
        public string MobileNo
        {
            get { return mobileNo; }
            // A changed number drops the consumer that the last lookup found, so submit creates
            // one for the new number.
            set { if (SetProperty(ref mobileNo, value)) IsData = false; }
        }

        /// <summary>
        /// Starts as "M"; a successful lookup overwrites it with whatever gender the service
        /// returns.
        /// </summary>
        private string gender = "M";
        public string Gender
        {
            get { return gender; }
            set { SetProperty(ref gender, value); }
        }

        private string firstName;
        public string FirstName
        {
            get { return firstName; }
            set { SetProperty(ref firstName, value); }
        }

        private string lastName;
        public string LastName
        {
            get { return lastName; }
            set { SetProperty(ref lastName, value); }
        }

        private string emailID;
        public string EmailID
        {
            get { return emailID; }
            set { SetProperty(ref emailID, value); }
        }

        private string pinCode;
        public string PinCode
        {
            get { return pinCode; }
            set { SetProperty(ref pinCode, value); }
        }

        private string remarks;
        public string Remarks
        {
            get { return remarks; }
            set { SetProperty(ref remarks, value); }
        }

        /// <summary>
        /// Filled by the lookup, or by the newly saved record during submit. A lookup miss clears
        /// it to an empty string.
        /// </summary>
        private string consumerId;
        public string ConsumerId
        {
            get { return consumerId; }
            set { SetProperty(ref consumerId, value); }
        }


        /// <summary>
        /// Checks the fields in a fixed order and stops at the first failure, showing one alert and
        /// returning false. Null, empty and whitespace-only values all fail the required checks.
        /// The mobile check looks only at length, so any entry of 10 or more characters passes,
        /// e.g. "98765 4321". Email is optional, and a non-blank value must match the pattern.
        /// </summary>
        private bool CheckValidation()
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
            if (string.IsNullOrEmpty(PinCode) || string.IsNullOrWhiteSpace(PinCode))
            {
                UserDialogs.Instance.Alert("Please Enter PinCode!");
                return false;
            }
            if (string.IsNullOrEmpty(Remarks) || string.IsNullOrWhiteSpace(Remarks))
            {
                UserDialogs.Instance.Alert("Please Enter Remarks!");
                return false;
            }
            if (!string.IsNullOrWhiteSpace(EmailID))
            {
                // The match ignores case and has a 250 ms timeout; if the timeout is hit,
                // Regex.IsMatch throws RegexMatchTimeoutException instead of returning.
                if (!Regex.IsMatch(EmailID, @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)))
                {
                    UserDialogs.Instance.Alert("Please enter valid Email ID!");
                    return false;
                }
            }
            return true;
        }


        private Command submitCommand;
        public Command SubmitCommand
        {
            get
            {
                // Created once on first access. The lambda starts ExecuteSubmitCommand without
                // awaiting the task, so the method reports its own outcomes through alerts.
                return submitCommand ?? (submitCommand = new Command(() => ExecuteSubmitCommand()));
            }
        }
        /// <summary>
        /// Runs only after CheckValidation passes. When IsData is false it saves a new consumer and
        /// reloads the list before building the lead; a failure there alerts and returns before any
        /// lead is made. The lead is then saved and synced when App.IsConnected is true. After
        /// either sync outcome the page stack is popped to root. Once shown, the loading dialog is
        /// hidden by the finally on every exit, early returns included.
        /// </summary>
        public async Task ExecuteSubmitCommand()
        {
            if (CheckValidation())
            {
                try
                {
                    UserDialogs.Instance.ShowLoading();
                    // The start event carries only the submit start time. The matching end event
                    // below fills the end and out times, and the early returns skip it.
                    Analytics.TrackEvent("Consumer Lead", new Dictionary<string, string> {
                        { "In Time", "" },
                        {"Submit Data Start Time", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")},
                        {"Submit Data End Time", ""},
                        { "Out Time", "" }});
                    if (!IsData)
                    {
                        // Built from the form fields plus the signed-in user and the device held
                        // on App.
                        MfrConsumerDetail detail = new MfrConsumerDetail();
                        detail.MobileNo = MobileNo;
                        detail.FirstName = FirstName;
                        detail.LastName = LastName;
                        detail.Gender = Gender;
                        detail.DOB = DateTime.Now.AddYears(-20);
                        detail.EmailId = EmailID;
                        detail.ConsumerPincode = PinCode;
                        detail.ConsumerArea = "demo";
                        detail.DeviceId = App.DeviceDetail.Id;
                        detail.LastUpdatedBy = App.User_Model.V5ID;
                        detail.Source = "mobile";
                        detail.V5ID = App.User_Model.V5ID;
                        detail.Promoter_Id = App.User_Model.Promoter_ID;
                        bool isSave = await manager.SaveConsumerDetailAsync(detail);
                        if (isSave)
                        {
                            // The list is reloaded, synced when online; the save gave the record
                            // its id.
                            ConsumerList = await manager.GetConsumerAsync(App.IsConnected);
                        }
                        else
                        {
                            UserDialogs.Instance.Alert("Consumer Data not Saved, Please Try Again!");
                            return;
                        }
                        // A reload that yields null is treated like a failed save, even though
                        // SaveConsumerDetailAsync reported success.
                        if (ConsumerList == null)
                        {
                            UserDialogs.Instance.Alert("Consumer Data not Saved, Please Try Again!");
                            return;
                        }
                        ConsumerId = detail.ConsumerId;
                    }

                    // The lead takes ConsumerId whether it came from the lookup or from the
                    // consumer just saved.
                    MfrConsumerLead lead = new MfrConsumerLead();
                    lead.Consumer_Id = ConsumerId;
                    lead.MobileNo = MobileNo;
                    lead.First_Name = FirstName;
                    lead.Last_Name = LastName;
                    lead.Gender = Gender;
                    lead.EmailId = EmailID;
                    lead.Consumer_Pincode = PinCode;
                    lead.Consumer_Area = "demo";
                    lead.Device_Id = App.DeviceDetail.Id;
                    lead.LastUpdatedBy = App.User_Model.V5ID;
                    lead.Source = "mobile";
                    lead.Purchase_Date = DateTime.Now;
                    lead.Promoter_Emp_Cd = App.User_Model.Promoter_ID;
                    lead.V5ID = App.User_Model.V5ID;
                    lead.Promoter_Id = App.User_Model.Promoter_ID;
                    lead.Remarks = Remarks;

                    // The result of SaveConsumerLeadAsync is not used; only the sync result
                    // decides which alert is shown.
                    await manager.SaveConsumerLeadAsync(lead);
                    bool isLeadSave = false;
                    // Offline, isLeadSave stays false, so the failure alert appears even though
                    // the lead was passed to SaveConsumerLeadAsync.
                    if (App.IsConnected)
                        isLeadSave = await manager.SyncConsumerLeadAsync();
                    // Only the success alert is awaited. The failure alert is not awaited, so the
                    // end event and the navigation run right after it is shown.
                    if (isLeadSave)
                        await UserDialogs.Instance.AlertAsync("Data Saved Successfully");
                    else
                        UserDialogs.Instance.Alert("Consumer lead data not saved, Please Try Again!");
                    Analytics.TrackEvent("Consumer Lead", new Dictionary<string, string> {
                        { "In Time", "" },
                        {"Submit Data Start Time", ""},
                        {"Submit Data End Time", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")},
                        { "Out Time", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")} });
                    await App.temp_masterPage.Navigation.PopToRootAsync();
                }
                catch (Exception ex)
                {
                    // Replaces the crash-report attachment callback with one that attaches this
                    // exception's message; the user sees the generic failure alert.
                    Crashes.GetErrorAttachments = (report) =>
                    {
                        return new ErrorAttachmentLog[] {
                    ErrorAttachmentLog.AttachmentWithText ("Consumer Lead - Submit Data", ex.Message)
                        };
                    };
                    UserDialogs.Instance.Alert("Consumer lead data not saved, Please Try Again!");


                }
                finally
                {
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        private Command validateMobileCommand;
        public Command ValidateMobileCommand
        {
            get
            {
                // Created once, like SubmitCommand. The async void handler catches its own
                // exceptions and shows their message.
                return validateMobileCommand ?? (validateMobileCommand = new Command(() => ExecuteValidateMobileCommand()));
            }
        }
        /// <summary>
        /// Looks up a consumer by MobileNo through the web service and fills the form from the
        /// reply. It runs the same mobile checks as CheckValidation, before the loading dialog is
        /// shown. Only a 200 reply whose body has statusCode "OK" and a non-null user_detail sets
        /// IsData true. "NotFound", a null user and any other statusCode clear the consumer fields
        /// and set IsData false.
        /// </summary>
        private async void ExecuteValidateMobileCommand()
        {
            try
            {

                if (string.IsNullOrEmpty(MobileNo) || string.IsNullOrWhiteSpace(MobileNo))
                {
                    UserDialogs.Instance.Alert("Please Enter Mobile No!");
                    return;
                }
                if (MobileNo.Length < 10)
                {
                    UserDialogs.Instance.Alert("Please Enter 10 digit Mobile No!");
                    return;
                }
                UserDialogs.Instance.ShowLoading();
                MfrConsumerDetail data = new MfrConsumerDetail() { MobileNo = MobileNo };
                // Connectivity is read from CrossConnectivity here, while submit uses
                // App.IsConnected.
                if (CrossConnectivity.Current.IsConnected)
                {
                    // The request object sent to the endpoint carries only MobileNo.
                    var result = await WebService.PostData(data, "api/GetConsumerData?ZUMO-API-VERSION=2.0.0");
                    // A null result shows a network error. A non-null result with a status code
                    // other than 200 falls through with no alert and leaves the fields unchanged.
                    if (result != null)
                    {
                        if (result.status_code == 200)
                        {
                            // A malformed body throws during deserialization and lands in the
                            // catch, which shows the exception message.
                            RootObjectMfrConsumerDetail response = JsonConvert.DeserializeObject<RootObjectMfrConsumerDetail>(result.response_body);
                            if (response.statusCode == "OK")
                            {
                                MfrConsumerDetail user = response.user_detail;
                                // An OK reply with no user_detail is handled the same way as
                                // NotFound.
                                if (user == null)
                                {
                                    UserDialogs.Instance.Alert("User not Registered!");
                                    FirstName = LastName = EmailID = PinCode = ConsumerId = string.Empty;
                                    IsData = false;
                                    return;
                                }
                                // The lookup never changes MobileNo, so the MobileNo setter does
                                // not reset the IsData = true set below.
                                Gender = user.Gender;
                                FirstName = user.FirstName;
                                LastName = user.LastName;
                                EmailID = user.EmailId;
                                PinCode = user.ConsumerPincode;
                                ConsumerId = user.ConsumerId;
                                IsData = true;
                                return;
                            }
                            else if (response.statusCode == "NotFound")
                            {
                                UserDialogs.Instance.Alert("User not Registered!");
                                FirstName = LastName = EmailID = PinCode = ConsumerId = string.Empty;
                                IsData = false;
                                return;
                            }
                            else
                            {
                                // Any other statusCode shows the server's responseMessage as the
                                // alert text.
                                UserDialogs.Instance.Alert(response.responseMessage);
                                FirstName = LastName = EmailID = PinCode = ConsumerId = string.Empty;
                                IsData = false;
                                return;
                            }
                        }
                    }
                    else
                        UserDialogs.Instance.Alert("Network Error", null, "OK");
                }
                else
                {
                    // Offline, the found-consumer flag is dropped, so a later submit creates a
                    // consumer. ConsumerId is left as is, but a submit with IsData false replaces
                    // it with the newly saved record's id.
                    UserDialogs.Instance.Alert("Internet not available");
                    FirstName = LastName = EmailID = PinCode = string.Empty;
                    IsData = false;
                    return;
                }
            }
            catch (Exception ex)
            {
                // The finally still hides the loading dialog after this alert.
                UserDialogs.Instance.Alert(ex.Message);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

    }
}
