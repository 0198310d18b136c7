/*
 * Welcome page that always allows moving on and lets the user choose how the rest of setup runs:
 * FullAuto (the default), AutoWithEnteringPwds or Manual.
 */
using Melvitia.Setup.Common.MVVM;
using Melvitia.Setup.Views.Pages;

namespace Melvitia.Setup.VM.Pages
{
    public class WelcomePageVM : PageVMBase
    {
        public WelcomePageVM(MainWindowVM mainWindowVM)
            : base(mainWindowVM)
        {
            View = new WelcomePageView();
            View.DataContext = this;
        }

        public override bool MoveNextBtnVisible => true;

        public override bool CanMoveNext => true;

        public override bool QuitBtnVisible => true;

        public override bool OnMoveNext(bool success)
        {
            // Returns false only when Manual is chosen; both automatic choices return true.
            return WhatToDo != WhatToDoEnum.Manual;
        }

        public override string PageTitle => LocalStr.Welcome;

        private WhatToDoEnum whatToDo = WhatToDoEnum.FullAuto;
        public WhatToDoEnum WhatToDo
        {
            get { return whatToDo; }
            set
            {
                whatToDo = value;
                OnPropertyChanged(nameof(WhatToDo));
            }
        }

        public enum WhatToDoEnum { FullAuto, AutoWithEnteringPwds, Manual };
    }
}
