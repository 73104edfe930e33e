/*
 * Turns a registration or authentication result code from the server into a string resource and
 * shows it to the user. Each class picks its resource once, in its constructor, and keeps it in a
 * read-only field, so Show can be called repeatedly and always gives the same message. Values not
 * listed in a switch are written to the log and mapped to an "unknown" message. Show compares the
 * stored resource with the success resource to choose between success and error handling. Every
 * display goes through Global.I with the null-conditional operator, so nothing is shown while
 * Global.I is null.
 */
using System.Reflection;
using BradeLin.Platform;
using EvbeBexConfig;
using MelneRia;
using WelviRex.Xchg;

namespace BradeLin.Registration
{
    /// <summary>
    /// Класс для обработки результатов регистрации.
    /// </summary>
    public class RegistrationResult
    {
        /// <summary>
        /// Assigned on every path through the switch, including default, so Show never reads an
        /// unset id.
        /// </summary>
        private readonly int _resourceId;

        public RegistrationResult(DriverRegistrationResult result)
        {
            // Each known server code maps to its own message; any other value is logged and shown
            // as an unknown result.
            switch (result)
            {
                // Ok, WaitingForModerator and Suspended share the success resource, so Show plays
                // the success sound for all three; mapping another code to this resource would
                // make it count as success too.
                case DriverRegistrationResult.Ok:
                case DriverRegistrationResult.WaitingForModerator:
                case DriverRegistrationResult.Suspended:
                    _resourceId = Resource.String.MsgRegistrationResultOk;
                    break;
                // Each remaining case has its own message, and Show plays the communication error
                // sound for all of them.
                case DriverRegistrationResult.BadParameters:
                    _resourceId = Resource.String.MsgRegistrationResultBadParameters;
                    break;
                case DriverRegistrationResult.IpAddressBlocked:
                    _resourceId = Resource.String.MsgRegistrationResultIpAddressBlocked;
                    break;
                case DriverRegistrationResult.ClientVersionMismatch:
                    _resourceId = Resource.String.MsgRegistrationResultClientVersionMismatch;
                    break;
                case DriverRegistrationResult.ServerInternalError:
                    _resourceId = Resource.String.MsgRegistrationResultServerInternalError;
                    break;
                case DriverRegistrationResult.CannotRetrievePhotoFromLicense:
                    _resourceId = Resource.String.MsgRegistrationResultCannotRetrievePhotoFromLicense;
                    break;
                case DriverRegistrationResult.PhoneIsAlreadyUsed:
                    _resourceId = Resource.String.MsgRegistrationResultPhoneIsAlreadyUsed;
                    break;
                case DriverRegistrationResult.PhoneIsFrequentlyUsed:
                    _resourceId = Resource.String.MsgRegistrationResultPhoneIsFrequentlyUsed;
                    break;
                case DriverRegistrationResult.SmsIsSentButAccountIsBlocked:
                    _resourceId = Resource.String.MsgRegistrationResultSmsIsSentButAccountIsBlocked;
                    break;
                // Enum values missing from this list, including values added to
                // DriverRegistrationResult later, end up here and are not treated as errors beyond
                // the message shown.
                default:
                    // GetCurrentMethod inside a constructor reports ".ctor", so the entry reads as
                    // the full class name, "..ctor: " and the value; an undefined numeric value
                    // prints as its number, for example "…RegistrationResult..ctor: 42".
                    Logger.Add($"{GetType().FullName}.{MethodBase.GetCurrentMethod().Name}: {result}");
                    _resourceId = Resource.String.MsgRegistrationResultUnknown;
                    break;
            }
        }

        /// <summary>
        /// Only a successful result plays the success sound; every other result plays the
        /// communication error sound.
        /// </summary>
        public void Show() =>
            Global.I?.ShowMessageDialog(_resourceId,
                    _resourceId == Resource.String.MsgRegistrationResultOk
                        ? Songs.RegistrationSuccessful
                        : Songs.ErrorOnCommunication);
    }

    /// <summary>
    /// Maps authentication codes in the same way as RegistrationResult. Here only
    /// DriverAuthenticationResult.Ok is treated as success, and Show displays success differently
    /// from failure.
    /// </summary>
    public class AuthenticationResult
    {
        /// <summary>
        /// Holds the message chosen by the constructor; Show tests it against
        /// MsgAuthenticationResultOk to tell success from failure.
        /// </summary>
        private readonly int _resourceId;

