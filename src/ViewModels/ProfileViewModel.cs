/*
 * Copies the logged-in user's details from App.User_Model into bindable strings for a profile
 * page. The copy happens once, in the constructor, so later changes to App.User_Model are not
 * reflected until a new instance is made. Login sets App.User_Model, so this view model has to be
 * created after a successful login.
 */
using WelvaNia.Models;
using Xamarin.Forms;

namespace WelvaNia.ViewModels
{
   public class ProfileViewModel : BaseViewModel
    {
        public ProfileViewModel()
        {

            // A null App.User_Model makes this line throw, so the constructor cannot complete
            // without a logged-in user.
            Name = App.User_Model.Promoter_NM;
            Emp_Code = App.User_Model.V5ID;
            UserId = App.User_Model.Promoter_ID;
            MobileNo = App.User_Model.Promoter_Mobile;
            Counter = App.User_Model.Store_nm;
            Address = App.User_Model.Location;
            // Joining_dt is formatted as a two-digit day, the abbreviated month name and a
            // four-digit year. The month name follows the current culture.
            AssignedOn=App.User_Model.Joining_dt.ToString("dd MMM yyyy");
        }
        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }
        private string _emp_Code;
        public string Emp_Code
        {
            get { return _emp_Code; }
            set { SetProperty(ref _emp_Code, value); }
        }
        private string _userId;
        public string UserId
        {
            get { return _userId; }
            set { SetProperty(ref _userId, value); }
        }

        private string _mobileNo;
        public string MobileNo
        {
            get { return _mobileNo; }
            set { SetProperty(ref _mobileNo, value); }
        }

        private string _counter;
        public string Counter
        {
            get { return _counter; }
            set { SetProperty(ref _counter, value); }
        }

        private string _address;
        public string Address
        {
            get { return _address; }
            set { SetProperty(ref _address, value); }
        }

        private string _assignedOn;
        public string AssignedOn
        {
            get { return _assignedOn; }
            set { SetProperty(ref _assignedOn, value); }
        }


    }
}
