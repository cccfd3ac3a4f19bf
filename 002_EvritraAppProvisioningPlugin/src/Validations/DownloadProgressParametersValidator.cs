/*
 * Checks a download progress report field by field with FluentValidation rules before it is passed
 * on. The device id and both part numbers must be present and pass the shared validity checks, the
 * file name must be present, progress must be a percentage, and the device date must carry a
 * numeric time zone offset.
 */
using Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes;
using FluentValidation;

namespace Evritra.AppProvisioningPlugin.Validations
{
    /// <summary>
    /// Validates a download progress report before it is sent on.
    /// </summary>
    public class DownloadProgressParametersValidator : AbstractValidator<DownloadProgressParameters>
    {
        public DownloadProgressParametersValidator()
        {
            // Each RuleFor starts its own rule, so one value can produce more than one error
            // message.
            RuleFor(parameters => parameters.DeviceId).NotEmpty().WithMessage("The deviceId parameter is empty.");
            RuleFor(parameters => parameters.DeviceId).IsDeviceIdValid();
            RuleFor(parameters => parameters.L1FruPn).NotEmpty().WithMessage("The l1FruPn parameter is empty.");
            RuleFor(parameters => parameters.L1FruPn).IsFruPartNumberValid().WithMessage("The l1FruPn parameter is invalid.");
            RuleFor(parameters => parameters.ModuleFruPn).NotEmpty().WithMessage("The moduleFruPn parameter is empty.");
            RuleFor(parameters => parameters.ModuleFruPn).IsFruPartNumberValid().WithMessage("The moduleFruPn parameter is invalid.");
            RuleFor(parameters => parameters.Action).InclusiveBetween(short.MinValue, short.MaxValue).WithMessage("The action parameter is invalid.");
            RuleFor(parameters => parameters.FileName).NotEmpty().WithMessage("The fileName parameter is empty.");
            // Both bounds are inclusive: 0 and 100 pass, while -1 and 101 fail.
            RuleFor(parameters => parameters.Progress).InclusiveBetween(0, 100).WithMessage("The progress parameter is invalid.");
            RuleFor(parameters => parameters.CustDeviceDate).NotEmpty().WithMessage("The custDeviceDate parameter is empty.");
            // The pattern needs a numeric offset such as +02:00 after the seconds, so a UTC time
            // written with a trailing Z fails.
            RuleFor(parameters => parameters.CustDeviceDate).Matches(@"\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}[+-]\d{2}:\d{2}").WithMessage("The custDeviceDate parameter is invalid.");
        }
    }
}
