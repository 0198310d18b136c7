/*
 * View model for a message dialog whose icon and buttons follow its DlgTypeEnum: a question shows
 * Yes and No, and every other kind shows only OK. The body is either plain Text or, through the
 * third constructor, a UserControl held in TextView. Each button command closes the dialog through
 * the inherited OnClose, passing a result object whose Result names the button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Melvitia.Setup.Common.MVVM;

namespace Melvitia.Setup.VM.Dialogs
{
    public class DlgVM : DlgVMBase
    {
        public DlgVM(DlgTypeEnum dlgType, string title, string title2, string text)
        {
            this.dlgType = dlgType;

            Title = title;
            Title2 = title2;
            Text = text;

            InitCmds();
        }

        /// <summary>
        /// Same as the main constructor, with an empty second title.
        /// </summary>
        public DlgVM(DlgTypeEnum dlgType, string title, string text)
            : this(dlgType, title, "", text) { }

        /// <summary>
        /// Chains down with empty Title2 and Text, so the commands already exist before TextView is
        /// assigned.
        /// </summary>
        public DlgVM(DlgTypeEnum dlgType, string title, UserControl textView)
            : this(dlgType, title, "")
        {
            TextView = textView;
        }

        /// <summary>
        /// Assigned only in the constructor, so Icon and the visibility properties never need
        /// change notifications.
        /// </summary>
        private DlgTypeEnum dlgType;

        public string Icon
        {
            get
            {
                // Pack URIs into the Setup assembly's images; a value outside the four defined
                // types throws.
                switch (dlgType)
                {
                    case DlgTypeEnum.Information: return "/Setup;component/pics/Dialog/Information.png";
                    case DlgTypeEnum.Warning: return "/Setup;component/pics/Dialog/Warning.png";
                    case DlgTypeEnum.Error: return "/Setup;component/pics/Dialog/Error.png";
                    case DlgTypeEnum.Question: return "/Setup;component/pics/Dialog/Question.png";
                    default: throw new NotImplementedException("DlgVM.Icon");
                }
            }
        }

        private string title;
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                // Each setter raises PropertyChanged even when the value is unchanged.
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private string title2;
        public string Title2
        {
            get
            {
                return title2;
            }
            set
            {
                title2 = value;
                OnPropertyChanged(nameof(Title2));
            }
        }



        private string text;
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        private UserControl textView;
        public UserControl TextView
        {
            get
            {
                return textView;
            }
            set
            {
                textView = value;
                OnPropertyChanged(nameof(TextView));
            }
        }

        public Visibility OKButtonVisibility
        {
            get
            {
                // Information, Warning and Error are acknowledged with OK alone; Question hides OK
                // and uses Yes and No instead.
                switch (dlgType)
                {
                    case DlgTypeEnum.Information:
                    case DlgTypeEnum.Warning:
                    case DlgTypeEnum.Error:
                        return Visibility.Visible;
                    default: return Visibility.Collapsed;
                }
            }
        }

        public Visibility YesNoButtonVisibility
        {
            get
            {
                switch (dlgType)
                {
                    case DlgTypeEnum.Question:
                        return Visibility.Visible;
                    default: return Visibility.Collapsed;
                }
            }
        }

        public RelayCommand OKCmd { get; private set; }
        public RelayCommand YesCmd { get; private set; }
        public RelayCommand NoCmd { get; private set; }

        private void InitCmds()
        {
            // The three commands differ only in the Result they hand to OnClose, which does
            // nothing when no CloseDlg handler is attached.
            OKCmd = new RelayCommand(o => OnClose(new EnterPwdDlgReturnObject
            {
                Result = DlgReturnEnum.OK
            }));

            YesCmd = new RelayCommand(o => OnClose(new EnterPwdDlgReturnObject
            {
                Result = DlgReturnEnum.Yes
            }));

            NoCmd = new RelayCommand(o => OnClose(new EnterPwdDlgReturnObject
            {
                Result = DlgReturnEnum.No
            }));
        }
    }
}
