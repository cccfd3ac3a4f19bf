/*
 * Validates a download-and-install progress payload. The L1 and module FRU part numbers must each
 * be non-empty and pass the shared part-number format check, and each field reports its own
 * message.
 */
using FluentValidation;
using Evritra.AppProvisioningPlugin.PayloadTypes;

namespace Evritra.AppProvisioningPlugin.Validations
{
    public class GetDownloadAndInstallProgressPayloadValidator : AbstractValidator<GetDownloadAndInstallProgressPayload>
    {
        public GetDownloadAndInstallProgressPayloadValidator()
        {
            RuleFor(parameters => parameters.L1FruPn)
                .NotEmpty().WithMessage("The l1FruPn parameter is empty.");
            // These are the same FRU rules and messages as for redemption-code parameters, but
            // this payload has no device id check.
            RuleFor(parameters => parameters.L1FruPn).IsFruPartNumberValid().WithMessage("The l1FruPn parameter is invalid.");

            RuleFor(parameters => parameters.ModuleFruPn)
                .NotEmpty().WithMessage("The moduleFruPn parameter is empty.");
            RuleFor(parameters => parameters.ModuleFruPn).IsFruPartNumberValid().WithMessage("The moduleFruPn parameter is invalid.");
        }
    }
}
