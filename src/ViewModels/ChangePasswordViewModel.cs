/*
 * The view model drives a two-step password reset. GenerateOTPCommand asks the web service for a
 * one-time code for the entered UserId, stores the returned code in ServerOTP and shows the
 * change-password view. ExecuteChangePassword then checks the entered code and both passwords
 * locally and posts the new password for the same UserId. Until the first step succeeds, ServerOTP
 * stays empty, so any non-blank entered code fails the match. Every property setter raises a
 * change notification so bound controls refresh, and the loading overlay is hidden on every path
 * that shows it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using WelvaNia.Services;
using WelvaNia.Models;
using WelvaNia.Views;
using Acr.UserDialogs;
using Plugin.DeviceInfo;
using Newtonsoft.Json;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;

namespace WelvaNia.ViewModels
{
    public class ChangePasswordViewModel : BaseViewModel
    {
        /// <summary>
        /// Becomes true only after a successful code request, which reveals the password-entry part
        /// of the view.
        /// </summary>
        bool _visibleChangePwdView;
        Command _generateOTPCommand;
        string _userId = string.Empty;
        string _userOtp = string.Empty;
        string _serverOtp = string.Empty;
        string _password = string.Empty;
        string _confirmPassword = string.Empty;
        public ChangePasswordViewModel()
        {

        }
        #region Properties

        public string UserId
        {
            get
            {
                return _userId;
            }
            set
            {
                _userId = value;
                OnPropertyChanged("UserId");
            }
        }

        public string UserOTP
        {
            get
            {
                return _userOtp;
            }
            set
            {
                _userOtp = value;
                OnPropertyChanged("UserOTP");
            }
        }
        public string ServerOTP
        {
            get
            {
                return _serverOtp;
            }
            set
            {
                _serverOtp = value;
                OnPropertyChanged("ServerOTP");
            }
        }
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }

        public string ConfirmPassword
        {
            get
            {
                return _confirmPassword;
            }
            set
            {
                _confirmPassword = value;
                OnPropertyChanged("ConfirmPassword");
            }
        }
        public bool VisibleChangePwdView
        {
            get
            {
                return _visibleChangePwdView;
            }
            set
            {
                _visibleChangePwdView = value;
                OnPropertyChanged("VisibleChangePwdView");
            }
        }
        #endregion
        #region Commands

        public Command GenerateOTPCommand
        {
            get
            {
                // The command is created on first read and cached, so repeated binding reads
                // return the same instance.
                return _generateOTPCommand ?? (_generateOTPCommand = new Command(() =>
                {
                    ExecuteGenerateOTPCommand();
                }));
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Runs fire-and-forget from the command, so callers cannot await it. Any exception is
        /// caught below, and the method still ends by hiding the overlay.
        /// </summary>
        async void ExecuteGenerateOTPCommand()
        {
            try
            {
                // Rejects null, empty or blank ids before any request. For example, an id of "  "
                // stops here with an alert.
                if (string.IsNullOrEmpty(UserId) || string.IsNullOrWhiteSpace(UserId))
                {
                    await UserDialogs.Instance.AlertAsync("Please Enter UserId!", null, null, null);
                    return;
                }
                UserDialogs.Instance.ShowLoading();
                // A null response skips every branch below, leaving only the final HideLoading to
                // run.
                Models.RestResponse.Rest_Response response = await WebService.GetData("api/User/GenerateOtp?id="+UserId+"&ZUMO-API-VERSION=2.0.0");
                if (response != null)
                {
                    if (response.status_code == 200)
                    {
                        OtpResponse result = JsonConvert.DeserializeObject<OtpResponse>(response.response_body);
                        // The body's own status text must be "OK". This is separate from the HTTP
                        // 200 checked above.
                        if (result.statusCode == "OK")
                        {
                            // The stored code is the value ExecuteChangePassword compares the
                            // user's entry against.
                            ServerOTP = result.result;
                            VisibleChangePwdView = true;
                            UserDialogs.Instance.Alert("One Time Password has been successfully sent on your Registered Mobile No.");
                        }
                        else
                        {
                            UserDialogs.Instance.Alert( result.responseMessage);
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
            // Reached on every path, including after a caught exception, so the overlay never
            // stays visible.
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Returns true only when the update reply carries status "OK". Any failed check, null or
        /// non-200 response, non-OK status or exception leaves it false.
        /// </summary>
        public async Task<bool> ExecuteChangePassword()
        {
            bool status = false;
            try
            {
                // The checks run in order and stop at the first failure, so only one alert
                // appears. For example, an empty code with mismatched passwords reports only the
                // missing code.
                if (string.IsNullOrEmpty(UserOTP) || string.IsNullOrWhiteSpace(UserOTP))
                {
                    await UserDialogs.Instance.AlertAsync("Please Enter Received OTP!", null, null, null);
                    return false;
                }
                if (string.IsNullOrEmpty(Password) || string.IsNullOrWhiteSpace(Password))
                {
                    await UserDialogs.Instance.AlertAsync("Please Enter Password!", null, null, null);
                    return false;
                }
                if (string.IsNullOrEmpty(ConfirmPassword) || string.IsNullOrWhiteSpace(ConfirmPassword))
                {
                    await UserDialogs.Instance.AlertAsync("Please Again Enter Password!", null, null, null);
                    return false;
                }
                // String inequality here is ordinal and case-sensitive, so "Abc" and "abc" do not
                // match.
                if (Password!= ConfirmPassword)
                {
                    await UserDialogs.Instance.AlertAsync("Password and Confirm Password didn't Match!", null, null, null);
                    return false;
                }
                // Compares the entry with the code saved by the request step. It is checked only
                // after both password checks pass.
                if (UserOTP!= ServerOTP)
                {
                    await UserDialogs.Instance.AlertAsync("OTP didn't Match, Please enter Valid OTP!", null, null, null);
                    return false;
                }

                UserDialogs.Instance.ShowLoading();
                

                // The request body carries only the user id and the new password.
                MfrPromoterMaster modelData = new MfrPromoterMaster();
                modelData.Promoter_ID = UserId;
                modelData.Password = Password;

                Models.RestResponse.Rest_Response response = await WebService.PostData(modelData,"api/User/UpdatePassword?ZUMO-API-VERSION=2.0.0");

                // A null or non-200 response shows no alert, leaves status false and falls through
                // to the HideLoading at the end.
                if (response != null && response.status_code == 200)
                {
                    var result = JsonConvert.DeserializeObject<RootObjectMfrPromoterMaster>(response.response_body);
                    if (result.statusCode == "OK")
                    {
                        // Both outcomes log under the same event name and differ only in the
                        // Success value. The "out Time" entry is always sent empty.
                        Analytics.TrackEvent("Forgot Password", new Dictionary<string, string> {
                                {"In Time", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") },
                                {"out Time", "" },
                                {"UserId", UserId },
                                {"Success", "true"}

                        });
                        UserDialogs.Instance.Alert(result.responseMessage,  null, "OK");
                        UserDialogs.Instance.HideLoading();
                        status = true;
                    }
                    else
                    {
                        Analytics.TrackEvent("Forgot Password", new Dictionary<string, string> {
                                {"In Time", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") },
                                {"out Time", "" },
                                {"UserId", UserId },
                                {"Success", "false"}

                        });
                        // On a non-OK reply the overlay is not hidden here; the HideLoading after
                        // the try block does that.
                        UserDialogs.Instance.Alert(result.responseMessage, null, "OK");
                    }

                }

            }
            catch (Exception)
            {
                // Returns whatever status held when the exception occurred, which is false unless
                // it was thrown after success was recorded.
                UserDialogs.Instance.HideLoading();
                return status;
            }
            UserDialogs.Instance.HideLoading();
            return status;
        }
        #endregion
    }
}
