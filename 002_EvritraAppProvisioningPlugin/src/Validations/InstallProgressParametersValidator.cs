/*
 * FluentValidation rules for install-progress parameters. The device id and both part numbers must
 * be present and match their hex patterns, Action must fit a signed 16-bit range, and
 * custDeviceDate must carry a timestamp with an offset.
 */
using Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes;
using FluentValidation;

namespace Evritra.AppProvisioningPlugin.Validations
{
    public class InstallProgressParametersValidator : AbstractValidator<InstallProgressParameters>
    {
        public InstallProgressParametersValidator()
        {
            // Presence and format are separate rules, so an empty string reports both the empty
            // message and "Invalid Device ID".
            RuleFor(parameters => parameters.DeviceId).NotEmpty().WithMessage("The deviceId parameter is empty.");
            RuleFor(parameters => parameters.DeviceId).IsDeviceIdValid();
            RuleFor(parameters => parameters.L1FruPn).NotEmpty().WithMessage("The l1FruPn parameter is empty.");
            RuleFor(parameters => parameters.L1FruPn).IsFruPartNumberValid().WithMessage("The l1FruPn parameter is invalid.");
            RuleFor(parameters => parameters.ModuleFruPn).NotEmpty().WithMessage("The moduleFruPn parameter is empty.");
            RuleFor(parameters => parameters.ModuleFruPn).IsFruPartNumberValid().WithMessage("The moduleFruPn parameter is invalid.");
            // Accepts -32768 through 32767 inclusive; for example, 40000 fails with the action
            // message.
            RuleFor(parameters => parameters.Action).InclusiveBetween(short.MinValue, short.MaxValue).WithMessage("The action parameter is invalid.");
            RuleFor(parameters => parameters.CustDeviceDate).NotEmpty().WithMessage("The custDeviceDate parameter is empty.");
            // Expects a local time with its offset, for example 2000-01-02T03:04:05-05:00 or
            // 2000-01-02T03:04:05+08:00.
            RuleFor(parameters => parameters.CustDeviceDate).Matches(@"\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}[+-]\d{2}:\d{2}").WithMessage("The custDeviceDate parameter is invalid.");
        }
    }
}
