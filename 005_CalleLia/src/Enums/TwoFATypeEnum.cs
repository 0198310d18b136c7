/*
 * Two-factor methods stored as explicit byte values, with 0 meaning none.
 */
namespace CalleLia.Enums
{
    public enum TwoFATypeEnum : byte
    {
        None = 0,
        Email = 1,
        MobileApp = 2
    }
}
