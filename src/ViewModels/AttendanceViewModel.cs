/*
 * Backs the attendance page for the logged-in promoter. Init loads the attendance list into
 * App.AttendanceList and sets IsMarked when a record of this promoter already exists for
 * SelectedDate; that changes the title and turns both buttons off. ExecuteSubmitCommand builds a
 * record from the chosen option, the photo and the current position, saves it locally and syncs
 * when online. It then reruns Init so IsMarked turns true before it returns to the root page.
 * App.User_Model must be set before either call, because both read it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using WelvaNia.Models;
using Xamarin.Forms;

namespace WelvaNia.ViewModels
{
    /// <summary>
    /// Marks the logged-in promoter's attendance for today, once a day.
    /// </summary>
    public class AttendanceViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts at today with a zero time; Init compares only the date part.
        /// </summary>
        DateTime selectedDate = DateTime.Today;
        public DateTime SelectedDate
        {
            get { return selectedDate; }
            set { SetProperty(ref selectedDate, value); }
        }

        string titleText;
        public string TitleText
        {
            get { return titleText; }
            set { SetProperty(ref titleText, value); }
        }

        string selectedOption;
        public string SelectedOption
        {
            get { return selectedOption; }
            set { SetProperty(ref selectedOption, value); }
        }

        bool isEnableBtnImage;
        public bool IsEnableBtnImage
        {
            get { return isEnableBtnImage; }
            set { SetProperty(ref isEnableBtnImage, value); }
        }

        /// <summary>
        /// Stays off once the attendance of the date is marked.
        /// </summary>
        bool isEnableBtnSubmit;
        public bool IsEnableBtnSubmit
        {
            get { return isEnableBtnSubmit; }
            // The value is ANDed with IsMarked as it stands at that moment, so setting true after
            // Init found a record still stores false. IsMarked changing later does not re-evaluate
            // it; Init turns it off itself.
            set { SetProperty(ref isEnableBtnSubmit, value && !IsMarked); }
        }

        ImageSource resizedImage_Path;
        public ImageSource ResizedImage_Path
        {
            get { return resizedImage_Path; }
            set { SetProperty(ref resizedImage_Path, value); }
        }

        /// <summary>
        /// The photo taken with Attach Image, sent with the attendance.
        /// </summary>
        public byte[] ResizedImage_byte { get; set; }

        /// <summary>
        /// Written only by Init.
        /// </summary>
        public bool IsMarked { get; private set; }

        /// <summary>
        /// Loads this promoter's attendance, synced when online, and tells whether the
        /// date's attendance is marked already.
        /// </summary>
        public async Task Init()
        {
            App.AttendanceList = await manager.GetAttendancesAsync(App.IsConnected);
            // Only the date parts are compared, so a record made at any time of that day matches.
            // With no list loaded, marked is null and the date counts as unmarked.
            var marked = App.AttendanceList?.FirstOrDefault(x => x.Promoter_Id == App.User_Model.Promoter_ID && x.Attendance_Date.Date == SelectedDate.Date);
            IsMarked = marked != null;
            if (IsMarked)
            {
                // dd-MMM-yyyy gives a two-digit day, the month's short name in the current culture
                // and a four-digit year.
                TitleText = "Attendance already marked (" + marked.Attendance_Type + ") for " + SelectedDate.ToString("dd-MMM-yyyy");
                IsEnableBtnImage = IsEnableBtnSubmit = false;
            }
            else
            {
                TitleText = "Please mark your attendance";
            }
        }

        /// <summary>
        /// Throws when the attendance is not saved; the page shows the error.
        /// </summary>
        public async Task ExecuteSubmitCommand()
        {
            // Null when location is off and no earlier position exists; the record then stores 0
            // for both coordinates.
            var position = await App.GetLocation();
            // Image is null when no photo was attached. LastUpdatedBy takes the promoter's V5ID,
            // not the promoter id.
            var attendance = new MfrPromoterAttendance
            {
                Promoter_Id = App.User_Model.Promoter_ID,
                V5ID = App.User_Model.V5ID,
                Attendance_Date = SelectedDate,
                Attendance_Type = SelectedOption,
                Image = ResizedImage_byte == null ? null : Convert.ToBase64String(ResizedImage_byte),
                Latitude = position?.Latitude ?? 0,
                Longitude = position?.Longitude ?? 0,
                DeviceId = App.DeviceDetail.Id,
                LastUpdatedBy = App.User_Model.V5ID,
                Source = "mobile"
            };
            // Sync runs only after a successful local save. Offline, the record is saved locally
            // only.
            if (!await manager.SaveAttendanceAsync(attendance))
                throw new InvalidOperationException("Attendance not saved.");
            if (App.IsConnected)
                await manager.SyncAsync();
            // Rerunning Init reloads the list, so IsMarked, the title and the buttons reflect the
            // new record before the alert shows.
            await Init();
            // Awaited, so the page goes back to the root only after the alert is dismissed.
            await UserDialogs.Instance.AlertAsync("Attendance marked successfully");
            await App.temp_masterPage.Navigation.PopToRootAsync();
        }
    }
}
