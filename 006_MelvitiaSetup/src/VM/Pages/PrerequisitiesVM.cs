/*
 * Shows the prerequisites page. CanMoveNext is always true, so WizardPageVM records the page as
 * succeeded whenever the caller reports success.
 */
using Melvitia.Setup.Common.MVVM;
using Melvitia.Setup.Installation;
using Melvitia.Setup.Rebranding;
using Melvitia.Setup.Views.Pages;

namespace Melvitia.Setup.VM.Pages
{
    public class PrerequisitiesVM : WizardPageVM
    {
        public PrerequisitiesVM(MainWindowVM mainWindowVM) : base(mainWindowVM)
        {
            View = new PrerequisitiesPageView();
            View.DataContext = this;
        }

        public override string PageTitle
        {
            get { return LocalStr.Prerequisities; }
        }

        public override bool CanMoveNext
        {
            get { return true; }
        }
    }
}
