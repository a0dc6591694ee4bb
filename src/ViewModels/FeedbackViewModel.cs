/*
 * Backs a feedback form where the user picks a type and a date and enters remarks. Submit
 * validates them and saves a Feedback record tagged with the signed-in user and device. It then
 * reloads the feedback list and returns to the root page. Validation runs before any dialog or
 * save, and each failure shows one alert. Success depends on the save result and on the reloaded
 * list being non-empty. Analytics events mark the start of a submit and, only on success, its end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using WelvaNia.Models;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace WelvaNia.ViewModels
{
    public class FeedbackViewModel : BaseViewModel
    {

        /// <summary>
        /// Defaults to the moment the view model is created, not the moment of submit.
        /// </summary>
        private DateTime selectedDate = DateTime.Now;
        public DateTime SelectedDate
        {
            get { return selectedDate; }
            set { SetProperty(ref selectedDate, value); }
        }

        private string selectedType;
        public string SelectedType
        {
            get { return selectedType; }
            set { SetProperty(ref selectedType, value); }
        }

        private string _remarks;
        public string Remarks
        {
            get { return _remarks; }
            set { SetProperty(ref _remarks, value); }
        }

        private ObservableCollection<Feedback> _feedbackList = new ObservableCollection<Feedback>();
        public ObservableCollection<Feedback> FeedbackList
        {
            get { return _feedbackList; }
            set { SetProperty(ref _feedbackList, value); }
        }

        /// <summary>
        /// Requires a type and then remarks. Null, empty and whitespace-only values fail, and only
        /// the first failure is shown.
        /// </summary>
        private bool CheckValidation()
        {
            if (string.IsNullOrEmpty(SelectedType) || string.IsNullOrWhiteSpace(SelectedType))
            {
                UserDialogs.Instance.Alert("Please Select Type!");
                return false;
            }
            if (string.IsNullOrEmpty(Remarks) || string.IsNullOrWhiteSpace(Remarks))
            {
                UserDialogs.Instance.Alert("Please Enter Remarks!");
                return false;
            }
            return true;
        }

        private Command submitCommand;
        public Command SubmitCommand
        {
            get
            {
                // Created once on first access. The lambda starts ExecuteSubmitCommand without
                // awaiting it, so failures show up only as alerts raised inside the method.
                return submitCommand ?? (submitCommand = new Command(() => ExecuteSubmitCommand()));
            }
        }

        /// <summary>
        /// Returns without showing a loading dialog when validation fails. Once the dialog is
        /// shown, every return and the catch pass through the finally, which hides it. The end
        /// analytics event and the pop to root run only when both the save and the reload succeed.
        /// </summary>
        public async Task ExecuteSubmitCommand()
        {
            if (CheckValidation())
            {
                try
                {
                    UserDialogs.Instance.ShowLoading();
                    Analytics.TrackEvent("Feedback Page", new Dictionary<string, string> {
                        { "In Time", "" },
                        {"Submit Data Start Time", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")},
                        {"Submit Data End Time", ""},
                        { "Out Time", "" }});
                    Feedback feedback = new Feedback();
                    feedback.SelectedDate = SelectedDate;
                    feedback.SelectedType = SelectedType;
                    feedback.Remarks = Remarks;
                    feedback.Device_Id = App.DeviceDetail.Id;
                    feedback.LastUpdatedBy = App.User_Model.V5ID;
                    feedback.Source = "mobile";
                    feedback.Promoter_Id = App.User_Model.Promoter_ID;
                    // The boolean from SaveFeedback decides whether the list is reloaded at all.
                    bool isSave = await manager.SaveFeedback(feedback);
                    if (isSave)
                    {
                        // The reload is synced when App.IsConnected is true. Any non-empty list
                        // counts as success, so a list holding only older feedback still shows the
                        // success alert.
                        FeedbackList = await manager.GetFeedbackAsync(App.IsConnected);
                        if (FeedbackList != null && FeedbackList.Count > 0)
                        {
                            await UserDialogs.Instance.AlertAsync("Data Saved Successfully");
                        }
                        else
                        {
                            UserDialogs.Instance.Alert("Feedback Data not Saved, Please Try Again!");
                            return;
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.Alert("Feedback Data not Saved, Please Try Again!");
                        return;
                    }
                    Analytics.TrackEvent("Feedback Page", new Dictionary<string, string> {
                        { "In Time", "" },
                        {"Submit Data Start Time", ""},
                        {"Submit Data End Time", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")},
                        { "Out Time", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")} });
                    // Runs after the end event, so the event is recorded before the page stack
                    // changes.
                    await App.temp_masterPage.Navigation.PopToRootAsync();
                }
                catch (Exception ex)
                {
                    // The crash-report attachment callback is replaced, the user is told, and the
                    // loading dialog is hidden below.
                    Crashes.GetErrorAttachments = (report) =>
                    {
                        return new ErrorAttachmentLog[] {
                    ErrorAttachmentLog.AttachmentWithText ("Feedback - Submit Data", ex.Message)
                        };
                    };
                    UserDialogs.Instance.Alert("Feedback Data not Saved, Please Try Again!");
                }
                finally
                {
                    UserDialogs.Instance.HideLoading();
                }
            }
        }
    }
}
