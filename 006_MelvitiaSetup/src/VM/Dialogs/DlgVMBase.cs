/*
 * Gives dialog view models a CloseDlg delegate. OnClose passes the chosen result to it, or does
 * nothing when no delegate is attached.
 */
using Melvitia.Setup.Common.MVVM;

namespace Melvitia.Setup.VM.Dialogs
{
    public class DlgVMBase : ViewModelBase
    {
        public CloseDlgDelegate CloseDlg { get; set; }

        public void OnClose(DlgReturnObject returnObject)
        {
            if (CloseDlg != null) CloseDlg(returnObject);
        }
    }

    public delegate void CloseDlgDelegate(DlgReturnObject returnObject);

}
