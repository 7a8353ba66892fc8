/*
 * Each member has an explicit number, so reordering members changes no value; Success is 0.
 */
namespace Prirovo.Utilities
{
    public enum RegistrationMessageStatus
    {
        Success = 0,
        MobileNotFoundInMasterData = 1,
        ErrorUpdatingUserPin = 7,
        BlockedAccount = 10,
        InvalidPin = 15,
        ErrorWhileGeneratingSMS = 16,
        Exception = -5,
        NoMobileConnection = -4,
        ConvertParametersError = -1
    }
}
