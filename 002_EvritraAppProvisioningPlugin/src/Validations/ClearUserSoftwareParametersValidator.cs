using Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes;
using FluentValidation;

namespace Evritra.AppProvisioningPlugin.Validations
{
    /// <summary>
    /// Validates a request to clear the user's software of a device.
    /// </summary>
    public class ClearUserSoftwareParametersValidator : AbstractValidator<ClearUserSoftwareParameters>
    {
        public ClearUserSoftwareParametersValidator()
        {
            RuleFor(parameters => parameters.DeviceId).NotEmpty().WithMessage("The deviceId parameter is empty.");
            RuleFor(parameters => parameters.DeviceId).IsDeviceIdValid();
        }
    }
}
