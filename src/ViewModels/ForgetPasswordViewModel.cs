/*
 * Runs a two-step password reset through two commands. GenerateOTPCommand asks the server for a
 * one-time code for UserId. On success it stores the returned code in ServerOTP and sets
 * VisibleChangePwdView so the password fields appear. ChangePasswordCommand then checks the typed
 * code and both passwords on the device before it posts the new password. ServerOTP starts empty,
 * so a typed code can only match once generation has succeeded. Every property setter raises its
 * change notification by literal name, so a renamed property also needs its string changed.
 */
using Acr.UserDialogs;
using WelvaNia.Models;
using WelvaNia.Models.RestResponse;
using WelvaNia.Views;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace WelvaNia.ViewModels
{
    public class ForgetPasswordViewModel:BaseViewModel
    {
        string _userId = string.Empty;
        string _userOtp = string.Empty;
        string _serverOtp = string.Empty;
        string _password = string.Empty;
        string _confirmPassword = string.Empty;
        bool _visibleChangePwdView;
        public ForgetPasswordViewModel()
        {
        }
        public string UserId
        {
            set
            {
                _userId = value;
                OnPropertyChanged("UserId");
            }
            get
            {
                return _userId;
            }
        }
        public string UserOTP
        {
            set
            {
                _userOtp = value;
                OnPropertyChanged("UserOTP");
            }
            get
            {
                return _userOtp;
            }
        }
        public string ServerOTP
        {
            set
            {
                _serverOtp = value;
                OnPropertyChanged("ServerOTP");
            }
            get
            {
                return _serverOtp;
            }
        }
        public string Password
        {
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
            get
            {
                return _password;
            }
        }
        public string ConfirmPassword
        {
            set
            {
                _confirmPassword = value;
                OnPropertyChanged("ConfirmPassword");
            }
            get
            {
                return _confirmPassword;
            }
        }
        public bool VisibleChangePwdView
        {
            set
            {
                _visibleChangePwdView = value;
                OnPropertyChanged("VisibleChangePwdView");
            }
            get
            {
                return _visibleChangePwdView;
            }
        }

        Command _generateOTPCommand;
        public Command GenerateOTPCommand
        {
            get
            {
                return _generateOTPCommand ?? (_generateOTPCommand = new Command(
                    () =>
                    {
                        ExecuteGenerateOTPCommand();
                    }));
            }
        }
        async void ExecuteGenerateOTPCommand()
        {
            try
            {
                // IsNullOrWhiteSpace already covers the other test, so null, "" and a value such
                // as "   " are all rejected here before any request is made.
                if (string.IsNullOrEmpty(UserId) || string.IsNullOrWhiteSpace(UserId))
                {
                    await UserDialogs.Instance.AlertAsync("Please Enter UserId!");
                    return;
                }
                UserDialogs.Instance.ShowLoading();
                // UserId is appended to the query string as typed, and the ZUMO-API-VERSION
                // parameter travels in the same query.
                Rest_Response responseModel = await WebService.GetData("api/User/GenerateOtp?id=" + UserId + "&ZUMO-API-VERSION=2.0.0");
                // A null response shows nothing and drops through to the HideLoading call at the
                // end.
                if (responseModel != null)
                {
                    if (responseModel.status_code == 200)
                    {
                        // The body is read as OtpResponse, whose result field carries the code
                        // that is later compared with UserOTP.
                        OtpResponse rest = JsonConvert.DeserializeObject<OtpResponse>(responseModel.response_body);
                        // The check is an exact, case-sensitive string match on "OK". Any other
                        // value shows the server's responseMessage and leaves the password fields
                        // hidden.
                        if ((rest.statusCode) == "OK")
                        {
                           
                            ServerOTP = rest.result;
                            VisibleChangePwdView = true;
                            UserDialogs.Instance.Alert("One Time Password has been successfully sent on your Registered Mobile No.");
                        }
                        else
                        {
                            UserDialogs.Instance.Alert(rest.responseMessage);
                        }
                        UserDialogs.Instance.HideLoading();
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        UserDialogs.Instance.Alert("Please Try Again!");
                    }
                }
            }
            catch (Exception)
            {
            }
            // Runs after the try on every path, including a null response and a swallowed
            // exception, so the spinner never stays up.
            UserDialogs.Instance.HideLoading();

        }
        Command _changePasswordCommand;
        public Command ChangePasswordCommand
        {
            get
            {
                return _changePasswordCommand ?? (_changePasswordCommand = new Command(
                    () =>
                    {
                        ExecuteChangePasswordCommand();
                    }));
            }
        }
        /// <summary>
        /// The checks run in this order and stop at the first one that fails. For example, a typed
        /// code with an empty Password shows "Please Enter Password!" and the code is not compared
        /// yet.
        /// </summary>
        async void ExecuteChangePasswordCommand()
        {
            try
            {
                if (string.IsNullOrEmpty(UserOTP) || string.IsNullOrWhiteSpace(UserOTP))
                {
                    await UserDialogs.Instance.AlertAsync("Please Enter Received OTP!");
                    return;
                }
                else if (string.IsNullOrEmpty(Password) || string.IsNullOrWhiteSpace(Password))
                {
                    await UserDialogs.Instance.AlertAsync("Please Enter Password!");
                    return;
                }
                else if (string.IsNullOrEmpty(ConfirmPassword) || string.IsNullOrWhiteSpace(ConfirmPassword))
                {
                    await UserDialogs.Instance.AlertAsync("Please Again Enter Password!");
                    return;
                }
                else if (Password != ConfirmPassword)
                {
                    await UserDialogs.Instance.AlertAsync("Password and Confirm Password didn't Match!");
                    return;
                }
                else if (UserOTP != ServerOTP)
                {
                    await UserDialogs.Instance.AlertAsync("OTP didn't Match, Please enter Valid OTP!");
                    return;
                }

                UserDialogs.Instance.ShowLoading();
                
                    // The posted object carries only Promoter_ID and the new Password. The server
                    // receives no code, only the user id.
                    Rest_Response responseModel = await WebService.PostData(new MfrPromoterMaster() { Promoter_ID = UserId, Password = Password },
                                                                                        "api/User/UpdatePassword?ZUMO-API-VERSION=2.0.0");
                    

                    if (responseModel != null)
                {
                    if (responseModel.status_code == 200)
                    {

                        // A status other than 200 shows no message on this page. Only the hide at
                        // the end runs.
                        RootObjectMfrPromoterMaster rest = JsonConvert.DeserializeObject<RootObjectMfrPromoterMaster>(responseModel.response_body);
                        if ((rest.statusCode) == "OK")
                        {
                            // The success and failure events share one name and one timestamp
                            // format (MM/dd/yyyy HH:mm:ss, 24-hour). They differ only in the
                            // Success value, and "out Time" is always sent empty.
                            Analytics.TrackEvent("Forgot Password", new Dictionary<string, string> { { "In Time", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") }, { "out Time", "" }, { "UserId", UserId }, { "Success", "true" } });
                            UserDialogs.Instance.Alert(rest.responseMessage, null, "OK");
                            UserDialogs.Instance.HideLoading();
                            // The loading indicator is hidden before the pop, so the previous page
                            // appears without a spinner over it.
                            await Application.Current.MainPage.Navigation.PopAsync();
                        }
                        else
                        {
                            Analytics.TrackEvent("Forgot Password", new Dictionary<string, string> { { "In Time", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") }, { "out Time", "" }, { "UserId", UserId }, { "Success", "false" } });
                            // On failure the page stays open, so the user can correct the input
                            // and try again.
                            UserDialogs.Instance.Alert(rest.responseMessage, null, "OK");
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            UserDialogs.Instance.HideLoading();

        }


    }
}
