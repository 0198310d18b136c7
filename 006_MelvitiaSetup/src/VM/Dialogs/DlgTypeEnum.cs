/*
 * Four dialog kinds, which decide the dialog's icon and buttons.
 */
namespace Melvitia.Setup.VM.Dialogs
{
    public enum DlgTypeEnum
    {
        Information,
        Warning,
        Error,
        Question
    }
}
