/*
 * Lets a user pick an attendance status, optionally take a front-camera photo, and submit both
 * through the AttendanceViewModel held in BindingContext. The constructor fills the picker with
 * four statuses and wires the handlers, and the view model is reinitialised when the page appears
 * and whenever the date changes. Choosing Present enables the image button, and choosing any
 * status enables submit. A captured photo is previewed on the page and its bytes are passed to the
 * view model's ResizedImage_byte. Analytics events record the start and end of image capture and
 * the moment the back button is pressed.
 */
#region WelvaNia Directives
#region using directives

using System;
using Xamarin.Forms;
using WelvaNia.ViewModels;
using Xamarin.Forms.Xaml;
using Plugin.Media.Abstractions;
using Plugin.Media;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Acr.UserDialogs;
using System.IO;
using System.Threading.Tasks;
#endregion
#endregion

namespace WelvaNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MarkAttendancePage : ContentPage
    {
        private byte[] resizedImage;
        /// <summary>
        /// Resolves the view model from BindingContext on every access and yields null when the
        /// context is not an AttendanceViewModel, so every handler that uses it depends on that
        /// binding already being set.
        /// </summary>
        private AttendanceViewModel m_viewModel => BindingContext as AttendanceViewModel;
        public MarkAttendancePage()
        {
            InitializeComponent();
            // The preview stays hidden until a photo has been captured.
            imgMedia.IsVisible = false;
            // Picker indexes follow insertion order, so index 0 is Present, and
            // PickerOption_SelectedIndexChanged relies on this order.
            pickerOption.Items.Add("Present");
            pickerOption.Items.Add("Absent");
            pickerOption.Items.Add("Weekly Off");
            pickerOption.Items.Add("Leave");
            btnAttachImage.Clicked += BtnAttachImage_Clicked;
            pickerOption.SelectedIndexChanged += PickerOption_SelectedIndexChanged;
            btnFromDate.DateSelected += BtnFromDate_DateSelected;
            // The location lookup runs on a thread-pool thread and is not awaited, so the
            // constructor returns before it finishes and any exception it throws is not observed
            // here.
            Task.Run(() => App.GetLocation());
        }

        private async void BtnFromDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            UserDialogs.Instance.ShowLoading();
            // The view model is reloaded each time the date changes. The loading overlay stays up
            // until that reload finishes or fails.
            try
            {
                await m_viewModel.Init();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string> { { "MarkAttendancePage", "BtnFromDate_DateSelected" } });
            }
            UserDialogs.Instance.HideLoading();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Unlike the date handler, this call has no loading overlay and no catch, so an
            // exception from Init escapes this async void method.
            await m_viewModel.Init();
        }

        private void PickerOption_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedItem is null when the selection is cleared (index -1), and in that case both
            // buttons keep their current state.
            if (pickerOption.SelectedItem != null)
            {
                int listIndex = pickerOption.SelectedIndex;
                // Only Present (index 0) allows a photo, while Absent, Weekly Off and Leave
                // (indexes 1 to 3) disable the image button, and each of the four statuses enables
                // submit.
                if (listIndex == 0)
                {
                    m_viewModel.IsEnableBtnImage = true;
                    m_viewModel.IsEnableBtnSubmit = true;
                }
                else
                {
                    m_viewModel.IsEnableBtnImage = false;
                    m_viewModel.IsEnableBtnSubmit = true;
                }
            }
        }

        private async void BtnAttachImage_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Each analytics event fills exactly one of the four time fields and leaves the
                // others empty, so the start and end of a capture are logged as separate events.
                Analytics.TrackEvent("User Attendance", new Dictionary<string, string>
                {
                    { "In Time", "" },
                    { "Attach Image Start Time", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")},
                    { "Attach Image End Time", "" },
                    { "Out Time", "" }
                });

                if (resizedImage != null)
                {
                    resizedImage = null;
                }

                if (!CrossMedia.Current.IsCameraAvailable)
                {
                    await ((Page)this.Parent).DisplayAlert("No Camera", "No camera avaialble.", "OK");
                    return;
                }

                var cameraMedia = CrossMedia.Current;
                // Takes the photo with the front camera at 50% quality, resized to 15 percent of
                // full size, and stores it in a temp directory rather than the album.
                var mediaOptions = new StoreCameraMediaOptions
                {
                    Directory = "temp",
                    SaveToAlbum = false,
                    CompressionQuality = 50,
                    PhotoSize = PhotoSize.Custom,
                    CustomPhotoSize = 15,
                    DefaultCamera = CameraDevice.Front
                };

                var file = await cameraMedia.TakePhotoAsync(mediaOptions);
                // A null file means the camera was cancelled, and the finally block still logs an
                // end time for it.
                if (file == null)
                {
                    return;
                }

                UserDialogs.Instance.ShowLoading();
                // Copies the photo into memory so the file and its stream can be disposed straight
                // away, and the preview then opens a fresh MemoryStream over the same bytes each
                // time it reads.
                var stream = file.GetStream();
                MemoryStream ms = new MemoryStream();

                stream.CopyTo(ms);
                stream.Dispose();
                file.Dispose();

                var imageData = ms.ToArray();

                imgMedia.Source = ImageSource.FromStream(() => new MemoryStream(imageData));
                imgMedia.IsVisible = true;
                m_viewModel.ResizedImage_byte = imageData;

                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {

                // Replaces the global attachment callback so the next crash report carries this
                // message, while the exception itself is not tracked here.
                Crashes.GetErrorAttachments = (report) =>
                {
                    return new[] { ErrorAttachmentLog.AttachmentWithText("User Attendance - Attach Image", ex.Message) };
                };
                // Hides the overlay in case the failure happened after ShowLoading was called.
                UserDialogs.Instance.HideLoading();
            }
            finally
            {
                Analytics.TrackEvent("User Attendance", new Dictionary<string, string>
                {

                    { "In Time", "" },
                    { "Attach Image Start Time", "" },
                    { "Attach Image End Time", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")},
                    { "Out Time", "" }
                });
                GC.Collect();
            }
        }

        protected override Boolean OnBackButtonPressed()
        {
            Analytics.TrackEvent("User Attendance", new Dictionary<string, string>
            {

                { "In Time", "" },
                { "Attach Image Start Time", "" },
                { "Attach Image End Time", "" },
                { "Out Time", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")}
            });
            return base.OnBackButtonPressed();
        }

        private async void BtnSubmit_Clicked(object sender, EventArgs e)
        {
            UserDialogs.Instance.ShowLoading();
            try
            {
                // Unsubscribing while the submit runs stops a second tap from starting another
                // submission, and the finally block resubscribes whether the submit succeeded or
                // failed.
                btnSubmit.Clicked -= BtnSubmit_Clicked;
                await m_viewModel.ExecuteSubmitCommand();
            }
            catch (Exception ex)
            {
                // The inner exception is reported when there is one, else the exception itself.
                Crashes.TrackError(ex.InnerException ?? ex, new Dictionary<string, string> { { "MarkAttendancePage", "BtnSubmit_Clicked" } });
                await UserDialogs.Instance.AlertAsync("Unable to mark attendance. Please Try Again!", "Error", "OK");
            }
            finally
            {
                btnSubmit.Clicked += BtnSubmit_Clicked;
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
