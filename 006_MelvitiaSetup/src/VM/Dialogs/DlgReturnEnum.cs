/*
 * Lists the four button results a dialog can close with.
 */
namespace Melvitia.Setup.VM.Dialogs
{
    public enum DlgReturnEnum
    {
        OK,
        Cancel,
        Yes,
        No
    }
}