        public AuthenticationResult(DriverAuthenticationResult result)
        {
            switch (result)
            {
                // This is the only case that selects MsgAuthenticationResultOk, so it is the only
                // code that Show reports without a dialog.
                case DriverAuthenticationResult.Ok:
                    _resourceId = Resource.String.MsgAuthenticationResultOk;
                    break;
                // All pseudo-balance variants are shown to the user as "driver does not exist".
                case DriverAuthenticationResult.DriverDoesNotExist:
                case DriverAuthenticationResult.DriverExistsWithZeroPseudoBalance:
                case DriverAuthenticationResult.DriverExistsWithNegativePseudoBalance:
                case DriverAuthenticationResult.DriverExistsWithPositivePseudoBalance:
                    _resourceId = Resource.String.MsgAuthenticationResultDriverDoesNotExist;
                    break;
                // Blocked, deny-listed and licence problems each keep their own message. Any of
                // them makes Show open an error dialog.
                case DriverAuthenticationResult.DriverExistsButBlocked:
                    _resourceId = Resource.String.MsgAuthenticationResultDriverExistsButBlocked;
                    break;
                case DriverAuthenticationResult.DriverExistsButPhotoDoesNotMatchObsolete:
                    _resourceId = Resource.String.MsgAuthenticationResultDriverExistsButPhotoDoesNotMatchObsolete;
                    break;
                case DriverAuthenticationResult.DriverAndLicenseExistButIncomplete:
                    _resourceId = Resource.String.MsgAuthenticationResultDriverAndLicenseExistButIncomplete;
                    break;
                case DriverAuthenticationResult.DriverNotAuth:
                    _resourceId = Resource.String.MsgAuthenticationResultDriverNotAuth;
                    break;
                case DriverAuthenticationResult.LicenseIdDoesNotExist:
                    _resourceId = Resource.String.MsgAuthenticationResultLicenseIdDoesNotExist;
                    break;
                case DriverAuthenticationResult.LicenseIdExistsButExpired:
                    _resourceId = Resource.String.MsgAuthenticationResultLicenseIdExistsButExpired;
                    break;
                case DriverAuthenticationResult.LicenseIdExistsButNotValidTill:
                    _resourceId = Resource.String.MsgAuthenticationResultLicenseIdExistsButNotValidTill;
                    break;
                case DriverAuthenticationResult.IpAddressBlocked:
                    _resourceId = Resource.String.MsgAuthenticationResultIpAddressBlocked;
                    break;
                case DriverAuthenticationResult.ClientVersionMismatch:
                    // ClientVersionMismatch uses the resource marked IS_OBSOLETE, while
                    // ClientVersionMismatch_DK has its own message.
                    _resourceId = Resource.String.MsgAuthenticationResultIS_OBSOLETE_ClientVersionMismatch;
                    break;
                case DriverAuthenticationResult.ServerInternalError:
                    _resourceId = Resource.String.MsgAuthenticationResultServerInternalError;
                    break;
                case DriverAuthenticationResult.ClientVersionMismatch_DK:
                    _resourceId = Resource.String.MsgAuthenticationResultClientVersionMismatch_DK;
                    break;
                // A deny-listed driver gets its own message, separate from a blocked one, although
                // Show treats both the same way.
                case DriverAuthenticationResult.DriverDenyListed:
                    _resourceId = Resource.String.MsgAuthenticationResultDriverDenyListed;
                    break;
                default:
                    // An unmapped value is logged with the class and method name so it can be
                    // found.
                    Logger.Add($"{GetType().FullName}.{MethodBase.GetCurrentMethod().Name}: {result}");
                    _resourceId = Resource.String.MsgAuthenticationResultUnknown;
                    break;
            }
        }

        /// <summary>
        /// The validation checks in the registration tabs pass true as the second argument to
        /// SetStatusAndShowMessage; the success path here passes false.
        /// </summary>
        public void Show()
        {
            // Success appears only as a status message with no dialog or sound; failures open a
            // dialog with the error sound.
            if (_resourceId != Resource.String.MsgAuthenticationResultOk)
                Global.I?.ShowMessageDialog(_resourceId, Songs.ErrorOnCommunication);
            else
                Global.I?.SetStatusAndShowMessage(_resourceId, false);
        }
    }
}
