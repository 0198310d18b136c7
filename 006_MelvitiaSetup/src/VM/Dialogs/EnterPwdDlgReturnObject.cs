/*
 * Extends a dialog result with the password typed into the prompt.
 */
namespace Melvitia.Setup.VM.Dialogs
{
    public class EnterPwdDlgReturnObject : DlgReturnObject
    {
        public string Password { get; set; }
    }
}
