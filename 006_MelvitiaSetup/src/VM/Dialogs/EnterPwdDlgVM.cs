/*
 * View model for a password prompt that shows a user name and a detail line. OK closes the prompt
 * with the typed Password and Cancel closes it without one, both through the inherited OnClose.
 */
using Melvitia.Setup.Common.MVVM;

namespace Melvitia.Setup.VM.Dialogs
{
    public class EnterPwdDlgVM : DlgVMBase
    {
        public EnterPwdDlgVM(string user, string userDetail)
        {
            User = user;
            UserDetail = userDetail;

            InitCmds();
        }

        /// <summary>
        /// Starts empty rather than null, so pressing OK without typing returns an empty string.
        /// </summary>
        private string password = "";
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        private string user;
        public string User
        {
            get
            {
                return user;
            }
            set
            {
                user = value;
                OnPropertyChanged(nameof(User));
            }
        }

        private string userDetail;
        public string UserDetail
        {
            get
            {
                return userDetail;
            }
            set
            {
                userDetail = value;
                OnPropertyChanged(nameof(UserDetail));
            }
        }

        public RelayCommand OKCmd { get; private set; }
        public RelayCommand CancelCmd { get; private set; }

        private void InitCmds()
        {
            // Password is read into the result when OK runs, not when the command is created.
            OKCmd = new RelayCommand(o => OnClose(new EnterPwdDlgReturnObject
            {
                Result = DlgReturnEnum.OK,
                Password = Password
            }));

            // No password is set here, so a cancelled result carries null.
            CancelCmd = new RelayCommand(o => OnClose(new EnterPwdDlgReturnObject
            {
                Result = DlgReturnEnum.Cancel
            }));
        }
    }
}
