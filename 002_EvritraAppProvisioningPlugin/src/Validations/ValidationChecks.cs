/*
 * FluentValidation validators for three request types, sharing two extension rules for hex device
 * ids and part numbers. Each field gets separate presence and format rules, so both failures can
 * be reported.
 */
using Evritra.AppProvisioningPlugin.PayloadTypes.ParametersTypes;
using FluentValidation;

namespace Evritra.AppProvisioningPlugin.Validations
{
    public class GetEntitledAppsParametersValidator : AbstractValidator<GetEntitledAppsParameters>
    {
        public GetEntitledAppsParametersValidator()
        {
            RuleFor(parameters => parameters.DeviceId).NotEmpty().WithMessage("The deviceId parameter is empty.");
            RuleFor(parameters => parameters.DeviceId).IsDeviceIdValid();
            RuleFor(parameters => parameters.PublicKey).NotEmpty().WithMessage("The publicKey parameter is empty.");
            // Length counts characters inclusively: 128 or 512 passes, while 127 or 513 fails.
            RuleFor(parameters => parameters.PublicKey).Length(128, 512);
        }
    }

    public class InstallEntitledAppsParametersValidator : AbstractValidator<InstallEntitledAppsParameters>
    {
        public InstallEntitledAppsParametersValidator()
        {
            RuleFor(parameters => parameters.DeviceId).NotEmpty().WithMessage("The deviceId parameter is empty.");
            RuleFor(parameters => parameters.DeviceId).IsDeviceIdValid();
            RuleFor(parameters => parameters.L1FruPn).NotEmpty().WithMessage("The l1FruPn parameter is empty.");
            RuleFor(parameters => parameters.L1FruPn).IsFruPartNumberValid().WithMessage("The l1FruPn parameter is invalid.");
            RuleFor(parameters => parameters.ModuleFruPn).NotEmpty().WithMessage("The moduleFruPn parameter is empty.");
            RuleFor(parameters => parameters.ModuleFruPn).IsFruPartNumberValid().WithMessage("The moduleFruPn parameter is invalid.");
        }
    }

    /// <summary>
    /// Declared internal, unlike the other validators here.
    /// </summary>
    internal class IsEntitledParametersValidator : AbstractValidator<IsEntitledParameters>
    {
        public IsEntitledParametersValidator()
        {
            RuleFor(parameters => parameters.DeviceId).NotEmpty().WithMessage("The deviceId parameter is empty.");
            RuleFor(parameters => parameters.DeviceId).IsDeviceIdValid();
        }
    }

    public static class ValidationExtensions
    {
        /// <summary>
        /// This rule carries its own "Invalid Device ID" message, so callers add none. The
        /// character class holds only lowercase a-f and no ignore-case option is set, so an
        /// all-uppercase id fails.
        /// </summary>
        public static IRuleBuilderOptions<T, string> IsDeviceIdValid<T>(this IRuleBuilder<T, string> rule) => rule
                .Matches("[0-9a-f]{64}").WithMessage("Invalid Device ID");

        /// <summary>
        /// This rule sets no message, so each caller attaches its own with WithMessage; otherwise
        /// FluentValidation's default regex message would show. A value of 32 lowercase hex
        /// characters passes.
        /// </summary>
        public static IRuleBuilderOptions<T, string> IsFruPartNumberValid<T>(this IRuleBuilder<T, string> rule) => rule
                .Matches("[0-9a-f]{32}");
    }
}
