/*
 * Defines three database account types: Reader numbered 0, then ReaderExtra and Writer.
 */
namespace Melvitia.Setup.Installation
{
    public enum DatabaseAccountType
    {
        Reader = 0,
        ReaderExtra,
        Writer
    }
}
