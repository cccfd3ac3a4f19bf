/*
 * Validates the parameters of a redemption-code request. The device id and both FRU part numbers
 * must be non-empty, and each must also pass a shared format-check extension. Each FRU field gets
 * its own error message, so a caller can tell which value failed.
 */
using FluentValidation;
using Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes;

namespace Evritra.AppProvisioningPlugin.Validations
{
    public class GetAppsRedemptionCodesParametersValidator : AbstractValidator<GetAppsRedemptionCodesParameters>
    {
        public GetAppsRedemptionCodesParametersValidator()
        {
            RuleFor(parameters => parameters.DeviceId)
                .NotEmpty().WithMessage("The deviceId parameter is empty.");
            // This is a separate rule, not chained after NotEmpty. It has no WithMessage, so any
            // error text comes from the IsDeviceIdValid extension itself.
            RuleFor(parameters => parameters.DeviceId).IsDeviceIdValid();

            RuleFor(parameters => parameters.L1FruPn)
                .NotEmpty().WithMessage("The l1FruPn parameter is empty.");
            RuleFor(parameters => parameters.L1FruPn).IsFruPartNumberValid().WithMessage("The l1FruPn parameter is invalid.");

            RuleFor(parameters => parameters.ModuleFruPn)
                .NotEmpty().WithMessage("The moduleFruPn parameter is empty.");
            RuleFor(parameters => parameters.ModuleFruPn).IsFruPartNumberValid().WithMessage("The moduleFruPn parameter is invalid.");
        }
    }
}
