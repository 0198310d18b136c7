/*
 * Carries a dialog's closing result; subclasses add further returned data.
 */
namespace Melvitia.Setup.VM.Dialogs
{
    public class DlgReturnObject
    {
        public DlgReturnEnum Result { get; set; }
    }
}
